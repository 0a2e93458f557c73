namespace DorraVex.Core
{
	using System;
	using System.Security.Cryptography;
	using System.Text;

	#region Class: DSACryptoServiceProvider

	/// <summary>
	/// Signs text and verifies text signatures with DSA. Keys are given in the XML form of
	/// <see cref="AsymmetricAlgorithm.ToXmlString"/>, signatures in base64; the text is signed in UTF-8 with
	/// SHA-1, as the 1024-bit keys of the classic DSA provider require. The class holds no key.
	/// </summary>
	internal class DSACryptoServiceProvider
	{

		#region Methods: Private

		private static DSA CreateAlgorithm(string xmlKey) {
			DSA algorithm = DSA.Create();
			try {
				algorithm.FromXmlString(xmlKey);
			} catch {
				algorithm.Dispose();
				throw;
			}
			return algorithm;
		}

		#endregion

		#region Methods: Protected

		/// <summary>
		/// Returns the hash algorithm for signatures with the key.
		/// </summary>
		protected virtual HashAlgorithmName GetHashAlgorithm(DSA algorithm) {
			return HashAlgorithmName.SHA1;
		}

		#endregion

		#region Methods: Public

		/// <summary>
		/// Returns the signature of the text, in base64, made with the private key.
		/// </summary>
		public string SignData(string data, string privateKey) {
			using (DSA algorithm = CreateAlgorithm(privateKey)) {
				byte[] signature = algorithm.SignData(Encoding.UTF8.GetBytes(data), GetHashAlgorithm(algorithm));
				return Convert.ToBase64String(signature);
			}
		}

		/// <summary>
		/// Checks the signature, in base64, of the text with the public key. Throws
		/// <see cref="FormatException"/> for a signature that is not base64.
		/// </summary>
		public bool VerifyData(string data, string signature, string publicKey) {
			byte[] signatureBytes = Convert.FromBase64String(signature);
			using (DSA algorithm = CreateAlgorithm(publicKey)) {
				return algorithm.VerifyData(Encoding.UTF8.GetBytes(data), signatureBytes,
					GetHashAlgorithm(algorithm));
			}
		}

		#endregion

	}

	#endregion

}
