/*
 * Serializes process metadata as JSON by giving the base serializer process-specific JSON readers
 * and writers. Stream overloads wrap the stream in a reader or writer kept in a field so Dispose
 * can release it; text overloads use the caller's object as is.
 */
using System.IO;
using DorraVex.Common;

namespace DorraVex.Core.Process
{
	using DorraVex.Core;

	public class ProcessJsonMetaDataSerializer : MetaDataSerializer
	{
		#region Fields: Private

		private StreamReader _streamReader;

		private StreamWriter _streamWriter;

		#endregion

		#region Constructors: Public

		public ProcessJsonMetaDataSerializer(UserConnection userConnection, JsonDataWriterSettings settings) : base
			(userConnection, settings) {
		}

		#endregion

		#region Methods: Protected

		protected override DataWriter GetDataWriter(TextWriter textWriter) {
			// The as cast passes null when Settings is not JsonDataWriterSettings.
			return new ProcessJsonDataWriter(Settings as JsonDataWriterSettings, textWriter);
		}

		protected override DataWriter GetDataWriter(Stream stream) {
			_streamWriter = new StreamWriter(stream);
			return new ProcessJsonDataWriter(Settings as JsonDataWriterSettings, _streamWriter);
		}

		protected override DataReader GetDataReader(TextReader textReader) {
			// Reads all remaining text, so the reader parses from one string.
			return new ProcessJsonDataReader(textReader.ReadToEnd());
		}

		protected override DataReader GetDataReader(Stream stream) {
			_streamReader = new StreamReader(stream);
			return new ProcessJsonDataReader(_streamReader.ReadToEnd());
		}

		protected override void Dispose(bool disposing) {
			// Disposing the wrappers also closes the streams they wrap.
			if (disposing) {
				if (_streamReader != null) {
					_streamReader.Dispose();
					_streamReader = null;
				}
				if (_streamWriter != null) {
					_streamWriter.Dispose();
					_streamWriter = null;
				}
			}
			base.Dispose(disposing);
		}

		#endregion

	}
}
