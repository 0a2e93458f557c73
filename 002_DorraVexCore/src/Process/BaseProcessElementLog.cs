/*
 * Holds one process element log entry: identity, author and modifier IDs, caption, status, owner,
 * error text and client IP. StartDate is marked obsolete.
 */
using System;

namespace DorraVex.Core.Process
{
	#region Class: BaseProcessElementLog

	internal class BaseProcessElementLog
	{

		#region Properties: Public

		public Guid Id { get; set; }

		public Guid CreatedById { get; set; }

		public Guid ModifiedById { get; set; }

		[Obsolete("7.16.2 | Property is not in use and will be removed in upcoming releases")]
		public DateTime StartDate { get; set; }

		public string Caption { get; set; }

		public ProcessStatus Status { get; set; }

		public Guid OwnerId { get; set; }

		public string ErrorDescription { get; set; }
		
		public string ClientIP { get; set; }

		#endregion

	}

	#endregion

}
