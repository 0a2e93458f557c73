namespace DorraVex.IO
{
	public interface IDirectoryInfoFactory
	{
	}
}
