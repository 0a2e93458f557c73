/*
 * Disposable parameter data writer that can copy the current value from a parameter reader.
 */
namespace DorraVex.Core.Process
{
	using System;
	using DorraVex.Common.Data;

	interface IProcessInstanceParametersDataWriter : IDataWriter, IDisposable
	{
		void CopyCurrentValue(IProcessParametersDataReader reader);
	}
}
