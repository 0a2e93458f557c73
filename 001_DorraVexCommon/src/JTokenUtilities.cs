namespace DorraVex.Common
{
	using Newtonsoft.Json.Linq;

	#region Class: JTokenUtilities

	/// <summary>
	/// Methods that work with JSON tokens.
	/// </summary>
	public static class JTokenUtilities
	{

		#region Methods: Public

		/// <summary>
		/// Whether the token is an object that has the property.
		/// </summary>
		public static bool HasProperty(this JToken token, string propertyName) {
			return token is JObject jObject && jObject.Property(propertyName) != null;
		}

		#endregion

	}

	#endregion

}
