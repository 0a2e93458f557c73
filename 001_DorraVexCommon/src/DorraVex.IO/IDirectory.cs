namespace DorraVex.IO
{
	public interface IDirectory
	{
	}
}
