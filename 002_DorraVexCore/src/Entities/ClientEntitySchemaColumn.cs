/*
 * Plain data holder describing one column: its identifier, name, caption, value type identifier,
 * required and lookup flags, and referenced schema.
 */
namespace DorraVex.Core.Entities
{
	using System;

	public class ClientEntitySchemaColumn
	{
		public Guid UId {
			get;
			set;
		}

		public string Name {
			get;
			set;
		}

		public string Caption {
			get;
			set;
		}

		public Guid DataValueTypeUId {
			get;
			set;
		}

		public bool IsRequired {
			get;
			set;
		}

		public bool IsLookup {
			get;
			set;
		}

		public Guid ReferenceSchemaUId {
			get;
			set;
		}
	}
}
