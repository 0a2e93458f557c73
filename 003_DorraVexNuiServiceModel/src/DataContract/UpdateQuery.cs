using System;
using System.Collections.Generic;
using System.Runtime.Serialization;

namespace DorraVex.Nui.ServiceModel.DataContract
{

	#region Class: UpdateQuery

	/// <summary>
	/// Query that changes a record of an entity schema.
	/// </summary>
	[DataContract]
	public class UpdateQuery
	{

		#region Properties: Public

		/// <summary>
		/// Name of the entity schema.
		/// </summary>
		[DataMember(Name = "rootSchemaName")]
		public string RootSchemaName { get; set; }

		/// <summary>
		/// Id of the record.
		/// </summary>
		[DataMember(Name = "id")]
		public Guid Id { get; set; }

		/// <summary>
		/// New values keyed by column name; a binary column takes bytes or base64 text.
		/// </summary>
		[DataMember(Name = "columnValues")]
		public Dictionary<string, object> ColumnValues { get; set; }

		#endregion

	}

	#endregion

}
