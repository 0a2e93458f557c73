namespace DorraVex.Common.Hash
{
	using System.Collections.Generic;

	/// <summary>
	/// Combines checksums into one.
	/// </summary>
	public interface IHashCombiner
	{

		#region Methods: Public

		/// <summary>
		/// Returns one checksum for the checksums, which depends on their order.
		/// </summary>
		string Combine(IEnumerable<string> hashes);

		#endregion

	}
}
