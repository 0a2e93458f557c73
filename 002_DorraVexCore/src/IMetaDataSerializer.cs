/*
 * Declares a disposable serializer for metadata schemas, so callers should dispose it. Serialize
 * writes one schema or a sequence to either a TextWriter or a Stream. Deserialize reads from a
 * TextReader or a Stream and yields schema manager items.
 */
using System.Collections.Generic;
using System.IO;

namespace DorraVex.Core
{
	using System;

	public interface IMetaDataSerializer : IDisposable
	{
		void Serialize(MetaSchema schema, TextWriter textWriter);
		void Serialize(MetaSchema schema, Stream stream);
		void Serialize(IEnumerable<MetaSchema> schemaList, TextWriter textWriter);
		void Serialize(IEnumerable<MetaSchema> schemaList, Stream stream);
		IEnumerable<ISchemaManagerItem> Deserialize(TextReader input);
		IEnumerable<ISchemaManagerItem> Deserialize(Stream input);
	}
}
