namespace DorraVex.Core.BusinessRules.Meta.Concrete.Expressions
{
	using DorraVex.Common;
	using DorraVex.Core.BusinessRules.Meta.Abstract.Expressions;
	using DorraVex.Core.Entities;

	/// <summary>
	/// Выражение-колонка
	/// </summary>
	internal class ColumnBusinessRuleExpression: BaseBusinessRuleExpression, IColumnBusinessRuleExpression
	{

		#region Constants: Private

		private const string ColumnMetaPathPropertyName = "ColumnMetaPath";

		#endregion

		#region Constructors: Protected

		/// <summary>
		/// Создает объект, инициализированный из объекта-образца
		/// </summary>
		/// <param name="source">Объект-образец</param>
		protected ColumnBusinessRuleExpression(ColumnBusinessRuleExpression source)
			: base(source) {
			// A plain string copy, so the clone shares no mutable state with its source.
			ColumnMetaPath = source.ColumnMetaPath;
		}

		#endregion

		#region Constructors: Public

		/// <summary>
		/// Создает пустой объект
		/// </summary>
		public ColumnBusinessRuleExpression() {}

		#endregion

		#region Properties: Public

		/// <summary>
		/// Путь к колонке
		/// </summary>
		public string ColumnMetaPath { get; set; }

		#endregion

		#region Methods: Protected

		/// <summary>
		/// Применяет значения из указанного объекта чтения данных. Не рекомендуется применять напрямую
		/// </summary>
		/// <param name="reader">Объект чтения данных</param>
		protected override void ApplyMetaDataValue(DataReader reader) {
			// The base keys are applied first, and this class then picks out only its own key. Any
			// other name is ignored.
			base.ApplyMetaDataValue(reader);
			if (reader.CurrentName == ColumnMetaPathPropertyName) {
				ColumnMetaPath = reader.GetStringValue();
			}
		}

		#endregion

		#region Methods: Public

		/// <summary>
		/// Создает копию объекта и его основных компонентов и возвращает новый объект ("deep copy")
		/// </summary>
		/// <returns>Новый объект</returns>
		public override object Clone() {
			return new ColumnBusinessRuleExpression(this);
		}

		/// <summary>
		/// Записывает значения в указанный объект записи структурированных данных
		/// </summary>
		/// <param name="writer">Объект записи структурированных данных</param>
		public override void WriteMetaData(DataWriter writer) {
			// Base values are written first. ColumnMetaPath is always written, with no default to
			// skip.
			base.WriteMetaData(writer);
			writer.WriteValue(ColumnMetaPathPropertyName, ColumnMetaPath);
		}

		#endregion

	}

}
