/*
 * Declares reading an assembly's full name from its raw bytes.
 */
namespace DorraVex.Core.Packages
{
	internal interface IAssemblyMetadataLoader
	{
		#region Methods: Public		

		string GetAssemblyFullName(byte[] assemblyData);

		#endregion
	}
}
