namespace DorraVex.Core.Process
{
	using DorraVex.Common;

	#region Class: ProcessSchemaIntermediateThrowEvent

	/// <summary>
	/// Intermediate throw event schema that throws a named message, stored under the key of its kind.
	/// </summary>
	public abstract class ProcessSchemaIntermediateThrowEvent : ProcessSchemaThrowEvent
	{

		#region Constructors: Protected

		/// <summary>
		/// .Ctor.
		/// </summary>
		protected ProcessSchemaIntermediateThrowEvent() {
		}

		/// <summary>
		/// .Ctor.
		/// </summary>
		protected ProcessSchemaIntermediateThrowEvent(ProcessSchemaIntermediateThrowEvent source) : base(source) {
			Message = source.Message;
			ThrowToBase = source.ThrowToBase;
		}

		/// <summary>
		/// .Ctor.
		/// </summary>
		protected ProcessSchemaIntermediateThrowEvent(ProcessSchema processSchema) : base(processSchema) {
		}

		#endregion

		#region Properties: Protected

		/// <summary>
		/// Metadata key of the message.
		/// </summary>
		protected abstract string MessagePropertyName { get; }

		#endregion

		#region Properties: Public

		/// <summary>
		/// Message the event throws.
		/// </summary>
		public string Message { get; set; }

		#endregion

		#region Methods: Protected

		/// <summary>
		/// Applies value to metadata property.
		/// </summary>
		/// <param name="reader">Data reader.</param>
		protected override void ApplyMetaDataValue(DataReader reader) {
			base.ApplyMetaDataValue(reader);
			if (reader.CurrentName == MessagePropertyName) {
				Message = reader.GetStringValue();
			}
		}

		#endregion

		#region Methods: Public

		/// <summary>
		/// Writes metadata to the data record.
		/// </summary>
		/// <param name="writer">Data writer.</param>
		public override void WriteMetaData(DataWriter writer) {
			base.WriteMetaData(writer);
			writer.WriteValue(MessagePropertyName, Message, string.Empty);
		}

		#endregion

	}

	#endregion

}
