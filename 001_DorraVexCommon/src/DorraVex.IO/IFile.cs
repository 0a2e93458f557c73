namespace DorraVex.IO
{
	public interface IFile
	{
	}
}
