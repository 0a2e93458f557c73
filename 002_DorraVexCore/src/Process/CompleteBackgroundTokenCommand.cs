/*
 * Holds a process UId, a token id and a lock key in settable properties.
 */
namespace DorraVex.Core.Process
{
	using System;

	internal sealed class CompleteBackgroundTokenCommand : IRequireDistributedLock
	{
		public Guid ProcessUId { get; set; }
		public Guid TokenId { get; set; }

		public string LockKey { get; set; }
	}
}
