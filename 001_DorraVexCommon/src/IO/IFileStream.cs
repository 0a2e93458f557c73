namespace DorraVex.Common.IO
{
	public interface IFileStream
	{
	}
}
