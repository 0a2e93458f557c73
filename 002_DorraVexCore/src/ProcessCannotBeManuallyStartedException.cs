namespace DorraVex.Core;

#region Imports

using System;

using DorraVex.Common;
using System.Runtime.Serialization;

#endregion

[Serializable]
public class ProcessCannotBeManuallyStartedException : ProcessStartupException {
	#region Constructors: Public

	/// <summary>
	/// Initializes a new instance of the <see cref="ProcessCannotBeManuallyStartedException"/>.
	/// </summary>
	/// <param name="info">Data for deserialization</param>
	/// <param name="context">serialization Context</param>
	public ProcessCannotBeManuallyStartedException(SerializationInfo info, StreamingContext context)
			: base(info, context) { }

	/// <summary>
	/// The caption is only passed to the base and never appears in the message, which is the same
	/// fixed text for every process.
	/// </summary>
	public ProcessCannotBeManuallyStartedException(LocalizableString caption)
			: base(caption, GetMessage()) { }

	#endregion

	#region Methods: Private

	/// <summary>
	/// The localized text is converted to a plain string on return, so the exception stores the
	/// resolved text.
	/// </summary>
	private static string GetMessage() {
		return new LocalizableString("DorraVex.Core", "ProcessEngine.Exception.ProcessCannotBeManuallyStarted");
	}

	#endregion
}
