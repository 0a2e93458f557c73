namespace DorraVex.Core.Packages
{
	using System;
	using System.Collections.Generic;
	using System.IO;

	/// <summary>
	/// Represents move package resource provider.
	/// </summary>
	internal class MovePackageContentProvider: IPackageContentProvider
	{

		#region Constructors: Public	

		/// <summary>
		/// Wraps another provider so that content requested for the target package is read from the
		/// source package; every other package passes through unchanged.
		/// </summary>
		public MovePackageContentProvider(IPackageContentProvider internalProvider, Package sourcePackage,
			Package targetPackage)
		{
			InternalProvider = internalProvider ?? throw new ArgumentNullException(nameof(internalProvider));
			SourcePackage = sourcePackage ?? throw new ArgumentNullException(nameof(sourcePackage));
			TargetPackage = targetPackage ?? throw new ArgumentNullException(nameof(targetPackage));
		}

		#endregion
		#region Properties: Private

		private IPackageContentProvider InternalProvider { get; }

		private Package SourcePackage { get; }

		private Package TargetPackage { get; }

		#endregion
		#region Methods: Private

		/// <summary>
		/// Compares by reference, not by name or UId, so only the exact target instance given to
		/// the constructor is redirected; an equal but separate Package object is read as itself.
		/// </summary>
		private Package ResolvePackage(Package package) =>
			package == TargetPackage ? SourcePackage : package;

		/// <summary>
		/// Name-based overloads are redirected by exact, case-sensitive name match, unlike the
		/// reference match used for Package arguments.
		/// </summary>
		private string ResolvePackageName(string packageName) =>
			packageName == TargetPackage.Name ? SourcePackage.Name : packageName;

		#endregion
		#region Methods: Public

		/// <inheritdoc />
		public Stream GetSchemaMetaData(Package package, SchemaDescriptor schema)
		{
			return InternalProvider.GetSchemaMetaData(ResolvePackage(package), schema);
		}

		/// <inheritdoc />
		public IDictionary<string, Stream> GetSchemaStreamValues(Package package, SchemaDescriptor schema)
		{
			return InternalProvider.GetSchemaStreamValues(ResolvePackage(package), schema);
		}

		/// <inheritdoc />
		public Stream GetPackageSchemaData(Package package, PackageSchemaDataDescriptor dataDescriptor)
		{
			return InternalProvider.GetPackageSchemaData(ResolvePackage(package), dataDescriptor);
		}
		
		/// <inheritdoc />
		public Stream GetPackageSchemaDataFilter(Package package, PackageSchemaDataDescriptor dataDescriptor)
		{
			return InternalProvider.GetPackageSchemaDataFilter(ResolvePackage(package), dataDescriptor);
		}

		/// <inheritdoc />
		public virtual Dictionary<string, Stream> GetPackageSchemaDataLocalization(Package package, 
			PackageSchemaDataDescriptor dataDescriptor)
		{
			return InternalProvider.GetPackageSchemaDataLocalization(ResolvePackage(package), dataDescriptor);
		}

		/// <inheritdoc />
		public IDictionary<string, IDictionary<string, byte[]>> GetCoreResources(Package package)
		{
			return InternalProvider.GetCoreResources(ResolvePackage(package));
		}

		/// <inheritdoc />
		public IDictionary<string, IDictionary<string, byte[]>> GetPackageResources(Package package)
		{
			return InternalProvider.GetPackageResources(ResolvePackage(package));
		}

		/// <inheritdoc />
		public byte[] GetSchemaResource(string packageName, string schemaName, string cultureName, string managerName)
		{
			// Only the package name is redirected; schema, culture and manager names are passed on
			// as given, so the schema must exist under the same name in the source package.
			return InternalProvider.GetSchemaResource(ResolvePackageName(packageName), schemaName, cultureName,
				managerName);
		}

		/// <inheritdoc />
		public byte[] GetCoreResource(Package package, string managerName, string cultureName)
		{
			return InternalProvider.GetCoreResource(ResolvePackage(package), managerName, cultureName);
		}

		/// <inheritdoc />
		public virtual IEnumerable<KeyValuePair<string, string>> GetSchemasSources(Package package)
		{
			return InternalProvider.GetSchemasSources(ResolvePackage(package));
		}

		/// <inheritdoc />
		public Stream GetReferenceAssembly(Package package, AssemblyDescriptor assembly)
		{
			return InternalProvider.GetReferenceAssembly(ResolvePackage(package), assembly);
		}

		/// <inheritdoc />
		public Stream GetSqlScript(Package package, SqlScriptDescriptor sqlScript)
		{
			return InternalProvider.GetSqlScript(ResolvePackage(package), sqlScript);
		}

		/// <inheritdoc />
		public IDictionary<string, string> GetSchemaProperties(Package package, SchemaDescriptor schema)
		{
			return InternalProvider.GetSchemaProperties(ResolvePackage(package), schema);
		}

		/// <inheritdoc />
		public IEnumerable<string> GetFileContentStructure(string packageName)
		{
			// Redirects by name, so a call for the target's name returns the source package's file
			// structure.
			return InternalProvider.GetFileContentStructure(ResolvePackageName(packageName));
		}
			
		/// <inheritdoc />
		public Stream GetSchemaCs(Package package, SchemaDescriptor schema)
		{
			return InternalProvider.GetSchemaCs(ResolvePackage(package), schema);
		}

		/// <inheritdoc />
		public Stream GetSchemaJs(Package package, SchemaDescriptor schema)
		{
			return InternalProvider.GetSchemaJs(ResolvePackage(package), schema);
		}

		/// <inheritdoc />
		public Stream GetSchemaLess(Package package, SchemaDescriptor schema)
		{
			return InternalProvider.GetSchemaLess(ResolvePackage(package), schema);
		}

		#endregion
	}

}
