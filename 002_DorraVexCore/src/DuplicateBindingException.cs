/*
 * Exception signalling that a service type has more than one binding, with its message built from
 * a localized resource pattern filled with the service, its implementations and a name.
 */
namespace DorraVex.Core
{
	#region Imports

	using System;
	using System.Runtime.Serialization;
	using DorraVex.Common;

	#endregion

	[Serializable]
	public class DuplicateBindingException: ApplicationException
	{

		#region Constants: Private

			private const string ResourceItemKey = "Exception.DuplicateBinding";
			private const string ResourceManagerName = "DorraVex.Core";

		#endregion

		#region Constructors: Protected

			protected DuplicateBindingException(SerializationInfo info, StreamingContext context)
				: base(info, context) {
			}

		#endregion

		#region Constructors: Public

			public DuplicateBindingException() {
			}

			/// <summary>
			/// The text under ResourceItemKey in the DorraVex.Core resources is the format pattern,
			/// and service, implementations and name are its three format arguments, in that order.
			/// </summary>
			public DuplicateBindingException(Type service, string implementations, string name)
			: base(string.Format(
				new LocalizableString(ResourceManagerName, ResourceItemKey), service, implementations, name)) {
			}

			public DuplicateBindingException(Type service, string implementations, string name, Exception innerException)
				: base(string.Format(
				new LocalizableString(ResourceManagerName, ResourceItemKey), service, implementations, name), innerException) {
			}

			/// <summary>
			/// Takes a finished message as is, skipping the resource lookup.
			/// </summary>
			public DuplicateBindingException(string message, Exception innerException): base(message, innerException) {
			}

		#endregion
	}

}
