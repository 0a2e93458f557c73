namespace DorraVex.Common
{

	/// <summary>
	/// Storage of resource managers, found by name.
	/// </summary>
	public interface IResourceStorage
	{

		#region Methods: Public

		/// <summary>
		/// Returns the resource manager with the given name.
		/// </summary>
		IResourceManager GetManager(string managerName);

		/// <summary>
		/// Drops the resource manager with the given name, so that its resources are read again on the next
		/// request.
		/// </summary>
		void Invalidate(string managerName);

		#endregion

	}
}
