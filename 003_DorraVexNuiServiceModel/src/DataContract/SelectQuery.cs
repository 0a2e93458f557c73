using System.Collections.Generic;
using System.Runtime.Serialization;

namespace DorraVex.Nui.ServiceModel.DataContract
{

	#region Class: SelectQuery

	/// <summary>
	/// Query that reads records of an entity schema.
	/// </summary>
	[DataContract]
	public class SelectQuery
	{

		#region Properties: Public

		/// <summary>
		/// Name of the entity schema to read.
		/// </summary>
		[DataMember(Name = "rootSchemaName")]
		public string RootSchemaName { get; set; }

		/// <summary>
		/// Paths of the columns to read.
		/// </summary>
		[DataMember(Name = "columns")]
		public List<string> Columns { get; set; }

		/// <summary>
		/// Values that the columns at the paths must equal; all must hold.
		/// </summary>
		[DataMember(Name = "filters")]
		public Dictionary<string, object> Filters { get; set; }

		/// <summary>
		/// Most rows to read; 0 reads all.
		/// </summary>
		[DataMember(Name = "rowCount")]
		public int RowCount { get; set; }

		#endregion

	}

	#endregion

}
