namespace DorraVex.IO
{
	public interface IDirectoryInfo
	{
	}
}
