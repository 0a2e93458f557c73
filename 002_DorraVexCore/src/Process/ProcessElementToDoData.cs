using System;
using System.Collections.Generic;
using DorraVex.Common;

namespace DorraVex.Core.Process
{
	#region Class: ProcessElementToDoData

	/// <summary>
	/// These properties are ordinary auto-properties, not dictionary entries. They do not show up
	/// when the dictionary is enumerated, and setting them adds no keys. ExecutionData is a string
	/// here, whereas the notification stores it as bytes.
	/// </summary>
	internal class ProcessElementToDoData : Dictionary<string, object>
	{
		#region Properties: Public

		/// <summary>
		/// Gets or sets the identifier.
		/// </summary>
		/// <value>
		/// Identifier.
		/// </value>
		public Guid Id {
			get;
			set;
		}

		/// <summary>
		/// Gets or sets identifier process element diagram.
		/// SysSchema.UId
		/// </summary>
		public Guid ProcessSchemaUId {
			get;
			set;
		}

		/// <summary>
		/// Gets or sets the caption of the work item.
		/// </summary>
		/// <value>
		/// The caption of the work item.
		/// </value>
		public string ElementCaption {
			get;
			set;
		}

		/// <summary>
		/// Gets or sets the date of standard launch of the business process.
		/// </summary>
		/// <value>
		/// The date of standard launch of the business process.
		/// </value>
		public DateTime Date {
			get;
			set;
		}

		/// <summary>
		/// Gets or sets the user who initiated the task for business process execution.
		/// </summary>
		/// <value>
		/// The user who initiated the task for business process execution.
		/// </value>
		public string ManagerName {
			get;
			set;
		}

		/// <summary>
		/// Gets or sets the execution data of the business process element.
		/// </summary>
		/// <value>
		/// The execution data of the business process element.
		/// </value>
		public string ExecutionData {
			get;
			set;
		}

		/// <summary>
		/// Gets or sets the extra data of the business process element.
		/// </summary>
		public ProcessElementExtraData ExtraData {
			get;
			set;
		}
		#endregion
	}
	#endregion
}
