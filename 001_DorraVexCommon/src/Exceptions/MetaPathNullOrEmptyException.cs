namespace DorraVex.Common
{
	using System;
	using System.Runtime.Serialization;

	#region Class: MetaPathNullOrEmptyException

	/// <summary>
	/// The exception thrown when the meta path of a parameter is not set.
	/// </summary>
	[Serializable]
	public class MetaPathNullOrEmptyException : Exception
	{

		#region Constructors: Protected

		/// <summary>
		/// Initializes a new instance with serialized data.
		/// </summary>
		protected MetaPathNullOrEmptyException(SerializationInfo info, StreamingContext context) : base(info, context) {
		}

		#endregion

		#region Constructors: Public

		/// <summary>
		/// Initializes a new instance for the given parameter.
		/// </summary>
		public MetaPathNullOrEmptyException(string parameterName) : base($"Meta path of parameter \"{parameterName}\" is not set.") {
		}

		/// <summary>
		/// Initializes a new instance for the given parameter of the given element.
		/// </summary>
		public MetaPathNullOrEmptyException(string parameterName, string elementName)
				: base($"Meta path of parameter \"{parameterName}\" of element \"{elementName}\" is not set.") {
		}

		#endregion

	}

	#endregion

}
