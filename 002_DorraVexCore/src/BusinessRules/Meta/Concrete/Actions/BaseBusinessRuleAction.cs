namespace DorraVex.Core.BusinessRules.Meta.Concrete.Actions
{
	using DorraVex.Common;
	using DorraVex.Core.BusinessRules.Meta.Abstract.Actions;

	/// <summary>
	/// Базовое действие бизнес-правила
	/// </summary>
	internal abstract class BaseBusinessRuleAction : BaseBusinessRuleExecutable, IBusinessRuleAction
	{

		#region Constants: Private

		/// <summary>
		/// Enabled and Description are written only when they differ from their defaults.
		/// </summary>
		private const string EnabledPropertyName = "Enabled";
		private const string DescriptionPropertyName = "Description";

		#endregion

		#region Constructors: Protected

		/// <summary>
		/// Создает экземпляр объекта
		/// </summary>
		protected BaseBusinessRuleAction() {
			// These defaults must match the defaults passed to WriteValue. Otherwise a round trip
			// changes the values that were omitted.
			Enabled = true;
			Description = LocalizableString.Empty;
		}

		/// <summary>
		/// Создает объект, инициализированный из объекта-образца
		/// </summary>
		/// <param name="source">Объект-образец</param>
		protected BaseBusinessRuleAction(BaseBusinessRuleAction source)
			: base(source) {
			Enabled = source.Enabled;
			// The description is cloned so the copy can be localized on its own. A null
			// Description throws here.
			Description = source.Description.Clone() as LocalizableString;
		}

		#endregion

		#region Properties: Public

		/// <summary>
		/// Доступно
		/// </summary>
		public bool Enabled { get; set; }

		/// <summary>
		/// Описание
		/// </summary>
		public LocalizableString Description { get; set; }

		#endregion

		#region Methods: Protected

		/// <summary>
		/// Применяет значения из указанного объекта чтения данных. Не рекомендуется применять напрямую
		/// </summary>
		/// <param name="reader">Объект чтения данных</param>
		protected override void ApplyMetaDataValue(DataReader reader) {
			base.ApplyMetaDataValue(reader);
			switch (reader.CurrentName) {
				case EnabledPropertyName:
					Enabled = reader.GetBoolValue();
					break;
				case DescriptionPropertyName:
					Description = reader.GetLocalizableStringValue();
					break;
			}
		}

		#endregion

		#region Methods: Public

		/// <summary>
		/// Записывает значения в указанный объект записи структурированных данных
		/// </summary>
		/// <param name="writer">Объект записи структурированных данных</param>
		public override void WriteMetaData(DataWriter writer) {
			base.WriteMetaData(writer);
			writer.WriteValue(EnabledPropertyName, Enabled, true);
			// An empty description is not written, so on read it stays at its constructor default.
			writer.WriteValue(DescriptionPropertyName, Description, LocalizableString.Empty);
		}

		#endregion

	}

}
