namespace DorraVex.Core.PackageHierarchy
{
	using System;

	#region Interface: IPackageHierarchyActualizer

	/// <summary>
	/// Rebuilds the stored package hierarchy.
	/// </summary>
	internal interface IPackageHierarchyActualizer
	{

		/// <summary>
		/// Occurs before the package hierarchy is rebuilt.
		/// </summary>
		event EventHandler<EventArgs> PackageHierarchyActualizing;

		/// <summary>
		/// Occurs after the package hierarchy is rebuilt.
		/// </summary>
		event EventHandler<PackageHierarchyActualizedEventArgs> PackageHierarchyActualized;

		/// <summary>
		/// Rebuilds the package hierarchy.
		/// </summary>
		/// <returns>Count of the changed records.</returns>
		int ActualizePackageHierarchy();

	}

	#endregion

}
