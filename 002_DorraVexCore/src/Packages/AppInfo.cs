/*
 * Serializable descriptive data for an app: its name, code, maintainer, icon details, an optional
 * last update time, links and a support email.
 */
using Newtonsoft.Json;
using System;

namespace DorraVex.Core.Packages
{
	[Serializable]
	public class AppInfo
	{
		public string Name { get; set; }
		public string Code { get; set; }
		public string Maintainer { get; set; }
		public string Icon { get; set; }
		public string IconType { get; set; }
		public string IconBackground { get; set; }
		public DateTime? LastUpdate { get; set; }
		public string MarketplaceLink { get; set; }
		public string HelpLink { get; set; }
		public string OrderLink { get; set; }
		public string SupportEmail { get; set; }
	}
}
