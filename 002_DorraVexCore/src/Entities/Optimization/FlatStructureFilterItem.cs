namespace DorraVex.Core.Entities.Optimization
{
	using System;
	using DorraVex.Common;

	/// <summary>
	/// Класс для хранения информации об элементе фильтра плоской структуры.
	/// </summary>
	internal class FlatStructureFilterItem
	{
		/// <summary>
		/// Уровень фильтра.
		/// </summary>
		public int Layer { get; set; }
		
		/// <summary>
		/// Номер группы или коллекции фильтров.
		/// </summary>
		public Guid Group { get; set; }
		
		/// <summary>
		/// Тип сравнения.
		/// </summary>
		public FilterComparisonType ComparisonType { get; set; }
		
		/// <summary>
		/// Логическая операция.
		/// </summary>
		public LogicalOperation LogicalOperation { get; set; }
		
		/// <summary>
		/// Текущий фильтр анализируемого запроса.
		/// </summary>
		public EntitySchemaQueryFilter Filter { get; set; }
	}
}
