using DorraVex.Core.ServiceModelContract;
using System;
using System.Runtime.Serialization;

namespace DorraVex.Nui.ServiceModel.DataContract
{

	#region Class: InsertQueryResponse

	/// <summary>
	/// Response to an <see cref="InsertQuery"/>.
	/// </summary>
	[DataContract]
	public class InsertQueryResponse : BaseResponse
	{

		#region Properties: Public

		/// <summary>
		/// Id of the added record.
		/// </summary>
		[DataMember(Name = "id")]
		public Guid Id { get; set; }

		#endregion

	}

	#endregion

}
