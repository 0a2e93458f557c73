namespace DorraVex.Core.Process
{

	#region Imports

	using System.Drawing;

	using DorraVex.Common;

	#endregion

	#region Class: ProcessUIPointConverter
	
	/// <summary>
	/// Конвертер из структуры .NET Framework Point в строку и обратно.
	/// </summary>
	public class ProcessUIPointConverter : DataConverter
	{

		#region Methods: Public

		/// <inheritdoc />
		public override object ReadValue(DataReader reader) {
			// Points are stored in the text form used by ConvertUtilities.
			return ReadPoint(reader);
		}

		/// <inheritdoc />
		public override void WriteValue(DataWriter writer, string name, object value) {
			WritePoint(writer, name, (Point)value);
		}

		/// <summary>
		/// Считывает структуру <see cref="Point"/> из источника.
		/// </summary>
		/// <param name="reader">Источник.</param>
		public Point ReadPoint(DataReader reader) {
			return ConvertUtilities.StringToPoint(reader.GetStringValue());
		}

		/// <summary>
		/// Записывает структуру <see cref="Point"/> в приемник.
		/// </summary>
		/// <param name="writer">Приемник.</param>
		/// <param name="name">Имя свойства.</param>
		/// <param name="point">Координаты.</param>
		public void WritePoint(DataWriter writer, string name, Point point) {
			// Point.Empty, which is (0, 0), is passed as the default value to compare against.
			writer.WriteValue(name, ConvertUtilities.PointToString(point), 
				ConvertUtilities.PointToString(Point.Empty));
		}

		#endregion

	}

	#endregion

}
