/*
 * Stores, reads, deletes and thumbnails images kept as rows of the SysImage table, using the user
 * connection. Every Save overload first passes the content through ReplaceScripts, which strips
 * script elements when the bytes, read as text, contain any. Get reads one row into ImageData.
 * SaveThumbnail builds on Get: it scales the stored image to fit a box, encodes it and writes the
 * result to PreviewData of the same row. The Save overload that takes only a stream and an id
 * appends to the Data blob of that row instead of inserting a new row.
 */
namespace DorraVex.Core.ImageAPI
{
	using System;
	using System.Data;
	using System.Drawing;
	using System.Drawing.Imaging;
	using System.IO;
	using System.Linq;
	using System.Text;
	using System.Text.RegularExpressions;
	using DorraVex.Common;
	using DorraVex.Core;
	using DorraVex.Core.DB;

	public class ImageAPI : IImageAPI
	{
		/// <summary>
		/// Non-greedy match removes each script element separately; case-insensitive, so upper-case
		/// tags are removed too.
		/// </summary>
		private static readonly Regex _scriptRegex = new Regex("<script[^>]*>[\\s\\S]*?</script>", RegexOptions.Compiled | RegexOptions.IgnoreCase);

		public ImageAPI(UserConnection userConnection) {
			ValidateUtilities.CheckArgumentNull(userConnection, nameof(userConnection));
			UserConnection = userConnection;
		}

		UserConnection UserConnection {
			get;
		}

		/// <summary>
		/// Maps the reader's current row to ImageData, reading Data and PreviewData as streams and
		/// Name and MimeType as strings.
		/// </summary>
		static ImageData GetImageData(IDataReader reader) {
			var data = new ImageData() {
				FileName = DBUtilities.GetColumnValue<string>(reader, "Name"),
				Stream = DBUtilities.GetStreamValue(reader, "Data"),
				MimeType = DBUtilities.GetColumnValue<string>(reader, "MimeType"),
				PreviewStream = DBUtilities.GetStreamValue(reader, "PreviewData")
			};
			return data;
		}

		/// <summary>
		/// The smaller of the two ratios is used, so the result fits inside the box and keeps its
		/// aspect ratio. For example, 800x600 into 200x200 gives ratios 0.25 and 0.333; 0.25 wins,
		/// giving 200x150. A box larger than the image gives a ratio above 1 and enlarges it. The
		/// int casts truncate any fractions.
		/// </summary>
		private Image ScaleImage(Image image, int maxWidth, int maxHeight) {
			double ratioX = (double)maxWidth / image.Width;
			double ratioY = (double)maxHeight / image.Height;
			double ratio = Math.Min(ratioX, ratioY);
			var newWidth = (int)(image.Width * ratio);
			var newHeight = (int)(image.Height * ratio);
			var newImage = new Bitmap(newWidth, newHeight);
			Graphics.FromImage(newImage).DrawImage(image, 0, 0, newWidth, newHeight);
			return newImage;
		}

		/// <summary>
		/// Builds a single quality parameter for the encoder; for JPEG the meaningful range is 0 to
		/// 100.
		/// </summary>
		private EncoderParameters GetCompressionParameters(long quality) {
			var encoderParameters = new EncoderParameters(1);
			encoderParameters.Param[0] = new EncoderParameter(System.Drawing.Imaging.Encoder.Quality, quality);
			return encoderParameters;
		}

		/// <summary>
		/// Returns null when no installed encoder has the format's Guid.
		/// </summary>
		private ImageCodecInfo GetCodecInfo(ImageFormat imageFormat) {
			return ImageCodecInfo.GetImageEncoders().FirstOrDefault(codec => codec.FormatID == imageFormat.Guid);
		}

		/// <summary>
		/// The content is decoded as text and re-encoded as UTF-8 only when a script element is
		/// found. Otherwise the original stream is returned, and StreamToString has already reset
		/// its position to 0.
		/// </summary>
		private Stream ReplaceScripts(Stream content) {
			var contentString = StreamToString(content);
			if (_scriptRegex.Match(contentString).Success) {
				var newContent = _scriptRegex.Replace(contentString, string.Empty);
				return new MemoryStream(Encoding.UTF8.GetBytes(newContent ?? string.Empty));
			}
			return content;
		}

		/// <summary>
		/// Copies through a MemoryStream and rewinds the caller's stream to 0 both before and after
		/// reading, so the content stream must be seekable.
		/// </summary>
		private string StreamToString(Stream content) {
			using (var stream = new MemoryStream()) {
				content.Position = 0;
				content.CopyTo(stream);
				stream.Position = 0;
				content.Position = 0;
				var reader = new StreamReader(stream);
				return reader.ReadToEnd();
			}
		}

		/// <summary>
		/// Stores the image under a freshly generated id and returns that id.
		/// </summary>
		public Guid Save(Stream source, string mimeType, string name) {
			return Save(source, mimeType, name, Guid.NewGuid());
		}

		public Guid Save(Stream source, string mimeType, string name, Guid id) {
			source = ReplaceScripts(source);
			// The current user is recorded as both creator and modifier; HasRef starts as false
			// and UploadedOn is taken in UTC.
			Guid currentUserId = UserConnection.CurrentUser.Id;
			new Insert(UserConnection)
					.Into("SysImage")
					.Set("Id", Column.Parameter(id))
					.Set("Name", Column.Parameter(name))
					.Set("Data", Column.Parameter(source))
					.Set("MimeType", Column.Parameter(mimeType, "Text"))
					.Set("UploadedOn", Column.Parameter(DateTime.UtcNow))
					.Set("HasRef", Column.Parameter(false))
					.Set("CreatedById", Column.Parameter(currentUserId))
					.Set("ModifiedById", Column.Parameter(currentUserId))
					.Execute();
			return id;
		}

		/// <summary>
		/// Unlike the other Save overloads, this one inserts no row: the cleaned stream is appended
		/// to the Data blob of the row with this id.
		/// </summary>
		public Guid Save(Stream source, Guid id) {
			source = ReplaceScripts(source);
			DBLobUtilities.AppendBlob(UserConnection, "SysImage", "Data", id, source);
			return id;
		}

		public ImageData Get(Guid id) {
			var select = (Select)new Select(UserConnection)
					.Column("Name")
					.Column("Data")
					.Column("PreviewData")
					.Column("MimeType")
				.From("SysImage")
				.Where("Id").IsEqual(Column.Parameter(id));
			using (DBExecutor dbExecutor = UserConnection.EnsureDBConnection()) {
				using (IDataReader reader = select.ExecuteReader(dbExecutor)) {
					// Only the first matching row is read. An unknown id raises
					// ItemNotFoundException carrying the id.
					if (reader.Read()) {
						return GetImageData(reader);
					} else {
						throw new ItemNotFoundException(new LocalizableString("DorraVex.Core", "ImageAPI.Exception.ItemNotFound"),
							id.ToString());
					}
				}
			}
		}

		/// <summary>
		/// Returns true when at least one row was deleted; an unknown id returns false instead of
		/// throwing.
		/// </summary>
		public bool Remove(Guid id) {
			var count = new Delete(UserConnection).From("SysImage").Where("Id").IsEqual(Column.Parameter(id)).Execute();
			return count > 0;
		}

		/// <summary>
		/// A null imageFormat falls back to JPEG, and quality defaults to 100. The stored Data
		/// stream must decode as an image, otherwise Image.FromStream throws.
		/// </summary>
		public void SaveThumbnail(Guid id, int width, int height, ImageFormat imageFormat = null, long quality = 100L) {
			using (ImageData imageData = Get(id)) {
				using (var memoryStream = new MemoryStream()) {
					using (Image image = Image.FromStream(imageData.Stream)) {
						using (Image thumbnail = ScaleImage(image, width, height)) {
							if (imageFormat == null) {
								imageFormat = ImageFormat.Jpeg;
							}
							ImageCodecInfo codecInfo = GetCodecInfo(imageFormat);
							EncoderParameters parameters = GetCompressionParameters(quality);
							thumbnail.Save(memoryStream, codecInfo, parameters);
							// Only PreviewData of the same row is updated; the original Data is
							// left untouched.
							new Update(UserConnection, "SysImage")
									.Set("PreviewData", Column.Parameter(memoryStream))
								.Where("Id").IsEqual(Column.Parameter(id))
								.Execute();
						}
					}
				}

			}
		}
	}
}
