namespace DorraVex.Core.Formula.DataProviders.Interfaces
{
	using DorraVex.Core.Formula.DataProviders.DataProviderConfigs;

	#region Interface: IConfigurableDataProvider

	/// <summary>
	/// A data provider that takes its settings from a configuration.
	/// </summary>
	/// <typeparam name="TConfig">Configuration type.</typeparam>
	public interface IConfigurableDataProvider<in TConfig>
		where TConfig : IDataProviderConfig
	{

		/// <summary>
		/// Applies the configuration.
		/// </summary>
		void Configure(TConfig config);

	}

	#endregion

}
