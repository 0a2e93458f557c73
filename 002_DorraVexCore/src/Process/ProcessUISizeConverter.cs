using System.Drawing;

namespace DorraVex.Core.Process
{

	using DorraVex.Common;

	#region Class: ProcessUISizeConverter

	/// <summary>
	/// Конвертер из структуры .NET Framework Size в строку и обратно.
	/// </summary>
	public class ProcessUISizeConverter : DataConverter
	{

		#region Methods: Public


		/// <inheritdoc />
		public override object ReadValue(DataReader reader) {
			var value = reader.GetStringValue();
			return ConvertUtilities.StringToSize(value);
		}

		/// <inheritdoc />
		public override void WriteValue(DataWriter writer, string name, object value) {
			// Throws when value is not a Size. Size.Empty is passed as the default value to
			// compare against.
			var size = (Size) value;
			writer.WriteValue(name, ConvertUtilities.SizeToString(size),
					ConvertUtilities.SizeToString(Size.Empty));
		}

		#endregion
	}

	#endregion

}
