namespace DorraVex.IO
{
	public interface IFileInfo
	{
	}
}
