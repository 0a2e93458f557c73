namespace DorraVex.Core
{
	#region Imports

	using System;
	using System.Runtime.Serialization;

	using DorraVex.Common;

	#endregion

	[Serializable]
	public class ProcessRunBySignalException : Exception
	{
		#region Constructors: Public


		/// <summary>
		/// The display value fills the first placeholder of the localized text, and e becomes the
		/// inner exception.
		/// </summary>
		public ProcessRunBySignalException(string processDisplayValue, Exception e)
			: base(string.Format(
				new LocalizableString("DorraVex.Core","ProcessEngine.Exception.RunProcess.BySignal"), processDisplayValue), e)
		{
		}

		/// <summary>
		/// Initializes a new instance of the <see cref="ProcessRunBySignalException"/>.
		/// </summary>
		/// <param name="info">Data for deserialization</param>
		/// <param name="context">serialization Context</param>
		public ProcessRunBySignalException(SerializationInfo info,
				 StreamingContext context)
				: base(info, context) { }

		#endregion
	}
}
