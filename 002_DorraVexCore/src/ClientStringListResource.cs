/*
 * Returns the client string list for a name and culture as UTF-8 bytes.
 */
namespace DorraVex.Core
{
	#region Using directives

	using System.Text;

	#endregion

	public class ClientStringListResource : BaseResourceFetcher
	{

		#region Fields: Private

		private readonly string _resourceName;
		private readonly System.Globalization.CultureInfo _cultureInfo;

		#endregion

		#region Constructors: Public

		public ClientStringListResource(string resourceName, System.Globalization.CultureInfo cultureInfo) {
			_resourceName = resourceName;
			_cultureInfo = cultureInfo;
		}

		#endregion

		#region Methods: Public

		public override byte[] Fetch() {
			return Encoding.UTF8.GetBytes(ClientStringListManager.Instance.GetStringList(_resourceName, _cultureInfo));
		}

		public override string GetResourceUniqueIdentity() {
			// The key joins the name and culture name with no separator, e.g. "Common" and "en-US"
			// give "Commonen-US".
			return _resourceName + _cultureInfo.Name;
		}

		#endregion

	}

}
