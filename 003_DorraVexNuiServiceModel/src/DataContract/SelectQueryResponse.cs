using DorraVex.Core.ServiceModelContract;
using System.Collections.Generic;
using System.Runtime.Serialization;

namespace DorraVex.Nui.ServiceModel.DataContract
{

	#region Class: SelectQueryResponse

	/// <summary>
	/// Response to a <see cref="SelectQuery"/>.
	/// </summary>
	[DataContract]
	public class SelectQueryResponse : BaseResponse
	{

		#region Properties: Public

		/// <summary>
		/// Rows read, each keyed by the column path of the query.
		/// </summary>
		[DataMember(Name = "rows")]
		public List<Dictionary<string, object>> Rows { get; set; }

		#endregion

	}

	#endregion

}
