using System;
using System.Runtime.Serialization;

namespace DorraVex.Nui.ServiceModel.DataContract
{

	#region Class: DeleteQuery

	/// <summary>
	/// Query that deletes a record of an entity schema.
	/// </summary>
	[DataContract]
	public class DeleteQuery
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

		#endregion

	}

	#endregion

}
