/*
 * Declares a disposable provider that returns process execution data as a string.
 */
namespace DorraVex.Core
{
	using System;

	internal interface IProcessExecutionDataProvider : IDisposable
	{

		string GetExecutionData();
	}
}
