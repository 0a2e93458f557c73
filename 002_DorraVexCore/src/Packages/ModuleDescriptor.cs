/*
 * Build unit that groups packages and depends on other modules. It serves as a graph node and as a
 * build item whose ItemName and ModuleFileName both come from a cached Hash string. AddPackage and
 * AddDependency reset that cache whenever they actually change a set. The private Build* helpers
 * append text to a StringBuilder. For each package they write its name, version, integrated
 * modification time, and the timestamps of its schemas and reference assemblies; for each
 * dependency they write its module hash.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Globalization;
using System.Linq;
using System.Text;
using DorraVex.Common;

namespace DorraVex.Core.Packages
{
	[DebuggerDisplay("Name={Name}")]
	public partial class ModuleDescriptor : IGraphNode, IBuildItem
	{
		private readonly ICollection<ModuleDescriptor> _dependsOnModules;
		private readonly ICollection<Package> _packages;

		public ModuleDescriptor(string name)
		{
			Name = name;
			_dependsOnModules = new HashSet<ModuleDescriptor>();
			_packages = new HashSet<Package>();
			SourcesPaths = new List<string>();
			ReferencedAssembliesPaths = new List<string>();
		}

		internal IEnumerable<string> SourcesPaths { get; set; }
		internal IEnumerable<string> ReferencedAssembliesPaths { get; set; }

		#region Properties: Public

		public string Name { get; }

		public IEnumerable<ModuleDescriptor> DependsOnModules
		{
			get { return _dependsOnModules; }
		}

		public IEnumerable<Package> Packages
		{
			get { return _packages; }
		}

		#region Properties: IBuildItem

		/// <summary>
		/// Null until the first read, and again after AddPackage or AddDependency adds something.
		/// </summary>
		private string _hash;
		public string Hash
		{
			// Computed on first access and reused until a change resets the field.
			get { return _hash ?? (_hash = CalculateHash()); }
		}

		public string ItemName
		{
			get { return this.Hash; }
		}

		public string ModuleFileName
		{
			// Example: a hash 'abc' gives the file name 'abc.netmodule'.
			get { return this.Hash + ".netmodule"; }
		}

		public IEnumerable<IBuildItem> DependsOn
		{
			get { return _dependsOnModules; }
		}
		
		public bool NeedBuild { get; set; }

		#endregion

		#region Properties: IGraphElement

		public IGraphNode[] LinkedNodes
		{
			get
			{
				return _dependsOnModules.Cast<IGraphNode>().ToArray();
			}
		}

		#endregion

		#endregion

		#region Methods: Private

		private static void BuildPackageElementsHash<T>(StringBuilder sb, string elementName, IEnumerable<T> packageElements, Func<T, long> func) where T : Descriptor {
			// An empty sequence appends nothing, not even the label.
			if (packageElements.Any()) {
				sb.Append(elementName);
				sb.Append(":");
				// Ordering by UId makes the text independent of enumeration order. Example: two
				// elements with values 100 and 200 give 'Schemas:100,200' once the trailing comma
				// is dropped.
				foreach (T element in packageElements.OrderBy(element => element.UId)) {
					sb.Append(func(element));
					sb.Append(",");
				}
				// Removes the comma after the last value. This is reached only when at least one
				// value was appended.
				sb.Length -= 1;
			}
		}

		private void BuildPackageHash(StringBuilder sb)
		{
			foreach (Package package in Packages)
			{
				// Invariant culture keeps the formatted version and timestamp the same under any
				// machine locale.
				sb.AppendFormat(CultureInfo.InvariantCulture, "Name={0},PackageVersion='{1}',ModifiedOnUtc='{2}';", package.Name,
								package.PackageVersion, package.IntegratedModifiedOnUtc);
				BuildPackageElementsHash(sb, "Schemas", package.Schemas);
				BuildPackageElementsHash(sb, "Assemblies", package.ReferenceAssemblies);
			}
		}

		private void BuildDependsOnModulesHash(StringBuilder sb)
		{
			sb.Append("References:");
			foreach (ModuleDescriptor dependsOnModule in DependsOnModules)
			{
				// Reads each dependency's own Hash, so computing one module's text computes and
				// caches the hashes of the modules it depends on.
				sb.AppendFormat("ModuleHash='{0}';", dependsOnModule.Hash);
			}
		}

		private void BuildPackageElementsHash(StringBuilder sb, string elementName, IEnumerable<Descriptor> packageElements) {
			BuildPackageElementsHash(sb, elementName, packageElements, element => element.ModifiedOnUtc.Ticks);
		}

		private void BuildPackageElementsHash(StringBuilder sb, string elementName, IEnumerable<SchemaDescriptor> packageElements) {
			// Uses the later of the source-code and metadata modification ticks, so a change to
			// either one alters the text.
			BuildPackageElementsHash(sb, elementName, packageElements, schema => Math.Max(schema.SourceCodeModifiedOnUtc.Ticks, schema.ModifiedOnUtc.Ticks)
			);
		}

		#endregion

		#region Methods: Public

		public void AddPackage(Package package)
		{
			if (_packages.Contains(package))
			{
				return;
			}

			_packages.Add(package);
			// Adding a package changes the inputs, so the cached hash is dropped and recomputed on
			// the next read.
			_hash = null;
		}

		public void AddDependency(ModuleDescriptor moduleDescriptor)
		{
			// Self-dependencies and repeats are ignored and leave the cached hash intact.
			if ((this == moduleDescriptor) || _dependsOnModules.Contains(moduleDescriptor))
			{
				return;
			}

			_dependsOnModules.Add(moduleDescriptor);
			_hash = null;
		}

		public void ClearDependsOnModules()
		{
			_dependsOnModules.Clear();
		}

		#endregion
	}
}
