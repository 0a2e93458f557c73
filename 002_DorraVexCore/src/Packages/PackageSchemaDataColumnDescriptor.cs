using System;

using DorraVex.Core.Packages;

namespace DorraVex.Core.Packages
{
	using global::Common.Logging;
	using ILog = global::Common.Logging.ILog;


	#region Class: PackageSchemaDataColumnDescriptor

	/// <summary>
	/// Descriptor of entity schema data column package.
	/// </summary>
	[Serializable]
	public class PackageSchemaDataColumnDescriptor {

		#region Constructors: Public

		/// <summary>
		/// Parameterless constructor for serialization; all properties keep their default values.
		/// </summary>
		public PackageSchemaDataColumnDescriptor() {
		}

		public PackageSchemaDataColumnDescriptor(Guid columnUId, bool isForceUpdate, bool isKey = false,
			string columnName = "", Guid dataValueTypeUId = default(Guid)) {
			ColumnUId = columnUId;
			// This flag is stored as given; it is not checked here.
			IsForceUpdate = isForceUpdate;
			IsKey = isKey;
			ColumnName = columnName;
			DataValueTypeUId = dataValueTypeUId;
		}

		#endregion

		#region Properties: Public

		/// <summary>
		/// Identifier of data column object.
		/// </summary>
		public Guid ColumnUId {
			get;
			set;
		}

		/// <summary>
		/// Flag the require of updating on instalation package.
		/// </summary>
		public bool IsForceUpdate {
			get;
			set;
		}

		/// <summary>
		/// Flag is column is key in entity schema data.
		/// </summary>
		public bool IsKey {
			get;
			set;
		}

		/// <summary>
		/// Name of entity shcema data column.
		/// </summary>
		public string ColumnName {
			get;
			set;
		}

		/// <summary>
		/// Identifier of data value type.
		/// </summary>
		public Guid DataValueTypeUId {
			get;
			set;
		}

		#endregion

	}

	#endregion

}
