namespace DorraVex.Core
{
	/// <summary>
	/// Runs the setup of the application environment.
	/// </summary>
	internal interface IAppInitializer
	{
		#region Methods: public

		/// <summary>
		/// Initializes app environment.
		/// </summary>
		void Initialize();

		#endregion
	}
}
