/*
 * Defines the campaign schema: a process schema whose flow is a collection of campaign elements,
 * plus seven built-in events and elements that are created lazily with fixed identifiers.
 * ApplyMetaDataValue reads and WriteMetaData writes the settings and the flow under shared
 * property-name constants. Clone deep-copies each flow element, while Copy keeps the source as
 * InitialSchema and copies the collection against the new schema. Validation messages collect in
 * ValidationResults, which IsValid, HasWarnings and the message properties all read. CreateProcess
 * turns the schema into a CampaignComponentSet, and two small internal classes supply the
 * dependency factory and element lookup the base schema asks for.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using DorraVex.Common;
using DorraVex.Core;
using DorraVex.Core.Campaign;
using DorraVex.Core.Campaign.Elements;
using DorraVex.Core.Campaign.FlowGenerator;
using DorraVex.Core.Campaign.Interfaces;
using DorraVex.Core.Configuration;
using DorraVex.Core.DB;
using DorraVex.Core.Entities.Events;
using DorraVex.Core.Process;
using DorraVex.Core.Process.Configuration;

namespace DorraVex.Core.Campaign {

/// <summary>
/// Each attribute pairs a design-mode property with the metadata property it is stored under;
/// IsLogging is stored under its own metadata name with a design default of false.
/// </summary>
[DesignModeProperty(Name = "FlowElements", UsageType = DesignModeUsageType.None,
	MetaPropertyName = "FlowElements")]
[DesignModeProperty(Name = "EntityId", MetaPropertyName = "EntityId", UsageType = DesignModeUsageType.NotVisible)]
[DesignModeProperty(Name = "DefaultCampaignFirePeriod", MetaPropertyName = "DefaultCampaignFirePeriod",
	UsageType = DesignModeUsageType.NotVisible)]
[DesignModeProperty(Name = "IsExpanded", UsageType = DesignModeUsageType.None, MetaPropertyName = "IsExpanded")]
[DesignModeProperty(Name = "IsLogging", UsageType = DesignModeUsageType.General, MetaPropertyName = "IJ3",
	DefValue = false)]
[DesignModeProperty(Name = "CriticalExecutionLateness", MetaPropertyName = "CriticalExecutionLateness",
	UsageType = DesignModeUsageType.NotVisible)]
[DesignModeProperty(Name = "HasCriticalExecutionLateness", UsageType = DesignModeUsageType.None,
	MetaPropertyName = "HasCriticalExecutionLateness")]
[DesignModeProperty(Name = "TimeZoneCode", UsageType = DesignModeUsageType.None, MetaPropertyName = "TimeZoneCode")]
public class CampaignSchema : BaseProcessSchema, ISchemaManagerSchema<CampaignSchema>, IFlowElementsContainer {
    #region Fields: Private

    /// <summary>
    /// Fixed identifiers for the built-in events and elements; these are initialised per instance,
    /// so the built-ins of every CampaignSchema share the same UIds.
    /// </summary>
    private readonly Guid _startEventUId = new Guid("{696DC0AC-F6A0-450B-A010-2F125F8D8DBF}");
    private readonly Guid _terminateEventUId = new Guid("{9D19804A-E9B7-4D32-B209-80A50EB53E79}");
    private readonly Guid _startElementUId = new Guid("{A170DA48-B7BA-42D3-9FE5-39C9C90F6F46}");
    private readonly Guid _syncElementUId = new Guid("{CA8AF03A-7BAB-435A-9F23-25D15F0A0731}");
    private readonly Guid _terminateElementUId = new Guid("{EF9688B3-37A8-4328-84E6-C500D5399A5E}");
    private readonly Guid _fragmentStartElementUId = new Guid("{A85868AB-A35E-4199-99F2-4ECAEA9CAFB7}");
    private readonly Guid _fragmentTerminateElementUId = new Guid("{9C1A254E-36C6-47E6-BF1F-FEC0D4316713}");
    /// <summary>
    /// Keys used both by ApplyMetaDataValue and WriteMetaData, so reading and writing must agree on
    /// them.
    /// </summary>
    private const string FlowElementsPropertyName = "FlowElements";
    private const string EntityIdPropertyName = "EntityId";
    private const string IsExpandedPropertyName = "IsExpanded";
    private const string StartEventName = "CampaignSchemaStartEvent";
    private const string TerminateEventName = "CampaignSchemaTerminateEvent";
    private const string StartElementName = "CampaignStartElement";
    private const string TerminateElementName = "CampaignTerminateElement";
    private const string SyncElementName = "CampaignSyncElement";
    private const string FragmentStartElementName = "FragmentStartElement";
    private const string FragmentTerminateElementName = "FragmentTerminateElement";
    private const string DefaultCampaignFirePeriodPropertyName = "DefaultCampaignFirePeriod";
    private const string CriticalExecutionLatenessPropertyName = "CriticalExecutionLateness";
    private const string HasCriticalExecutionLatenessPropertyName = "HasCriticalExecutionLateness";
    private const string TimeZoneCodePropertyName = "TimeZoneCode";
    /// <summary>
    /// Joins two messages with a newline; GetValidationString applies it pairwise to chain any
    /// number of messages.
    /// </summary>
    private const string ValidationStringFormat = "{0}\n{1}";
    /// <summary>
    /// Fallback returned by DefaultCampaignFirePeriod whenever the stored period is zero or
    /// negative, and the default passed to the writer for both the period and the lateness.
    /// </summary>
    private const int DefaultCampaignFirePeriodValue = 60;
    /// <summary>
    /// Created on first use of DependencyFactory and reused afterwards.
    /// </summary>
    private IProcessSchemaDependencyFactory _dependencyFactory;
    /// <summary>
    /// Caches for the built-in elements; each is filled on first access to its property and then
    /// kept for the life of the schema.
    /// </summary>
    private ProcessSchemaTerminateEvent _terminateEventSchema;
    private ProcessSchemaStartEvent _startEventSchema;
    private CampaignStartElement _startElementSchema;
    private CampaignTerminateElement _terminateElementSchema;
    private CampaignSyncElement _syncElementSchema;
    private FragmentStartElement _fragmentStartElementSchema;
    private FragmentTerminateElement _fragmentTerminateElementSchema;
    /// <summary>
    /// Backing store for FlowElements, filled lazily by its getter or assigned directly by the
    /// non-clone copy constructor.
    /// </summary>
    private FlowElementCollection _flowElements;
    /// <summary>
    /// Raw stored period; a value of zero or below means unset and is never returned as is.
    /// </summary>
    private int _defaultCampaignFirePeriod;
    /// <summary>
    /// Raw stored lateness, read only through CriticalExecutionLateness, which applies the
    /// fallbacks.
    /// </summary>
    private int _criticalExecutionLateness;
    /// <summary>
    /// Must be assigned before ExecutionConfig is read, because the getter throws while this is
    /// null.
    /// </summary>
    private CampaignExecutionConfig _executionConfig;

    #endregion

    #region Constructors: Private

    /// <summary>
    /// Copies the settings from source but starts with an empty CampaignConfiguration and
    /// ValidationResults, so neither configuration nor validation results carry over. With isClone
    /// true each flow element is cloned and reparented; with false the source becomes InitialSchema
    /// and its collection is copied against this schema.
    /// </summary>
    private CampaignSchema(CampaignSchema source, bool isClone = true) : base(source) {
        CampaignConfiguration = new Dictionary<string, object>();
        ValidationResults = new List<CampaignValidationInfo>();
        // Copies the effective value, not the raw field: a source period of 0 reads as 60 and is
        // stored as 60 here.
        DefaultCampaignFirePeriod = source.DefaultCampaignFirePeriod;
        // Also copies the effective value: for a source with HasCriticalExecutionLateness false
        // and a stored 30, the getter yields the period (60), and the copy stores 60.
        CriticalExecutionLateness = source.CriticalExecutionLateness;
        HasCriticalExecutionLateness = source.HasCriticalExecutionLateness;
        EntityId = source.EntityId;
        IsExpanded = source.IsExpanded;
        TimeZoneCode = source.TimeZoneCode;
        if (isClone) {
            foreach (CampaignSchemaElement schemaElement in source.FlowElements) {
                var clonedSchemaElement = (CampaignSchemaElement)schemaElement.Clone();
                // Reparenting makes the clone belong to this schema rather than to source.
                clonedSchemaElement.ParentMetaSchema = this;
                // The first access to FlowElements creates a fresh collection owned by this
                // schema.
                FlowElements.Add(clonedSchemaElement);
            }
        } else {
            InitialSchema = source;
            // Assigned to the field directly, so the lazy getter never creates an empty collection
            // here.
            _flowElements = source.FlowElements.Copy(this);
        }
    }

    #endregion

    #region Constructors: Public

    /// <summary>
    /// Only the collections are set up here; all other settings keep their defaults until metadata
    /// is applied or properties are set.
    /// </summary>
    public CampaignSchema(ISchemaManager schemaManager) : base(schemaManager) {
        CampaignConfiguration = new Dictionary<string, object>();
        ValidationResults = new List<CampaignValidationInfo>();
    }

    #endregion

    #region Properties: Internal

    /// <summary>
    /// Read once per instance from the global setting when the schema is constructed.
    /// </summary>
    private protected override bool NeedSaveFlowSchema {
        get;
    } = GlobalAppSettings.FeatureNeedSaveCampaignFlowSchemaData;

    /// <summary>
    /// A new lookup wrapper is returned on every access and keeps no state of its own.
    /// </summary>
    internal override IBaseProcessSchemaElements BaseElements {
        get => new CampaignSchemaBaseElements(this);
    }

    /// <summary>
    /// Built on first access and cached in _dependencyFactory.
    /// </summary>
    internal override IProcessSchemaDependencyFactory DependencyFactory {
        get => _dependencyFactory ??= new CampaignSchemaDependencyFactory(this);
    }

    internal override bool UseBackgroundMode {
        get => true;
    }

    /// <summary>
    /// Each built-in property creates its element on first access and returns the same instance
    /// afterwards.
    /// </summary>
    internal ProcessSchemaTerminateEvent TerminateEventSchema {
        get {
            return _terminateEventSchema ??= GetProcessSchemaTerminateEvent();
        }
    }

    internal ProcessSchemaStartEvent StartEventSchema {
        get {
            return _startEventSchema ??= GetProcessSchemaStartEvent();
        }
    }

    internal CampaignStartElement StartElementSchema {
        get {
            return _startElementSchema ??= GetCampaignSchemaStartElement();
        }
    }

    internal CampaignTerminateElement TerminateElementSchema {
        get {
            return _terminateElementSchema ??= GetCampaignSchemaTerminateElement();
        }
    }

    internal CampaignSyncElement SyncElementSchema {
        get {
            return _syncElementSchema ??= GetCampaignSchemaSyncElement();
        }
    }

    internal FragmentStartElement FragmentStartElementSchema {
        get {
            return _fragmentStartElementSchema ??= GetFragmentStartElement();
        }
    }

    internal FragmentTerminateElement FragmentTerminateElementSchema {
        get {
            return _fragmentTerminateElementSchema ??= GetFragmentTerminateElement();
        }
    }

    #endregion

    #region Properties: Public

    /// <summary>
    /// Always false, whatever value the IsLogging design attribute carries.
    /// </summary>
    public override bool IsLogging => false;

    /// <summary>
    /// Setting true is accepted and ignored; setting false throws NotSupportedException.
    /// </summary>
    public override bool IsInterpretable {
        get => true;
        set {
            if (!value) {
                throw new NotSupportedException();
            }
        }
    }

    public override bool UseSystemSecurityContext => false;

    /// <summary>
    /// Valid only when the base schema is valid and no Error-level result exists. For example, base
    /// valid with one Warning and no Error gives true. The setter writes only the base flag, so
    /// setting true does not clear recorded errors.
    /// </summary>
    public bool IsValid {
        get {
            if (!base.IsValid) {
                return false;
            }
            return ValidationResults.Where(x => x.Level == CampaignValidationInfoLevel.Error)
				.IsNullOrEmpty();
        }
        set => base.IsValid = value;
    }

    /// <summary>
    /// True when at least one Warning-level result exists; errors do not count here.
    /// </summary>
    public bool HasWarnings {
        get => ValidationResults.Any(x => x.Level == CampaignValidationInfoLevel.Warning);
    }

    public Dictionary<string, object> CampaignConfiguration {
        get;
        set;
    }

    /// <summary>
    /// Always the schema manager's DefSchema; the setter throws for any value that compares unequal
    /// to it. Both accessors cast SchemaManager to SchemaManager&lt;CampaignSchema&gt;, so another
    /// manager type makes them throw InvalidCastException.
    /// </summary>
    public CampaignSchema ParentSchema {
        get => ((SchemaManager<CampaignSchema>)SchemaManager).DefSchema;
        set {
            if (value != ((SchemaManager<CampaignSchema>)SchemaManager).DefSchema) {
                throw new InvalidOperationException();
            }
        }
    }

    /// <summary>
    /// Created on first access and parented to this schema.
    /// </summary>
    public virtual FlowElementCollection FlowElements {
        get => _flowElements ??= new FlowElementCollection(this) {
			ParentMetaSchema = this
		};
    }

    public bool IsExpanded {
        get;
        set;
    }

    public Guid EntityId {
        get;
        set;
    }

    /// <summary>
    /// Stored 15 returns 15, while stored 0 or -5 returns 60.
    /// </summary>
    public int DefaultCampaignFirePeriod {
        get {
            if (_defaultCampaignFirePeriod > 0) {
                return _defaultCampaignFirePeriod;
            }
            return DefaultCampaignFirePeriodValue;
        }
        set {
            _defaultCampaignFirePeriod = value;
        }
    }

    public bool HasCriticalExecutionLateness {
        get;
        set;
    }

    public string TimeZoneCode {
        get;
        set;
    }

    /// <summary>
    /// A null or empty code gives UTC, and any exception from the time-zone lookup also falls back
    /// to UTC.
    /// </summary>
    public TimeZoneInfo TimeZoneOffset {
        get {
            try {
                return string.IsNullOrEmpty(TimeZoneCode) ? TimeZoneInfo.Utc : TimeZoneUtilities.GetTimeZoneInfo(TimeZoneCode);
            }
            catch {
                return TimeZoneInfo.Utc;
            }
        }
    }

	/// <summary>
	/// Falls back to DefaultCampaignFirePeriod when the flag is off or the stored value is zero or
	/// below. Flag on with 90 returns 90; flag on with 0, or flag off with 90, returns the period,
	/// 60 if unset.
	/// </summary>
	public int CriticalExecutionLateness {
        get => !HasCriticalExecutionLateness || _criticalExecutionLateness <= 0 ? DefaultCampaignFirePeriod : _criticalExecutionLateness;
        set => _criticalExecutionLateness = value;
    }

	public Guid StatusId {
        get;
        set;
    }

	public bool IsInProgress {
        get;
        set;
    }

	/// <summary>
	/// Set by the non-clone copy constructor to the schema it copied from.
	/// </summary>
	public CampaignSchema InitialSchema {
        get;
        set;
    }

	/// <summary>
	/// Get-only and created in both constructors, so it is never null; entries are added through
	/// AddValidationInfo.
	/// </summary>
	public List<CampaignValidationInfo> ValidationResults {
        get;
    }

	/// <summary>
	/// Empty string when there are no errors; otherwise every error message joined by newlines.
	/// </summary>
	public string ErrorValidationMessage {
        get {
            return GetValidationString(CampaignValidationInfoLevel.Error, ValidationStringFormat);
        }
    }

	public string WarningValidationMessage {
        get {
            return GetValidationString(CampaignValidationInfoLevel.Warning, ValidationStringFormat);
        }
    }

	/// <summary>
	/// Reading before assignment throws NullReferenceException with a localized message that
	/// includes the schema UId.
	/// </summary>
	public CampaignExecutionConfig ExecutionConfig {
        get => _executionConfig ?? throw new NullReferenceException(string.Format((string)new LocalizableString(
			"DorraVex.Core", "CampaignSchema.Exception.ExecutionConfigIsNull"), UId));
        set => _executionConfig = value;
    }

    #endregion

    #region Methods: Private

    /// <summary>
    /// Depth-first search that tests each element before descending into it if it is itself a
    /// container. It returns the first match in collection order, or null when nothing matches at
    /// any depth.
    /// </summary>
    private CampaignSchemaElement FindBaseElementFromContainerByUId(Guid uid, IFlowElementsContainer container) {
        foreach (CampaignSchemaElement schemaElement in container.FlowElements) {
            if (schemaElement.UId.Equals(uid)) {
                return schemaElement;
            }
            var elementsContainer = schemaElement as IFlowElementsContainer;
            if (elementsContainer != null) {
                CampaignSchemaElement baseElementFromContainer = FindBaseElementFromContainerByUId(uid, elementsContainer);
                if (baseElementFromContainer != null) {
                    return baseElementFromContainer;
                }
            }
        }
        return null;
    }

    /// <summary>
    /// Each factory below builds a new element with its fixed UId and name, parented to this
    /// schema. They are called only from the caching getters, so each schema gets one instance of
    /// each built-in.
    /// </summary>
    private ProcessSchemaStartEvent GetProcessSchemaStartEvent() {
        var startEvent = new ProcessSchemaStartEvent {
            UId = _startEventUId,
            Name = StartEventName,
            ParentMetaSchema = this
        };
        return startEvent;
    }

    private ProcessSchemaTerminateEvent GetProcessSchemaTerminateEvent() {
        var endEvent = new ProcessSchemaTerminateEvent {
            UId = _terminateEventUId,
            Name = TerminateEventName,
            ParentMetaSchema = this
        };
        return endEvent;
    }

    /// <summary>
    /// Campaign and fragment elements also get ParentSchema, which the two process events do not
    /// set.
    /// </summary>
    private CampaignStartElement GetCampaignSchemaStartElement() {
        var campaignStartEvent = new CampaignStartElement {
            UId = _startElementUId,
            Name = StartElementName,
            ParentMetaSchema = this,
            ParentSchema = this
        };
        return campaignStartEvent;
    }

    private FragmentStartElement GetFragmentStartElement() {
        var fragmentStartEvent = new FragmentStartElement {
            UId = _fragmentStartElementUId,
            Name = FragmentStartElementName,
            ParentMetaSchema = this,
            ParentSchema = this
        };
        return fragmentStartEvent;
    }

    private CampaignSyncElement GetCampaignSchemaSyncElement() {
        var campaignStartEvent = new CampaignSyncElement {
            UId = _syncElementUId,
            Name = SyncElementName,
            ParentMetaSchema = this,
            ParentSchema = this
        };
        return campaignStartEvent;
    }

    private CampaignTerminateElement GetCampaignSchemaTerminateElement() {
        var campaignTerminateEvent = new CampaignTerminateElement {
            UId = _terminateElementUId,
            Name = TerminateElementName,
            ParentMetaSchema = this,
            ParentSchema = this
        };
        return campaignTerminateEvent;
    }

    private FragmentTerminateElement GetFragmentTerminateElement() {
        var fragmentTerminateEvent = new FragmentTerminateElement {
            UId = _fragmentTerminateElementUId,
            Name = FragmentTerminateElementName,
            ParentMetaSchema = this,
            ParentSchema = this
        };
        return fragmentTerminateEvent;
    }

    /// <summary>
    /// The Any check keeps Aggregate, which has no seed, from running on an empty sequence. With
    /// messages A, B and C the result is "A\nB\nC".
    /// </summary>
    private string GetValidationString(CampaignValidationInfoLevel level, string format) {
        if (!ValidationResults.Any(x => x.Level == level)) {
            return string.Empty;
        }
        string validationMessage = ValidationResults
            .Where(x => x.Level == level)
            .Select(x => x.ToString())
            .Aggregate((x, y) => string.Format(format, x, y));
        return validationMessage;
    }

    #endregion

    #region Methods: Protected

    /// <summary>
    /// Skipped when the schema came from metadata, so loaded identity values are not overwritten;
    /// otherwise the fixed UId, name and caption are set.
    /// </summary>
    protected override void InitializeProperties() {
        if (IsDeserializedFromMetaData) {
            return;
        }
        UId = new Guid("371C5D61-06ED-4BDA-A905-C00EA6D19551");
        Name = "CampaignSchema";
        Caption = new LocalizableString("DorraVex.Core", "ProcessSchema.Caption");
    }

    /// <summary>
    /// The base reads its own properties first; then names matched here fill campaign settings, and
    /// any other names are left alone. ReadInto and ReadOut bracket the nested flow-element
    /// collection so the reader returns to the schema level afterwards.
    /// </summary>
    protected override void ApplyMetaDataValue(DataReader reader) {
        base.ApplyMetaDataValue(reader);
        switch (reader.CurrentName) {
            case FlowElementsPropertyName: {
                reader.ReadInto();
                FlowElements.ReadMetaData(reader);
                reader.ReadOut();
                break;
            }
            case EntityIdPropertyName: {
                EntityId = reader.GetGuidValue();
                break;
            }
            case DefaultCampaignFirePeriodPropertyName: {
                DefaultCampaignFirePeriod = reader.GetIntValue();
                break;
            }
            case CriticalExecutionLatenessPropertyName: {
                // Written to the field, so the stored value keeps zero or negative input and the
                // fallbacks apply only on read.
                _criticalExecutionLateness = reader.GetIntValue();
                break;
            }
            case HasCriticalExecutionLatenessPropertyName: {
                HasCriticalExecutionLateness = reader.GetBoolValue();
                break;
            }
            case IsExpandedPropertyName: {
                IsExpanded = reader.GetBoolValue();
                break;
            }
            case TimeZoneCodePropertyName: {
                TimeZoneCode = reader.GetStringValue();
                break;
            }
        }
    }

    /// <summary>
    /// Only top-level flow elements whose type flags include StartSignal and that implement
    /// IProcessSchemaSignalEvent are returned.
    /// </summary>
    internal override IEnumerable<IProcessSchemaSignalEvent> GetStartSignalsMetaInfo() {
        return FlowElements
            .Where(element => element.ElementType.HasFlag(CampaignSchemaElementType.StartSignal))
            .OfType<IProcessSchemaSignalEvent>();
    }

    /// <summary>
    /// Starts from the base list and adds the schema caption when the schema is invalid, then adds
    /// the caption of every invalid top-level flow element. The name is used wherever a caption is
    /// null or has no value; nested elements are not visited.
    /// </summary>
    internal override List<string> GetInvalidElementNames(string ownerSchemaName = null,
        List<Guid> validatedSchemaUIds = null) {
        var result = base.GetInvalidElementNames(ownerSchemaName, validatedSchemaUIds);
        if (!IsValid) {
            string caption = Caption != null && Caption.HasValue ? Caption.Value : Name;
            result.Add(caption);
        }
        if (FlowElements.IsNullOrEmpty()) {
            return result;
        }
        IEnumerable<string> invalidElements = FlowElements
             .Where(x => !x.IsValid)
             .Select(x => x.Caption != null && x.Caption.HasValue ? x.Caption.Value : x.Name);
        result.AddRange(invalidElements);
        return result;
    }

    internal override bool GetIsEnabled() => true;

    /// <summary>
    /// Yields lazily in a fixed order: base elements, then flow elements with their extensions,
    /// then the seven built-ins. Enumerating this creates any built-in not yet cached.
    /// </summary>
    internal override IEnumerable<BaseProcessSchemaElement> GetBaseSchemaElements() {
        IEnumerable<BaseProcessSchemaElement> processSchemaElement = base.GetBaseSchemaElements();
        foreach (BaseProcessSchemaElement baseProcessSchemaElement in processSchemaElement) {
            yield return baseProcessSchemaElement;
        }
        foreach (CampaignSchemaElement schemaElement in GetExtendedSchemaElements()) {
            yield return schemaElement;
        }
        yield return StartEventSchema;
        yield return StartElementSchema;
        yield return TerminateElementSchema;
        yield return SyncElementSchema;
        yield return FragmentStartElementSchema;
        yield return FragmentTerminateElementSchema;
        yield return TerminateEventSchema;
    }

    /// <summary>
    /// Each flow element is followed directly by its extensions; CreateElementExtensions is called
    /// again on every enumeration.
    /// </summary>
    internal IEnumerable<BaseProcessSchemaElement> GetExtendedSchemaElements() {
        foreach (CampaignSchemaElement element in FlowElements) {
            yield return element;
            if (element is IExtendableElement extendable) {
                IEnumerable<CampaignSchemaElement> extensions = extendable.CreateElementExtensions();
                foreach (CampaignSchemaElement extension in extensions) {
                    yield return extension;
                }
            }
        }
    }

    #endregion

    #region Methods: Public

    /// <summary>
    /// Writes the effective values, so an unset period is written as 60, and the lateness as
    /// resolved by its getter. A null TimeZoneCode is written as the UTC id; the third argument of
    /// each WriteValue is the default paired with that value.
    /// </summary>
    public override void WriteMetaData(DataWriter writer) {
        base.WriteMetaData(writer);
        writer.WriteStartCollection(FlowElementsPropertyName);
        FlowElements.WriteMetaData(writer);
        writer.WriteFinishCollection();
        writer.WriteValue(IsExpandedPropertyName, IsExpanded, false);
        writer.WriteValue(EntityIdPropertyName, EntityId, Guid.Empty);
        writer.WriteValue(DefaultCampaignFirePeriodPropertyName, DefaultCampaignFirePeriod,
				DefaultCampaignFirePeriodValue);
        writer.WriteValue(HasCriticalExecutionLatenessPropertyName, HasCriticalExecutionLateness, false);
        writer.WriteValue(CriticalExecutionLatenessPropertyName, CriticalExecutionLateness,
				DefaultCampaignFirePeriodValue);
        writer.WriteValue(TimeZoneCodePropertyName, TimeZoneCode ?? TimeZoneInfo.Utc.Id, TimeZoneInfo.Utc.Id);
    }

    /// <summary>
    /// Intentionally empty; there are no parameters to synchronize.
    /// </summary>
    public override void SynchronizeParameters() {
    }

    /// <summary>
    /// Производит копирование схемы.
    /// </summary>
    /// <returns>Ссылка на копию схемы.</returns>
    public override object Clone() {
        // Calls the copy constructor with isClone true, so flow elements are deep-cloned and
        // InitialSchema stays unset.
        return new CampaignSchema(this);
    }

	public override void InitializeLocalizableValues(string resourceManagerName, string resourceGroupName) {
        base.InitializeLocalizableValues(resourceManagerName, resourceGroupName);
        // A null group gives "." trimmed to "", so the result is "BaseElements"; a group "G" gives
        // "G.BaseElements". Each flow element then gets its own key with its name appended.
        string stagesGroupName = (resourceGroupName + ".").TrimStart('.') + "BaseElements";
        FlowElements.ForEach(item => {
            item.InitializeLocalizableValues(Storage, resourceManagerName, stagesGroupName + "." + item.Name);
        });
    }

    /// <summary>
    /// Equivalent to passing a null group, so elements fall under "BaseElements" alone.
    /// </summary>
    public override void InitializeLocalizableValues(string resourceManagerName) {
        InitializeLocalizableValues(resourceManagerName, null);
    }

    /// <summary>
    /// Adds the base values first, then those of every top-level flow element, into the same
    /// collection.
    /// </summary>
    public override void GetLocalizableValues(ICollection<LocalizableValue> values, bool includeInherited) {
        base.GetLocalizableValues(values, includeInherited);
        FlowElements.ForEach(item => {
            item.GetLocalizableValues(values, includeInherited);
        });
    }

    public override void LoadLocalizableValues() {
        base.LoadLocalizableValues();
        foreach (CampaignSchemaElement element in FlowElements) {
            element.LoadLocalizableValues();
        }
    }

    /// <summary>
    /// Base meta items are collected before those of the flow-element collection.
    /// </summary>
    public override void GetMetaItems(ICollection<IMetaItem> metaItems) {
        base.GetMetaItems(metaItems);
        FlowElements.GetMetaItems(metaItems);
    }

    /// <summary>
    /// Builds a component set bound to the flow engine's state service and hands it
    /// RemoveFlowSchema as ClearCampaignData.
    /// </summary>
    public override DorraVex.Core.Process.Process CreateProcess(UserConnection userConnection) {
        IProcessComponentSetStateService stateService = ProcessServiceProvider.GetInstance()
            .InternalFlowEngineStateService;
        CampaignComponentSet campaignComponentSet = new CampaignComponentSet(userConnection, this, stateService);
        campaignComponentSet.ClearCampaignData = RemoveFlowSchema;
        return campaignComponentSet;
    }

    /// <summary>
    /// Производит копирование схемы с закреплением иерархии схем.
    /// </summary>
    /// <returns>Ссылка на копию схемы.</returns>
    public CampaignSchema Copy() {
        // Uses the non-clone path, so the copy points back to this schema through InitialSchema.
        return new CampaignSchema(this, false);
    }

    /// <summary>
    /// Searches the whole flow tree starting from this schema as the container. Unlike the private
    /// search it throws ItemNotFoundException on a miss, with the UId formatted in braces and upper
    /// case.
    /// </summary>
    public CampaignSchemaElement GetBaseElementByUId(Guid uid) {
        CampaignSchemaElement schemaElement = FindBaseElementFromContainerByUId(uid, this);
        if (schemaElement != null) {
            return schemaElement;
        }
        throw new ItemNotFoundException(new LocalizableString("DorraVex.Core",
				"MetaItemCollection.Exception.ItemNotFoundBy.UId"), new[] { uid.ToString("B").ToUpperInvariant() });
    }

    /// <summary>
    /// The level is whatever the parameterless CampaignValidationInfo constructor gives.
    /// </summary>
    public void AddValidationInfo(string message) {
        var validationInfo = new CampaignValidationInfo {
            Message = message
        };
        ValidationResults.Add(validationInfo);
    }

    public void AddValidationInfo(string message, CampaignValidationInfoLevel level) {
        var validationInfo = new CampaignValidationInfo(level) {
            Message = message
        };
        ValidationResults.Add(validationInfo);
    }

    /// <summary>
    /// An empty flow adds one message and stops. Otherwise one message is added for each invalid
    /// name. Results are not cleared first, so calling this twice adds each message twice.
    /// </summary>
    public void ValidateElements() {
        if (FlowElements.IsNullOrEmpty()) {
            var message = new LocalizableString("DorraVex.Core", "CampaignSchema.Exception.EmptyFlowSchema");
            AddValidationInfo(message);
            return;
        }
        foreach (string element in GetInvalidElementNames()) {
            AddValidationInfo(element);
        }
    }

	/// <summary>
	/// With ignoreWarnings false, a schema that has warnings but no errors is reported invalid.
	/// </summary>
	public bool IsSchemaValid(bool ignoreWarnings) {
        if (ignoreWarnings) {
            return IsValid;
        }
        return IsValid && !HasWarnings;
    }

	/// <summary>
	/// The parent of a campaign schema is always the manager's default schema, so no other parent
	/// is assigned.
	/// </summary>
	public bool AssignParentSchema(CampaignSchema parentSchema) {
		return false;
	}

	#endregion
}

/// <summary>
/// Supplies the campaign-specific flow generator and element factory to the base process machinery.
/// </summary>
internal class CampaignSchemaDependencyFactory : BaseProcessSchemaDependencyFactory<CampaignSchema> {
	#region Constructors : Public

	public CampaignSchemaDependencyFactory(CampaignSchema schema) {
        this.Schema = schema;
    }

	#endregion

	#region Properties: Public

	/// <summary>
	/// A new generator for the schema is created on every access.
	/// </summary>
	public override IFlowSchemaGenerator FlowSchemaGenerator => new CampaignFlowSchemaGenerator(Schema);

	#endregion

	#region Methods: Public
	
	/// <summary>
	/// A new element factory is created for each process passed in.
	/// </summary>
	public override IProcessElementFactory CreateProcessElementFactory(ProcessComponentSet process) {
        return new CampaignProcessElementFactory(process);
    }
    #endregion
}

/// <summary>
/// Element lookup used by BaseElements; both methods delegate to the base Find with a predicate and
/// return its result.
/// </summary>
internal class CampaignSchemaBaseElements : BaseProcessSchemaElements<CampaignSchema> {

	#region Constructors : Public 

	public CampaignSchemaBaseElements(CampaignSchema schema) : base(schema) {
    }
    #endregion

    #region Methods: Public

    public override BaseProcessSchemaElement FindByUId(Guid uid) {
        // Matches on UId equality; the result for no match is whatever Find returns.
        return Find(element => element.UId == uid);
    }

    public override BaseProcessSchemaElement FindByName(string name) {
        // Matches on exact string equality of Name, so the comparison is case-sensitive.
        return Find(element => element.Name == name);
    }
    #endregion
}

}
