namespace DorraVex.Core.Process
{
	using System;
	using System.Collections.Generic;
	using System.Collections.ObjectModel;
	using DorraVex.Common;
	using DorraVex.Core.Entities;

	#region Class: ProcessSchemaIntermediateCatchSignalEvent

	/// <summary>
	/// Intermediate catch signal event schema: waits for a random signal or for a change of an entity record.
	/// </summary>
	[DesignModeClass(ResourceManager = "DorraVex.Core", DefNamePrefix = "IntermediateCatchSignal",
			DefCaptionPrefix = ""),
	DesignModeGroup(Name = "Behaviour", Position = 3),
	DesignModeProperty(Name = "Message", UsageType = DesignModeUsageType.General, DefValue = "",
			IsRequired = false, Position = 1, Group = "Behaviour", MetaPropertyName = "GJ1"),
	DesignModeProperty(Name = "Name", IsRequired = true, Position = 2),
	DesignModeProperty(Name = "WaitingRandomSignal", MetaPropertyName = "GJ2",
			UsageType = DesignModeUsageType.None),
	DesignModeProperty(Name = "WaitingEntitySignal", MetaPropertyName = "GJ3",
			UsageType = DesignModeUsageType.None),
	DesignModeProperty(Name = "EntitySignal", MetaPropertyName = "GJ4",
			UsageType = DesignModeUsageType.None),
	DesignModeProperty(Name = "HasEntityFilters", MetaPropertyName = "GJ5",
			UsageType = DesignModeUsageType.None),
	DesignModeProperty(Name = "HasEntityColumnChange", MetaPropertyName = "GJ6",
			UsageType = DesignModeUsageType.None),
	DesignModeProperty(Name = "EntityChangedColumns", MetaPropertyName = "GJ7",
			UsageType = DesignModeUsageType.None),
	DesignModeProperty(Name = "EntityFilters", MetaPropertyName = "GJ8",
			UsageType = DesignModeUsageType.None)]
	public class ProcessSchemaIntermediateCatchSignalEvent : ProcessSchemaIntermediateCatchEvent
	{

		#region Constants: Private

		/// <summary>
		/// These keys must match the MetaPropertyName values in the class attributes.
		/// </summary>
		private const string MessagePropertyName = "GJ1";
		private const string WaitingRandomSignalPropertyName = "GJ2";
		private const string WaitingEntitySignalPropertyName = "GJ3";
		private const string EntitySignalPropertyName = "GJ4";
		private const string HasEntityFiltersPropertyName = "GJ5";
		private const string HasEntityColumnChangePropertyName = "GJ6";
		private const string EntityChangedColumnsPropertyName = "GJ7";
		private const string EntityFiltersPropertyName = "GJ8";

		#endregion

		#region Fields: Private

		private readonly Guid _recordIdParameterUId = new Guid("{D920C670-5365-4E1F-95FA-856BD3103129}");
		private Collection<string> _entityChangedColumns;
		private LocalizableString _localizableEntityFilters;
		private string _entityFilters;

		#endregion

		#region Constructors: Public

		/// <summary>
		/// .Ctor.
		/// </summary>
		public ProcessSchemaIntermediateCatchSignalEvent() {
			WaitingRandomSignal = true;
			EntitySignal = EntityChangeType.Inserted;
			Initialize();
		}

		/// <summary>
		/// .Ctor.
		/// </summary>
		public ProcessSchemaIntermediateCatchSignalEvent(ProcessSchemaIntermediateCatchSignalEvent source)
				: base(source) {
			Message = source.Message;
			WaitingRandomSignal = source.WaitingRandomSignal;
			WaitingEntitySignal = source.WaitingEntitySignal;
			EntitySignal = source.EntitySignal;
			Entity = source.Entity;
			EntitySchemaUId = source.EntitySchemaUId;
			HasEntityColumnChange = source.HasEntityColumnChange;
			HasEntityFilters = source.HasEntityFilters;
			LocalizableEntityFilters = new LocalizableString(source.LocalizableEntityFilters);
			EntityFilters = source.EntityFilters;
			EntityChangedColumns = new Collection<string>(new List<string>(source.EntityChangedColumns));
			Initialize();
		}

		/// <summary>
		/// .Ctor.
		/// </summary>
		public ProcessSchemaIntermediateCatchSignalEvent(ProcessSchema processSchema) : base(processSchema) {
			WaitingRandomSignal = true;
			EntitySignal = EntityChangeType.Inserted;
			Initialize();
		}

		#endregion

		#region Properties: Public

		/// <summary>
		/// Signal the event waits for.
		/// </summary>
		public string Message {
			get {
				return Condition;
			}
			set {
				Condition = value;
			}
		}

		/// <summary>
		/// Indicates whether the event waits for a random signal.
		/// </summary>
		public bool WaitingRandomSignal { get; set; }

		/// <summary>
		/// Indicates whether the event waits for a change of an entity record.
		/// </summary>
		public bool WaitingEntitySignal { get; set; }

		/// <summary>
		/// Type of the entity record change.
		/// </summary>
		public EntityChangeType EntitySignal { get; set; }

		/// <summary>
		/// Name of the entity.
		/// </summary>
		public string Entity { get; set; }

		/// <summary>
		/// Indicates whether the event waits for a change of the listed columns.
		/// </summary>
		public bool HasEntityColumnChange { get; set; }

		/// <summary>
		/// Columns whose change the event waits for.
		/// </summary>
		public Collection<string> EntityChangedColumns {
			get => _entityChangedColumns ??= new Collection<string>();
			set => _entityChangedColumns = value;
		}

		/// <summary>
		/// Indicates whether the changed record is checked by the filters.
		/// </summary>
		public bool HasEntityFilters { get; set; }

		/// <summary>
		/// Localizable filters of the changed record.
		/// </summary>
		public LocalizableString LocalizableEntityFilters {
			get => _localizableEntityFilters ??= new LocalizableString();
			set => _localizableEntityFilters = LocalizableString.Merge(_localizableEntityFilters, value);
		}

		/// <summary>
		/// Filters of the changed record.
		/// </summary>
		public string EntityFilters {
			get => _entityFilters ?? LocalizableEntityFilters.Value;
			set => _entityFilters = value;
		}

		#endregion

		#region Methods: Private

		private void Initialize() {
			BpmnElementName = "ICS";
			ManagerItemUId = ProcessSchemaElementManager.IntermediateCatchSignalEventUId;
		}

		#endregion

		#region Methods: Protected

		/// <summary>
		/// Adds the parameter of the changed record's id, which the running event fills.
		/// </summary>
		protected override void InitializeSchemaParameters(ProcessSchemaParameterCollection parameters) {
			base.InitializeSchemaParameters(parameters);
			AddParameterIfNotExists(parameters, _recordIdParameterUId, RecordIdParameterName,
				DataValueType.GuidDataValueTypeUId).Caption = GetCaptionRecordIdParameter();
		}

		/// <summary>
		/// Applies value to metadata property.
		/// </summary>
		/// <param name="reader">Data reader.</param>
		protected override void ApplyMetaDataValue(DataReader reader) {
			base.ApplyMetaDataValue(reader);
			switch (reader.CurrentName) {
				case MessagePropertyName:
					Message = reader.GetStringValue();
					break;
				case WaitingRandomSignalPropertyName:
					WaitingRandomSignal = reader.GetBoolValue();
					break;
				case WaitingEntitySignalPropertyName:
					WaitingEntitySignal = reader.GetBoolValue();
					break;
				case EntitySignalPropertyName:
					EntitySignal = (EntityChangeType)reader.GetIntValue();
					break;
				case HasEntityFiltersPropertyName:
					HasEntityFilters = reader.GetBoolValue();
					break;
				case HasEntityColumnChangePropertyName:
					HasEntityColumnChange = reader.GetBoolValue();
					break;
				case EntityChangedColumnsPropertyName:
					EntityChangedColumns = reader.GetSerializableObjectValue() as Collection<string>;
					break;
				case EntityFiltersPropertyName:
					EntityFilters = reader.GetStringValue();
					break;
			}
		}

		#endregion

		#region Methods: Internal

		internal override void InitializeProperties() {
			base.InitializeProperties();
			ImageList = "DorraVex.Core";
			ImageName = "intermediatecatchsignalevent-img-main.png";
		}

		/// <inheritdoc />
		protected internal override void InitializeLocalizableValues(IResourceStorage storage, string resourceManagerName,
				string resourceGroupName) {
			base.InitializeLocalizableValues(storage, resourceManagerName, resourceGroupName);
			string resourceKey = resourceGroupName + ".EntityFilters.Value";
			LocalizableEntityFilters.SetResourceInfo(storage, resourceManagerName, resourceKey, false);
		}

		/// <inheritdoc />
		protected internal override void GetLocalizableValues(ICollection<LocalizableValue> values, bool includeInherited) {
			base.GetLocalizableValues(values, includeInherited);
			values.Add(LocalizableEntityFilters);
		}

		/// <inheritdoc />
		protected internal override void LoadLocalizableValues() {
			base.LoadLocalizableValues();
			LocalizableEntityFilters.LoadCultureValues();
		}

		#endregion

		#region Methods: Public

		/// <summary>
		/// Writes metadata to the data record.
		/// </summary>
		/// <param name="writer">Data writer.</param>
		public override void WriteMetaData(DataWriter writer) {
			base.WriteMetaData(writer);
			writer.WriteValue(MessagePropertyName, Message, string.Empty);
			writer.WriteValue(WaitingRandomSignalPropertyName, WaitingRandomSignal, true);
			writer.WriteValue(WaitingEntitySignalPropertyName, WaitingEntitySignal, false);
			writer.WriteValue(EntitySignalPropertyName, EntitySignal, EntityChangeType.None);
			writer.WriteValue(HasEntityFiltersPropertyName, HasEntityFilters, false);
			writer.WriteValue(HasEntityColumnChangePropertyName, HasEntityColumnChange, false);
			writer.WriteSerializableObjectValue(EntityChangedColumnsPropertyName, EntityChangedColumns);
			writer.WriteValue(EntityFiltersPropertyName, EntityFilters, string.Empty);
		}

		/// <inheritdoc />
		public override object Clone() {
			return new ProcessSchemaIntermediateCatchSignalEvent(this);
		}

		#endregion

	}

	#endregion

}
