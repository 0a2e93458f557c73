/*
 * Declares the contract that exports an application, chosen by code, to a destination path.
 */
namespace DorraVex.Core.Applications.Abstractions.Export
{
	internal interface IAppExporter
	{
		void Export(string applicationCode, string destinationPath);
	}
}
