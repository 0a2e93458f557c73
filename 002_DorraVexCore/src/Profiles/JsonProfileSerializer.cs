/*
 * Writes a profile object to a stream as JSON under a root object named ProfileData, and reads it
 * back. The object writes and reads its own contents through the writer or reader it is handed.
 */
namespace DorraVex.Core.Profiles
{
	using System.IO;
	using DorraVex.Common;

	public class JsonProfileSerializer
	{
		private readonly JsonDataWriterSettings _settings;

		public JsonProfileSerializer(JsonDataWriterSettings settings) {
			_settings = settings;
		}

		public virtual Stream Serialize(IProfileSerializable profileObject) {
			var stream = new MemoryStream();
			using (var writer = new JsonDataWriter(_settings, stream)) {
				writer.WriteStartObject("ProfileData");
				profileObject.WriteProfileData(writer);
				writer.WriteFinishObject();
			}
			stream.Seek(0, SeekOrigin.Begin);
			return stream;
		}

		public virtual void Deserialize(IProfileSerializable profileObject, Stream jsonStream) {
			jsonStream.Seek(0, SeekOrigin.Begin);
			using (var reader = new JsonDataReader(jsonStream)) {
				var rootName = reader.Read();
				// When the stream's first name is not ProfileData the method returns and the
				// object is left unchanged.
				if (string.CompareOrdinal("ProfileData", rootName) != 0) {
					return;
				}
				reader.ReadInto();
				profileObject.ReadProfileData(reader);
				reader.ReadOut();
			}
		}

	}

}
