namespace DorraVex.Core.Packages
{
	using System;

	#region Class: ItemTypeValidationEventArgs

	/// <summary>
	/// Event arguments for trigger chanching of the package schema.
	/// </summary>
	public class ItemTypeValidationEventArgs : EventArgs
	{
		#region Constructors: Public

		/// <summary>
		/// Initializes a new instance of the <see cref="ItemTypeValidationEventArgs"/> class.
		/// </summary>
		/// <param name="itemType">Item type.</param>
		public ItemTypeValidationEventArgs(PackageStorageObjectType itemType) {
			ItemType = itemType;
		}

		#endregion

		#region Properties: Public

		/// <summary>
		/// Set once by the constructor; handlers can read the item type but cannot replace it.
		/// </summary>
		public PackageStorageObjectType ItemType {
			get; private set;
		}

		#endregion
	} 

	#endregion
} 
