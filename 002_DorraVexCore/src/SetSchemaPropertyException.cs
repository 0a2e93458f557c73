/*
 * Exception for a failed schema property assignment that can also record, in its Data dictionary,
 * whether a user property was updated.
 */
namespace DorraVex.Core
{
	#region Imports

	using System;
	using System.Runtime.Serialization;

	#endregion

	[Serializable]
	public class SetSchemaPropertyException : Exception
	{
		#region Constructors: Public

		public SetSchemaPropertyException(string message, Exception innerException)
			: base(message, innerException) {
		}

		public SetSchemaPropertyException(string message, Exception innerException, bool userPropertyUpdated)
			: this(message, innerException) {
			// Stored in Data rather than in a field, so the flag is carried wherever Data goes,
			// including through the exception's own serialization.
			Data["UserPropertyUpdated"] = userPropertyUpdated;
		}

		/// <summary>
		/// Initializes a new instance of the <see cref="SetSchemaPropertyException"/> class
		/// </summary>
		/// <param name="info">Data for deserialization</param>
		/// <param name="context">serialization Context</param>
		public SetSchemaPropertyException(SerializationInfo info, StreamingContext context)
			: base(info, context) {
		}

		#endregion

		#region Properties: Public

		public bool UserPropertyUpdated {
			// Only the constructor taking userPropertyUpdated stores this entry, and without it
			// the cast has no bool to unbox.
			get => (bool)Data["UserPropertyUpdated"];
		}

		#endregion
	}
}
