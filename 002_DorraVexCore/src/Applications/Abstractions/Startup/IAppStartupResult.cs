namespace DorraVex.Core.Applications.Abstractions.Startup
{

	#region Interface: IAppStartupResult

	/// <summary>
	/// Result of an app startup.
	/// </summary>
	internal interface IAppStartupResult
	{
	}

	#endregion

}
