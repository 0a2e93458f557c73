namespace DorraVex.Core.Formula.DataProviders.DataProviderConfigs
{

	#region Interface: IDataProviderConfig

	/// <summary>
	/// Marks the configuration of a formula data provider.
	/// </summary>
	public interface IDataProviderConfig
	{
	}

	#endregion

}
