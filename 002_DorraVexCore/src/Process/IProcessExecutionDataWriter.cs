/*
 * Disposable data writer for process execution data, with a raw-properties write and a write of
 * named objects.
 */
namespace DorraVex.Core.Process
{
	using System;
	using DorraVex.Common.Data;

	public interface IProcessExecutionDataWriter : IDataWriter, IDisposable
	{
		/// <summary>
		/// Writes raw properties data.
		/// </summary>
		/// <param name="properties">Serialized properties.</param>
		[Obsolete("7.18.0 | This method is not recommended and will be removed in upcoming releases. Use other methods instead.")]
		void WriteRawProperties(string properties);
		
		/// <summary>
		/// The class constraint limits TObject to reference types; camelCase is passed through to
		/// the writer with the object.
		/// </summary>
		void WriteObject<TObject>(string name, TObject value, bool camelCase)
			where TObject : class;
	}
}
