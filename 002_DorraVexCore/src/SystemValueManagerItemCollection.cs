namespace DorraVex.Core{
	using DorraVex.Common;
	#region Class: SystemValueManagerItemCollection

	/// <summary>
	/// Represents the collection of system value manager items.
	/// </summary>
	public class SystemValueManagerItemCollection : ManagerItemCollection<SystemValueManagerItem>
	{
	}

	#endregion
}
