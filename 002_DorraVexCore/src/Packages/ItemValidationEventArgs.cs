namespace DorraVex.Core.Packages
{
	using System;

	#region Class: ItemValidationEventArgs

	/// <summary>
	/// Event arguments for trigger chanching of the package schema.
	/// </summary>
	public class ItemValidationEventArgs : EventArgs
	{
		#region Constructors: Public

		/// <summary>
		/// Initializes a new instance of the <see cref="ItemValidationEventArgs"/> class.
		/// </summary>
		/// <param name="item">Package item.</param>
		public ItemValidationEventArgs(Descriptor item) {
			Item = item;
		}

		#endregion

		#region Properties: Public

		/// <summary>
		/// Assigned only in the constructor, so every handler of one raised event sees the same
		/// descriptor.
		/// </summary>
		public Descriptor Item {
			get; private set;
		}

		#endregion
	} 

	#endregion
} 
