namespace DorraVex.Core.Compilation
{

	#region Interface: IODataEdmModelChangesListener

	/// <summary>
	/// Is told when a new build changes the OData entity data model.
	/// </summary>
	public interface IODataEdmModelChangesListener
	{

		/// <summary>
		/// Handles the change of the OData entity data model.
		/// </summary>
		void OnODataEdmModelChanged();

	}

	#endregion

}
