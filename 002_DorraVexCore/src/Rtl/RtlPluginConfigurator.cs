/*
 * Supplies dotless with an RtlPlugin that has ForceRtlTransform turned on. It offers no parameters
 * and ignores any values passed in, and Name, Description and Configurates are never set here.
 */
using System;
using System.Collections.Generic;

using dotless.Core.Plugins;

namespace DorraVex.Core.Rtl
{
	public class RtlPluginConfigurator : IPluginConfigurator
	{
		private IPlugin _plugin;

		public string Name { get; private set; }
		public string Description { get; private set; }
		public Type Configurates { get; private set; }

		public IPlugin CreatePlugin()
		{
			_plugin = new RtlPlugin {
				ForceRtlTransform = true
			};
			return _plugin;
		}

		public IEnumerable<IPluginParameter> GetParameters()
		{
			var parameters = new List<IPluginParameter>();
			return parameters;
		}

		public void SetParameterValues(IEnumerable<IPluginParameter> parameters)
		{
		}
	}
}
