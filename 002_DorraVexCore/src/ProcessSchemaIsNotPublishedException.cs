/*
 * Startup exception for a process whose schema is not published, with its message made from the
 * localized ProcessSchemaNotPublished pattern filled with the schema caption.
 */
namespace DorraVex.Core
{
	#region Imports

	using System;

	using DorraVex.Common;
	using System.Runtime.Serialization;

	#endregion

	[Serializable]
	public class ProcessSchemaIsNotPublishedException : ProcessStartupException
	{
		#region Constructors: Public

		/// <summary>
		/// The same caption becomes both the base caption and the message argument, so callers
		/// supply it once.
		/// </summary>
		public ProcessSchemaIsNotPublishedException(string processSchemaCaption)
			: base(processSchemaCaption, GetMessage(processSchemaCaption)) { }

		/// <summary>
		/// Initializes a new instance of the <see cref="ProcessSchemaIsNotPublishedException"/>.
		/// </summary>
		/// <param name="info">Data for deserialization</param>
		/// <param name="context">serialization Context</param>
		public ProcessSchemaIsNotPublishedException(SerializationInfo info,
				 StreamingContext context)
				: base(info, context) { }

		#endregion

		#region Methods: Private

		/// <summary>
		/// Static so the base constructor initializer can call it before the object exists.
		/// </summary>
		private static string GetMessage(string processSchemaCaption) {
			return StringUtilities.Format(
				new LocalizableString("DorraVex.Core", "ProcessEngine.Exception.ProcessSchemaNotPublished.ProcessName"),
				new object[] { processSchemaCaption });
		}

		#endregion
	}
}
