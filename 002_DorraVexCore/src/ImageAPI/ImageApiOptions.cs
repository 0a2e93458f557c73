/*
 * Options object holding one settable flag for image MIME type checking.
 */
namespace DorraVex.Core.ImageAPI {
	public class ImageApiOptions {
		public bool CheckImageMimeType { get; set; }
	}
}
