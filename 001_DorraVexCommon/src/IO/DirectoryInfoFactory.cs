namespace DorraVex.Common.IO
{
	using DorraVex.IO;
	public class DirectoryInfoFactory : IDirectoryInfoFactory
	{
	}
}
