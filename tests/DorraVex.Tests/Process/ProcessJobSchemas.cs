namespace DorraVex.Tests.Process
{
	using System;
	using System.Linq;
	using DorraVex.Common;
	using DorraVex.Core;
	using DorraVex.Core.DB;
	using DorraVex.Core.Process;
	using DorraVex.Tests.PostgreSql;
	using Xunit;

	/// <summary>
	/// Process schemas of the process jobs' tests, saved through <see cref="ProcessSchemaManager"/> in a package of
	/// their own (start event → the elements that a test adds → end).
	/// </summary>
	internal static class ProcessJobSchemas
	{

		private const string PackageName = "UsrProcessJobsTests";

		private static Guid EnsurePackage(UserConnection userConnection) {
			Guid packageId = new Select(userConnection).Column("Id").From("SysPackage")
				.Where("Name").IsEqual(Column.Parameter(PackageName)).ExecuteScalar<Guid>();
			if (packageId.IsEmpty()) {
				packageId = Guid.NewGuid();
				new Insert(userConnection).Into("SysPackage")
					.Set("Id", Column.Parameter(packageId)).Set("UId", Column.Parameter(packageId))
					.Set("Name", Column.Parameter(PackageName))
					.Set("SysWorkspaceId", Column.Parameter(userConnection.Workspace.Id))
					.Execute();
			}
			return packageId;
		}

		/// <summary>
		/// Creates the schema: the start event that <paramref name="createStart"/> makes (a plain start event when
		/// null), then the elements that
		/// <paramref name="addElements"/> adds in a row, then a terminate event; in the tests' package unless
		/// <paramref name="packageUId"/> names another.
		/// </summary>
		public static ISchemaManagerItem<ProcessSchema> Create(UserConnection userConnection, string name,
				Func<ProcessSchema, ProcessSchemaStartEvent> createStart,
				Func<ProcessSchema, ProcessSchemaFlowElement[]> addElements, Guid? packageUId = null) {
			GeneralResourceStorage.CurrentCulture = GeneralResourceStorage.DefCulture;
			ProcessSchemaManager manager = userConnection.ProcessSchemaManager;
			Guid packageId = packageUId ?? EnsurePackage(userConnection);
			var item = (ISchemaManagerItem<ProcessSchema>)((ISchemaManager)manager)
				.CreateSchema(name, null, userConnection, true);
			ProcessSchema schema = item.Instance;
			schema.IsInterpretable = true;
			schema.SerializeToDB = true;
			schema.CreatedInPackageId = packageId;
			schema.PackageUId = packageId;
			item.PackageUId = packageId;
			Guid laneUId = AddLane(schema);
			ProcessSchemaFlowElement previous = Add(schema,
				createStart?.Invoke(schema) ?? new ProcessSchemaStartEvent(schema), laneUId);
			foreach (ProcessSchemaFlowElement element in addElements(schema)) {
				AddFlow(schema, previous, Add(schema, element, laneUId));
				previous = element;
			}
			AddFlow(schema, previous, Add(schema, new ProcessSchemaTerminateEvent(schema), laneUId));
			return item;
		}

		/// <summary>
		/// Saves the schema that <see cref="Create"/> makes, under <paramref name="name"/> with a suffix of its own.
		/// </summary>
		public static ProcessSchema Save(UserConnection userConnection, string name,
				Func<ProcessSchema, ProcessSchemaStartEvent> createStart,
				Func<ProcessSchema, ProcessSchemaFlowElement[]> addElements) {
			ProcessSchemaManager manager = userConnection.ProcessSchemaManager;
			ISchemaManagerItem<ProcessSchema> item = Create(userConnection,
				name + Guid.NewGuid().ToString("N").Substring(0, 8), createStart, addElements);
			manager.Save(userConnection, item, true);
			return manager.GetInstanceFromMetaData(item.UId);
		}

		/// <summary>
		/// Saves the schema forced to compile, builds the workspace and starts the library anew, which loads the build.
		/// </summary>
		internal static PostgreSqlApp StartCompiled(PostgreSqlApp app, ISchemaManagerItem<ProcessSchema> item) {
			item.Instance.UseForceCompile = true;
			item.Assign(item.Instance);
			app.UserConnection.ProcessSchemaManager.Save(app.UserConnection, item, true);
			return app.BuildWorkspaceAndStart();
		}

		/// <summary>
		/// Removes the schemas of the tests' package through <see cref="ProcessSchemaManager"/> (with what they
		/// listen and schedule), then the package, so a later workspace clean-up finds no package without a repository.
		/// </summary>
		public static void DeletePackage(UserConnection userConnection) {
			Guid packageUId = new Select(userConnection).Column("UId").From("SysPackage")
				.Where("Name").IsEqual(Column.Parameter(PackageName)).ExecuteScalar<Guid>();
			if (packageUId.IsEmpty()) {
				return;
			}
			ProcessSchemaManager manager = userConnection.ProcessSchemaManager;
			foreach (ISchemaManagerItem<ProcessSchema> item in manager.GetItems()
					.Where(item => item.PackageUId == packageUId).OrderByDescending(item => item.Instance.Version).ToList()) {
				manager.RemoveItemByUId(item.UId, userConnection);
			}
			DorraVex.Tests.Packages.PackageInstallTests.DeletePackages(userConnection, () => new Select(userConnection)
				.Column("Id").From("SysPackage").Where("UId").IsEqual(Column.Parameter(packageUId)) as Select);
			DorraVex.Core.DI.CoreApiContainer.Resolve<ISysEntityPrcStartEventsHelper>().ClearCache();
		}

		/// <summary>
		/// Adds a lane set with one lane to the schema and gives the lane's UId.
		/// </summary>
		internal static Guid AddLane(ProcessSchema schema) {
			var laneSet = new ProcessSchemaLaneSet(schema) { UId = Guid.NewGuid(), Name = "LaneSet1" };
			schema.LaneSets.Add(laneSet);
			var lane = new ProcessSchemaLane(schema) { UId = Guid.NewGuid(), Name = "Lane1", ContainerUId = laneSet.UId };
			laneSet.Lanes.Add(lane);
			return lane.UId;
		}

		/// <summary>
		/// Adds the element to the lane, named after its type; a node is logged.
		/// </summary>
		internal static T Add<T>(ProcessSchema schema, T element, Guid laneUId) where T : ProcessSchemaFlowElement {
			element.UId = Guid.NewGuid();
			element.Name = element.GetType().Name + schema.FlowElements.Count;
			element.ContainerUId = laneUId;
			if (element is ProcessSchemaFlowNode node) {
				node.IsLogging = true;
			}
			schema.FlowElements.Add(element);
			return element;
		}

		/// <summary>
		/// Adds a flow of the type from the source to the target; one with a condition is a conditional flow.
		/// </summary>
		internal static void AddFlow(ProcessSchema schema, ProcessSchemaFlowElement source,
				ProcessSchemaFlowElement target,
				ProcessSchemaEditSequenceFlowType flowType = ProcessSchemaEditSequenceFlowType.Sequence,
				string condition = null) {
			ProcessSchemaSequenceFlow flow = condition == null
				? new ProcessSchemaSequenceFlow(schema, flowType)
				: new ProcessSchemaConditionalFlow(schema) { FlowType = flowType };
			flow.UId = Guid.NewGuid();
			flow.Name = "Flow" + schema.FlowElements.Count;
			flow.SourceRefUId = source.UId;
			flow.TargetRefUId = target.UId;
			flow.ConditionExpression = condition;
			schema.FlowElements.Add(flow);
		}

		/// <summary>
		/// Adds an Integer parameter of the name to the schema.
		/// </summary>
		internal static ProcessSchemaParameter AddParameter(UserConnection userConnection, ProcessSchema schema,
				string name) {
			var parameter = new ProcessSchemaParameter(schema) {
				UId = Guid.NewGuid(),
				Name = name,
				DataValueType = userConnection.DataValueTypeManager.GetInstanceByName("Integer")
			};
			schema.Parameters.Add(parameter);
			return parameter;
		}

	}
}
