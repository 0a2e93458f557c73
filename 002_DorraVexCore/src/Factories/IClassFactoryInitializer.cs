namespace DorraVex.Core.Factories
{

	#region Interface: IClassFactoryInitializer

	/// <summary>
	/// Adds the bindings of <see cref="ClassFactory"/> when the application initializes its dependencies.
	/// </summary>
	public interface IClassFactoryInitializer
	{

		#region Methods: Public

		/// <summary>
		/// Adds the bindings.
		/// </summary>
		void Initialize();

		#endregion

	}

	#endregion

}
