namespace DorraVex.Core.Hash
{
	using System;
	using System.Security.Cryptography;
	using System.Text;

	/// <summary>
	/// Generates hash instead of encrypt string
	/// </summary>
	internal class SaltedHashGenerator : ISaltedHashGenerator
	{
		/// <summary>
		/// Represents salted arguments hash.
		/// </summary>
		private readonly byte[] _salt;

		public SaltedHashGenerator() : this(GlobalAppSettings.HashSalt) {}

		/// <summary>
		/// Null or empty salt leaves _salt null, so hashes are unsalted MD5.
		/// </summary>
		public SaltedHashGenerator(string salt) {
			_salt = null;
			if (!string.IsNullOrEmpty(salt)) {
				using (var md5Instance = MD5.Create()) {
					byte[] saltBytes = Encoding.UTF8.GetBytes(salt);
					_salt = md5Instance.ComputeHash(saltBytes);
				}
			}
		}

		#region Methods: Private

		/// <summary>
		/// Lower-case hex without dashes; empty string for null or empty input.
		/// </summary>
		private string GetHashString(byte[] bytes) {
			if (bytes == null || bytes.Length == 0) {
				return string.Empty;
			}
			return BitConverter.ToString(bytes).Replace("-", string.Empty).ToLower();
		}

		/// <summary>
		/// Empty or null data returns the hex of the salt digest itself, or an empty string without
		/// salt.
		/// </summary>
		private string InternalGenerateMD5Hash(byte[] data) {
			if (data == null || data.Length == 0) {
				return GetHashString(_salt);
			}
			using (var md5Instance = MD5.Create()) {
				if (_salt != null) {
					// Salt digest is hashed before the data, so the result is MD5(salt digest +
					// data).
					md5Instance.TransformBlock(_salt, 0, _salt.Length, _salt, 0);
				}
				md5Instance.TransformFinalBlock(data, 0, data.Length);
				return GetHashString(md5Instance.Hash);
			}
		}

		#endregion

		#region Methods: Public

		/// <summary>
		/// Generates MD5 hash value
		/// </summary>
		/// <param name="content">Cryptography sourse string.</param>
		/// <returns>Returns MD5 hash value as string</returns>
		public string GenerateMD5Hash(string content)
		{
			// Empty string is treated like null and hits the empty-data branch.
			byte[] contentBytes = string.IsNullOrEmpty(content) ? null : Encoding.UTF8.GetBytes(content);
			return InternalGenerateMD5Hash(contentBytes);
		}

		/// <summary>
		/// Generates MD5 hash value
		/// </summary>
		/// <param name="contentBytes">Cryptography sourse <see cref="Array"/>.</param>
		/// <returns>Returns MD5 hash value as string</returns>
		public string GenerateMD5Hash(byte[] contentBytes) {
			return InternalGenerateMD5Hash(contentBytes);
		}

		#endregion

	}
}
