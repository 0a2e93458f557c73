using System;
using System.Globalization;
using DorraVex.Common;

namespace DorraVex.Core.ResourceProviders
{
	/// <summary>
	/// Writes one culture's resource values for a schema within a package.
	/// </summary>
	internal interface IConfigurationResourceDBWriter
	{

		#region Methods: Public

		/// <summary>
		/// Save resources to db.
		/// </summary>
		/// <param name="resources">Resource values of <see cref="LocalizableValueCollection"/> type.</param>
		/// <param name="culture">Information about culture <see cref="CultureInfo"/>.</param>
		/// <param name="baseSchemaId">Base schema unique idinetifier <see cref="Guid"/>.</param>
		/// <param name="packageId">Package unique idinetifier <see cref="Guid"/>.</param>
		void WriteResources(
			LocalizableValueCollection resources, CultureInfo culture, Guid baseSchemaId, Guid packageId);

		#endregion

	}
}
