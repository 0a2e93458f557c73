/*
 * Describes a schema resource in a package. Each instance from the parameterless constructor gets
 * a fresh UId and carries a manager name and a base schema id.
 */
namespace DorraVex.Core.Packages
{
	using System;

	/// <summary>
	/// Represents schema resource, stored in the package.
	/// </summary>
	[Serializable]
	public class SchemaResourceDescriptor : PackageResourceDescriptor
	{
		public SchemaResourceDescriptor() {
			UId = Guid.NewGuid();
		}

		public override PackageStorageObjectType Type {
			get { return PackageStorageObjectType.SchemaResource; }
		}

		public string ManagerName {
			get; set;
		}

		public Guid BaseSchemaId {
			get; set;
		}
	}
} 
