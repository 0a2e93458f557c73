/*
 * Defines three start events for a process schema, for message, signal and timer, plus a parameter
 * holder used to build the timer event. Each class derives from ProcessSchemaStartEvent, reports
 * its own StartType and sets its BPMN element name in a private Initialize. Each class saves its
 * own properties in WriteMetaData under short keys and reads them back in ApplyMetaDataValue by
 * switching on the same keys, after the base class has handled its keys. The message and signal
 * names are both stored in the inherited Condition property. Clone goes through a copy constructor
 * in each class.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Text.RegularExpressions;
using DorraVex.Core.Entities;
using DorraVex.Common;
using DorraVex.Common.Json;
using DorraVex.Core.DB;
using DorraVex.Core.Factories;
using System.Collections.ObjectModel;
using DorraVex.Core.Store;
using DorraVex.Core.Packages;
using System.Threading;
using Microsoft.Extensions.DependencyInjection;
using Newtonsoft.Json;
using DorraVex.Core.Configuration;

namespace DorraVex.Core.Process
{
	#region Class: ProcessSchemaStartMessageEvent

	/// <summary>
	/// Message start event schema.
	/// </summary>
	[MetaType("{A9F89A99-27FB-4071-9FF9-508152B1149E}")]
	[DesignModeClass(ResourceManager = "DorraVex.Core", DefNamePrefix = "StartMessage",
			DefCaptionPrefix = ""),
	DesignModeGroup(Name = "Behaviour", Position = 3),
	DesignModeProperty(Name = "Message", UsageType = DesignModeUsageType.General,
			DefValue = "",
			IsRequired = true, Position = 1, Group = "Behaviour", 
			MetaPropertyName="CJ1"),
	DesignModeProperty(Name = "Name", IsRequired = true, Position = 2)]
	public class ProcessSchemaStartMessageEvent : ProcessSchemaStartEvent
	{

		#region Constants: Private

		/// <summary>
		/// Key used both when writing and when reading the message; it equals the MetaPropertyName
		/// in the class attribute, so changing it stops stored metadata from loading into Message.
		/// </summary>
		private const string MessagePropertyName = "CJ1";

		#endregion

		#region Constructors: Public

		/// <summary>
		/// .Ctor.
		/// </summary>
		public ProcessSchemaStartMessageEvent() : base() {
			Initialize();
		}

		/// <summary>
		/// .Ctor.
		/// </summary>
		public ProcessSchemaStartMessageEvent(ProcessSchemaStartMessageEvent source) : base(source) {
			// Message maps onto Condition, so this assignment copies the source's Condition value.
			Message = source.Message;
			Initialize();
		}

		/// <summary>
		/// .Ctor.
		/// </summary>
		public ProcessSchemaStartMessageEvent(ProcessSchema processSchema) : base(processSchema) {
			Initialize();
		}

	/// <summary>
	/// Chains to the ProcessSchema constructor, so Initialize has already run before IsInterrupting
	/// is set.
	/// </summary>
	public ProcessSchemaStartMessageEvent(ProcessSchema processSchema, bool isInterrupting) : this(processSchema) {
			IsInterrupting = isInterrupting;
		}
		#endregion

		#region Properties: Internal

		internal override ProcessStartType StartType {
			get {
				return ProcessStartType.Message;
			}
		}

		#endregion

		#region Properties: Public

		/// <summary>
		/// Message has no storage of its own and reads and writes the inherited Condition, so
		/// setting either one changes both.
		/// </summary>
		[MetaTypeProperty("{30B9C869-FAD0-4fda-B76D-7D03E8B3BC6D}")]
		public string Message {
			get {
				return Condition;
			}
			set {
				Condition = value;
			}
		}

		#endregion

		#region Methods: Private

		/// <summary>
		/// Called by every constructor; it only assigns a constant, so calling it more than once
		/// has no further effect.
		/// </summary>
		private void Initialize() {
			BpmnElementName = "SM";
		}

		#endregion

		#region Methods: Protected

		/// <summary>
		/// Applies value to metadata property.
		/// </summary>
		/// <param name="reader">Data reader.</param>
		protected override void ApplyMetaDataValue(DataReader reader) {
			base.ApplyMetaDataValue(reader);
			// The base call handles its own keys first; this class reacts only to CJ1 and ignores
			// every other key.
			if (reader.CurrentName == MessagePropertyName) {
				Message = reader.GetStringValue();
			}
		}

		#endregion

		#region Methods: Internal

		internal override void InitializeProperties() {
			base.InitializeProperties();
			ImageName = "messagestartevent-img-main.png";
		}
		
		#endregion

		#region Methods: Public

		/// <summary>
		/// For implementation of the IMetaItem interface. Writes metadata to the data record.
		/// writer is a data stream.
		/// </summary>
		public override void WriteMetaData(DataWriter writer) {
			base.WriteMetaData(writer);
			// String.Empty is passed as the default value for the CJ1 key, which
			// ApplyMetaDataValue reads back into Message.
			writer.WriteValue(MessagePropertyName, Message, String.Empty);
		}

		public override void WriteUIData(DataWriter writer) {
			base.WriteUIData(writer);
			// The dashed border is written only for a non-interrupting event whose container is
			// not the process schema itself. For example, IsInterrupting false with a container of
			// another type writes Dashed, with Solid as the default argument.
			if (!IsInterrupting && !(Container is ProcessSchema)) {
				writer.WriteValue("ShapeBorderStrokeType", ProcessSchemaEditShapeBorderStrokeType.Dashed.ToString(), 
						ProcessSchemaEditShapeBorderStrokeType.Solid.ToString());
			}
		}
		
		#endregion

		#region Methods: Public

		/// <summary>
		/// Goes through the copy constructor, so the clone carries Message and the base state
		/// copied by base(source).
		/// </summary>
		public override object Clone() {
			return new ProcessSchemaStartMessageEvent(this);
		}

		public override FlowElement CreateFlowElement(FlowSchema flowSchema) {
			// The cast assumes the base returns a FlowStartMessage; any other type raises
			// InvalidCastException before Message is copied.
			FlowStartMessage flowElement =
					(FlowStartMessage)base.CreateFlowElement(flowSchema);
			flowElement.Message = Message;
			return flowElement;
		}

		#endregion

	}

	#endregion

	#region Class: ProcessSchemaStartSignalEvent

	/// <summary>
	/// Signal start event schema.
	/// </summary>
	[MetaType("{D31900DC-7609-40F4-A772-C4DBC6F2F273}")]
	[DesignModeClass(ResourceManager = "DorraVex.Core", DefNamePrefix = "StartSignal",
			DefCaptionPrefix = ""),
	DesignModeGroup(Name = "Behaviour", Position = 3),
	DesignModeProperty(Name = "Signal", UsageType = DesignModeUsageType.General,
			DefValue = "",
			IsRequired = false, Position = 1, Group = "Behaviour", 
			MetaPropertyName = "DZ1"),
	DesignModeProperty(Name = "Name", IsRequired = true, Position = 2),
	DesignModeProperty(Name = "WaitingRandomSignal", MetaPropertyName = "DZ2", 
			UsageType = DesignModeUsageType.None), 
	DesignModeProperty(Name = "WaitingEntitySignal", MetaPropertyName = "DZ3", 
			UsageType = DesignModeUsageType.None),
	DesignModeProperty(Name = "EntitySignal", MetaPropertyName = "DZ5", 
			UsageType = DesignModeUsageType.None),
	DesignModeProperty(Name = "HasEntityFilters", MetaPropertyName = "DZ8", 
			UsageType = DesignModeUsageType.None),
	DesignModeProperty(Name = "HasEntityColumnChange", MetaPropertyName = "DZ11", 
			UsageType = DesignModeUsageType.None),
	DesignModeProperty(Name = "NewEntityChangedColumns", MetaPropertyName = "DZ12", 
			UsageType = DesignModeUsageType.None),
	DesignModeProperty(Name = "EntityFilters", MetaPropertyName = "DZ13",
			UsageType = DesignModeUsageType.None)]
	public class ProcessSchemaStartSignalEvent : ProcessSchemaStartEvent, IProcessSchemaSignalEvent
	{

		#region Constants: Private

		/// <summary>
		/// Keys for the signal properties. DZ10 is only read, as a dictionary whose keys become
		/// column names. WriteMetaData always stores the column list under DZ12.
		/// EntitySignalMetaPropertyName is internal so other code in the assembly can use the key.
		/// </summary>
		private const string SignalMetaPropertyName = "DZ1";
		private const string WaitingRandomSignalMetaPropertyName = "DZ2";
		private const string WaitingEntitySignalMetaPropertyName = "DZ3";
		internal const string EntitySignalMetaPropertyName = "DZ5";
		private const string HasEntityFiltersMetaPropertyName = "DZ8";
		private const string EntityChangedColumnsMetaPropertyName = "DZ10";
		private const string HasEntityColumnChangeMetaPropertyName = "DZ11";
		private const string NewEntityChangedColumnsMetaPropertyName = "DZ12";
		private const string EntityFiltersMetaPropertyName = "DZ13";

		#endregion

		#region Constructors: Public

		/// <summary>
		/// .Ctor.
		/// </summary>
		public ProcessSchemaStartSignalEvent() : base() {
			// Defaults for a new event: it waits for any signal, has no column-change condition
			// and reacts to inserts.
			WaitingRandomSignal = true;
			HasEntityColumnChange = false;
			EntitySignal = EntityChangeType.Inserted;
			Initialize();
		}

		/// <summary>
		/// .Ctor.
		/// </summary>
		public ProcessSchemaStartSignalEvent(ProcessSchemaStartSignalEvent source) : base(source) {
			Signal = source.Signal;
			WaitingRandomSignal = source.WaitingRandomSignal;
			WaitingEntitySignal = source.WaitingEntitySignal;
			EntitySignal = source.EntitySignal;
			Entity = source.Entity;
			HasEntityColumnChange = source.HasEntityColumnChange;
			HasEntityFilters = source.HasEntityFilters;
			// Goes through the merging setter of LocalizableEntityFilters with a new
			// LocalizableString built from the source's.
			LocalizableEntityFilters = new LocalizableString(source.LocalizableEntityFilters);
			// The source getter returns its explicit value or else its localizable value, and the
			// clone stores that result as an explicit value.
			EntityFilters = source.EntityFilters;
			// Copies the column names into a new list so the clone and the source do not share one
			// collection.
			EntityChangedColumns = new Collection<string>(new List<string>(source.EntityChangedColumns));
			Initialize();
		}

		/// <summary>
		/// .Ctor.
		/// </summary>
		public ProcessSchemaStartSignalEvent(ProcessSchema processSchema) : base(processSchema) {
			WaitingRandomSignal = true;
			HasEntityColumnChange = false;
			EntitySignal = EntityChangeType.Inserted;
			Initialize();
		}

		/// <summary>
		/// .Ctor.
		/// </summary>
		public ProcessSchemaStartSignalEvent(ProcessSchema processSchema, bool isInterrupting) : this(processSchema) {
			// The chained constructor already called Initialize; calling it again only reassigns
			// the same constants.
			IsInterrupting = isInterrupting;
			Initialize();
		}

		#endregion

		#region Properties: Internal

		internal override ProcessStartType StartType {
			get {
				return ProcessStartType.Signal;
			}
		}

		#endregion

		#region Properties: Public

		/// <summary>
		/// The setter acts only on a real change. When parameters already exist, it points the
		/// RecordId parameter's ReferenceSchemaUId at the new schema. This relies on that parameter
		/// being present whenever the collection is non-empty.
		/// </summary>
		[MetaTypeProperty("{077495EE-F29C-4598-940D-87B0A2587079}")]
		public override Guid EntitySchemaUId {
			get {
				return _entitySchemaUId;
			}
			set {
				if (_entitySchemaUId != value) {
					_entitySchemaUId = value;
					if (Parameters.Count > 0) {
						Parameters.GetByName(RecordIdParameterName).SourceValue.ReferenceSchemaUId =
								_entitySchemaUId;
					}
				}
			}
		}

		/// <summary>
		/// Like Message on the message event, Signal reads and writes the inherited Condition.
		/// </summary>
		[MetaTypeProperty("{DD887CF4-077D-4893-AC87-DAEA985BA82F}")]
		public string Signal {
			get {
				return Condition;
			}
			set {
				Condition = value;
			}
		}

		[MetaTypeProperty("{29BB55C3-CD74-4FCC-A080-83B45D6CC02B}")]
		public bool WaitingRandomSignal { get; set; }

		[MetaTypeProperty("{762B6526-D1F7-4387-A611-4A611C25A4F5}")]
		public bool WaitingEntitySignal { get; set; }

		[MetaTypeProperty("{98FB9D93-A518-41C4-B00D-9FF546C61B7D}")]
		public EntityChangeType EntitySignal { get; set; }

		[MetaTypeProperty("{45227D45-BFBD-4E78-8D2D-93EDE51DAFFA}")]
		public string Entity { get; set; }

		[MetaTypeProperty("{F3B5D933-3598-4521-BA56-2CB441C9CFA4}")]
		public bool HasEntityColumnChange { get; set; }

		/// <summary>
		/// The getter creates an empty collection on first use, so callers never get null from it.
		/// Setting null just makes the next read create a new empty collection.
		/// </summary>
		[MetaTypeProperty("{07C0FD50-9801-4BBC-979C-8E8469EEA5DF}")]
		public Collection<string> EntityChangedColumns {
			get {
				return _entityChangedColumns ?? (_entityChangedColumns = new Collection<string>());
			}
			set {
				_entityChangedColumns = value;
			}
		}

		[MetaTypeProperty("{20321707-A020-4D29-8A3A-FE7F1AD05B8E}")]
		public bool HasEntityFilters { get; set; }

		[MetaTypeProperty("{15EA2FB2-D2D9-49E1-932D-601D515D109B}")]
		public bool NewEntityChangedColumns { get; set; }

		/// <summary>
		/// The getter creates the string lazily. The setter merges the new value with the current
		/// one through LocalizableString.Merge instead of replacing the reference.
		/// </summary>
		public LocalizableString LocalizableEntityFilters {
			get {
				return _localizableEntityFilters ?? (_localizableEntityFilters = new LocalizableString());
			}
			set {
				_localizableEntityFilters = LocalizableString.Merge(_localizableEntityFilters, value);
			}
		}

		/// <summary>
		/// An explicit value wins over the localizable one, and the Value of
		/// LocalizableEntityFilters is used only while _entityFilters is null. Setting an empty
		/// string counts as explicit and hides the localizable value.
		/// </summary>
		public string EntityFilters {
			get {
				return _entityFilters ?? LocalizableEntityFilters.Value;
			}
			set {
				_entityFilters = value;
			}
		}

		#endregion

		#region Methods: Private

		private void Initialize() {
			BpmnElementName = "SS";
			ManagerItemUId = ProcessSchemaElementManager.StartSignalEventUId;
		}

		#endregion

		#region Fields: Private

		/// <summary>
		/// Fixed UId for the RecordId parameter, so AddParameterIfNotExists matches the same
		/// parameter every time parameters are initialized.
		/// </summary>
		private readonly Guid _recordIdParameterUId = new Guid("{3FE57C7C-B975-42E9-9F28-DBAB45D84DB8}");

		#endregion

		#region Methods: Protected

		/// <summary>
		/// Adds a Guid RecordId parameter only if it is missing, then sets its caption and marks it
		/// as a result parameter. The EntitySchemaUId setter later points this parameter at the
		/// chosen schema.
		/// </summary>
		protected override void InitializeSchemaParameters(ProcessSchemaParameterCollection parameters) {
			base.InitializeSchemaParameters(parameters);
			var recordIdParameter = AddParameterIfNotExists(parameters, _recordIdParameterUId, RecordIdParameterName,
					DataValueType.GuidDataValueTypeUId);
			recordIdParameter.Caption = GetCaptionRecordIdParameter();
			recordIdParameter.IsResult = true;
		}

		/// <summary>
		/// Applies value to metadata property.
		/// </summary>
		/// <param name="reader">Data reader.</param>
		protected override void ApplyMetaDataValue(DataReader reader) {
			base.ApplyMetaDataValue(reader);
			// Each key sets one property. Keys not listed here, and keys the base already handled,
			// fall through without effect.
			switch (reader.CurrentName) {
				case SignalMetaPropertyName:
					Signal = reader.GetStringValue();
					break;
				case WaitingRandomSignalMetaPropertyName:
					WaitingRandomSignal = reader.GetBoolValue();
					break;
				case WaitingEntitySignalMetaPropertyName:
					WaitingEntitySignal = reader.GetBoolValue();
					break;
				case EntitySignalMetaPropertyName:
					// The stored int is cast straight to the enum with no range check, so an
					// unknown number yields an enum value outside the named members.
					EntitySignal = (EntityChangeType)reader.GetIntValue();
					break;
				case HasEntityFiltersMetaPropertyName:
					HasEntityFilters = reader.GetBoolValue();
					break;
				case HasEntityColumnChangeMetaPropertyName:
					HasEntityColumnChange = reader.GetBoolValue();
					break;
				case EntityChangedColumnsMetaPropertyName:
					// Keys of the stored dictionary are appended to the existing collection, so
					// reading DZ10 twice adds the names twice. For example, a dictionary with keys
					// Name and Owner adds those two names.
					reader.GetSerializableObjectValue<Dictionary<string, string>>().Keys.ForEach(key => {
						EntityChangedColumns.Add(key);
					});
					break;
				case NewEntityChangedColumnsMetaPropertyName:
					// Unlike DZ10, this replaces the whole collection, so if DZ12 is read after
					// DZ10, only the DZ12 list remains.
					EntityChangedColumns = reader.GetSerializableObjectValue<Collection<string>>();
					break;
				case EntityFiltersMetaPropertyName:
					EntityFilters = reader.GetStringValue();
					break;
			}
		}

		#endregion

		#region Methods: Internal

		/// <summary>
		/// Uses the base initialization, then sets the image list and the image name.
		/// </summary>
		internal override void InitializeProperties() {
			base.InitializeProperties();
			ImageList = "DorraVex.Core";
			ImageName = "intermediatecatchsignalevent-img-main.png";
		}

		#endregion

		#region Methods: Internal

		protected internal override void InitializeLocalizableValues(IResourceStorage storage, string resourceManagerName, string resourceGroupName) {
			base.InitializeLocalizableValues(storage, resourceManagerName, resourceGroupName);
			// The resource key is the group name plus a fixed suffix; for a group "G" the key is
			// "G.EntityFilters.Value".
			string resourceKey = resourceGroupName + ".EntityFilters.Value";
			LocalizableEntityFilters.SetResourceInfo(storage, resourceManagerName, resourceKey, false);
		}

		protected internal override void GetLocalizableValues(ICollection<LocalizableValue> values, bool includeInherited) {
			base.GetLocalizableValues(values, includeInherited);
			// Adds the filter string to the collection so it is handled together with the other
			// localizable values.
			values.Add(LocalizableEntityFilters);
		}

		protected internal override void LoadLocalizableValues() {
			base.LoadLocalizableValues();
			LocalizableEntityFilters.LoadCultureValues();
			// FindByName may return null, for example before the parameters are initialized, so
			// the caption is refreshed only when the parameter exists.
			ProcessSchemaParameter recordIdParameter = Parameters.FindByName(RecordIdParameterName);
			if (recordIdParameter != null) {
				recordIdParameter.Caption = GetCaptionRecordIdParameter();
			}
		}

		#endregion

		#region Methods: Public

		/// <summary>
		/// For implementation of the IMetaItem interface. Writes metadata to the data record.
		/// writer is a data stream.
		/// </summary>
		public override void WriteMetaData(DataWriter writer) {
			base.WriteMetaData(writer);
			// The keys and the bool defaults here match the ones ApplyMetaDataValue reads.
			// EntitySignal is passed with EntityChangeType.None as its default.
			writer.WriteValue(SignalMetaPropertyName, Signal, String.Empty);
			writer.WriteValue(WaitingRandomSignalMetaPropertyName, WaitingRandomSignal, true);
			writer.WriteValue(WaitingEntitySignalMetaPropertyName, WaitingEntitySignal, false);
			writer.WriteValue(EntitySignalMetaPropertyName, EntitySignal,
					EntityChangeType.None);
			writer.WriteValue(HasEntityFiltersMetaPropertyName, HasEntityFilters, false);
			writer.WriteValue(HasEntityColumnChangeMetaPropertyName, HasEntityColumnChange, false);
			// Column names are always written under DZ12 as a serialized collection, never under
			// DZ10.
			writer.WriteSerializableObjectValue(NewEntityChangedColumnsMetaPropertyName, EntityChangedColumns);
			// Writes through the EntityFilters getter, so when no explicit value was set, the
			// localizable value is saved.
			writer.WriteValue(EntityFiltersMetaPropertyName, EntityFilters, String.Empty);
		}

		public override void WriteUIData(DataWriter writer) {
			base.WriteUIData(writer);
			// The same border rule as the message event: dashed only when non-interrupting and not
			// directly in the process schema.
			if (!IsInterrupting && !(Container is ProcessSchema)) {
				writer.WriteValue("ShapeBorderStrokeType", ProcessSchemaEditShapeBorderStrokeType.Dashed.ToString(), 
						ProcessSchemaEditShapeBorderStrokeType.Solid.ToString());
			}
		}

		#endregion

		#region Methods: Public

		/// <summary>
		/// The copy constructor gives the clone its own column list.
		/// </summary>
		public override object Clone() {
			return new ProcessSchemaStartSignalEvent(this);
		}

		#endregion

		#region Fields: Private

		private Guid _entitySchemaUId;
		private Collection<string> _entityChangedColumns;
		private LocalizableString _localizableEntityFilters;
		private string _entityFilters;

		#endregion

	}

	#endregion

	#region Class: ProcessSchemaStartTimerEvent

	/// <summary>
	/// Time event schema.
	/// </summary>
	[MetaType("{C735ED92-E545-4699-B3C6-F8F57DD8C529}")]
	[DesignModeClass(DefNamePrefix = "StartTimerEvent", DefCaptionPrefix = ""),
	DesignModeProperty(Name = "CronExpression", UsageType = DesignModeUsageType.None, 
							MetaPropertyName="PS1"),
	DesignModeProperty(Name = "MisfireInstruction", UsageType = DesignModeUsageType.None,
							MetaPropertyName="PS2"),
	DesignModeProperty(Name = "ExpressionType", UsageType = DesignModeUsageType.None,
							MetaPropertyName="PS3"),
	 DesignModeProperty(Name = "StartDateTime", UsageType = DesignModeUsageType.None,
							MetaPropertyName="PS4"),
	 DesignModeProperty(Name = "EndDateTime", UsageType = DesignModeUsageType.None,
							MetaPropertyName="PS5"),
	DesignModeProperty(Name = "TimeZoneOffset", UsageType = DesignModeUsageType.None,
							MetaPropertyName="PS6")]
	public class ProcessSchemaStartTimerEvent : ProcessSchemaStartEvent
	{

		#region Constants: Private

		/// <summary>
		/// Keys for the timer properties, shared by WriteMetaData and ApplyMetaDataValue.
		/// </summary>
		private const string CronExpressionPropertyName = "PS1";
		private const string MisfireInstructionPropertyName = "PS2";
		private const string ExpressionTypePropertyName = "PS3";
		private const string StartDateTimeName = "PS4";
		private const string EndDateTimeName = "PS5";
		private const string TimeZoneOffsetName = "PS6";

		#endregion

		#region Constructors: Public

		/// <summary>
		/// .Ctor.
		/// </summary>
		public ProcessSchemaStartTimerEvent() : base() {
			Initialize();
		}

		/// <summary>
		/// .Ctor.
		/// </summary>
		public ProcessSchemaStartTimerEvent(ProcessSchemaStartTimerEvent source) : base(source) {
			// Initialize only sets the element name, so running it before the copies does not
			// affect them.
			Initialize();
			CronExpression = source.CronExpression;
			MisfireInstruction = source.MisfireInstruction;
			ExpressionType = source.ExpressionType;
			StartDateTime = source.StartDateTime;
			EndDateTime = source.EndDateTime;
			TimeZoneOffset = source.TimeZoneOffset;
		}

		/// <summary>
		/// .Ctor.
		/// </summary>
		public ProcessSchemaStartTimerEvent(ProcessSchema processSchema) : base(processSchema) {
			Initialize();
		}

		/// <summary>
		/// .Ctor.
		/// </summary>
		public ProcessSchemaStartTimerEvent(ProcessSchema processSchema, bool isInterrupting,
				string cronExpression, TimerMisfireInstructionType misfireInstruction,
				StartTimerEventExpresionType expressionType, string startDateTime, string endDateTime) : base(processSchema) {
			// This constructor leaves TimeZoneOffset unset; the constructor that takes
			// ProcessSchemaStartTimerEventParameters is the one that also sets it.
			IsInterrupting = isInterrupting;
			CronExpression = cronExpression;
			MisfireInstruction = misfireInstruction;
			ExpressionType = expressionType;
			StartDateTime = startDateTime;
			EndDateTime = endDateTime;
			Initialize();
		}

		public ProcessSchemaStartTimerEvent(ProcessSchema processSchema, ProcessSchemaStartTimerEventParameters parameters)
				: base(processSchema) {
			// Copies every field of the parameter object, including TimeZoneOffset.
			IsInterrupting = parameters.IsInterrupting;
			CronExpression = parameters.CronExpression;
			MisfireInstruction = parameters.MisfireInstruction;
			ExpressionType = parameters.ExpressionType;
			StartDateTime = parameters.StartDateTime;
			EndDateTime = parameters.EndDateTime;
			TimeZoneOffset = parameters.TimeZoneOffset;
			Initialize();
		}

		#endregion

		#region Properties: Internal

		internal override ProcessStartType StartType {
			get {
				return ProcessStartType.Timer;
			}
		}

		#endregion

		#region Properties: Public

		[MetaTypeProperty("{7088E524-D880-4801-BA8D-39D09032CD31}")]
		public string CronExpression { get; set; }

		[MetaTypeProperty("{9039098D-65FB-45B3-AA10-6A68F80FEC08}")]
		public TimerMisfireInstructionType MisfireInstruction { get; set; }

		[MetaTypeProperty("{1A677315-4897-469E-A414-B62700D2067A}")]
		public StartTimerEventExpresionType ExpressionType { get; set; }

		/// <summary>
		/// The start and end dates are stored as text produced by GetStringValue; use
		/// GetStartDateTime and GetEndDateTime to read them as DateTime.
		/// </summary>
		[MetaTypeProperty("{DB3B684A-025A-4FF8-AF9E-68148D086BCC}")]
		public string StartDateTime { get; set; }

		[MetaTypeProperty("{0DE499F8-83CE-4ED3-B344-18C41C920891}")]
		public string EndDateTime { get; set; }

		[MetaTypeProperty("{11D816A8-3FA7-4FA2-97A5-ED4617F2755A}")]
		public string TimeZoneOffset { get; set; }

		/// <summary>
		/// A null or empty StartDateTime gives default(DateTime) rather than an error.
		/// </summary>
		public DateTime GetStartDateTime => Parse(StartDateTime);

		public DateTime GetEndDateTime => Parse(EndDateTime);

		#endregion

		#region Methods: Private

		private void Initialize() {
			BpmnElementName = "STE";
		}

		private string GetStringValue(DateTime dateTime) {
			// default(DateTime) becomes an empty string. Any other value is serialized by
			// JsonConvert.ToString as a quoted JSON date, and Trim removes those quotes.
			return dateTime != default(DateTime) ? JsonConvert.ToString(dateTime).Trim('\"') : string.Empty;
		}

		private DateTime Parse(string value) {
			// The inverse of GetStringValue: it wraps the text in quotes again and deserializes it
			// as a JSON string. Null or empty gives default(DateTime), and text that is not a
			// valid JSON date makes the deserializer fail.
			return value.IsNullOrEmpty() ? default(DateTime) : Json.Deserialize<DateTime>($"\"{value}\"");
		}

		#endregion

		#region Methods: Protected

		/// <summary>
		/// Applies value to metadata property.
		/// </summary>
		/// <param name="reader">Data reader.</param>
		protected override void ApplyMetaDataValue(DataReader reader) {
			base.ApplyMetaDataValue(reader);
			switch (reader.CurrentName) {
				case CronExpressionPropertyName:
					CronExpression = reader.GetStringValue();
					break;
				case MisfireInstructionPropertyName:
					// The int passes through a byte before the enum cast, so only the low eight
					// bits survive; for example 257 becomes 1.
					MisfireInstruction = (TimerMisfireInstructionType)(byte)reader.GetIntValue();
					break;
				case ExpressionTypePropertyName:
					ExpressionType = (StartTimerEventExpresionType)reader.GetIntValue();
					break;
				case StartDateTimeName:
					// Dates are read as DateTime and kept as strings, so an unset stored date ends
					// up as an empty string.
					var startDate = reader.GetDateTimeValue();
					StartDateTime = GetStringValue(startDate);
					break;
				case EndDateTimeName:
					var endDate = reader.GetDateTimeValue();
					EndDateTime = GetStringValue(endDate);
					break;
				case TimeZoneOffsetName:
					TimeZoneOffset = reader.GetStringValue();
					break;
			}
		}

		#endregion

		#region Methods: Public
		
		/// <summary>
		/// For implementation of the IMetaItem interface. Writes data to the metadata recording stream.
		/// writer – data stream.
		/// </summary>
		public override void WriteMetaData(DataWriter writer) {
			// The two constants are only the default arguments for the two enum writes below. Both
			// enums are written as ints, matching the int reads in ApplyMetaDataValue.
			const int unlimitedRepeatCountValue = -1;
			const int skipFirstTriggerValue = 0;
			base.WriteMetaData(writer);
			writer.WriteValue(CronExpressionPropertyName, CronExpression, String.Empty);
			writer.WriteValue(MisfireInstructionPropertyName, (int)MisfireInstruction, skipFirstTriggerValue);
			writer.WriteValue(ExpressionTypePropertyName, (int)ExpressionType, unlimitedRepeatCountValue);
			writer.WriteValue(StartDateTimeName, StartDateTime, string.Empty);
			writer.WriteValue(EndDateTimeName, EndDateTime, string.Empty);
			// TimeZoneOffset is written without a default argument, unlike the other timer keys.
			writer.WriteValue(TimeZoneOffsetName, TimeZoneOffset);
		}

		/// <summary>
		/// Clones current instance.
		/// </summary>
		/// <returns>Cloned instance.</returns>
		public override object Clone() {
			return new ProcessSchemaStartTimerEvent(this);
		}

		#endregion

	}

	#endregion

	#region Class: ProcessSchemaStartTimerEventParameters

	/// <summary>
	/// Carries all timer settings, IsInterrupting included, into the ProcessSchemaStartTimerEvent
	/// constructor that takes this type, which copies each property.
	/// </summary>
	public class ProcessSchemaStartTimerEventParameters
	{

		#region Properties: Public

		public string CronExpression { get; set; }

		public TimerMisfireInstructionType MisfireInstruction { get; set; }

		public StartTimerEventExpresionType ExpressionType { get; set; }

		public string StartDateTime { get; set; }

		public string EndDateTime { get; set; }

		public string TimeZoneOffset { get; set; }

		public bool IsInterrupting { get; set; }

		#endregion

	}

	#endregion

}
