/*
 * Fetches a named resource from a resource manager in general resource storage.
 */
namespace DorraVex.Core
{

	#region Using directives

	using DorraVex.Common;
	using DorraVex.IO;

	#endregion

	public class GeneralResource : BaseResourceFetcher 	{

		#region Fields: Private

		private readonly string _resourceManagerName;
		private readonly string _resourceName;

		#endregion

		#region Constructors: Public

		public GeneralResource(string resourceManagerName, string resourceName) {
			_resourceName = resourceName;
			_resourceManagerName = resourceManagerName;
		}

		#endregion

		#region Methods: Public

		public override byte[] Fetch() {
			// A null or empty resource name returns null without a lookup. The identity key joins
			// the manager and resource names with no separator.
			return !string.IsNullOrEmpty(_resourceName) 
				? GetResourceFromGeneralResources(_resourceManagerName, _resourceName) 
				: null;
		}

		public override string GetResourceUniqueIdentity() {
			return _resourceManagerName + _resourceName;
		}

		#endregion

	}

}
