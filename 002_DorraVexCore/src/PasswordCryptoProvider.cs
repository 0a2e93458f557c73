namespace DorraVex.Core
{
	using System;
	using System.Security.Cryptography;
	using System.Text;
	using DorraVex.Common;

	#region Class: PasswordCryptoProvider

	/// <summary>
	/// Hashes and checks passwords, and encrypts and decrypts secure text values.
	/// </summary>
	public static class PasswordCryptoProvider
	{

		#region Constants: Private

		private const string HashPrefix = "PBKDF2";
		private const char HashSeparator = '$';
		private const int HashIterationCount = 10000;
		private const int SaltSize = 16;
		private const int HashSize = 32;
		private const int PreviousVersionHashSize = 32;

		#endregion

		#region Methods: Private

		private static byte[] GetPasswordHash(string password, byte[] salt, int iterationCount) {
			return Rfc2898DeriveBytes.Pbkdf2(Encoding.UTF8.GetBytes(password ?? string.Empty), salt, iterationCount,
				HashAlgorithmName.SHA256, HashSize);
		}

		private static TripleDES CreateTripleDes() {
			// The key and the vector are derived from the application's security key and vector, so
			// installations with the same settings read each other's values.
			TripleDES tripleDes = TripleDES.Create();
			byte[] key = SHA256.HashData(Encoding.UTF8.GetBytes(GlobalAppSettings.CurrentSecurityKey ?? string.Empty));
			byte[] vector = SHA256.HashData(
				Encoding.UTF8.GetBytes(GlobalAppSettings.InitializationSecurityVector ?? string.Empty));
			tripleDes.Key = key.AsSpan(0, 24).ToArray();
			tripleDes.IV = vector.AsSpan(0, 8).ToArray();
			return tripleDes;
		}

		#endregion

		#region Methods: Public

		/// <summary>
		/// Returns the salted hash of the password, as "PBKDF2$iterations$salt$hash".
		/// </summary>
		public static string GetHashByPassword(string password) {
			byte[] salt = RandomNumberGenerator.GetBytes(SaltSize);
			byte[] hash = GetPasswordHash(password, salt, HashIterationCount);
			return string.Join(HashSeparator.ToString(), HashPrefix, HashIterationCount.ToString(),
				Convert.ToBase64String(salt), Convert.ToBase64String(hash));
		}

		/// <summary>
		/// Checks the password against the hash made by <see cref="GetHashByPassword"/>.
		/// </summary>
		public static bool Validate(string password, string passwordHash) {
			if (string.IsNullOrEmpty(passwordHash)) {
				return false;
			}
			string[] parts = passwordHash.Split(HashSeparator);
			if (parts.Length != 4 || parts[0] != HashPrefix || !int.TryParse(parts[1], out int iterationCount)
					|| iterationCount <= 0) {
				return false;
			}
			try {
				byte[] salt = Convert.FromBase64String(parts[2]);
				byte[] hash = Convert.FromBase64String(parts[3]);
				byte[] passwordBytesHash = GetPasswordHash(password, salt, iterationCount);
				return CryptographicOperations.FixedTimeEquals(hash, passwordBytesHash);
			} catch (FormatException) {
				return false;
			}
		}

		/// <summary>
		/// Checks whether the value is a hash of the previous version: a SHA-256 hash in base64.
		/// </summary>
		public static bool GetIsPasswordHashInPreviousVersionFormat(string passwordHash) {
			if (string.IsNullOrEmpty(passwordHash)) {
				return false;
			}
			var buffer = new byte[passwordHash.Length];
			return Convert.TryFromBase64String(passwordHash, buffer, out int bytesWritten)
				&& bytesWritten == PreviousVersionHashSize;
		}

		/// <summary>
		/// Encrypts the text with the transform and returns it in base64.
		/// </summary>
		public static string EncryptValue(string value, ICryptoTransform cryptoTransform) {
			ValidateUtilities.CheckArgumentNull(cryptoTransform, "cryptoTransform");
			byte[] valueBytes = Encoding.UTF8.GetBytes(value ?? string.Empty);
			using (cryptoTransform) {
				return Convert.ToBase64String(cryptoTransform.TransformFinalBlock(valueBytes, 0, valueBytes.Length));
			}
		}

		/// <summary>
		/// Decrypts with the transform the text that <see cref="EncryptValue"/> gave.
		/// </summary>
		public static string DecryptValue(object value, ICryptoTransform cryptoTransform) {
			ValidateUtilities.CheckArgumentNull(cryptoTransform, "cryptoTransform");
			byte[] encryptedBytes = Convert.FromBase64String(value.ToString());
			using (cryptoTransform) {
				return Encoding.UTF8.GetString(cryptoTransform.TransformFinalBlock(encryptedBytes, 0,
					encryptedBytes.Length));
			}
		}

		/// <summary>
		/// Encrypts the value, as text, with TripleDES for transfer, and returns it in base64.
		/// </summary>
		public static string EncryptValueToTripleDes(object value) {
			using (TripleDES tripleDes = CreateTripleDes()) {
				return EncryptValue(value?.ToString(), tripleDes.CreateEncryptor());
			}
		}

		/// <summary>
		/// Decrypts the text that <see cref="EncryptValueToTripleDes"/> gave.
		/// </summary>
		public static string DecryptValueFromTripleDes(string value) {
			using (TripleDES tripleDes = CreateTripleDes()) {
				return DecryptValue(value, tripleDes.CreateDecryptor());
			}
		}

		#endregion

	}

	#endregion

}
