/*
 * Builds an in-memory process schema that draws the workspace's packages as a layered dependency
 * diagram. GetPackagesProcess loads the packages from database storage and hands them to
 * CreatePackagesProcessSchema. That method adds a lane set, a lane inside it, one script-task node
 * per package in that lane, and one sequence flow per dependency. Each node's row is its
 * dependency depth, computed recursively and memoised in _packageHierarchyMaxLevels, and
 * LayOutElementsByLevels centres every row horizontally. Nodes are created before links because
 * each flow refers to node UIds, which equal the package UIds.
 */
namespace DorraVex.Core.Packages
{

	#region Using Directives.

	using System;
	using System.Collections.Generic;
	using System.Collections.ObjectModel;
	using System.Drawing;
	using System.Linq;
	using System.Text;
	using DorraVex.Common;
	using DorraVex.Core;
	using DorraVex.Core.Process;

	#endregion

	/// <summary>
	/// Представляет утилиты для создания диаграммы из зависимостей в хранилище пакетов.
	/// </summary>
	public class PackageStorageDiagramUtilities : IPackageStorageDiagramUtilities
	{

		#region Fields: Private.

		/// <summary>
		/// Node size in diagram units; the layout also puts a fixed 100-unit gap between columns
		/// and between rows.
		/// </summary>
		private const int PackageElementWidth = 70;
		private const int PackageElementHeight = 56;

		private readonly UserConnection _userConnection;
		/// <summary>
		/// Depth memo keyed by package name, so packages sharing a name share one depth;
		/// AddPackageElements recreates it, and it must exist before GetHierarchicalMaxLevel runs.
		/// </summary>
		private Dictionary<string, int> _packageHierarchyMaxLevels;
		private ProcessSchemaElementManager _processSchemaElementManager;

		#endregion

		#region Constructors: Public

		public PackageStorageDiagramUtilities(UserConnection userConnection) {
			_userConnection = userConnection;
		}

		#endregion
		#region Properties: Private

		/// <summary>
		/// Fetched on first use, with GetItems called once before the manager is cached for later
		/// element creation.
		/// </summary>
		private ProcessSchemaElementManager ProcessSchemaElementManager {
			get {
				if (_processSchemaElementManager == null) {
					_processSchemaElementManager =
					(ProcessSchemaElementManager)_userConnection.UserManagerProvider.GetManager("ProcessSchemaElementManager");
					_processSchemaElementManager.GetItems();
				}
				return _processSchemaElementManager;
			}
		}

		private ProcessSchemaManager ProcessSchemaManager {
			get {
				return _userConnection.ProcessSchemaManager;
			}
		}

		#endregion

		#region Methods: Private

		/// <summary>
		/// Rows are taken in key order, and the row index counts them, so gaps in depth keys leave
		/// no empty rows; null or empty input does nothing. Example with width 70, height 56 and
		/// rows {1: a,b,c; 2: d}: schemeWidth = 210 + 200 = 410; row 1 has y = 40 and x = 60, 230,
		/// 400; row 2 has y = 40 + 156 = 196, x0 = (410 - 70) / 2 = 170, and x = 230, so d sits
		/// under b.
		/// </summary>
		private static void LayOutElementsByLevels(Dictionary<int, Collection<ProcessSchemaFlowNode>> levels,
			int elementHeight, int elementWidth) {
			if (levels.IsNullOrEmpty()) {
				return;
			}
			int columnsCount = levels.Max(item => item.Value.Count);
			int schemeWidth = elementWidth * columnsCount + 100 * (columnsCount - 1);
			var levelNumber = 0;
			foreach (var level in levels.OrderBy(item => item.Key)) {
				Collection<ProcessSchemaFlowNode> elements = level.Value;
				int y = 40 + levelNumber++ * (100 + elementHeight);
				int elementsWidth = elementWidth * elements.Count + 100 * (elements.Count - 1);
				// Integer division, so an odd leftover width rounds the offset down.
				int x0 = (schemeWidth - elementsWidth) / 2;
				int columnNumber = 0;
				foreach (ProcessSchemaFlowNode element in elements) {
					int x = 60 + x0 + (elementWidth + 100) * columnNumber++;
					element.Position = new Point(x, y);
				}
			}
		}

		/// <summary>
		/// Depth is 1 for a package with no dependencies, otherwise one more than its deepest
		/// dependency. For example, if C depends on B and B on A, then A = 1, B = 2 and C = 3.
		/// Shared ancestors are computed once because of the memo.
		/// </summary>
		private int GetHierarchicalMaxLevel(Package package) {
			string currentPackageName = package.Name;
			if (_packageHierarchyMaxLevels.ContainsKey(currentPackageName)) {
				return _packageHierarchyMaxLevels[currentPackageName];
			}
			int hierarchicalMaxLevel = 1;
			foreach (Package parent in package.DependsOn) {
				// Высота дочернего элемента зависит от высоты родительского.
				hierarchicalMaxLevel = Math.Max(hierarchicalMaxLevel, GetHierarchicalMaxLevel(parent) + 1);
			}
			_packageHierarchyMaxLevels[currentPackageName] = hierarchicalMaxLevel;
			return hierarchicalMaxLevel;
		}

		/// <summary>
		/// Horizontal container for the lane; CreateLane needs its UId.
		/// </summary>
		private ProcessSchemaLaneSet CreateLaneSet(ProcessSchema processSchema) {
			ProcessSchemaLaneSet laneSet =
				ProcessSchemaElementManager.CreateInstanceByName<ProcessSchemaLaneSet>(processSchema, "LaneSet");
			laneSet.UId = Guid.NewGuid();
			laneSet.IsExpanded = true;
			laneSet.Direction = ProcessSchemaPoolDirectionType.Horizontal;
			laneSet.Size = new Size(100, 500);
			laneSet.ContainerItemIndex = 1;
			laneSet.AddToProcessSchema();
			laneSet.Caption = string.Empty;
			return laneSet;
		}

		private ProcessSchemaLane CreateLane(ProcessSchema processSchema, Guid containerUId) {
			ProcessSchemaLane lane = ProcessSchemaElementManager.CreateInstanceByName<ProcessSchemaLane>(processSchema, "Lane");
			lane.UId = Guid.NewGuid();
			lane.IsExpanded = true;
			lane.Size = new Size(150, 500);
			lane.ContainerItemIndex = 1;
			lane.ContainerUId = containerUId;
			lane.AddToProcessSchema();
			lane.Caption = string.Empty;
			return lane;
		}

		/// <summary>
		/// The node takes the descriptor's UId, so dependency links can point at packages by UId;
		/// the name suffix is the schema's flow-element count at creation time.
		/// </summary>
		private ProcessSchemaTask CreateElement(ProcessSchema processSchema, Descriptor descriptor, Guid containerUId) {
			ProcessSchemaTask element = ProcessSchemaElementManager.CreateInstanceByName<ProcessSchemaTask>(processSchema, "ScriptTask");
			element.UId = descriptor.UId;
			element.Name = "Element" + processSchema.FlowElements.Count;
			element.ContainerUId = containerUId;
			element.AddToProcessSchema();
			element.Caption = descriptor.Name;
			element.CreatedInSchemaUId = processSchema.UId;
			return element;
		}

		private ProcessSchemaTask CreatePackageElement(ProcessSchema processSchema, Package package, Guid containerUId) {
			var element = CreateElement(processSchema, package, containerUId);
			element.ImageList = "DorraVex.WebApp";
			element.ImageName = "solutionexplorermodule-itemgroup.png";
			return element;
		}

		private ProcessSchemaSequenceFlow CreateLinkElement(ProcessSchema processSchema, Guid sourceUId, Guid targetUId) {
			ProcessSchemaSequenceFlow element = ProcessSchemaElementManager.CreateInstanceByName<ProcessSchemaSequenceFlow>(processSchema,
				"SequenceFlow");
			element.UId = Guid.NewGuid();
			element.Caption = null;
			element.SourceRefUId = sourceUId;
			element.TargetRefUId = targetUId;
			element.VisualType = ProcessSchemaSequenceFlowVisualType.AutoPolyline;
			element.AddToProcessSchema();
			return element;
		}

		/// <summary>
		/// Resets the depth memo for this build, then groups the nodes by depth before laying them
		/// out.
		/// </summary>
		private void AddPackageElements(ProcessSchema processSchema, IEnumerable<Package> packages, Guid containerUId) {
			_packageHierarchyMaxLevels = new Dictionary<string, int>();
			var levels = new Dictionary<int, Collection<ProcessSchemaFlowNode>>();
			foreach (Package package in packages) {
				ProcessSchemaFlowNode element = CreatePackageElement(processSchema, package, containerUId);
				int hierarchicalMaxLevel = GetHierarchicalMaxLevel(package);

				DictionaryUtilities.ForceGetValue(levels, hierarchicalMaxLevel).Add(element);
			}
			LayOutElementsByLevels(levels, PackageElementHeight, PackageElementWidth);
		}
		
		/// <summary>
		/// Each arrow runs from the dependent package to a package it depends on.
		/// </summary>
		private void AddPackageDependencies(ProcessSchema processSchema, Package package) {
			foreach (Package parent in package.DependsOn) {
				var flow = CreateLinkElement(processSchema, package.UId, parent.UId);
				flow.SourceSequenceFlowPointLocalPosition = new Point(0, 1);
				flow.TargetSequenceFlowPointLocalPosition = new Point(0, -1);
				flow.StrokeColor = Color.FromArgb(255, 234, 206, 181);
			}
		}

		private void AddPackagesDependencies(ProcessSchema processSchema, IEnumerable<Package> packages) {
			foreach (Package package in packages) {
				AddPackageDependencies(processSchema, package);
			}
		}

		/// <summary>
		/// Order matters: container, lane, nodes, then links, and only then the localizable values.
		/// </summary>
		private ProcessSchema CreatePackagesProcessSchema(IEnumerable<Package> packages) {
			var processSchema = new ProcessSchema(ProcessSchemaManager);
			processSchema.InitializePrimaryInfo();
			processSchema.UId = Guid.NewGuid();

			ProcessSchemaLaneSet laneSet = CreateLaneSet(processSchema);
			ProcessSchemaLane lane = CreateLane(processSchema, laneSet.UId);
			
			AddPackageElements(processSchema, packages, lane.UId);
			AddPackagesDependencies(processSchema, packages);

			processSchema.InitializeLocalizableValues();
			processSchema.LoadLocalizableValues();
			return processSchema;
		}

		/// <summary>
		/// Writes the element's UI data as JSON with default values included and invariant culture,
		/// then serialises that text again, giving a JSON string literal.
		/// </summary>
		private string Serialize(IUIDataSerializable element) {
			var result = new StringBuilder();
			using (
				var writer = new ProcessJsonDataWriter(new JsonDataWriterSettings {
						WriteDefValues = true
					}, new System.IO.StringWriter(result, System.Globalization.CultureInfo.InvariantCulture))) {
				element.WriteUIData(writer);
			}
			return DorraVex.Common.Json.Json.Serialize(result.ToString());
		}

		#endregion

		#region Methods: Public

		/// <summary>
		/// Loads only package-level data for the current workspace before building the diagram.
		/// </summary>
		public ProcessSchema GetPackagesProcess() {
			var packageStorage = new PackageDBStorage(_userConnection.AppConnection,
				_userConnection.Workspace.Id);
			packageStorage.LoadOptions.SetLoadOnlyPackagesOptions();
			packageStorage.Load();
			return CreatePackagesProcessSchema(packageStorage.Packages);
		}

		#endregion

	}
}
