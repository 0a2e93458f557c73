namespace DorraVex.Core.Packages
{
	using System;

	#region Class: ItemValidationCheckFailEventArgs

	/// <summary>
	/// Event arguments for trigger chanching of the package schema.
	/// </summary>
	public class ItemValidationCheckFailEventArgs : EventArgs
	{
		#region Constructors: Public

		/// <summary>
		/// Initializes a new instance of the <see cref="ItemValidationCheckFailEventArgs"/> class.
		/// </summary>
		/// <param name="validationMessage">Validation message.</param>
		public ItemValidationCheckFailEventArgs(ItemValidationMessage validationMessage) {
			ValidationMessage = validationMessage;
		}

		#endregion

		#region Properties: Public

		/// <summary>
		/// Set once in the constructor; a null message passed in is stored as is, since no check is
		/// made.
		/// </summary>
		public ItemValidationMessage ValidationMessage {
			get; private set;
		}

		#endregion
	} 

	#endregion
} 
