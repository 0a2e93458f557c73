/*
 * Base for objects that return a resource as bytes together with a string key identifying it.
 * Subclasses in this code read general resources, client string lists and entity column values.
 * IsCacheable defaults to true, and ResourceType carries a content type that a fetcher may set.
 */
namespace DorraVex.Core
{

	#region Using directives

	using System.IO;
	using System.Linq;
	using DorraVex.Common;

	#endregion

	public abstract class BaseResourceFetcher
	{

		#region Methods: Public

		public abstract byte[] Fetch();
		public abstract string GetResourceUniqueIdentity();

		#endregion

		#region Methods: Protected

		protected static byte[] GetResourceFromGeneralResources(string resourceManagerName, string resourceName)
		{
			// Names whose extension is in ValidImageExtensions are converted through
			// GraphicUtilities into a byte array; any other stored object is cast straight to
			// byte[]. A resource that is not found yields null.
			if (GeneralResourceStorage.TryGetObject(resourceManagerName, resourceName, out object resource)) {
				return GraphicUtilities.ValidImageExtensions.Contains(Path.GetExtension(resourceName)) ?
					GraphicUtilities.GetImageFromResourceObject(resource, resourceName).ToByteArray() : (byte[]) resource;
			}
			return null;
		}

		#endregion

		#region Properties: Public

		public virtual bool IsCacheable => true;
		public string ResourceType { get; set; }

		#endregion

	}

}
