namespace DorraVex.Core
{
	using System;
	using System.Data;
	using System.Security.Cryptography;
	using System.Text;
	using DorraVex.Common;
	using DorraVex.Core.DB;
	using DorraVex.Core.Entities;
	using DorraVex.Core.Factories;

	#region Class: HashTextDataValueType

	/// <summary>
	/// Text data type with converting to hash.
	/// </summary>
	[DesignModeClass(ResourceManager = "DorraVex.Core", UsageType = DesignModeUsageType.Advanced)]
	public class HashTextDataValueType : TextDataValueType, IDisposable
	{
		#region Fields: Private

		private HashAlgorithm _hashAlgorithm;
		private bool _disposed;

		#endregion

		#region Constructors: Public

		/// <summary>
		/// The constructor of <see cref="T:DorraVex.Core.HashTextDataValueType" /> type.
		/// </summary>
		/// <param name="dataValueTypeManager">Data type manager.</param>
		public HashTextDataValueType(DataValueTypeManager dataValueTypeManager)
			: base(dataValueTypeManager) {
			UId = new Guid("{ECBCCE18-2A17-4ead-829A-9D02FA9578A4}");
			Name = "HashText";
			Caption.SetResourceInfo("DorraVex.Core", "HashTextDataValueType.Caption", true);
			_hashAlgorithm = new SHA256Managed();
		}

		#endregion

		#region Properties: Public

		/// <summary>
		/// Indicates whether the GetValueForXml is used.
		/// </summary>
		public override bool UseConvertForXml => true;

		/// <inheritdoc />
		public override bool IsSecure => true;

		/// <inheritdoc />
		public override bool IsLocalizableText => false;

		#endregion

		#region Methods: Private

		/// <summary>
		/// Generates array of random bytes.
		/// </summary>
		/// <param name="size">Array size.</param>
		/// <returns>Random bytes.</returns>
		private static byte[] GenerateRandom(int size) {
			var bytes = new byte[size];
			RandomNumberGenerator.Create().GetBytes(bytes);

			return bytes;
		}

		/// <summary>
		/// Generates a hash of the chars sequence.
		/// </summary>
		/// <param name="text">Text char array to hash.</param>
		/// <returns>Hash of the char array.</returns>
		private byte[] GetHashTextBytes(char[] text) {
			var encoding = Encoding.Unicode;
			byte[] hash;
			// UTF-16 needs at most (n + 1) * 2 bytes. For example, 5 chars give a 12-byte buffer
			// while GetBytes writes 10, and only those 10 written bytes are hashed, so the spare
			// tail never affects the hash.
			byte[] textBytes = new byte[encoding.GetMaxByteCount(text.Length)];
			try {
				var textBytesLength = encoding.GetBytes(text, 0, text.Length, textBytes, 0);
				hash = _hashAlgorithm.ComputeHash(textBytes, 0, textBytesLength);
			} finally {
				// The encoded text is wiped in finally, so it does not stay in memory even when
				// hashing throws.
				Array.Clear(textBytes, 0, textBytes.Length);
			}

			return hash;
		}

		#endregion

		#region Methods: Protected

		/// <summary>
		/// Clears resources used by instance.
		/// </summary>
		protected virtual void Dispose(bool disposing) {
			if (!_disposed) {
				// The algorithm is released only on explicit disposal; afterwards hashing and
				// Clear fail on the null field.
				if (disposing && _hashAlgorithm != null) {
					_hashAlgorithm.Clear();
					_hashAlgorithm = null;
				}
				_disposed = true;
			}
		}

		#endregion

		/// <summary> 
		/// Generates a random char sequence.
		/// </summary>
		/// <returns>Char sequence.</returns>
		[Obsolete("7.9.1 | Method is not in use and will be removed in upcoming builds")]
		public static char[] GenerateRandomChars() {
			var hashAsChars = new char[12];
			// 9 random bytes encode to exactly 12 Base64 chars (9 / 3 * 4) with no padding, which
			// fills the 12-char array.
			byte[] randomBytes = GenerateRandom(9);
			Convert.ToBase64CharArray(randomBytes, 0, randomBytes.Length, hashAsChars, 0);
			// The source bytes are wiped once they are copied into chars.
			Array.Clear(randomBytes, 0, randomBytes.Length);
			return hashAsChars;
		}

		/// <summary>
		/// Getting a hash of a field used to store it in the database.
		/// </summary>
		/// <param name="userConnection">The <see cref="UserConnection" />.</param>
		/// <param name="value">The value used to obtain a hash.</param>
		/// <returns>The hash of a field.</returns>
		public override object GetValueForSave(UserConnection userConnection, object value) {
			if (value == null) {
				return DBNull.Value;
			}
			// Saving hashes through PasswordCryptoProvider, not through the SHA-256 instance of
			// this type. A non-string value reaches it as null through the as cast.
			return PasswordCryptoProvider.GetHashByPassword(value as string);
		}
		
		/// <summary>
		/// Verify a field and a field hash.
		/// </summary>
		/// <param name="hashTextChars">Text char array hash.</param>
		/// <param name="textChars">Text char array to hash for comparison.</param>
		/// <returns>Hash equality result.</returns>
		[DorraVexObsolete("7.9.1 | Method is not in use and will be removed in upcoming builds")]
		public bool Verify(char[] hashTextChars, char[] textChars) {
			// The stored hash is expected in Base64; malformed input throws FormatException
			// instead of returning false.
			byte[] hash = Convert.FromBase64CharArray(hashTextChars, 0, hashTextChars.Length);
			byte[] newHash = GetHashTextBytes(textChars);
			int length = newHash.Length;
			// A length mismatch fails without comparing bytes, for example a stored value that
			// does not decode to the 32 bytes of SHA-256.
			if (length == hash.Length) {
				for (int i = 0; i < length; i++) {
					if (newHash[i] != hash[i]) {
						return false;
					}
				}
				return true;
			}
			return false;
		}

		/// <summary>
		/// Gets a hash in base64-notation.
		/// </summary>
		/// <param name="text">Text for calculations.</param>
		/// <returns>Hash in base64-notation.</returns>
		[Obsolete("7.9.1 | Method is not in use and will be removed in upcoming builds")]
		public string GetHashText(char[] text) {
			return Convert.ToBase64String(GetHashTextBytes(text));
		}

		/// <summary> 
		/// Clears all data for security.
		/// </summary>
		[Obsolete("7.9.1 | Method is not in use and will be removed in upcoming builds")]
		public void Clear() {
			_hashAlgorithm.Clear();
		}

		#region IDisposable Members

		/// <summary>
		/// Clears resources used by instance.
		/// </summary>
		[Obsolete("7.9.1 | Method is not in use and will be removed in upcoming builds")]
		public void Dispose() {
			Dispose(true);
			GC.SuppressFinalize(this);	
		}

		#endregion
	}

	#endregion
}
