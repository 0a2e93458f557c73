namespace DorraVex.Core.Entities
{
	using System;
	using System.Collections.Generic;
	using DorraVex.Common;

	#region Class: EntityValidationMessageCollection

	/// <summary>
	/// Messages of the validation of an entity.
	/// </summary>
	public class EntityValidationMessageCollection : List<EntityValidationMessage>
	{

		#region Methods: Public

		/// <summary>
		/// Whether a message is an error.
		/// </summary>
		public bool HasErrors() {
			return Exists(message => message.MessageType == MessageType.Error);
		}

		/// <summary>
		/// Returns the texts of the messages, one a line.
		/// </summary>
		public override string ToString() {
			return string.Join(Environment.NewLine, ConvertAll(message => message.Text));
		}

		#endregion

	}

	#endregion

}
