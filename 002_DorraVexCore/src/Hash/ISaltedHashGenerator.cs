namespace DorraVex.Core.Hash
{

	#region Interface: ISaltedHashGenerator

	/// <summary>
	/// Generates salted hashes.
	/// </summary>
	public interface ISaltedHashGenerator
	{

		#region Methods: Public

		/// <summary>
		/// Generates MD5 hash value of the string.
		/// </summary>
		/// <param name="content">Source string.</param>
		string GenerateMD5Hash(string content);

		/// <summary>
		/// Generates MD5 hash value of the bytes.
		/// </summary>
		/// <param name="contentBytes">Source bytes.</param>
		string GenerateMD5Hash(byte[] contentBytes);

		#endregion

	}

	#endregion

}
