using System;

namespace DorraVex.Core.Applications.Abstractions.Installation
{
	/// <summary>
	/// Provides installed app information.
	/// </summary>
	internal interface IInstalledAppInfo
	{
		/// <summary>
		/// Gets or sets the application name.
		/// </summary>
		string Name { get; set; }

		/// <summary>
		/// Gets or sets the application code, which corresponds to Name in the SysPckProductProperty table.
		/// </summary>
		string Code { get; set; }

		/// <summary>
		/// Gets or sets the name of the ZIP archive with the application packages.
		/// </summary>
		string ZipPackageName { get; set; }

		/// <summary>
		/// Gets or sets the application developer name.
		/// </summary>
		string Maintainer { get; set; }

		/// <summary>
		/// Gets or sets support email link application developer name.
		/// </summary>
		string SupportEmail { get; set; }

		/// <summary>
		/// Gets or sets the date of the last application update.
		/// </summary>
		DateTime LastUpdate { get; set; }

		/// <summary>
		/// Gets or sets the link to the application page in the marketplace.
		/// </summary>
		string MarketplaceLink { get; set; }

		/// <summary>
		/// Gets or sets the link to the application file.
		/// </summary>
		string FileLink { get; set; }

		/// <summary>
		/// Gets or sets the link to the application's help files.
		/// </summary>
		string HelpLink { get; set; }

		/// <summary>
		/// Gets or sets the link to purchase the application.
		/// </summary>
		string OrderLink { get; set; }

		/// <summary>
		/// Gets or sets value shows that the application requires license.
		/// </summary>
		bool IsLicenseRequired { get; set; }

		/// <summary>
		/// Gets or sets value shows that the application is template.
		/// </summary>
		bool IsTemplate { get; set; }
	}
}
