namespace DorraVex.File.Abstractions
{

	/// <summary>
	/// A file kept in a file storage, such as a temporary file of a process instance.
	/// </summary>
	public interface IFile
	{
	}
}
