namespace DorraVex.Core.Process
{
	using System;
	using System.Collections.Generic;
	using System.Linq;

	#region Class: ProcessStatusIds

	/// <summary>
	/// Identifiers of the SysProcessStatus records of the process statuses.
	/// </summary>
	internal static class ProcessStatusIds
	{

		#region Fields: Private

		private static readonly Dictionary<ProcessStatus, Guid> _ids = new Dictionary<ProcessStatus, Guid> {
			{ ProcessStatus.Inactive, new Guid("2d4c58e0-01a2-4e20-927d-fadd215db8af") },
			{ ProcessStatus.Running, new Guid("a9df929e-18a6-4915-986b-e62c7fa048ab") },
			{ ProcessStatus.Done, new Guid("085e752e-2e00-4bf6-8135-fdee118418ff") },
			{ ProcessStatus.Error, new Guid("d3e28560-32ba-4548-acf8-f54c149fc379") },
			{ ProcessStatus.Cancelled, new Guid("2c7bd3e5-dff0-4563-a0ee-87672c928fef") },
			{ ProcessStatus.Cancelling, new Guid("7cf78a08-3c7f-40e7-ba56-d54b63926915") },
			{ ProcessStatus.Idle, new Guid("8ca69f2c-706a-4d7e-b743-eec93c7b045e") },
			{ ProcessStatus.Registered, new Guid("6808fa77-03a9-4112-b628-5e147fa00c8f") },
			{ ProcessStatus.Wait, new Guid("83fd2781-29d3-42d7-86f8-3e7d4b9614e3") },
			{ ProcessStatus.Executing, new Guid("64876dde-d96b-4227-a07a-8a5198b2d6b1") }
		};

		#endregion

		#region Methods: Internal

		/// <summary>
		/// Returns the identifier of the status record.
		/// </summary>
		internal static Guid GetId(ProcessStatus status) => _ids[status];

		/// <summary>
		/// Returns the status of the record identifier; <see cref="ProcessStatus.Inactive"/> for an unknown one.
		/// </summary>
		internal static ProcessStatus GetStatus(Guid id) =>
			_ids.FirstOrDefault(item => item.Value == id).Key;

		#endregion

	}

	#endregion

}
