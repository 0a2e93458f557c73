/*
 * Defines two process exceptions. The startup exception can be built only by derived types or by
 * deserialization. The schema validation exception puts the invalid element names both in its
 * message and in its Data.
 */
namespace DorraVex.Core
{
    using System;
    using System.Collections.Generic;
    using System.Runtime.Serialization;
    using DorraVex.Common;
    using DorraVex.Core.Process;

    /// <summary>
    /// Occurs when failed or canceled running the process.
    /// </summary>
    [Serializable]
    public class ProcessStartupException : InvalidOperationException
    {
        #region Constructors : Protected 

        /// <summary>
        /// This serialization constructor lets derived types be rebuilt from serialized data.
        /// </summary>
        protected ProcessStartupException(SerializationInfo info, StreamingContext context) : base(info, context) {

        }


        protected ProcessStartupException(LocalizableString caption, string message)
			: base(message) {
			// The caption text is kept in Data under the key "ProcessSchema", apart from the
			// message.
			Data[nameof(ProcessSchema)] = caption.ToString();
		}

		#endregion
	}

	/// <summary>
	/// Exception raised when an invalid process schema item is detected.
	/// </summary>
	[Serializable]
	public class ProcessSchemaNotValidException : ValidateException
	{
		#region Constructors: Public

		public ProcessSchemaNotValidException(List<string> invalidElementNames)
			: base(string.Format(new LocalizableString("DorraVex.Core", "ProcessEngine.Exception.ProcessSchemaNotValid.Elements"), string.Join(", ", invalidElementNames)))
		{
			// Names are joined with ", ", so Start1 and Task2 give "Start1, Task2"; an empty list
			// gives an empty string.
			Data["InvalidElements"] = string.Join(", ", invalidElementNames);
		}

		#endregion
	}
}
