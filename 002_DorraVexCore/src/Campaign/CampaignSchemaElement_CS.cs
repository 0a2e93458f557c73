/*
 * Describes campaign diagram elements and manages campaign schemas. CampaignSchemaElement keeps
 * its links to other elements as lists of UIds. These lists are filled from metadata or copied
 * from another element, and are resolved into Incomings and Outgoings through ParentSchema on
 * first read. CampaignSchemaManager copies and saves campaign schemas, converts marked date
 * properties between UTC and the user's time zone around design and save, checks design rights and
 * removes start-signal rows. The two small info classes carry synchronization and validation
 * results.
 */
using System;
using System.Collections.Generic;
using DorraVex.Core.Entities;
using System.CodeDom;
using System.Collections.ObjectModel;
using System.Drawing;
using System.Linq;
using DorraVex.Common;
using DorraVex.Core;
using DorraVex.Core.Attributes;
using DorraVex.Core.Entities;
using DorraVex.Core.Process;
using DorraVex.Core.Process.Configuration;
using DorraVex.Core.DB;
using DorraVex.Core.CodeGeneration;
using DorraVex.Core.Configuration;
using DorraVex.Core.Packages;
using DorraVex.Core.Campaign.Enums;
using DorraVex.Core.Campaign.FlowGenerator;
using DorraVex.Core.DI;
using System.Reflection;
using System.Reflection.Emit;
using System.Security;
using DorraVex.Core.Entities.Events;

namespace DorraVex.Core.Campaign
{
	/// <summary>
	/// Position and IsExpanded are marked NotVisible and Size has UsageType None. Each is tied to
	/// the metadata name that WriteMetaData writes and ApplyMetaDataValue reads.
	/// </summary>
	[DesignModeProperty(Name = "Position", UsageType = DesignModeUsageType.NotVisible,
			MetaPropertyName = PositionMetaIndex)]
	[DesignModeProperty(Name = "IsExpanded", UsageType = DesignModeUsageType.NotVisible,
			MetaPropertyName = IsExpandedPropertyName)]
	[DesignModeProperty(Name = "Size", UsageType = DesignModeUsageType.None,
			MetaPropertyName = SizePropertyName)]
	public class CampaignSchemaElement : BaseProcessSchemaElement
	{

		#region Constructors: Public

		/// <summary>
		/// Starts with empty link lists; ApplyMetaDataValue can fill them when the element is read
		/// from metadata.
		/// </summary>
		public CampaignSchemaElement()
		{
		}

		/// <summary>
		/// Makes a copy that keeps the source's UId and link UIds; Clone uses it.
		/// </summary>
		public CampaignSchemaElement(CampaignSchemaElement source)
			: this(source, null, null) {
		}

		/// <summary>
		/// Copies the source's own values, then its links as UIds only, so the new element resolves
		/// them later through its own ParentSchema. Reading source.Incomings and source.Outgoings
		/// resolves the source's links through the source's ParentSchema.
		/// </summary>
		public CampaignSchemaElement(CampaignSchemaElement source, Dictionary<Guid, Guid> dictToRebind,
				CampaignSchema parentSchema)
			: base(source) {
			Position = source.Position;
			Size = source.Size;
			Action = source.Action;
			ElementType = source.ElementType;
			// Copies keep the background mode of the source.
			UseBackgroundMode = source.UseBackgroundMode;
			// With a map, every linked UId and the source's own UId must be a key, or the
			// dictionary lookup throws KeyNotFoundException. For example, with A→A2 and B→B2, a
			// source A with outgoing B becomes A2 with outgoing B2. Only this branch sets
			// ParentSchema.
			if (dictToRebind != null) {
				source.Incomings.ForEach(x => _incomingUIds.Add(dictToRebind[x.UId]));
				source.Outgoings.ForEach(x => _outgoingUIds.Add(dictToRebind[x.UId]));
				UId = dictToRebind[source.UId];
				ParentSchema = parentSchema;
			}
			else {
				// Without a map the copy keeps the same UIds, so it points at the same elements.
				source.Incomings.ForEach(x => _incomingUIds.Add(x.UId));
				source.Outgoings.ForEach(x => _outgoingUIds.Add(x.UId));
				UId = source.UId;
			}
		}

		#endregion

		#region Fields: Private

		private const string PositionMetaIndex = "Position";
		private const string IsExpandedPropertyName = "IsExpanded";
		private const string SizePropertyName = "Size";
		private const string IncomingsPropertyName = "Incomings";
		private const string OutgoingsPropertyName = "Outgoings";
		/// <summary>
		/// Cache for TypeName.
		/// </summary>
		private string _typeName;
		/// <summary>
		/// Resolved link collections, built lazily from the UId lists below and then kept.
		/// </summary>
		private FlowElementCollection _incomings;
		private FlowElementCollection _outgoings;
		/// <summary>
		/// UIds of linked elements, filled by the copy constructor or ApplyMetaDataValue. They are
		/// turned into elements only on the first read of Incomings or Outgoings, so UIds added
		/// after that read do not appear in the cached collection.
		/// </summary>
		private readonly Collection<Guid> _incomingUIds = new Collection<Guid>();
		private readonly Collection<Guid> _outgoingUIds = new Collection<Guid>();

		#endregion

		#region Properties: Public

		/// <summary>
		/// Copied onto each process flow element by InitializeCampaignProcessFlowElement; only this
		/// class can set it.
		/// </summary>
		protected virtual Guid Action {
			get; private set;
		}

		/// <summary>
		/// Built from Type's full name and its assembly's simple name: for type N.T in assembly A
		/// it yields "N.T, A". The value is recomputed only while the cache is null or empty.
		/// </summary>
		public override string TypeName {
			get {
				if (string.IsNullOrEmpty(_typeName)) {
					var typeInterface = Type.Assembly.GetName();
					_typeName = string.Format("{0}, {1}", Type.FullName, typeInterface.Name);
				}
				return _typeName;
			}
		}

		/// <summary>
		/// Derived elements set their kind through the protected setter; copies take it from the
		/// source.
		/// </summary>
		public virtual CampaignSchemaElementType ElementType {
			get; protected set;
		}

		[MetaTypeProperty("{47042B4C-1C99-4DAD-8A02-3934C3C3E08B}")]
		public virtual Point Position {
			get; set;
		}

		public virtual CampaignSchema ParentSchema {
			get; set;
		}
		
		[MetaTypeProperty("{18F60659-D168-4ADA-815A-C768CDED4B5E}", DefValue = false)]
		public virtual bool IsExpanded {
			get; set;
		}

		[MetaTypeProperty("{F338CB72-0562-4185-BE1C-8DE809F85D0E}")]
		public Size Size {
			get; set;
		}

		/// <summary>
		/// When not empty, InitializeCampaignProcessFlowElement uses it instead of UId as
		/// CampaignItemId.
		/// </summary>
		public Guid ParentUId {
			get; set;
		}

		/// <summary>
		/// The first read needs ParentSchema set, because each UId is resolved through
		/// ParentSchema.GetBaseElementByUId; the result is then cached in _incomings.
		/// </summary>
		public FlowElementCollection Incomings {
			get { return _incomings ?? (_incomings = InitializeSequenceFlowCollectionByUId(_incomingUIds)); }
		}

		/// <summary>
		/// Read from ParentSchema.CampaignConfiguration. A missing configuration or missing key
		/// gives null, and because of the as cast a stored value that is not a DateTime also gives
		/// null.
		/// </summary>
		public DateTime? ScheduledUtcFireTime {
			get {
				if (ParentSchema.CampaignConfiguration != null && ParentSchema.CampaignConfiguration.ContainsKey("ScheduledUtcFireTime")) {
					return ParentSchema.CampaignConfiguration["ScheduledUtcFireTime"] as DateTime?;
				}
				return null;
			}
		}
		
		/// <summary>
		/// This uses a direct cast, so a stored value that is not a Guid throws
		/// InvalidCastException; a missing configuration or key gives Guid.Empty.
		/// </summary>
		public Guid SessionId {
			get {
				if (ParentSchema.CampaignConfiguration != null && ParentSchema.CampaignConfiguration.ContainsKey("SessionId")) {
					return (Guid)ParentSchema.CampaignConfiguration["SessionId"];
				}
				return Guid.Empty;
			}
		}

		/// <summary>
		/// Same lazy resolution and caching as Incomings, over _outgoingUIds.
		/// </summary>
		public FlowElementCollection Outgoings {
			get { return _outgoings ?? (_outgoings = InitializeSequenceFlowCollectionByUId(_outgoingUIds)); }
		}

		#endregion

		#region Methods: Private

		/// <summary>
		/// Builds a collection owned by ParentSchema and adds the element found for each UId, in
		/// list order, keeping duplicates.
		/// </summary>
		private FlowElementCollection InitializeSequenceFlowCollectionByUId(Collection<Guid> userIds) {
			var returnList = new FlowElementCollection {
				ParentMetaSchema = ParentSchema
			};
			foreach (var uid in userIds) {
				returnList.Add(ParentSchema.GetBaseElementByUId(uid));
			}
			return returnList;
		}

		#endregion

		#region Methods: Protected

		/// <summary>
		/// Base values are applied first, then this element's own names. Link lists are appended
		/// to, not replaced, and each string must parse as a Guid or new Guid throws
		/// FormatException.
		/// </summary>
		protected override void ApplyMetaDataValue(DataReader reader) {
			base.ApplyMetaDataValue(reader);
			switch (reader.CurrentName) {
				case PositionMetaIndex: {
					Position = reader.GetValue<Point>();
					break;
				}
				case IsExpandedPropertyName: {
					IsExpanded = reader.GetBoolValue();
					break;
				}
				case SizePropertyName: {
					Size = reader.GetValue<Size>();
					break;
				}
				case IncomingsPropertyName:
				case OutgoingsPropertyName: {
					// One branch serves both link names by picking the target list.
					Collection<Guid> uIds = reader.CurrentName == IncomingsPropertyName ? _incomingUIds : _outgoingUIds;
					foreach (string uId in (Collection<string>)reader.GetSerializableObjectValue()) {
						uIds.Add(new Guid(uId));
					}
					break;
				}
			}
		}
		
		/// <summary>
		/// Copies campaign context onto a process flow element: campaign and schema ids from
		/// ParentSchema, this element's action and caption, and the schedule and session from the
		/// campaign configuration.
		/// </summary>
		protected void InitializeCampaignProcessFlowElement(CampaignProcessFlowElement element) {
			element.CampaignId = ParentSchema.EntityId;
			element.SchemaUId = ParentSchema.UId;
			// An element with ParentUId P reports P as its campaign item; with an empty ParentUId
			// it reports its own UId.
			element.CampaignItemId = ParentUId.IsNotEmpty() ? ParentUId : UId;
			element.ScheduledDate = ScheduledUtcFireTime;
			element.SessionId = SessionId;
			element.Action =  Action;
			element.Caption = Caption;
		}

		#endregion

		#region Methods: Public

		/// <summary>
		/// Writes the names ApplyMetaDataValue reads, passing each property's default as the last
		/// argument. Reading Incomings and Outgoings here resolves the links, so ParentSchema must
		/// be set.
		/// </summary>
		public override void WriteMetaData(DataWriter writer) {
			base.WriteMetaData(writer);
			writer.WriteValue(PositionMetaIndex, typeof(Point), Position, Point.Empty);
			writer.WriteValue(IsExpandedPropertyName, IsExpanded, false);
			writer.WriteValue(SizePropertyName, typeof(Size), Size, Size.Empty);
			// The links are kept by the UIds of the linked elements.
			writer.WriteSerializableObjectValue(IncomingsPropertyName,
				new Collection<string>(Incomings.Select(element => element.UId.ToString()).ToList()));
			writer.WriteSerializableObjectValue(OutgoingsPropertyName,
				new Collection<string>(Outgoings.Select(element => element.UId.ToString()).ToList()));
		}

		/// <summary>
		/// Keeps UId and link UIds; Copy gives a copy remapped UIds instead.
		/// </summary>
		public override object Clone() {
			return new CampaignSchemaElement(this);
		}

		/// <summary>
		/// Creates the flow element by type key from flowSchema and gives it this element's UId and
		/// Name.
		/// </summary>
		public override FlowElement CreateFlowElement(FlowSchema flowSchema) {
			var flowElement = flowSchema.CreateFlowElement("UT");
			flowElement.UId = UId;
			flowElement.Name = Name;
			return flowElement;
		}

		/// <summary>
		/// Remaps UIds through dictToRebind and attaches the copy to parentSchema; every UId
		/// involved must be a key in the map.
		/// </summary>
		public virtual object Copy(Dictionary<Guid, Guid> dictToRebind, CampaignSchema parentSchema) {
			return new CampaignSchemaElement(this, dictToRebind, parentSchema);
		}

		/// <summary>
		/// The default creates a bare ProcessFlowElement; overrides can fill one with
		/// InitializeCampaignProcessFlowElement.
		/// </summary>
		public virtual ProcessFlowElement CreateProcessFlowElement(UserConnection userConnection) {
			return new ProcessFlowElement();
		}

		/// <summary>
		/// The default has no fire time and returns null.
		/// </summary>
		public virtual TimeSpan? GetFireTime() {
			return null;
		}

		#endregion

	}

	/// <summary>
	/// Edits happen on a design item whose marked times are in the user's zone, and saving converts
	/// them back to UTC on the same instance.
	/// </summary>
	public class CampaignSchemaManager : BaseProcessSchemaManager<CampaignSchema>
	{
		#region Constructors: Public

		/// <summary>
		/// File design mode is turned off for campaign schemas.
		/// </summary>
		public CampaignSchemaManager() {
			IsFileDesignModeEnabled = false;
		}

		#endregion
		
		#region Fields: Private

		/// <summary>
		/// Table and column that DeleteSignalEvents uses to remove one schema's start-signal rows.
		/// </summary>
		private const string SignalEventTableName = "SysEntityPrcStartEvent";
		private const string SchemaIdColumnName = "ProcessSchemaId";

		#endregion
		
		#region Properties: Protected

		protected override string ItemTypeName {
			get { return "Campaign"; }
		}

		#endregion

		#region Properties: Public

		public override string ItemCaption {
			get { return "Campaign"; }
		}

		public override string ResourceManagerName {
			get { return "DorraVex.Core"; }
		}

		#endregion
		
		#region Methods: Private
		
		/// <summary>
		/// For each flow element, every property marked with UtcConversionAttribute is read, cast
		/// to DateTime and written back in the user's zone. The cast throws if the value is not a
		/// DateTime. DesignItem calls this method and InternalSaveSchema calls the reverse.
		/// </summary>
		private void ConvertTimeFromUtc(CampaignSchema campaignSchema, UserConnection userConnection) {
			foreach (var campaignSchemaElement in campaignSchema.FlowElements) {
				ReflectionUtilities.ApplyPropertyAction(campaignSchemaElement, typeof(UtcConversionAttribute), (item, property) => {
					var timeToReset = (DateTime)ReflectionUtilities.GetPropertyValue(item, property.Name);
					var result = TimeZoneUtilities.ConvertFromUtc(userConnection, timeToReset);
					ReflectionUtilities.SetPropertyValue(item, property.Name, result);
				});
			}
		}
		
		/// <summary>
		/// Reverse of ConvertTimeFromUtc, run before a save; it changes the schema instance in
		/// place.
		/// </summary>
		private void ConvertTimeToUtc(CampaignSchema campaignSchema, UserConnection userConnection) {
			foreach (var campaignSchemaElement in campaignSchema.FlowElements) {
				ReflectionUtilities.ApplyPropertyAction(campaignSchemaElement, typeof(UtcConversionAttribute), (item, property) => {
					var timeToConvert = (DateTime)ReflectionUtilities.GetPropertyValue(item, property.Name);
					var result = TimeZoneUtilities.ConvertToUtc(userConnection, timeToConvert);
					ReflectionUtilities.SetPropertyValue(item, property.Name, result);
				});
			}
		}
		
		/// <summary>
		/// Builds an unsaved manager item and its schema; a null baseSchema falls back to
		/// DefSchema. The given uid becomes both UId and RealUId, and a new Id is generated.
		/// </summary>
		private ISchemaManagerItem<CampaignSchema> InternalCreateSchemaCopy(string name, CampaignSchema baseSchema, UserConnection userConnection,
				Guid uid) {
			if (baseSchema == null) {
				baseSchema = DefSchema;
			}
			ISchemaManagerItem<CampaignSchema> schemaDataItem = CreateItem();
			schemaDataItem.UserConnection = userConnection;
			schemaDataItem.Id = Guid.NewGuid();
			schemaDataItem.UId = uid;
			schemaDataItem.RealUId = uid;
			schemaDataItem.Name = name;
			schemaDataItem.UserId = userConnection.CurrentUser.Id;
			schemaDataItem.ParentUId = baseSchema.UId;
			CampaignSchema schema = InternalCreateCampaignSchema(schemaDataItem.Id, schemaDataItem.UId, schemaDataItem.RealUId, schemaDataItem.Name, baseSchema);
			// The item and the schema reference each other.
			schema.ManagerItem = schemaDataItem;
			schemaDataItem.Instance = schema;
			return schemaDataItem;
		}
		
		/// <summary>
		/// Copies baseSchema and stamps the new identity on it. The parent is set to DefSchema
		/// whatever baseSchema was. The caption is a unique one generated for the workspace and is
		/// set through reflection.
		/// </summary>
		private CampaignSchema InternalCreateCampaignSchema(Guid schemaId, Guid schemaUId, Guid realUId, string schemaName,
				CampaignSchema baseSchema) {
			CampaignSchema campaignSchema = baseSchema.Copy();
			campaignSchema.Id = schemaId;
			campaignSchema.UId = schemaUId;
			campaignSchema.RealUId = realUId;
			campaignSchema.Name = schemaName;
			campaignSchema.ParentSchema = DefSchema;
			campaignSchema.SetDefInheritance();
			campaignSchema.CreatedInVersion = AssemblyUtilities.GetExecutingAssemblyVersion().ToString();
			Guid workspaceId = SystemUserConnectionInject.Workspace.Id;
			string uniqueName = SchemaUniqueNameGenerator.CreateCaption(ItemCaption, Name, workspaceId);
			ReflectionUtilities.SetPropertyValue(campaignSchema, "Caption", new LocalizableString(uniqueName));
			return campaignSchema;
		}
		
		/// <summary>
		/// Copies under a generated unique name and a new UId, then takes caption, description,
		/// package and parent UId from the source schema. The ParentUId set earlier from
		/// baseSchema.UId is replaced here by campaignSchema.ParentSchemaUId.
		/// </summary>
		private ISchemaManagerItem<CampaignSchema> CreateManagerItemCopy(UserConnection userConnection, CampaignSchema campaignSchema) {
			string name = GenerateItemUniqueName(ItemName);
			ISchemaManagerItem<CampaignSchema> managerItemCopy = InternalCreateSchemaCopy(name, campaignSchema, userConnection, Guid.NewGuid());
			managerItemCopy.Caption = campaignSchema.Caption;
			managerItemCopy.Description = campaignSchema.Description;
			managerItemCopy.RealUId = managerItemCopy.UId;
			managerItemCopy.PackageUId = campaignSchema.PackageUId;
			managerItemCopy.ParentUId = campaignSchema.ParentSchemaUId;
			return managerItemCopy;
		}
		
		/// <summary>
		/// Runs through the system user connection, not a caller's connection.
		/// </summary>
		private void DeleteSignalEvents(Guid schemaId) {
			(new Delete(this.AppConnection.SystemUserConnection)
				.From(SignalEventTableName)
				.Where(SchemaIdColumnName).IsEqual(Column.Parameter(schemaId))
				as Delete).Execute();
		}

		/// <summary>
		/// Clears the cache of the start-event helper resolved from the container, after its rows
		/// were deleted.
		/// </summary>
		private void ClearCache() {
			CoreApiContainer
				.Resolve<ISysEntityPrcStartEventsHelper>()
				.ClearCache();
		}
		
		#endregion
		
		#region Methods: Protected

		protected override IInterpretationValidator<CampaignSchema> CreateInterpretationValidator(UserConnection userConnection) {
			return new CampaignInterpretationValidator(userConnection);
		}


		protected override CampaignSchema InitializeDefSchema() {
			return new CampaignSchema(this);
		}
		
		/// <summary>
		/// Ignores schema and schemaId and returns a new sources collection built for
		/// userConnection.
		/// </summary>
		protected override EntityCollection GetSchemaSources(CampaignSchema schema, Guid schemaId,
				UserConnection userConnection) {
			return SchemaCodeGenerator<CampaignSchema>.CreateSourcesEntityCollection(userConnection);
		}

		/// <summary>
		/// Empty override: saving a campaign schema writes no flow schema here.
		/// </summary>
		protected override void SaveFlowSchema(CampaignSchema schema, UserConnection connection) {
		}

		/// <summary>
		/// Times are converted to UTC on the instance before the base save writes it.
		/// </summary>
		protected override bool InternalSaveSchema(ISchemaManagerItem<CampaignSchema> designItem, Guid packageUId,
				bool removeDesignItem, UserConnection userConnection, bool generateBundles, bool validateNamePrefixes = true
				, bool lockSchemaInSourceControlStorage = false) {
			CampaignSchema schema = designItem.ForceGetInstance();
			ConvertTimeToUtc(schema, userConnection);
			return base.InternalSaveSchema(designItem, packageUId, removeDesignItem, userConnection, generateBundles, validateNamePrefixes, lockSchemaInSourceControlStorage);
		}

		protected override ISchemaManagerItem<CampaignSchema> CreateItem() {
			return new CampaignSchemaManagerItem(this);
		}

		/// <summary>
		/// Persists a copy made by CopySchemaItem; SaveSchemaCopy runs it inside a transaction.
		/// First the SysSchema row, metadata and resources are saved. Then the schema is read back
		/// from metadata and rewired to the item, its resources are released and localizable values
		/// initialized, and finally sources are generated.
		/// </summary>
		protected virtual void InternalSaveSchemaCopy(UserConnection userConnection, ISchemaManagerItem<CampaignSchema> managerItem) {
			SysSchema ent = new SysSchema(userConnection);
			Guid packageId = WorkspaceUtilities.GetPackageIdByUId(managerItem.PackageUId, userConnection);
			AssignSysSchemaProperties(ent, managerItem, packageId);
			SaveMetaData(managerItem.Instance, ent, userConnection);
			SaveSysSchemaResources(userConnection, managerItem.Instance, managerItem);
			CampaignSchema schema = GetItemFromMetaData(managerItem.UId, userConnection).Instance;
			schema.ManagerItem = managerItem;
			managerItem.Instance = schema;
			var resourceManager = Workspace.ResourceStorage.GetManager(schema.GetResourceManagerName());
			schema.ResourceManager = resourceManager;
			resourceManager.ReleaseAllResources();
			schema.InitializeLocalizableValues();
			GenerateSchemaSources(schema, managerItem.Id, userConnection);
		}

		/// <summary>
		/// Never returns false: a user whose connection type is not General, or who lacks the
		/// CanManageCampaignDesign operation, gets a SecurityException.
		/// </summary>
		protected internal override bool CheckOperationUserRights(UserConnection userConnection) {
			if (userConnection.CurrentUser.ConnectionType != UserType.General
				|| !userConnection.DBSecurityEngine.GetCanExecuteOperation("CanManageCampaignDesign")) {
				throw new SecurityException(new LocalizableString("DorraVex.Core", "CampaignSchemaManager.Exception.NoRightForModify"));
			}
			return true;
		}
		
		#endregion

		#region Methods: Public
		
		/// <summary>
		/// Opens the schema for design and converts its marked times from UTC to the user's zone;
		/// InternalSaveSchema converts them back.
		/// </summary>
		public override ISchemaManagerItem DesignItem(UserConnection userConnection, Guid uid) {
			var managerItem = base.DesignItem(userConnection, uid);
			var schemaSample = managerItem.Instance as CampaignSchema;
			ConvertTimeFromUtc(schemaSample, userConnection);
			return managerItem;
		}
		
		/// <summary>
		/// Loads the source from metadata and builds an unsaved copy bound to campaignId through
		/// EntityId; SaveSchemaCopy stores it. A missing source throws ItemNotFoundException.
		/// </summary>
		public virtual ISchemaManagerItem<CampaignSchema> CopySchemaItem(UserConnection userConnection, Guid sourceSchemaUId, Guid campaignId) {
			ValidateUtilities.CheckArgumentNull(userConnection, "userConnection");
			ValidateUtilities.CheckArgumentEmpty(sourceSchemaUId, "sourceSchemaId");
			ValidateUtilities.CheckArgumentEmpty(campaignId, "campaignId");
			ISchemaManagerItem<CampaignSchema> source = GetItemFromMetaData(sourceSchemaUId, userConnection);
			if (source == null) {
				throw new ItemNotFoundException(
					new LocalizableString("DorraVex.Core", "ManagerItemCollection.Exception.ItemNotFoundBy.UId"), new[] { sourceSchemaUId.ToString() });
			}
			CampaignSchema sampleCampaign = source.Instance;
			var managerItemCopy = CreateManagerItemCopy(userConnection, sampleCampaign);
			managerItemCopy.Instance.EntityId = campaignId;
			return managerItemCopy;
		}

		/// <summary>
		/// Commit comes before Invalidate, so the cache is reset only after a successful save. On
		/// any failure the transaction is rolled back, the item is removed from the manager if it
		/// was registered, and the exception is rethrown.
		/// </summary>
		public virtual CampaignSchema SaveSchemaCopy(UserConnection userConnection, ISchemaManagerItem<CampaignSchema> managerItem) {
			using (DBExecutor executor = userConnection.CreateDbExecutor()) {
				executor.StartTransaction();
				try {
					InternalSaveSchemaCopy(userConnection, managerItem);
					executor.CommitTransaction();
					Invalidate();
				}
				catch {
					executor.RollbackTransaction();
					if (FindItemByUId(managerItem.UId) != null) {
						Remove(managerItem);
					}
					throw;
				}
			}
			// Instance is now the schema reloaded by InternalSaveSchemaCopy, not the one passed
			// in.
			return managerItem.Instance;
		}

		public CampaignSchema GetSchemaInstance(Guid uId) {
			return GetInstanceFromMetaData(uId);
		}

		/// <summary>
		/// Campaign schemas have no code generator: their sources are an empty collection, see
		/// GetSchemaSources.
		/// </summary>
		public override SchemaCodeGenerator<CampaignSchema> GetGenerator(UserConnection userConnection) {
			throw new NotSupportedException();
		}

		/// <summary>
		/// Passes the schema's own Id to the base update.
		/// </summary>
		public virtual void ActualizeCampaignSchemaInfo(CampaignSchema schema, UserConnection connection) {
			ActualizeSchemaInfo(schema, schema.Id, connection);
		}
		
		/// <summary>
		/// Does nothing when the schema has no start signals; otherwise it deletes the schema's
		/// rows by Id and clears the helper cache.
		/// </summary>
		public virtual void UnregisterStartSignalEvents(CampaignSchema schema) {
			if (schema.GetStartSignalsMetaInfo().Any()) {
				DeleteSignalEvents(schema.Id);
				ClearCache();
			}
		}
		
		#endregion
		
	}
	
	/// <summary>
	/// Manager item type returned by CreateItem; the single-argument copy constructor passes
	/// isShallowClone as false.
	/// </summary>
	public class CampaignSchemaManagerItem : BaseProcessSchemaManagerItem<CampaignSchema>
	{
		public CampaignSchemaManagerItem(SchemaManager<CampaignSchema> manager)
				: base(manager) {
		}

		public CampaignSchemaManagerItem(ISchemaManagerItem<CampaignSchema> source, bool isShallowClone)
				: base(source, isShallowClone) {
		}

		public CampaignSchemaManagerItem(ISchemaManagerItem<CampaignSchema> source)
				: base(source, false) {
		}
	}

	/// <summary>
	/// Starts as successful with an empty error list.
	/// </summary>
	public class CampaignSynchronizationInfo
	{
		public bool Success { get; set; }
		public ICollection<Exception> Errors { get; set; }
		public int SynchronizedParticipantsCount { get; set; }

		public CampaignSynchronizationInfo() {
			Errors = new List<Exception>();
			Success = true;
		}
	}

	public class CampaignValidationInfo
	{
		/// <summary>
		/// With no level given, the level is Error.
		/// </summary>
		public CampaignValidationInfo() {
			Level = CampaignValidationInfoLevel.Error;
		}
		
		public CampaignValidationInfo(CampaignValidationInfoLevel level) {
			Level = level;
		}
		
		public CampaignValidationInfoLevel Level { get; set; }
		public string Message { get; set; }
		
		/// <summary>
		/// Returns Message, which is null until set.
		/// </summary>
		public override string ToString() {
			return Message;
		}
	}
}
