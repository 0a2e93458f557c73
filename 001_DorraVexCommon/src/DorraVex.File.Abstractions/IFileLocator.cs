namespace DorraVex.File.Abstractions
{

	/// <summary>
	/// Points to a file in a file storage; the value type of file locator parameters.
	/// </summary>
	public interface IFileLocator
	{
	}
}
