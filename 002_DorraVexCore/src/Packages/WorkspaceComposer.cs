/*
 * Groups packages into modules and orders those modules for compilation. Compose fills a
 * package-to-module map in two passes over the schemas. First, packages with non-extending schemas
 * get a module each. Then each extending schema folds its package's module into the module of its
 * parent schema's package. SortModules derives module dependencies from schema parents and package
 * dependencies and sorts the modules topologically; when the sort finds a cycle, the modules in it
 * are merged into one and the whole calculation repeats. Both caches live on the instance and are
 * reset by every Compose call, so calls on one instance must not overlap.
 */
using DorraVex.Common;
using System;
using System.Collections.Generic;
using System.Linq;

namespace DorraVex.Core.Packages
{

	public class WorkspaceComposer : IWorkspaceComposer
	{
		#region Constants: Private

		private const string ResourceManagerName = "DorraVex.Core";

		private const string InheritanceString = "-->";

		#endregion

		#region Fields: Private

		/// <summary>
		/// Maps each package to its current module. Merges repoint packages, so several keys can
		/// share one module, and modules that lose all their keys drop out of the Distinct view in
		/// SortModules.
		/// </summary>
		private IDictionary<Package, ModuleDescriptor> _cache;

		private IDictionary<Package, IEnumerable<Package>> _packageDependenciesCache;

		private static readonly global::Common.Logging.ILog _log = global::Common.Logging.LogManager.GetLogger("Build");

		#endregion

		#region Methods: Private

		private void ProcessSimpleSchema(SchemaDescriptor schema)
		{
			if (_cache.TryGetValue(schema.Package, out ModuleDescriptor module)) {
				module.AddPackage(schema.Package);
				return;
			}
			module = new ModuleDescriptor(schema.Package.Name);
			module.AddPackage(schema.Package);
			_cache.Add(schema.Package, module);
		}

		private void ProcessExtensionSchema(SchemaDescriptor schema)
		{
			// The parent's package must already be mapped, which the first pass in Compose ensures
			// for parents with non-extending schemas; otherwise the indexer throws
			// KeyNotFoundException.
			var destModule = _cache[schema.Parent.Package];
			if (!_cache.TryGetValue(schema.Package, out var srcModule)) {
				destModule.AddPackage(schema.Package);
				_cache.Add(schema.Package, destModule);
				return;
			}
			if (srcModule == destModule) {
				return;
			}
			// When the modules differ, every package of the source module moves into the
			// destination and is remapped, which leaves the source module with no keys.
			foreach (var package in srcModule.Packages) {
				destModule.AddPackage(package);
				_cache[package] = destModule;
			}
		}

		/// <summary>
		/// Replaces parents that have no schemas with their own nearest parents that do, because
		/// packages without schemas never enter _cache. Example: A depends on B with no schemas and
		/// B depends on C with schemas, so A yields {C}. Results are memoized per package.
		/// </summary>
		private IEnumerable<Package> GetNotEmptyParentPackages(Package package)
		{
			if(_packageDependenciesCache.TryGetValue(package, out var dependsOnPackages)) {
				return dependsOnPackages;
			}
			var hashSet = new HashSet<Package>();
			foreach (var parent in package.DependsOn) {
				if (parent.Schemas.IsNullOrEmpty()) {
					hashSet.AddRange(GetNotEmptyParentPackages(parent));
				} else {
					hashSet.Add(parent);
				}
			}
			_packageDependenciesCache.Add(package, hashSet);
			return hashSet;
		}

		private void AddDependenciesBySchemaParent(ModuleDescriptor module)
		{
			var dependencies = module.Packages
				.SelectMany(pkg => pkg.Schemas
					.Where(c => c.Parent != null));
			foreach (var dependency in dependencies) {
				module.AddDependency(_cache[dependency.Parent.Package]);
			}
		}

		private void AddDependenciesByPackage(ModuleDescriptor module)
		{
			foreach (var package in module.Packages) {
				var dependencies = GetNotEmptyParentPackages(package);
				foreach (var dependsOnPackage in dependencies) {
					module.AddDependency(_cache[dependsOnPackage]);
				}
			}
		}

		private void CalculateModuleDependencies(IEnumerable<ModuleDescriptor> modules)
		{
			foreach (var module in modules) {
				// Cleared on every pass because merges replace modules, and dependencies from an
				// earlier pass would point at discarded ones.
				module.ClearDependsOnModules();
				AddDependenciesBySchemaParent(module);
				AddDependenciesByPackage(module);
			}
		}

		private IEnumerable<ModuleDescriptor> SortModules()
		{
			IList<ModuleDescriptor> modules;
			IEnumerable<ModuleDescriptor> sortedModules;
			while (true) {
				_log.Info(new LocalizableString(ResourceManagerName, "WorkspaceComposer.Message.SortModules"));
				modules = _cache.Values.Distinct().ToList();
				// With zero or one module there is nothing to order, so dependencies are not
				// calculated.
				if (modules.Count < 2) {
					return modules;
				}
				CalculateModuleDependencies(modules);
				try {
					sortedModules = SortByTopology(modules);
				} catch (WorkspaceComposerLoopsException ex) {
					// For a loop of modules A and B the message reads A-->B-->A.
					var loopMessage = string.Join(InheritanceString, ex.ModulesLoop.Select(m => m.Name)) + InheritanceString
						+ ex.ModulesLoop.First().Name;
					_log.Info(string.Format(
						new LocalizableString(ResourceManagerName, "WorkspaceComposer.Exception.ModulesListHasLoops"), loopMessage));
					var ModulesLoopList = ex.ModulesLoop.ToList();
					MergeModulesWithCyclicalDependenciesIntoSingleModule(ModulesLoopList);
					continue;
				}
				break;
			}
			return sortedModules;
		}

		private void MergeModulesWithCyclicalDependenciesIntoSingleModule(IList<ModuleDescriptor> loopModules)
		{
			if (!loopModules.Any()) {
				return;
			}
			// The merged module takes the first loop member's name. The old modules vanish from
			// the next Distinct because no package maps to them any longer.
			var resultModule = new ModuleDescriptor(loopModules[0].Name);
			foreach (var module in loopModules) {
				foreach (var package in module.Packages) {
					resultModule.AddPackage(package);
					_cache[package] = resultModule;
				}
			}
		}

		#endregion

		#region Method: Internal

		internal IEnumerable<ModuleDescriptor> SortByTopology(IList<ModuleDescriptor> modules)
		{
			try {
				// Library loop errors are rethrown as WorkspaceComposerLoopsException carrying the
				// loop, which SortModules catches to merge it.
				return modules.OrderByTopology().Reverse();
			} catch (TopologicalSorterLoopsException<ModuleDescriptor> ex) {
				throw new WorkspaceComposerLoopsException(ex.Loop);
			}
		}

		#endregion

		#region Methods: Public

		public IEnumerable<ModuleDescriptor> Compose(PackageStorage storage)
		{
			_packageDependenciesCache = new Dictionary<Package, IEnumerable<Package>>();
			_cache = new Dictionary<Package, ModuleDescriptor>();
			// Two separate passes let extension schemas find their parents' modules no matter how
			// the schemas are ordered in storage.
			foreach (var schema in storage.Schemas) {
				if (!schema.ExtendParent) {
					ProcessSimpleSchema(schema);
				}
			}
			foreach (var schema in storage.Schemas) {
				if (schema.ExtendParent) {
					ProcessExtensionSchema(schema);
				}
			}
			return SortModules();
		}

		#endregion

	}

}
