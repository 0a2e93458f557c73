/*
 * Converts colors for process UI data. Reading parses a string into a Color. Writing stores the
 * color name left-padded to six characters with zeros and upper-cased.
 */
using System;
using System.Drawing;
using DorraVex.Core.DB;
using DorraVex.Common;

namespace DorraVex.Core.Process
{

	#region Class: ProcessUIColorConverter

	/// <summary>
	/// Конвертер из системного цвета .NET framework в строку и обратно.
	/// </summary>
	public class ProcessUIColorConverter : DataConverter
	{

		#region Methods: Public

		/// <inheritdoc />
		public override object ReadValue(DataReader reader) {
			var value = reader.GetStringValue();
			return ConvertUtilities.StringToColor(value);
		}

		/// <inheritdoc />
		public override void WriteValue(DataWriter writer, string name, object value) {
			var color = (Color) value;
			// Color.Empty has the name "0", which gives the default "000000"; an unnamed red of
			// FromArgb(255, 0, 0) has the name "ffff0000", which is written as "FFFF0000".
			writer.WriteValue(name, color.Name.PadLeft(6, '0').ToUpper(),
				Color.Empty.Name.PadLeft(6, '0').ToUpper());
		}

		#endregion

	}

	#endregion

}
