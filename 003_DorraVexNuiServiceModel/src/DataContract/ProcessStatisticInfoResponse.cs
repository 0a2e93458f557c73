/*
 * Two data-contract responses carry statistics keyed by Guid under the wire name "statisticInfo":
 * one holds plain counts, the other MultiInstanceStatisticsInfo values.
 */
using DorraVex.Core.ServiceModelContract;
using System;
using System.Collections.Generic;
using System.Runtime.Serialization;

namespace DorraVex.Nui.ServiceModel.DataContract
{
	[DataContract]
	public class ProcessStatisticInfoResponse : BaseResponse
	{
		public ProcessStatisticInfoResponse()
		{
			// Starts as false, so the response reports failure until Success is set.
			Success = false;
		}

		[DataMember(Name = "statisticInfo")]
		public Dictionary<Guid, int> StatisticInfo { get; set; }
	}

	[DataContract]
	public class ProcessMultiInstanceStatisticsInfoResponse : BaseResponse
	{
		public ProcessMultiInstanceStatisticsInfoResponse()
		{
			Success = false;
		}

		/// <summary>
		/// The dictionary stays null unless it is assigned.
		/// </summary>
		[DataMember(Name = "statisticInfo")]
		public Dictionary<Guid, MultiInstanceStatisticsInfo> StatisticInfo { get; set; }
	}
}
