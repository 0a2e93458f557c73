namespace DorraVex.Core
{
	using System;
	using DorraVex.Core.DI;
	using DorraVex.Common;

	internal static class DistributedLock
	{
		/// <summary>
		/// Resolved once, from the container, when the type is first initialized. The internal
		/// setter lets other code in the assembly put a different lock in its place.
		/// </summary>
		public static IDistributedLock Instance { get; internal set; } = CoreApiContainer.Resolve<IDistributedLock>();

		/// <summary>
		/// Constant value to wait indefinitely for acquiring a distributed lock.
		/// </summary>
		public static TimeSpan WaitIndefinitely => TimeSpan.MinValue;
	}
}
