namespace DorraVex.Common
{
	using System;

	#region Class: GuidUtilities

	/// <summary>
	/// Methods that work with unique identifiers.
	/// </summary>
	public static class GuidUtilities
	{

		#region Methods: Public

		/// <summary>
		/// Whether the identifier is empty.
		/// </summary>
		public static bool IsEmpty(this Guid value) {
			return value == Guid.Empty;
		}

		/// <summary>
		/// Whether the identifier is not empty.
		/// </summary>
		public static bool IsNotEmpty(this Guid value) {
			return value != Guid.Empty;
		}

		/// <summary>
		/// Whether the identifier is null or empty.
		/// </summary>
		public static bool IsNullOrEmpty(this Guid? value) {
			return !value.HasValue || value.Value == Guid.Empty;
		}

		/// <summary>
		/// Returns the identifier whose bytes are the bytes of the two identifiers joined by exclusive or.
		/// The same two identifiers always give the same result.
		/// </summary>
		public static Guid Xor(this Guid value, Guid otherValue) {
			byte[] bytes = value.ToByteArray();
			byte[] otherBytes = otherValue.ToByteArray();
			for (int i = 0; i < bytes.Length; i++) {
				bytes[i] ^= otherBytes[i];
			}
			return new Guid(bytes);
		}

		/// <summary>
		/// Returns C# code that creates the identifier.
		/// </summary>
		public static string GenerateValue(this Guid value) {
			return value == Guid.Empty ? "Guid.Empty" : "new Guid(\"" + value + "\")";
		}

		#endregion

	}

	#endregion

}
