namespace DorraVex.Core
{

	#region Class: LicManagerItemCollection

	/// <summary>
	/// Коллекция элементов менеджера лицензий.
	/// </summary>
	public class LicManagerItemCollection : ManagerItemCollection<LicManagerItem>
	{
	}

	#endregion

}
