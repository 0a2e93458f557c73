/*
 * Disposable parameter reader that reads a parameter as a string, or reads a value together with
 * its data type.
 */
namespace DorraVex.Core.Process
{
	using System;
	using DorraVex.Common;
	using DorraVex.Common.Data;

	interface IProcessParametersDataReader : IDataReader, IDisposable
	{
		string Read(ProcessSchemaParameter schemaParameter);

		(object value, DataValueType) ReadValue();
	}
}
