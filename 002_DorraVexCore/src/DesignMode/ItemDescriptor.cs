namespace DorraVex.Core.DesignMode
{
	using System;
	using System.Diagnostics;
	using DorraVex.Common;
	using DorraVex.Core.Packages;
	using DorraVex.Core.Configuration;

	/// <summary>
	/// Defines common item (schema) things
	/// </summary>
	[DebuggerDisplay("Name = {Name}")]
	public struct ItemDescriptor
	{
		private bool _skipGeneratedContent;
		private string _name;
		private Guid _uId;
		private Guid _packageId;
		private string _packageName;
		private PackageType _packageType;

		internal bool SkipGeneratedContent {
			get {
				return this._skipGeneratedContent;
			}
			set {
				this._skipGeneratedContent = value;
			}
		}

		/// <summary>
		/// Schema name.
		/// </summary>
		public string Name {
			get {
				// A null name is turned into an empty string and cached, so readers never get
				// null.
				return this._name ?? (this._name = string.Empty);
			}
			set {
				this._name = value;
			}
		}

		/// <summary>
		/// Schema UId.
		/// </summary>
		public Guid UId {
			get {
				return this._uId;
			}
			set {
				this._uId = value;
			}
		}

		/// <summary>
		/// Package Id.
		/// </summary>
		public Guid PackageId {
			get {
				return this._packageId;
			}
			set {
				this._packageId = value;
			}
		}

		/// <summary>
		/// Package name.
		/// </summary>
		public string PackageName {
			get {
				// A null package name reads as an empty string, which the read methods treat as no
				// package.
				return this._packageName ?? (this._packageName = string.Empty);
			}
			set {
				this._packageName = value;
			}
		}

		/// <summary>
		/// Package type.
		/// </summary>
		public PackageType PackageType {
			get {
				return this._packageType;
			}
			set {
				this._packageType = value;
			}
		}

		private static void SetItemDescriptorPropsFromSchema(Guid schemaUId, UserConnection userConnection, ref ItemDescriptor item) {
			Package package =  WorkspaceUtilities.FindPackageDescriptorBySchemaUId(schemaUId, userConnection);
			// When no package holds the schema, the package name and type are left at their
			// defaults.
			if (package != null) {
				item.PackageType = package.PackageType;
				item.PackageName = package.Name;
			}
		}

		/// <summary>
		/// Returns instance of the current container with source data <see cref="Schema"/>.
		/// </summary>
		/// <param name="schema">Source schema.</param>
		/// <returns>Instance of the current container.</returns>
		public static ItemDescriptor GetFromSchema(Schema schema, UserConnection userConnection) {
			ValidateUtilities.CheckArgumentNull(schema, "schema");
			var item = new ItemDescriptor {
				Name = schema.Name,
				UId = schema.RealUId
			};
			// Standalone mode resolves name and type from the package that holds the schema;
			// otherwise only the name is read from the schema's package UId.
			if (GlobalAppSettings.AllowStandaloneAssembly && schema.RealUId.IsNotEmpty()) {
				SetItemDescriptorPropsFromSchema(schema.RealUId, userConnection, ref item);
			} else {
				if (schema.PackageUId.IsNotEmpty()) {
					item.PackageName = WorkspaceUtilities.GetPackageNameByUId(userConnection, schema.PackageUId);
				}
			}
			return item;
		}

		/// <summary>
		/// Returns instance of the current container with source data <see cref="SysSchema"/>.
		/// </summary>
		/// <param name="sysSchema">Source schema container.</param>
		/// <returns>Instance of the current container.</returns>
		public static ItemDescriptor GetFromSysSchema(Configuration.SysSchema sysSchema, UserConnection userConnection) {
			ValidateUtilities.CheckArgumentNull(sysSchema, "sysSchema");
			var item = new ItemDescriptor {
				Name = sysSchema.Name,
				UId = sysSchema.UId
			};
			// In standalone mode both package name and type are taken from the package lookup, not
			// from the record.
			if (GlobalAppSettings.AllowStandaloneAssembly) {
				SetItemDescriptorPropsFromSchema(sysSchema.UId, userConnection, ref item);
			} else {
				// A package name already on the record avoids the two database lookups below.
				if (sysSchema.SysPackageName.IsNotNullOrEmpty()) {
					item.PackageName = sysSchema.SysPackageName;
				} else {
					Guid packageId = sysSchema.SysPackageId;
					if (packageId.IsNotEmpty()) {
						Guid packageUId = WorkspaceUtilities.GetPackageUIdById(packageId, userConnection);
						item.PackageName = WorkspaceUtilities.GetPackageNameByUId(userConnection, packageUId);
					}
				}
			}
			return item;
		}

		/// <summary>
		/// Returns instance of the current container with source data <see cref="SchemaDescriptor"/>.
		/// </summary>
		/// <param name="schema">Source schema container.</param>
		/// <returns>Instance of the current container.</returns>
		public static ItemDescriptor GetFromSchemaDescriptor(SchemaDescriptor schema, string packageName) {
			ValidateUtilities.CheckArgumentNull(schema, "schema");
			var item = new ItemDescriptor {
				Name = schema.Name,
				PackageName = packageName,
				UId = schema.UId
			};
			if (GlobalAppSettings.AllowStandaloneAssembly) {
				// Package type is filled in only in standalone mode, and then schema.Package must
				// not be null.
				item.PackageType = schema.Package.PackageType;
			}
			return item;
		}

		public static ItemDescriptor GetFromSchemaDescriptor(SchemaDescriptor schema, string packageName, Guid schemaId) {
			// Only checks that schemaId is not empty; the value itself is not used.
			ValidateUtilities.CheckArgumentEmpty(schemaId, "schemaId");
			return GetFromSchemaDescriptor(schema, packageName);
		}
	}
}
