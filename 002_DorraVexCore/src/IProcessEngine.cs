namespace DorraVex.Core
{

	#region Interface: IProcessEngine

	/// <summary>
	/// Represents the process engine of the user connection.
	/// </summary>
	public interface IProcessEngine : ProcessEngine
	{
	}

	#endregion

}
