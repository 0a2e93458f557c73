namespace DorraVex.Common
{
	using System;
	using System.Text;

	#region Class: DataWriterSettings

	/// <summary>
	/// Настройки записи структурированных данных.
	/// </summary>
	public class DataWriterSettings
	{

		#region Constructors: Public

		/// <summary>
		/// Создает настройки с кодировкой UTF-8 без записи значений по умолчанию.
		/// </summary>
		public DataWriterSettings() {
			Encoding = new UTF8Encoding(false);
		}

		#endregion

		#region Properties: Public

		/// <summary>
		/// Признак записи значений, равных значениям по умолчанию.
		/// </summary>
		public bool WriteDefValues { get; set; }

		/// <summary>
		/// Кодировка, в которой пишется поток.
		/// </summary>
		public Encoding Encoding { get; set; }

		#endregion

		#region Methods: Public

		/// <summary>
		/// Returns true when the value must not be written: it equals its default value and
		/// <see cref="WriteDefValues"/> is off.
		/// </summary>
		public virtual bool GetSkipDefValue(object value, object defValue) {
			if (WriteDefValues) {
				return false;
			}
			if (value is LocalizableString localizableValue || defValue is LocalizableString) {
				string text = (value as LocalizableString)?.Value ?? string.Empty;
				string defText = (defValue as LocalizableString)?.Value ?? string.Empty;
				return string.Equals(text, defText, StringComparison.Ordinal);
			}
			return Equals(value, defValue);
		}

		#endregion

	}

	#endregion

}
