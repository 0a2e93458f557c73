/*
 * Cancellable event data naming the package, item and source about to be downloaded.
 */
using System.ComponentModel;

namespace DorraVex.Core.Packages
{
	internal class BeforeItemDownloadEventArgs : CancelEventArgs
	{
		public Package Package { get; set; }
		public Descriptor Item { get; set; }
		public string SourceName { get; set; }
	}
}
