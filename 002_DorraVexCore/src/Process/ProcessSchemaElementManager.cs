/*
 * Builds and caches the catalog of process designer elements, such as events, gateways, tasks,
 * connectors, lanes and artifacts, each keyed by a fixed Guid. It also creates schema element
 * instances from that catalog by reflection. GetItems rebuilds the catalog only while IsPrepared
 * is false: it clears the shared collection, runs the Initialize* methods that register entries
 * through AddItem, and sets the flag again. Initialize hooks the user task schema manager's save
 * and remove events, so any change to a user task schema clears the flag and the next GetItems
 * re-reads the user tasks from the database. CreateInstance picks constructor arguments by item
 * kind and falls back to a generic user task when no compiled class exists. WriteUIItemsData
 * serializes the catalog for the designer client.
 */
namespace DorraVex.Core.Process
{
	#region Using Directives

	using System;
	using System.Collections.Generic;
	using System.ComponentModel;
	using System.Data;
	using System.Diagnostics.CodeAnalysis;
	using System.Globalization;
	using DorraVex.Common;
	using DorraVex.Core.Configuration;
	using DorraVex.Core.DB;
	using System.Linq;

	#endregion

	/// <summary>
	/// Process schema element manager.
	/// </summary>
	public class ProcessSchemaElementManager : Manager<ProcessSchemaElementManagerItem, ProcessSchemaBaseElement>
	{
		#region Fields

		/// <summary>
		/// Fixed identifiers of element kinds. AddItem stores each one as both UId and RealUId of a
		/// catalog entry, and the flow identifiers also fill the AllowedOutgoingSequenceFlows lists
		/// of other entries.
		/// </summary>
		public static Guid SequenceFlowUId { get; } = new Guid("{0D8351F6-C2F4-4737-BDD9-6FBFE0837FEC}");
		public static Guid ConditionalFlowUId { get; } = new Guid("{DAC675D4-EA84-4E44-9056-38BF918618E9}");
		/// <summary>
		/// Identifier of the default flow entry. That entry reuses the SequenceFlow class but takes
		/// its captions and images from the DefaultFlow resources.
		/// </summary>
		public static Guid DefFlowUId { get; } = new Guid("{573ED909-E069-4161-B193-AE8DD9437C68}");
		public static Guid DataAssociationUId { get; } = new Guid("{2EA8E835-692C-4907-8FD5-E28B3095783A}");
		public static Guid MessageFlowUId { get; } = new Guid("{1125414E-AC56-4052-A220-77D9719DA348}");

		public static Guid StartEventUId { get; } = new Guid("{53818048-7868-48f6-ADA0-0EBAA65AF628}");
		public static Guid StartMessageEventUId { get; } = new Guid("{02340C80-8E75-4f7a-917B-04125BC07192}");
		public static Guid StartSignalEventUId { get; } = new Guid("{1129E72F-0E8C-445A-B2EA-463517E86395}");
		public static Guid StartMessageNonInterruptingEventUId { get; } = new Guid("{429178F5-D44A-40D6-8B74-E72CAD04EE73}");
		
		public static Guid EndEventUId { get; } = new Guid("{45CEAAE2-4E1F-4c0c-86AA-CD4AEB4DA913}");
		public static Guid TerminateEventUId { get; } = new Guid("{1BD93619-0574-454E-BB4E-CF53B9EB9470}");
		public static Guid StartSignalNonInterruptingEventUId { get; } = new Guid("{933555C5-E7D2-456D-B5AB-5F94D62B693A}");
		
		public static Guid IntermediateCatchMessageEventUId { get; } = new Guid("{3CB9D737-779E-4085-AB4B-DB590853E266}");
		public static Guid IntermediateCatchMessageNonInterruptingEventUId { get; } = new Guid("{B851455C-ED5A-427c-831F-19DD15EB3E76}");
		public static Guid IntermediateThrowMessageEventUId { get; } = new Guid("{7B8B16FB-D4C6-4e8b-A519-988250AC636F}");
		public static Guid IntermediateThrowSignalEventUId { get; } = new Guid("{1793BFF9-C5FA-49e7-A32D-CA73D270E137}");
		public static Guid IntermediateCatchSignalEventUId { get; } = new Guid("{5CCAD23D-FC4B-4ec7-8051-E3A825B698FC}");
		public static Guid IntermediateCatchSignalNonInterruptingEventUId { get; } = new Guid("{1140FFF1-32A9-40de-A28B-111797383C67}");
		public static Guid IntermediateCatchTimerEventUId { get; } = new Guid("{97D1AF3D-EF13-465C-B6D8-5425F78BF000}");
		
		public static Guid TextAnnotationUId { get; } = new Guid("{9E3E3482-2552-47DB-96CC-2F6F84E0E61F}");
		public static Guid AssociationUId { get; } = new Guid("{D1F3A4A0-34E6-4DAB-9315-CC9DE0CAB7FE}");
		public static Guid GroupUId { get; } = new Guid("{EB7053A9-51E7-456f-9498-73CCC42BFEB6}");
		
		public static Guid LaneSetUId { get; } = new Guid("{11A47CAF-A0D5-41fa-A274-A0B11F77447A}");
		public static Guid LaneUId { get; } = new Guid("{ABCD74B9-5912-414b-82AC-F1AA4DCD554E}");

		public static Guid ParallelGatewayUId { get; } = new Guid("{E9E1E6DE-7066-4eb1-BBB4-5B75B13D4F56}");
		public static Guid InclusiveGatewayUId { get; } = new Guid("{FFA4A06A-5747-49d4-96C2-C32A727A3B14}");
		public static Guid ExclusiveGatewayUId { get; } = new Guid("{BD9F7570-6C97-4f16-90E5-663A190C6C7C}");
		public static Guid EventBasedGatewayUId { get; } = new Guid("{0DDBDA75-9CAC-4e42-B94C-5CF1EDB45846}");
		/// <summary>
		/// GetConstructorArgs compares against this identifier to pass the exclusive event-based
		/// gateway type to the constructor.
		/// </summary>
		public static Guid ParallelEventBasedGatewayUId { get; } = new Guid("{B11EB76C-C34E-4a34-BA93-559B8B0A9D04}");
		public static Guid ExclusiveEventBasedGatewayUId { get; } = new Guid("{7A3D548C-E994-4d07-B1C0-F471E2CE5687}");

		public static Guid SubProcessUId { get; } = new Guid("{49EAFDBB-A89E-4BDF-A29D-7F17B1670A45}");
		public static Guid EventSubProcessUId { get; } = new Guid("{0824AF03-1340-47A3-8787-EF542F566992}");
		public static Guid UserTaskUId { get; } = new Guid("{1418E61A-82C3-403E-8221-01088F52C125}");
		public static Guid ScriptTaskUId { get; } = new Guid("{0E490DDA-E140-4441-B600-6F5C64D024DF}");
		public static Guid FormulaTaskUId { get; } = new Guid("{D334D28F-B11A-477E-9FF0-0A95FA73D53B}");

		public static Guid FormulaTaskParametersEditPageUId { get; } = new Guid("{CF656BDD-D474-4488-AC1E-D43590D6D130}");

		public static Guid ConditionExpressionEditPageUId { get; } = new Guid("{754BDAFD-B495-4E95-94A6-CE571E4CCD66}");

		public static Guid LaneUserContextEditPageUId { get; } = new Guid("{AC4C3AF5-F3DF-452D-ADEC-C79A971E1ECB}");
		
		public static Guid ServiceTaskUId { get; } = new Guid("{24480389-FEC0-46C1-B4B3-1958DD332185}");
		public static Guid WebServiceTaskUId { get; } = new Guid("{652B598D-CDD5-49D5-A86D-AAFAC88213F3}");

		public static Guid DataObjectUId { get; } = new Guid("{7197FE74-0FA0-4a7a-8F4B-86569678AA8C}");
		/// <summary>
		/// Written without braces; the Guid string constructor accepts this format as well as the
		/// braced one.
		/// </summary>
		public static Guid IntermediateCatchSignalParametersEditPageSchemaUId { get; } = new Guid("969A791D-250A-417E-9DE8-BC4FAEFD9ED4");

		/// <summary>
		/// Single collection instance that CreateItemCollection hands to the base class. GetItems
		/// clears and refills this object rather than replacing it.
		/// </summary>
		private readonly ProcessSchemaElementManagerItemCollection _items;
		
		/// <summary>
		/// Configuration passed to Initialize, kept for derived managers.
		/// </summary>
		[SuppressMessage("Microsoft.Design", "CA1051:DoNotDeclareVisibleInstanceFields",
			Justification = "Meets the specification: Accelerate the initialization of managers")]
		protected ManagerProviderConfigurationElement _configuration;
		
		/// <summary>
		/// Lazily filled cache behind the obsolete AppManagerProvider property.
		/// </summary>
		private ManagerProvider _appManagerProvider;
		/// <summary>
		/// Cache for the ProcessUserTaskSchemaManager property.
		/// </summary>
		private ProcessUserTaskSchemaManager _processUserTaskSchemaManager;
		
		#endregion

		#region Constructors: Public

		/// <summary>
		/// Initializes a new instance of the <see cref="ProcessSchemaElementManager"/> class.
		/// </summary>
		public ProcessSchemaElementManager()
		{
			// Starts unprepared so the first GetItems call builds the catalog.
			IsPrepared = false;
			// Created here because CreateItemCollection returns this field and does not build a
			// new collection.
			_items = new ProcessSchemaElementManagerItemCollection(this);
		}

		#endregion

		#region Properties: Public

		/// <summary>
		/// Gets the manager provider for current application context.
		/// </summary>
		[Obsolete("7.13.4 | Property is not in use and will be removed in upcoming releases. Use Provider instead.")]
		public ManagerProvider AppManagerProvider => _appManagerProvider ?? (_appManagerProvider = Provider.AppConnection.AppManagerProvider);

		/// <summary>
		/// Resolved by name from the user connection on first use. If the resolved manager is not a
		/// ProcessUserTaskSchemaManager, the cast gives null, and because null is stored the lookup
		/// repeats on the next access.
		/// </summary>
		public ProcessUserTaskSchemaManager ProcessUserTaskSchemaManager => _processUserTaskSchemaManager ??
			(_processUserTaskSchemaManager = Provider.UserConnection.GetSchemaManager(nameof(ProcessUserTaskSchemaManager))
				as ProcessUserTaskSchemaManager);

		/// <summary>
		/// False means the next GetItems call clears and rebuilds the catalog. OnItemSaved and
		/// OnItemRemoved set it back to false.
		/// </summary>
		public bool IsPrepared { get; set; }

		#endregion

		#region Methods: Private

		/// <summary>
		/// True for the six connector kinds. WriteUIItemsData writes the drag group, caption and
		/// image URI only for these kinds.
		/// </summary>
		private static bool IsFlowElementItem(ProcessSchemaElementManagerItem item)
		{
			return new[] { ProcessSchemaElementManagerItemKind.SequenceFlow,
						   ProcessSchemaElementManagerItemKind.DataFlow,
						   ProcessSchemaElementManagerItemKind.MessageFlow,
						   ProcessSchemaElementManagerItemKind.ConditionalFlow,
						   ProcessSchemaElementManagerItemKind.DefaultFlow,
						   ProcessSchemaElementManagerItemKind.Association }.
					Any(k => k == item.Kind);
		}

		/// <summary>
		/// Builds the element from TypeName with the process schema as the only constructor
		/// argument, whatever the kind. Assembly.CreateInstance returns null when the type is not
		/// in this assembly, and the null-conditional call then skips initialization. Unlike
		/// CreateInstance, this method sets neither DragGroupName nor ManagerItem and has no user
		/// task fallback.
		/// </summary>
		private ProcessSchemaBaseElement CreateBaseElementInstance<TInstance>(ProcessSchema processSchema,
					ProcessSchemaElementManagerItem item)
					where TInstance : ProcessSchemaBaseElement
		{
			var instance = (TInstance)GetType().Assembly.CreateInstance(item.TypeName, false,
				System.Reflection.BindingFlags.CreateInstance, null, new object[] { processSchema },
				CultureInfo.InvariantCulture, null);
			instance?.InitializeProperties();
			return instance;
		}

		/// <summary>
		/// Chooses the constructor argument list for the item's class, so one class can serve
		/// several kinds. For example, the DefFlowUId entry has TypeName ProcessSchemaSequenceFlow
		/// and gets { schema, Default }, while the SequenceFlowUId entry gets { schema, Sequence }.
		/// Each list must match a constructor of the target type, or reflection throws.
		/// </summary>
		private object[] GetConstructorArgs(ProcessSchema processSchema, 
			ProcessSchemaElementManagerItem item) 
		{
			object[] args;
			switch (item.Kind) {
				case ProcessSchemaElementManagerItemKind.DefaultFlow:
					args = new object[] { processSchema, ProcessSchemaEditSequenceFlowType.Default };
					break;
				case ProcessSchemaElementManagerItemKind.SequenceFlow:
					args = new object[] { processSchema, ProcessSchemaEditSequenceFlowType.Sequence };
					break;
				case ProcessSchemaElementManagerItemKind.MessageFlow:
					args = new object[] { processSchema, ProcessSchemaEditSequenceFlowType.Message };
					break;
				case ProcessSchemaElementManagerItemKind.Gateway:
					// Among gateways, only the exclusive event-based one receives a gateway type
					// argument; all other gateways get just the schema.
					if (Equals(item.UId, ExclusiveEventBasedGatewayUId)) {
						args = new object[] { processSchema, ProcessSchemaEventBasedGatewayType.Exclusive };
					} else {
						args = new object[] { processSchema };
					}
					break;
				case ProcessSchemaElementManagerItemKind.Data:
					// Ordinal, case-sensitive match, so only an entry named exactly
					// CollectionDataObject gets the extra true argument.
					if (string.CompareOrdinal(item.Name, "CollectionDataObject") == 0) {
						args = new object[] { processSchema, true };
					} else {
						args = new object[] { processSchema };
					}
					break;
				// These two kinds share a constructor shape that takes a boolean; the boundary
				// kind passes true and the event subprocess kind passes false.
				case ProcessSchemaElementManagerItemKind.IntermediateBoundaryNonInterruptingEvent:
					args = new object[] { processSchema, true };
					break;
				case ProcessSchemaElementManagerItemKind.EventSubProcessNonInterruptingEvent:
					args = new object[] { processSchema, false };
					break;
				default:
					args = new object[] { processSchema };
					break;
			}
			return args;
		}

		private TInstance CreateInstance<TInstance>(ProcessSchema processSchema, ProcessSchemaElementManagerItem item) 
			where TInstance : ProcessSchemaBaseElement
		{
			var args = GetConstructorArgs(processSchema, item);
			// Looks the type up in this assembly without ignoring case. Configuration user tasks
			// whose ProcessSchema<Name> class is not compiled here come back as null.
			var instance = (TInstance)GetType().Assembly.CreateInstance(item.TypeName, false,
				System.Reflection.BindingFlags.CreateInstance, null, args,
				CultureInfo.InvariantCulture, null);
			// Fallback for user tasks with no compiled class: a ProcessSchemaUserTask is built
			// from the catalog UId and has its parameters synchronized. If TInstance is not
			// compatible, the `as` cast still leaves null.
			if (item.Kind == ProcessSchemaElementManagerItemKind.UserTask && instance == null) {
				var schema = new ProcessSchemaUserTask(processSchema, item.UId);
				((IParametrizedProcessSchemaElement)schema).SynchronizeParameters();
				instance = schema as TInstance;
			}
			// Applied to both the reflected and the fallback instance. ManagerItem links the
			// element back to the catalog entry it came from.
			if (instance != null) {
				instance.InitializeProperties();
				instance.DragGroupName = item.DragGroupName;
				instance.ManagerItem = item;
			}
			return instance;
		}

		/// <summary>
		/// Shortcut for entries whose class name and resource name are the same.
		/// </summary>
		private ProcessSchemaElementManagerItem AddItem(Guid uid,
			string name,
			string group,
			ProcessSchemaElementManagerItemKind kind,
			string dragGroupName) {
			return AddItem(uid, name, name, group, kind, dragGroupName);
		}

		/// <summary>
		/// Derives every naming field from the two names. For example, name "StartEvent" gives
		/// Caption key "ProcessSchemaStartEvent.Caption", Image "startevent-img-mainsmall.png",
		/// MenuImage "startevent-img-menu.png" and TypeName
		/// "DorraVex.Core.Process.ProcessSchemaStartEvent". Name stores resourceName, so the
		/// default flow is found by name as "DefaultFlow" but built as ProcessSchemaSequenceFlow. A
		/// null resourceName throws at ToLowerInvariant.
		/// </summary>
		private ProcessSchemaElementManagerItem AddItem(Guid uid,
			string name, string resourceName, string group,
			ProcessSchemaElementManagerItemKind kind,
			string dragGroupName) {
			string nameLower = resourceName.ToLowerInvariant();
			var item = new ProcessSchemaElementManagerItem {
				UId = uid,
				RealUId = uid,
				Name = resourceName,
				GroupCaption = new LocalizableString("DorraVex.Core", group),
				Caption = new LocalizableString("DorraVex.Core", "ProcessSchema" +
					resourceName + ".Caption"),
				Description = new LocalizableString("DorraVex.Core", "ProcessSchema" +
					resourceName + ".Description"),
				ImageList = "DorraVex.Core",
				Image = nameLower + "-img-mainsmall.png",
				MenuImage = nameLower + "-img-menu.png",
				TypeName = "DorraVex.Core.Process.ProcessSchema" + name,
				Kind = kind,
				DragGroupName = dragGroupName
			};
			Add(item);
			return item;
		}

		/// <summary>
		/// A saved user task schema can change the set of user task entries, so the catalog is
		/// marked for rebuild.
		/// </summary>
		private void OnItemSaved(object sender, SchemaManagerItemAfterSaveEventArgs e)
		{
			IsPrepared = false;
		}

		/// <summary>
		/// A removed user task schema must leave the catalog, so the next GetItems rebuilds it.
		/// </summary>
		private void OnItemRemoved(object sender, SchemaManagerItemAfterRemoveEventArgs e)
		{
			IsPrepared = false;
		}

		/// <summary>
		/// Exclusive and inclusive gateways may only use conditional and default flows, not plain
		/// sequence flows.
		/// </summary>
		private void AddGatewaysAllowedOutgoingSequenceFlows(ProcessSchemaElementManagerItem elementItem)
		{
			elementItem.AllowedOutgoingSequenceFlows.Add(ConditionalFlowUId);
			elementItem.AllowedOutgoingSequenceFlows.Add(DefFlowUId);
		}

		private void AddEventStandardAllowedOutgoingSequenceFlows(
			ProcessSchemaElementManagerItem elementItem) {
			elementItem.AllowedOutgoingSequenceFlows.Add(SequenceFlowUId);
			elementItem.AllowedOutgoingSequenceFlows.Add(ConditionalFlowUId);
			elementItem.AllowedOutgoingSequenceFlows.Add(DefFlowUId);
		}

		private void AddAllowedOutgoingSequenceFlows(ProcessSchemaElementManagerItem elementItem) {
			elementItem.AllowedOutgoingSequenceFlows.Add(SequenceFlowUId);
			elementItem.AllowedOutgoingSequenceFlows.Add(ConditionalFlowUId);
			elementItem.AllowedOutgoingSequenceFlows.Add(DefFlowUId);
		}

		/// <summary>
		/// Lanes are kept in the catalog so they can be instantiated, but they are hidden from the
		/// editor menu.
		/// </summary>
		private void InitializeRoles() {
			AddItem(LaneSetUId, "LaneSet", "Common.RolesProcessContainersGroupCaption",
					ProcessSchemaElementManagerItemKind.LaneSet, "LaneSet").IsVisible = false;
			AddItem(LaneUId, "Lane", "Common.RolesProcessContainersGroupCaption",
					ProcessSchemaElementManagerItemKind.Lane, "Lane").IsVisible = false;
		}

		/// <summary>
		/// All connectors are registered but hidden from the menu; the designer identifies them by
		/// drag group instead.
		/// </summary>
		private void InitializeSequenceFlows() {
			ProcessSchemaElementManagerItem item;
			item = AddItem(SequenceFlowUId, "SequenceFlow",
					"Common.ConnectionsProcessSequenceFlowsGroupCaption",
					ProcessSchemaElementManagerItemKind.SequenceFlow, "SequenceFlow");
			item.IsVisible = false;
			item.Image = "sequenceflow-img-mainsmall.png";
			item = AddItem(ConditionalFlowUId, "ConditionalFlow",
					"Common.ConnectionsProcessSequenceFlowsGroupCaption",
					ProcessSchemaElementManagerItemKind.ConditionalFlow, "SequenceFlow");
			item.IsVisible = false;
			item.Image = "conditionalflow-img-mainsmall.png";
			// Uses the SequenceFlow class with DefaultFlow resources; the kind then makes
			// GetConstructorArgs pass the Default flow type.
			item = AddItem(DefFlowUId, "SequenceFlow", "DefaultFlow",
					"Common.ConnectionsProcessSequenceFlowsGroupCaption",
					ProcessSchemaElementManagerItemKind.DefaultFlow, "SequenceFlow");
			item.IsVisible = false;
			item.Image = "defaultflow-img-mainsmall.png";
			AddItem(AssociationUId, "Association",
				"Common.ConnectionsProcessSequenceFlowsGroupCaption",
				ProcessSchemaElementManagerItemKind.Association, "Association").IsVisible =
					false;
		}

		/// <summary>
		/// All start events allow the standard three outgoing flows. The signal start event also
		/// has a parameters edit page.
		/// </summary>
		private void InitializeStartEvents() {
			ProcessSchemaElementManagerItem item;
			item = AddItem(StartEventUId, "StartEvent",
					"Common.StartEventsProcessEventsGroupCaption",
					ProcessSchemaElementManagerItemKind.Event, "Event");
			AddEventStandardAllowedOutgoingSequenceFlows(item);
			item = AddItem(StartMessageEventUId, "StartMessageEvent",
					"Common.StartEventsProcessEventsGroupCaption",
					ProcessSchemaElementManagerItemKind.Event, "Event");
			AddEventStandardAllowedOutgoingSequenceFlows(item);
			item = AddItem(StartSignalEventUId, "StartSignalEvent",
					"Common.StartEventsProcessEventsGroupCaption",
					ProcessSchemaElementManagerItemKind.Event, "Event");
			item.HasParametersEditPage = true;
			AddEventStandardAllowedOutgoingSequenceFlows(item);
		}

		private void InitializeIntermediateEvents() {
			ProcessSchemaElementManagerItem item;
			item = AddItem(IntermediateCatchMessageEventUId,
					"IntermediateCatchMessageEvent",
					"Common.IntermediateCatchEventsProcessEventsGroupCaption",
					ProcessSchemaElementManagerItemKind.Event, "Event");
			AddEventStandardAllowedOutgoingSequenceFlows(item);
			item = AddItem(IntermediateThrowMessageEventUId,
					"IntermediateThrowMessageEvent",
					"Common.IntermediateThrowEventsProcessEventsGroupCaption",
					ProcessSchemaElementManagerItemKind.Event, "Event");
			// Adds the same three flow identifiers as the event helper does.
			AddAllowedOutgoingSequenceFlows(item);
			item = AddItem(IntermediateThrowSignalEventUId,
					"IntermediateThrowSignalEvent",
					"Common.IntermediateThrowEventsProcessEventsGroupCaption",
					ProcessSchemaElementManagerItemKind.Event, "Event");
			AddEventStandardAllowedOutgoingSequenceFlows(item);
			item = AddItem(IntermediateCatchSignalEventUId,
					"IntermediateCatchSignalEvent",
					"Common.IntermediateCatchEventsProcessEventsGroupCaption",
					ProcessSchemaElementManagerItemKind.Event, "Event");
			item.HasParametersEditPage = true;
			AddEventStandardAllowedOutgoingSequenceFlows(item);
			item = AddItem(IntermediateCatchTimerEventUId,
					"IntermediateCatchTimerEvent",
					"Common.IntermediateCatchEventsProcessEventsGroupCaption",
					ProcessSchemaElementManagerItemKind.Event, "Event");
			AddEventStandardAllowedOutgoingSequenceFlows(item);
		}

		private void InitializeEvents() {
			InitializeStartEvents();
			InitializeIntermediateEvents();
			// The terminate event gets no allowed outgoing flows, so
			// HasAllowedOutgoingSequenceFlows stays false and WriteUIItemsData omits the list for
			// it.
			AddItem(TerminateEventUId, "TerminateEvent",
					"Common.EndEventsProcessEventsGroupCaption",
					ProcessSchemaElementManagerItemKind.Event, "Event");
		}

		private void InitializeGateways() {
			ProcessSchemaElementManagerItem item;
			item = AddItem(ExclusiveGatewayUId, "ExclusiveGateway",
					"Common.GatewaysProcessGatewaysGroupCaption",
					ProcessSchemaElementManagerItemKind.Gateway, "Gateway");
			AddGatewaysAllowedOutgoingSequenceFlows(item);
			item = AddItem(InclusiveGatewayUId, "InclusiveGateway",
					"Common.GatewaysProcessGatewaysGroupCaption",
					ProcessSchemaElementManagerItemKind.Gateway, "Gateway");
			AddGatewaysAllowedOutgoingSequenceFlows(item);
			item = AddItem(ParallelGatewayUId, "ParallelGateway",
					"Common.GatewaysProcessGatewaysGroupCaption",
					ProcessSchemaElementManagerItemKind.Gateway, "Gateway");
			// Parallel and event-based gateways allow only plain sequence flows out.
			item.AllowedOutgoingSequenceFlows.Add(SequenceFlowUId);
			item = AddItem(EventBasedGatewayUId, "EventBasedGateway",
					"Common.GatewaysProcessGatewaysGroupCaption",
					ProcessSchemaElementManagerItemKind.Gateway, "Gateway");
			item.AllowedOutgoingSequenceFlows.Add(SequenceFlowUId);
		}

		/// <summary>
		/// Registers the user tasks listed for the current workspace, ordered by Position. Each
		/// schema UId is resolved through the user task manager, first as a loaded instance and
		/// then from metadata. Entries that cannot be resolved, and EmailTemplateUserTask, are
		/// skipped. SendEmailUserTask and EmailUserTask are registered but hidden.
		/// </summary>
		private void AddConfigurationUserTasks() {
			var appConnection = Provider.AppConnection;
			var excludedUserTaskNames = new [] { "SendEmailUserTask", "EmailUserTask" };
			var userConnection = appConnection.SystemUserConnection;
			// Distinct applies to the UId and Position pair, so one schema listed at two positions
			// yields two rows. NOLOCK hints read rows without waiting for locks.
			var userTaskSchemaQuery = new Select(userConnection)
				.Distinct()
				.Column("SysProcessUserTask", "SysUserTaskSchemaUId")
				.Column("SysProcessUserTask", "Position")
				.From("SysProcessUserTask").WithHints(new NoLockHint())
				.InnerJoin("SysSchema").WithHints(new NoLockHint()).On("SysSchema", "UId")
					.IsEqual("SysProcessUserTask", "SysUserTaskSchemaUId")
				.InnerJoin("SysPackage").WithHints(new NoLockHint()).On("SysPackage", "Id")
					.IsEqual("SysSchema", "SysPackageId")
				.Where("SysPackage", "SysWorkspaceId").IsEqual(new QueryParameter(appConnection.Workspace.Id))
				.OrderByAsc("SysProcessUserTask", "Position");
			// Both the connection scope and the reader are disposed when the loop ends or an
			// exception is thrown.
			using (DBExecutor dbExecutor = userConnection.EnsureDBConnection()) {
				using (IDataReader reader = userTaskSchemaQuery.ExecuteReader(dbExecutor)) {
					while (reader.Read()) {
						var userTaskSchemaUId = reader.GetColumnValue<Guid>("SysUserTaskSchemaUId");
						var userTask = ProcessUserTaskSchemaManager.FindInstanceByUId(userTaskSchemaUId)
							?? ProcessUserTaskSchemaManager.FindInstanceFromMetaData(userTaskSchemaUId);
						if (userTask == null || userTask.Name == "EmailTemplateUserTask") {
							continue;
						}
						var item = AddItem(userTask.UId, userTask.Name, "Common.TasksProcessContainersGroupCaption",
							ProcessSchemaElementManagerItemKind.UserTask, "Task");
						if (excludedUserTaskNames.Contains(userTask.Name)) {
							item.IsVisible = false;
						}
						// A task schema with its own small image takes it from the "Schema" image
						// list instead of the core one; the image file name keeps its derived
						// value.
						if (userTask.SmallImage.HasValue) {
							item.ImageList = "Schema";
						}
						// Shows the parameters edit page flag only when the task schema names an
						// edit page.
						item.HasParametersEditPage = !userTask.ParametersEditPageSchemaUId.IsEmpty();
						AddAllowedOutgoingSequenceFlows(item);
					}
				}
			}
		}

		/// <summary>
		/// Built-in tasks that always exist. The formula task gets a parameters page, and the
		/// script task is flagged as having source code.
		/// </summary>
		private void AddCoreUserTasks() {
			ProcessSchemaElementManagerItem item = AddItem(FormulaTaskUId, "FormulaTask",
				"Common.TasksProcessContainersGroupCaption", ProcessSchemaElementManagerItemKind.Task,
				"Task");
			item.HasParametersEditPage = true;
			AddAllowedOutgoingSequenceFlows(item);
			item = AddItem(ScriptTaskUId, "ScriptTask", "Common.TasksProcessContainersGroupCaption",
				ProcessSchemaElementManagerItemKind.Task, "Task");
			item.HasSourceCode = true;
			AddAllowedOutgoingSequenceFlows(item);
			item = AddItem(UserTaskUId, "UserTask", "Common.TasksProcessContainersGroupCaption",
				ProcessSchemaElementManagerItemKind.Task, "Task");
			AddAllowedOutgoingSequenceFlows(item);
			item = AddItem(SubProcessUId, "SubProcess",
					"Common.TasksProcessContainersGroupCaption",
					ProcessSchemaElementManagerItemKind.SubProcess, "SubProcess");
			AddAllowedOutgoingSequenceFlows(item);
			item = AddItem(EventSubProcessUId, "EventSubProcess",
					"Common.TasksProcessContainersGroupCaption",
					ProcessSchemaElementManagerItemKind.EventSubProcess, "EventSubProcess");
			AddAllowedOutgoingSequenceFlows(item);
		}

		/// <summary>
		/// Configuration user tasks are added first, so they come before the built-in tasks in
		/// catalog and serialization order.
		/// </summary>
		private void InitializeTasks() {
			AddConfigurationUserTasks();
			AddCoreUserTasks();
		}

		private void InitializeArtifacts() {
			AddItem(TextAnnotationUId, "TextAnnotation", "Common.ArtifactsProcessContainersGroupCaption",
				ProcessSchemaElementManagerItemKind.TextAnnotation, "TextAnnotation").IsVisible = false;
			AddItem(GroupUId, "Group", "Common.ArtifactsProcessContainersGroupCaption",
					ProcessSchemaElementManagerItemKind.Group, "Group").IsVisible = false;
		}

		/// <summary>
		/// Writes the identifiers as an object with keys Item0, Item1 and so on. A null sequence
		/// writes nothing at all, not even an empty object.
		/// </summary>
		private void WriteIdsUIData(DataWriter writer, string propertyName, IEnumerable<Guid> values) {
			if (values == null) {
				return;
			}
			int i = 0;
			writer.WriteStartObject(propertyName);
			foreach (Guid value in values) {
				writer.WriteValue("Item" + (i++), typeof(Guid), value, Guid.Empty);
			}
			writer.WriteFinishObject();
		}

		#endregion

		#region Methods: Protected

		/// <summary>
		/// Creates an item collection.
		/// </summary>
		/// <returns>new item collection.</returns>
		protected override IManagerItemCollection<IManagerItem> CreateItemCollection() {
			// Returns the field created in the constructor, so the base class and GetItems work on
			// the same collection.
			return _items;
		}

		/// <summary>
		/// Creates the element of the item in a new empty process schema and keeps it on the item.
		/// </summary>
		protected override ProcessSchemaBaseElement InitializeInstance(ProcessSchemaElementManagerItem item) {
			// Each call builds a new empty ProcessSchema as owner, and the resulting element is
			// cached on the item's Instance.
			var processSchema = new ProcessSchema(Provider.UserConnection.ProcessSchemaManager);
			item.Instance = CreateBaseElementInstance<ProcessSchemaBaseElement>(processSchema, item);
			return item.Instance;
		}

		/// <summary>
		/// Same as InitializeInstance; a type that is not found gives a null instance.
		/// </summary>
		protected override ProcessSchemaBaseElement InitializeSafeInstance(ProcessSchemaElementManagerItem item) {
			// Does not catch anything extra: a missing type already gives a null instance in
			// CreateBaseElementInstance.
			return InitializeInstance(item);
		}

		/// <summary>
		/// The call order fixes the order of entries: tasks, events, gateways, connectors, lanes,
		/// then artifacts.
		/// </summary>
		protected void InitializeItems() {
			InitializeTasks();
			InitializeEvents();
			InitializeGateways();
			InitializeSequenceFlows();
			InitializeRoles();
			InitializeArtifacts();
		}

		#endregion

		#region Methods: Public

		/// <summary>
		/// Stores the configuration, runs the base setup, then hooks the user task manager's
		/// events. Each call adds another handler pair.
		/// </summary>
		public override void Initialize(ManagerProvider provider, ManagerProviderConfigurationElement
			configuration) {
			_configuration = configuration;
			base.Initialize(provider, configuration);			
			ProcessUserTaskSchemaManager.ItemSaved += new EventHandler<SchemaManagerItemAfterSaveEventArgs>(
					OnItemSaved);
			ProcessUserTaskSchemaManager.ItemRemoved +=
					new EventHandler<SchemaManagerItemAfterRemoveEventArgs>(OnItemRemoved);
		}

		/// <summary>
		/// Returns the cached catalog while prepared. Otherwise it clears it, rebuilds it from code
		/// and the database, and marks it prepared.
		/// </summary>
		public override IEnumerable<ProcessSchemaElementManagerItem> GetItems() {
			if (IsPrepared) {
				return base.GetItems();
			}
			// Clearing first drops entries for user tasks that were removed since the last build.
			_items.Clear();
			InitializeItems();
			IsPrepared = true;
			return base.GetItems();
		}

		public TInstance CreateInstanceByUId<TInstance>(ProcessSchema processSchema, Guid uid)
				where TInstance : ProcessSchemaBaseElement {
			// The entry is looked up by identifier, and CreateInstance then applies the
			// constructor arguments for its kind.
			return CreateInstance<TInstance>(processSchema, GetItemByUId(uid));
		}

		/// <summary>
		/// Matches against the stored Name, which is the resource name, and returns null when no
		/// entry has that name.
		/// </summary>
		public TInstance CreateInstanceByName<TInstance>(ProcessSchema processSchema, string name)
				where TInstance : ProcessSchemaBaseElement {
			ProcessSchemaElementManagerItem item = FindItemByName(name);
			if (item != null) {
				return CreateInstance<TInstance>(processSchema, item);
			}
			return null;
		}

		/// <summary>
		/// Writes UI items data to the writer.
		/// </summary>
		public void WriteUIItemsData(DataWriter writer) {
			// Produces { ElementManagerItems: { Item0: {...}, Item1: {...} } }, numbered in
			// catalog order. GetItems is called here, so serializing also rebuilds an unprepared
			// catalog.
			int i = 0;
			writer.WriteStartObject("ElementManagerItems");
			foreach (ProcessSchemaElementManagerItem item in GetItems()) {
				writer.WriteStartObject("Item" + (i++));
				writer.WriteValue("Id", item.UId, Guid.Empty);
				// Only connectors carry their drag group, caption and image here.
				if (IsFlowElementItem(item)) {
					writer.WriteValue("DragGroupName", item.DragGroupName, string.Empty);
					writer.WriteValue("Caption", item.Caption.Value, string.Empty);
					// The image URI is written only when both the image list and the image name
					// are set.
					if (!string.IsNullOrEmpty(item.ImageList) &&
							!string.IsNullOrEmpty(item.Image)) {
						writer.WriteValue("ImageUri",
							ImageUrlBuilder.GetImageUrl(item.ImageList, item.Image, "res"),
							string.Empty);
					}
				}
				writer.WriteValue("HasParametersEditPage", item.HasParametersEditPage, false);
				writer.WriteValue("HasSourceCode", item.HasSourceCode, false);
				// Checks the backing field through the flag, so entries with no flow list do not
				// allocate an empty collection and write no AllowedOutgoingSequenceFlows object.
				if (item.HasAllowedOutgoingSequenceFlows) {
					WriteIdsUIData(writer, "AllowedOutgoingSequenceFlows",
						item.AllowedOutgoingSequenceFlows);
				}
				writer.WriteFinishObject();
			}
			writer.WriteFinishObject();
		}
		#endregion
	}
}
