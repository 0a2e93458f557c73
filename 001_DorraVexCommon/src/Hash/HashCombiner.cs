/*
 * Turns a sequence of checksum strings into one checksum. It joins them in the given order and
 * asks the injected provider for the MD5 of the joined text's UTF-8 bytes.
 */
namespace DorraVex.Common.Hash
{
	using System.Collections.Generic;
	using System.Text;

	/// <summary>
	/// Combines checksums into the checksum of their concatenation.
	/// </summary>
	public class HashCombiner : IHashCombiner
	{

		#region Fields: Private

		private readonly IHashProvider _hashProvider;

		#endregion

		#region Constructors: Public

		public HashCombiner(IHashProvider hashProvider) {
			ValidateUtilities.CheckArgumentNull(hashProvider, "hashProvider");
			_hashProvider = hashProvider;
		}

		#endregion

		#region Methods: Public

		/// <inheritdoc />
		public string Combine(IEnumerable<string> hashes) {
			ValidateUtilities.CheckArgumentNull(hashes, "hashes");
			var builder = new StringBuilder();
			foreach (string hash in hashes) {
				builder.Append(hash);
			}
			// An empty sequence hashes zero bytes. Changing the order of the checksums changes the
			// joined text, and so the result.
			return _hashProvider.GetMD5HashByByteArray(Encoding.UTF8.GetBytes(builder.ToString()));
		}

		#endregion

	}
}
