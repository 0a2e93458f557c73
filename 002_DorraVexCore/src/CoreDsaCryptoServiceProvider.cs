namespace DorraVex.Core
{
	using System.Security.Cryptography;

	#region Class: CoreDsaCryptoServiceProvider

	/// <summary>
	/// DSA provider that also takes keys longer than 1024 bits (FIPS 186-3), which are used with SHA-256.
	/// </summary>
	internal class CoreDsaCryptoServiceProvider : DSACryptoServiceProvider
	{

		#region Constants: Private

		private const int ClassicKeySize = 1024;

		#endregion

		#region Methods: Protected

		/// <inheritdoc />
		protected override HashAlgorithmName GetHashAlgorithm(DSA algorithm) {
			return algorithm.KeySize > ClassicKeySize ? HashAlgorithmName.SHA256 : base.GetHashAlgorithm(algorithm);
		}

		#endregion

	}

	#endregion

}
