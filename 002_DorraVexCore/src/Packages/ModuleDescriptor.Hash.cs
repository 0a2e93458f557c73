using System;
using System.Security.Cryptography;
using System.Text;

namespace DorraVex.Core.Packages
{
	public partial class ModuleDescriptor
	{
		#region Methods: Private

		/// <summary>
		/// MD5 of the text built from the packages of the module and the hashes of the modules it
		/// depends on, as lowercase hex.
		/// </summary>
		private string CalculateHash() {
			var sb = new StringBuilder();
			BuildPackageHash(sb);
			BuildDependsOnModulesHash(sb);
			byte[] hash = MD5.HashData(Encoding.UTF8.GetBytes(sb.ToString()));
			return Convert.ToHexString(hash).ToLowerInvariant();
		}

		#endregion
	}
}
