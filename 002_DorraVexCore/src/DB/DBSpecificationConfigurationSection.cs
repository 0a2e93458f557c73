/*
 * Exposes a configuration section whose one property is a required default collection of database
 * entries, so its child elements sit directly under the section. The property descriptor is built
 * once as a static field and registered in the collection that the Properties override returns.
 */
namespace DorraVex.Core.DB
{
	using System.Configuration;

	/// <summary>
	/// This class defines any database scope.
	/// </summary>
	[System.Obsolete("7.12.3 | Class is not in use and will be removed in upcoming builds")]
	public class DBSpecificationConfigurationSection: ConfigurationSection
	{
		protected override ConfigurationPropertyCollection Properties
		{
			get
			{
				return _properties;
			}
		}

		#region Property: DBSpecifications

		public DBSectionCollection DBSpecifications {
			get {
				return (DBSectionCollection)base[_dbSpecificationsProperty];
			}
		}
		#endregion

		#region Methods: Private

		private static ConfigurationPropertyCollection InitializeProperties()
		{
			ConfigurationPropertyCollection properties = new ConfigurationPropertyCollection();
			properties.Add(_dbSpecificationsProperty);
			
			return properties;
		}

		#endregion

		#region Fields: Private

		/// <summary>
		/// The empty name with IsDefaultCollection lets entries appear without a wrapping element.
		/// </summary>
		private static readonly ConfigurationProperty _dbSpecificationsProperty =
			new ConfigurationProperty(string.Empty, typeof(DBSectionCollection), null,
				ConfigurationPropertyOptions.IsDefaultCollection | ConfigurationPropertyOptions.IsRequired);

		/// <summary>
		/// Must stay declared after _dbSpecificationsProperty, because static fields initialize in
		/// textual order and InitializeProperties would otherwise add null.
		/// </summary>
		private static readonly ConfigurationPropertyCollection _properties = InitializeProperties();

		#endregion
	}
}
