namespace DorraVex.Core.Packages
{
	using System.Collections.Generic;

	/// <summary>
	/// Interface for workspace composer.
	/// </summary>
	public interface IWorkspaceComposer
	{
		#region Methods: Internal

		/// <summary>
		/// Builds module descriptors from the storage.
		/// </summary>
		IEnumerable<ModuleDescriptor> Compose(PackageStorage storage);

		#endregion
	}
}
