namespace DorraVex.Core.DB
{

	#region Delegate: RightsStorageFactory

	/// <summary>
	/// Creates the storage of the record rights for the user connection.
	/// </summary>
	/// <param name="userConnection">User connection.</param>
	/// <returns>Storage of the record rights.</returns>
	public delegate IRightsStorage RightsStorageFactory(UserConnection userConnection);

	#endregion

}
