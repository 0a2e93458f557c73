using System.Collections.Generic;
using System.Runtime.Serialization;

namespace DorraVex.Nui.ServiceModel.DataContract
{

	#region Class: InsertQuery

	/// <summary>
	/// Query that adds a record to an entity schema.
	/// </summary>
	[DataContract]
	public class InsertQuery
	{

		#region Properties: Public

		/// <summary>
		/// Name of the entity schema.
		/// </summary>
		[DataMember(Name = "rootSchemaName")]
		public string RootSchemaName { get; set; }

		/// <summary>
		/// Values keyed by column name; a binary column takes bytes or base64 text.
		/// </summary>
		[DataMember(Name = "columnValues")]
		public Dictionary<string, object> ColumnValues { get; set; }

		#endregion

	}

	#endregion

}
