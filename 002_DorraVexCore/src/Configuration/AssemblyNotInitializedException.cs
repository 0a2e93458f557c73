namespace DorraVex.Core.Configuration
{
	using System;
	using System.Runtime.Serialization;

	#region Class: AssemblyNotInitializedException

	/// <summary>
	/// The exception thrown when an assembly is asked for before it was initialized.
	/// </summary>
	[Serializable]
	public class AssemblyNotInitializedException : Exception
	{

		#region Constructors: Protected

		/// <summary>
		/// Initializes a new instance with serialized data.
		/// </summary>
		protected AssemblyNotInitializedException(SerializationInfo info, StreamingContext context)
			: base(info, context) {
		}

		#endregion

		#region Constructors: Public

		/// <summary>
		/// Initializes a new instance with the given message.
		/// </summary>
		public AssemblyNotInitializedException(string message)
			: base(message) {
		}

		/// <summary>
		/// Initializes a new instance with a message formatted from the given format and arguments.
		/// </summary>
		public AssemblyNotInitializedException(string messageFormat, params object[] args)
			: base(args == null || args.Length == 0 ? messageFormat : string.Format(messageFormat, args)) {
		}

		#endregion

	}

	#endregion

}
