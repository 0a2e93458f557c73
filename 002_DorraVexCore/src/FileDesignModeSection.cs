using System.Configuration;

namespace DorraVex.Core {
	/// <summary>
	/// Предоставляет в web.config секцию для настройки режима работы с файлами в дизайнере.
	/// </summary>
	public class FileDesignModeSection : ConfigurationSection {

		/// <summary>
		/// Gets or sets значениe, указывающeе требуется ли генерировать ClientUnit
		/// в файловом режиме.
		/// </summary>
		[ConfigurationProperty("enabled", DefaultValue = "false")]
		public bool Enabled {
			// The attribute default is the string "false", which the configuration system converts
			// to bool, so an absent attribute reads as disabled.
			get { return (bool)this["enabled"]; }
			set { this["enabled"] = value; }
		}
	}
}
