/*
 * Struct that holds JSON reading state: a container, an enumerator over its tokens, a type-name
 * flag and a descriptor. Because it is a struct, changes made to a copy do not reach the original.
 */
namespace DorraVex.Core.Process
{
	using System.Collections.Generic;
	using Newtonsoft.Json.Linq;

	/// <summary>
	/// Reader context.
	/// </summary>
	internal struct ReaderContext
	{
		public JContainer Container;
		public IEnumerator<JToken> Enumerator;
		public bool IsTypeNameRead;
		public DesignModeClassDescriptor Descriptor;
	}
}
