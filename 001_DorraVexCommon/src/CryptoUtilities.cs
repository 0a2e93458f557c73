namespace DorraVex.Common
{
	using System.Security.Cryptography;

	/// <summary>
	/// Cryptographic helpers.
	/// </summary>
	public static class CryptoUtilities
	{

		#region Constants: Private

		private const string RandomStringCharacters = "ABCDEFGHIJKLMNOPQRSTUVWXYZabcdefghijklmnopqrstuvwxyz0123456789";
		private const int RandomStringLength = 16;

		#endregion

		#region Methods: Public

		/// <summary>
		/// Returns a string of 16 random Latin letters and digits from the cryptographic random generator.
		/// </summary>
		public static string GetRandomString() {
			return RandomNumberGenerator.GetString(RandomStringCharacters, RandomStringLength);
		}

		#endregion

	}
}
