namespace DorraVex.Core
{
	using System;
	using System.Security.Cryptography;
	using System.Text;

	#region Class: DESCryptoServiceProvider

	/// <summary>
	/// Encrypts and decrypts the texts of the licence exchange with DES, in base64. The class holds no key:
	/// without a key given by a derived class, encrypting and decrypting fail.
	/// </summary>
	internal class DESCryptoServiceProvider
	{

		#region Properties: Protected

		/// <summary>
		/// Key of the licence exchange; none here.
		/// </summary>
		protected virtual byte[] Key => null;

		/// <summary>
		/// Initialization vector of the licence exchange; none here.
		/// </summary>
		protected virtual byte[] InitializationVector => null;

		#endregion

		#region Methods: Private

		private DES CreateAlgorithm() {
			byte[] key = Key;
			byte[] initializationVector = InitializationVector;
			if (key == null || initializationVector == null) {
				throw new InvalidOperationException("No key is set for the licence exchange.");
			}
			DES algorithm = DES.Create();
			algorithm.Key = key;
			algorithm.IV = initializationVector;
			return algorithm;
		}

		#endregion

		#region Methods: Public

		/// <summary>
		/// Encrypts the text and returns it in base64.
		/// </summary>
		public string Encrypt(string value) {
			byte[] valueBytes = Encoding.UTF8.GetBytes(value);
			using (DES algorithm = CreateAlgorithm())
			using (ICryptoTransform encryptor = algorithm.CreateEncryptor()) {
				return Convert.ToBase64String(encryptor.TransformFinalBlock(valueBytes, 0, valueBytes.Length));
			}
		}

		/// <summary>
		/// Decrypts the text, given in base64, that <see cref="Encrypt"/> gave.
		/// </summary>
		public string Decrypt(string value) {
			byte[] encryptedBytes = Convert.FromBase64String(value);
			using (DES algorithm = CreateAlgorithm())
			using (ICryptoTransform decryptor = algorithm.CreateDecryptor()) {
				return Encoding.UTF8.GetString(decryptor.TransformFinalBlock(encryptedBytes, 0, encryptedBytes.Length));
			}
		}

		#endregion

	}

	#endregion

}
