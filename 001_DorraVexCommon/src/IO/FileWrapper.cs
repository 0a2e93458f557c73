namespace DorraVex.Common.IO
{
	using DorraVex.IO;
	public class FileWrapper : IFile
	{
	}
}
