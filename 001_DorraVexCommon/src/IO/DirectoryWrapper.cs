namespace DorraVex.Common.IO
{
	using DorraVex.IO;
	public class DirectoryWrapper : IDirectory
	{
	}
}
