/*
 * Gives the base metadata serializer JSON input and output: each overridden factory returns a JSON
 * writer or reader over the given text writer, text reader or stream.
 */
using System.IO;
using DorraVex.Common;

namespace DorraVex.Core
{

	public class JsonMetaDataSerializer : MetaDataSerializer
	{

		#region Constructors: Public

		/// <summary>
		/// Settings arrive typed as JsonDataWriterSettings, which the writer factories below cast
		/// back to.
		/// </summary>
		public JsonMetaDataSerializer(UserConnection userConnection, JsonDataWriterSettings settings)
			: base(userConnection, settings) {
		}

		#endregion

		#region Methods: Protected

		protected override DataWriter GetDataWriter(TextWriter textWriter) {
			// The as cast yields null rather than throwing if Settings holds any other type.
			return new JsonDataWriter(Settings as JsonDataWriterSettings, textWriter);
		}

		protected override DataWriter GetDataWriter(Stream stream) {
			return new JsonDataWriter(Settings as JsonDataWriterSettings, stream);
		}

		/// <summary>
		/// Readers take no settings, unlike the writers.
		/// </summary>
		protected override DataReader GetDataReader(TextReader textReader) {
			return new JsonDataReader(textReader);
		}

		protected override DataReader GetDataReader(Stream stream) {
			return new JsonDataReader(stream);
		}

		#endregion

	}

}
