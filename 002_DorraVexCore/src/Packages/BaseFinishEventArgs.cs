/*
 * Event data that reports whether a finished operation succeeded; the flag is fixed at
 * construction.
 */
using System;

namespace DorraVex.Core.Packages
{
	public class BaseFinishEventArgs : EventArgs
	{
		internal BaseFinishEventArgs(bool success)
		{
			Success = success;
		}

		public bool Success { get; private set; }
	}
}
