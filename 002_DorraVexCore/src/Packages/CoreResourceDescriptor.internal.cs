namespace DorraVex.Core.Packages{

	#region Class: CoreResourceDescriptor

	/// <summary>
	/// Represents core resource in package.
	/// </summary>
	[System.Serializable]
	public class CoreResourceDescriptor : PackageResourceDescriptor
	{

		#region Properties: Public

		/// <summary>
		/// Returns type of file inside package.
		/// </summary>
		public override PackageStorageObjectType Type => PackageStorageObjectType.CoreResource;

		#endregion

	}

	#endregion

}
