/*
 * Carries a schema's current and previous name, parent and package, so callers can detect a rename
 * and pick the schema to build on.
 */
namespace DorraVex.Core
{
	using System;
	using DorraVex.Common;
	using DorraVex.Core.Packages;

	#region Class: SchemaManagerItemInfo

	public class SchemaManagerItemInfo
	{
		#region Properties: Internal

		/// <summary>
		/// An OldSchemaName of null falls back to SchemaName, which makes the result false, so this
		/// is true only when a previous name exists and differs.
		/// </summary>
		internal bool IsRenamed {
			get {
				var oldSchemaName = OldSchemaName ?? SchemaName;
				return oldSchemaName.IsNotNullOrEmpty() && !oldSchemaName.Equals(SchemaName);
			}
		}

		internal PackageType PackageType {
			get;
			set;
		}

		#endregion

		#region Properties: Public

		public Guid SchemaId { get; set; }

		public string SchemaName { get; set; }

		public Guid ParentSchemaId { get; set; }

		/// <summary>
		/// With ExtendParent true and a non-empty ParentSchemaId this gives ParentSchemaId;
		/// otherwise it gives SchemaId.
		/// </summary>
		public Guid BaseSchemaId {
			get { return GuidUtilities.IsNotEmpty(ParentSchemaId) && ExtendParent ? ParentSchemaId : SchemaId; }
		}

		public Guid PackageId { get; set; }

		public string PackageName { get; set; }

		public string OldSchemaName { get; set; }

		public Guid OldParentSchemaId { get; set; }

		public Guid OldPackageId { get; set; }

		public string OldPackageName { get; set; }

		public bool IsSchemaNew { get; set; }

		public bool ExtendParent { get; set; }

		#endregion

	}

	#endregion

}
