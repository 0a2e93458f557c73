/*
 * Runs the image API against SysImage. It saves an uploaded SVG, appends a second chunk, and reads
 * it back with its name and type. It then fetches the same data as an entity resource and removes
 * it. Other tests store a PNG thumbnail and check MIME detection from leading bytes.
 */
namespace DorraVex.Tests.Images
{
	using System;
	using System.Drawing;
	using System.Drawing.Imaging;
	using System.IO;
	using System.Text;
	using DorraVex.Common;
	using DorraVex.Core;
	using DorraVex.Core.ImageAPI;
	using DorraVex.Tests.PostgreSql;
	using Xunit;

	/// <summary>
	/// Stores an uploaded image in SysImage through the image API (type found from its bytes, scripts stripped,
	/// a second chunk appended), fetches it for the client as an entity resource and removes it.
	/// </summary>
	[Collection("AppConnection")]
	public class ImageAPITests
	{

		private readonly UserConnection _userConnection;

		public ImageAPITests(PostgreSqlApp app) {
			_userConnection = app.UserConnection;
		}

		[Fact]
		public void Upload_GetFetchRemove() {
			byte[] upload = Encoding.UTF8.GetBytes("<svg xmlns=\"http://www.w3.org/2000/svg\"><script>alert(1)</script>");
			// The type is detected from the bytes, not from a file name.
			string mimeType = MimeTypeDetector.GetMimeType(upload).Type;
			Assert.Equal("image/svg+xml", mimeType);
			IImageAPI imageAPI = new ImageAPI(_userConnection);
			Guid id = imageAPI.Save(new MemoryStream(upload), mimeType, "logo");
			// Appends a second chunk to the image with this id.
			imageAPI.Save(new MemoryStream(Encoding.UTF8.GetBytes("<rect/></svg>")), id);
			using (ImageData image = imageAPI.Get(id)) {
				Assert.Equal("logo", image.FileName);
				Assert.Equal("image/svg+xml", image.MimeType);
				// The script element of the first chunk is gone and the second chunk follows the
				// rest, giving one complete SVG.
				Assert.Equal("<svg xmlns=\"http://www.w3.org/2000/svg\"><rect/></svg>",
					new StreamReader(image.Stream).ReadToEnd());
			}
			var resource = new EntityResource(_userConnection, "SysImage", "Data", id);
			Assert.Equal("<svg xmlns=\"http://www.w3.org/2000/svg\"><rect/></svg>", Encoding.UTF8.GetString(resource.Fetch()));
			Assert.Equal("image/svg+xml", resource.ResourceType);
			// Remove reports true once and false when the row is already gone, and Get then throws
			// ItemNotFoundException.
			Assert.True(imageAPI.Remove(id));
			Assert.False(imageAPI.Remove(id));
			Assert.Throws<ItemNotFoundException>(() => imageAPI.Get(id));
		}

		[Fact]
		public void SaveThumbnail_PngScaledDown() {
			var upload = new MemoryStream();
			using (var bitmap = new Bitmap(40, 20)) {
				bitmap.Save(upload, ImageFormat.Png);
			}
			IImageAPI imageAPI = new ImageAPI(_userConnection);
			Guid id = imageAPI.Save(upload, "image/png", "picture.png");
			imageAPI.SaveThumbnail(id, 10, 10, ImageFormat.Png);
			using (ImageData image = imageAPI.Get(id)) {
				using (Image thumbnail = Image.FromStream(image.PreviewStream)) {
					// A 40 by 20 bitmap fitted into 10 by 10 keeps its 2:1 ratio, so the preview
					// is 10 by 5.
					Assert.Equal(new Size(10, 5), thumbnail.Size);
				}
			}
			imageAPI.Remove(id);
		}

		[Theory]
		[InlineData(new byte[] { 0x89, 0x50, 0x4E, 0x47, 0x0D, 0x0A, 0x1A, 0x0A, 0, 0, 0, 0x0D }, "image/png")]
		[InlineData(new byte[] { 0xFF, 0xD8, 0xFF, 0xE0, 0, 0x10 }, "image/jpeg")]
		[InlineData(new byte[] { 0x47, 0x49, 0x46, 0x38, 0x39, 0x61, 1, 0 }, "image/gif")]
		[InlineData(new byte[] { 0x68, 0x65, 0x6C, 0x6C, 0x6F }, "application/octet-stream")]
		public void MimeType_FromBytes(byte[] data, string mimeType) {
			// Each row pairs leading bytes with the expected type. Bytes of no recognised image
			// type give application/octet-stream.
			Assert.Equal(mimeType, MimeTypeDetector.GetMimeType(data).Type);
		}

	}
}
