namespace DorraVex.Core.Entities
{
	using DorraVex.Common;

	#region Class: EntityValidationMessage

	/// <summary>
	/// Message of the validation of an entity.
	/// </summary>
	public class EntityValidationMessage
	{

		#region Properties: Public

		/// <summary>
		/// Column that the message is about; null when it is about the whole entity.
		/// </summary>
		public EntitySchemaColumn Column { get; set; }

		/// <summary>
		/// Text of the message.
		/// </summary>
		public virtual string Text { get; set; }

		/// <summary>
		/// Type of the message; an error unless set.
		/// </summary>
		public MessageType MessageType { get; set; } = MessageType.Error;

		#endregion

		#region Methods: Public

		public override string ToString() {
			return Text;
		}

		#endregion

	}

	#endregion

}
