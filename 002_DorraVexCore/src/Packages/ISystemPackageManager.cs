namespace DorraVex.Core.Packages
{

	#region Interface: ISystemPackageManager

	/// <summary>
	/// Manager of the system packages (<see cref="ISystemPackage"/>) of the installed apps.
	/// </summary>
	public interface ISystemPackageManager
	{
	}

	#endregion

}
