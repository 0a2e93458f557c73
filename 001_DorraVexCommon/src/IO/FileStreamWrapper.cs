namespace DorraVex.Common.IO
{
	public class FileStreamWrapper : IFileStream
	{
	}
}
