/*
 * Exposes a read-only current activity identifier, plus a settable activity result and completion
 * flag.
 */
namespace DorraVex.Core.Process
{
	using System;

	public interface IUserTaskActivityInfo
	{
		#region Properties: Public
		Guid CurrentActivityId { get; }

		Guid ActivityResult { get; set; }

		bool IsActivityCompleted { get; set; }

		#endregion
	}
}
