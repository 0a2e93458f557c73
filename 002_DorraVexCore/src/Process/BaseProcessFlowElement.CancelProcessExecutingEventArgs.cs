/*
 * Event data carrying one settable flag: whether to keep process data.
 */
namespace DorraVex.Core.Process
{
	using System;
	
	internal class CancelProcessExecutingEventArgs : EventArgs
	{

		public bool MustKeepProcessData { get; set; }

	}

}
