namespace DorraVex.Core.Compilation
{
	using DorraVex.Core.Packages;

	#region Interface: IVisualStudioPackageDescriptorManager

	/// <summary>
	/// Manages the descriptors of the packages in the workspace solution.
	/// </summary>
	internal interface IVisualStudioPackageDescriptorManager
	{

		/// <summary>
		/// Brings the descriptors of the package up to date.
		/// </summary>
		void ActualizePackageDescriptors(Package package);

	}

	#endregion

}
