namespace DorraVex.Core.Entities.Optimization
{
	using DorraVex.Core.DB;
	using DorraVex.Common;

	/// <summary>
	/// Класс для хранения информации для оптимизации запроса.
	/// </summary>
	internal class EntitySchemaQueryExpressionSeparateOption
	{
		/// <summary>
		/// Конструктор по умолчанию.
		/// </summary>
		public EntitySchemaQueryExpressionSeparateOption()
		{
		}

		/// <summary>
		/// Конструктор для копирования.
		/// </summary>
		/// <param name="source">Экземпляр класса <see cref="EntitySchemaQueryExpressionSeparateOption"/>.</param>
		public EntitySchemaQueryExpressionSeparateOption(EntitySchemaQueryExpressionSeparateOption source)
		{
			ValidateUtilities.CheckArgumentNull(source, "source");
			SeparateSelect = source.SeparateSelect?.Clone() as Select;
			ReferenceSelect = source.ReferenceSelect?.Clone() as Select;
			RootSchemaColumn = source.RootSchemaColumn?.Clone() as EntitySchemaColumn;
			ReferenceSchemaColumn = source.ReferenceSchemaColumn?.Clone() as EntitySchemaColumn;
		}

		/// <summary>
		/// SELECT запрос для отдельной выгрузки данных.
		/// </summary>
		public Select SeparateSelect { get; set; }

		/// <summary>
		/// Колонка из запроса для связки.
		/// </summary>
		public EntitySchemaColumn RootSchemaColumn { get; set; }

		/// <summary>
		/// Колонка из EXISTS запроса для связки.
		/// </summary>
		public EntitySchemaColumn ReferenceSchemaColumn { get; set; }

		/// <summary>
		/// Ссылочный SELECT запрос для отдельной выгрузки данных.
		/// </summary>
		public Select ReferenceSelect { get; set; }
	}
}
