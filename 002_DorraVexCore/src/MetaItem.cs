/*
 * Base for schema items that carry a unique id, a validated name and the ids of the schema and
 * package that created or changed them, and that round-trip these through DataWriter and
 * DataReader. ReadMetaData and ReadTemplateData walk the reader one property at a time and hand
 * each property to a virtual Apply method, then call the matching Complete hook, so subclasses
 * extend reading by overriding both. Meta data reading writes the name field directly, while
 * template reading and the copy constructor go through the Name setter and its validation and
 * change hook.
 */
namespace DorraVex.Core
{
	using System;

	using DorraVex.Common;

	/// <summary>
	/// Элемент схемы.
	/// </summary>
	[DesignModeClass(ResourceManager = "DorraVex.Core")]
	[DesignModeGroup(Name = "General")]
	[DesignModeProperty(Name = "UId", MetaPropertyName = "A1", UsageType = DesignModeUsageType.None)]
	[DesignModeProperty(Name = "Name", Position = 1, MetaPropertyName = "A2")]
	[DesignModeProperty(Name = "CreatedInSchemaUId", MetaPropertyName = "A3", UsageType = DesignModeUsageType.None)]
	[DesignModeProperty(Name = "ModifiedInSchemaUId", MetaPropertyName = "A4", UsageType = DesignModeUsageType.None)]
	[DesignModeProperty(Name = "CreatedInPackageId", MetaPropertyName = "A5", UsageType = DesignModeUsageType.None)]
	public abstract class MetaItem : IMetaItem, IMetaDataSerializable, ICloneable
	{

		#region Constants: Internal

		/// <summary>
		/// Keys of the values in serialized data; the same constants drive the writers and the
		/// Apply switches, so changing one breaks reading of stored data.
		/// </summary>
		internal const string UIdPropertyName = "UId";
		internal const string NamePropertyName = "A2";
		private const string CreatedInSchemaUIdPropertyName = "A3"; 
		private const string ModifiedInSchemaUIdPropertyName = "A4"; 
		private const string CreatedInPackageIdPropertyName = "A5"; 

		#endregion

		#region Fields: private
		private string _name;
		private bool _isDeserializedFromMetaData;

		#endregion

		#region Methods: Protected

		/// <summary>
		/// Handles only the property the reader is positioned on; unknown keys fall through and are
		/// ignored. Name goes straight to the field, so stored names are not revalidated and
		/// HandleNameChanging is not raised.
		/// </summary>
		protected virtual void ApplyMetaDataValue(DataReader reader) {
			switch (reader.CurrentName) {
				case UIdPropertyName:
					UId = reader.GetGuidValue();
					RealUId = UId;
					break;
				case NamePropertyName:
					_name = reader.GetStringValue();
					break;
				case CreatedInSchemaUIdPropertyName:
					CreatedInSchemaUId = reader.GetGuidValue();
					break;
				case ModifiedInSchemaUIdPropertyName:
					ModifiedInSchemaUId = reader.GetGuidValue();
					break;
				case CreatedInPackageIdPropertyName:
					CreatedInPackageId = reader.GetGuidValue();
					break;
			}
		}

		/// <summary>
		/// Takes only UId and Name; Name goes through the setter, so an invalid template name
		/// throws InvalidNameException and a changed one reaches HandleNameChanging.
		/// </summary>
		protected virtual void ApplyTemplateDataValue(DataReader reader) {
			switch (reader.CurrentName) {
				case UIdPropertyName:
					UId = reader.GetGuidValue();
					RealUId = UId;
					break;
				case NamePropertyName:
					Name = reader.GetStringValue();
					break;
			}
		}

		#endregion

		#region Methods: Protected

		public abstract Object Clone();

		protected MetaItem() {
		}

		/// <summary>
		/// Name is assigned through the setter, so a non-null source name is revalidated and
		/// HandleNameChanging runs with a null old name; a null name is skipped because
		/// CompareOrdinal(null, null) is 0.
		/// </summary>
		protected MetaItem(MetaItem source) {
			RealUId = source.RealUId;
			UId = source.UId;
			Name = source.Name;
			ParentMetaSchema = source.ParentMetaSchema;
			CreatedInSchemaUId = source.CreatedInSchemaUId;
			CreatedInPackageId = source.CreatedInPackageId;
			ModifiedInSchemaUId = source.ModifiedInSchemaUId;
			// Copies the flag, so a clone of a loaded item still reports being loaded.
			_isDeserializedFromMetaData = source.IsDeserializedFromMetaData;
		}

		protected virtual void CompleteApplyingTemplateDataValues() { }

		protected virtual void CompleteApplyingMetaDataValues() { }

		/// <summary>
		/// Проверить значение свойства <see cref="Name" /> на соответствие идентификатору.
		/// </summary>
		/// <param name="name">Значение свойства Name.</param>
		/// <exception cref="InvalidNameException">Свойство <see cref="Name" /> элемента содержит
		/// недействительное значение.</exception>
		protected virtual void CheckIsNameValidIdentifier(string name) {
			if (!StringUtilities.IsValidIdentifierOrEmpty(name)) {
				throw new InvalidNameException(String.Format(
						new LocalizableString(
							"DorraVex.Core",
							"MetaItem.Exception.NameIsNotValidIdentifier"), name)
					);
			}
		}

		#endregion
		#region Methods: Public

		/// <summary>
		/// Запись мета данных.
		/// </summary>
		/// <param name="writer">Мета данных.</param>
		public virtual void WriteMetaData(DataWriter writer) {
			// The third argument is the default value handed to the writer: Guid.Empty for the ids
			// and null for Name.
			writer.WriteValue(UIdPropertyName, UId, Guid.Empty);
			writer.WriteValue(NamePropertyName, Name, null);
			writer.WriteValue(CreatedInSchemaUIdPropertyName, CreatedInSchemaUId, Guid.Empty);
			writer.WriteValue(ModifiedInSchemaUIdPropertyName, ModifiedInSchemaUId, Guid.Empty);
			writer.WriteValue(CreatedInPackageIdPropertyName, CreatedInPackageId, Guid.Empty);
		}

		/// <summary>
		/// Чтение мета данных.
		/// </summary>
		/// <param name="reader">Мета данные.</param>
		public virtual void ReadMetaData(DataReader reader) {
			// Set before the walk, so the Apply and Complete overrides already see the item as
			// loaded.
			_isDeserializedFromMetaData = true;
			// The reader must already sit on the first property; the loop stops at the first null
			// or empty name. An empty reader still sets the flag and runs the Complete hook.
			while (!string.IsNullOrEmpty(reader.CurrentName)) {
				ApplyMetaDataValue(reader);
				reader.Read();
			}
			CompleteApplyingMetaDataValues();
		}

		/// <summary>
		/// Запись данных шаблона.
		/// </summary>
		/// <param name="writer">Данные шаблона.</param>
		public virtual void WriteTemplateData(DataWriter writer) {
			writer.WriteValue(UIdPropertyName, UId, Guid.Empty);
			writer.WriteValue(NamePropertyName, Name, null);
		}

		/// <summary>
		/// Чтение данных шаблона.
		/// </summary>
		/// <param name="reader">Данные шаблона.</param>
		public virtual void ReadTemplateData(DataReader reader) {
			// Same walk as ReadMetaData, but IsDeserializedFromMetaData is left unchanged.
			while (!string.IsNullOrEmpty(reader.CurrentName)) {
				ApplyTemplateDataValue(reader);
				reader.Read();
			}
			CompleteApplyingTemplateDataValues();
		}

		/// <summary>
		/// Уникальный идентификатор дочерней схемы метаданных, в которой создан элемент.
		/// </summary>
		[MetaTypeProperty("{B0D50CD9-2558-4EE1-BECC-FDD374DA4508}")]
		public virtual Guid CreatedInSchemaUId { get; set; }

		[MetaTypeProperty("{DD547E56-6892-4288-805B-2CA16A9D0EEF}")]
		public Guid CreatedInPackageId { get; set; }

		/// <summary>
		/// Уникальный идентификатор схемы метаданных.
		/// </summary>
		public virtual Guid Id { get; set; }

		/// <summary>
		/// Возвращает или задает уникальный идентификатор элемента.
		/// </summary>
		public virtual Guid UId { get; set; }

		/// <summary>
		/// Follows UId when read and is copied on clone, but neither writer method stores it.
		/// </summary>
		public Guid RealUId { get; set; }

		/// <summary>
		/// Возвращает или задает короткое имя элемента.
		/// </summary>
		[MetaTypeProperty("{11B2AEB6-BC86-4aee-B7E0-AE1ED6D66641}")]
		public virtual string Name {
			get {
				return _name;
			}
			set {
				string oldValue = _name;
				// Ordinal comparison: assigning the same string does nothing, while a case-only
				// change such as "Abc" to "ABC" counts as a change.
				if (string.CompareOrdinal(oldValue, value) == 0) {
					return;
				}
				// Validation precedes assignment, so a rejected name leaves the old value; the
				// hook then sees the new Name and receives the old one.
				CheckIsNameValidIdentifier(value);
				_name = value;
				HandleNameChanging(oldValue);
			}
		}

		/// <summary>
		/// Уникальный идентификатор дочерней схемы метаданных, в которой изменен элемент.
		/// </summary>
		[MetaTypeProperty("{15F6FFB4-45BB-4C28-AED6-982544C41D1C}")]
		public Guid ModifiedInSchemaUId { get; set; }

		/// <summary>
		/// Ссылка на элемент, в котором сожержится данный элемент.
		/// </summary>
		public virtual IMetaSchema ParentMetaSchema { get; set; }

		/// <summary>
		/// Признак того, что объект был загружен из базы данных.
		/// </summary>
		public bool IsDeserializedFromMetaData {
			get { return _isDeserializedFromMetaData; }
			set { _isDeserializedFromMetaData = value; }
		}

		public virtual string NamePrefix {
			get {
				return string.Empty;
			}
		}

		public virtual void HandleNameChanging(string oldName) {
		}

		public virtual string GetResourceManagerName() {
			return Name;
		}

		#endregion
	}
}
