/*
 * Converts a collection of points by delegating each point to a single ProcessUIPointConverter.
 * Reading consumes entries until the reader's current name is empty. Writing emits one entry per
 * point under the base name plus a zero-based index.
 */
using System.Collections.ObjectModel;
using System.Drawing;
using DorraVex.Common;

namespace DorraVex.Core.Process
{
	#region Class: ProcessUIPointCollectionConverter

	/// <summary>
	/// Конвертер из коллекции структур .NET Framework Point в строку и обратно.
	/// </summary>
	public class ProcessUIPointCollectionConverter : DataConverter
	{

		#region Fields: Private

		private readonly ProcessUIPointConverter _converter = new ProcessUIPointConverter();

		#endregion

		#region Methods: Public

		/// <inheritdoc />
		public override object ReadValue(DataReader reader) {
			var points = new Collection<Point>();
			// Each loop turn reads one point and advances the reader; an empty current name marks
			// the end, so an empty start returns an empty collection.
			while (!string.IsNullOrEmpty(reader.CurrentName)) {
				var point = _converter.ReadPoint(reader);
				points.Add(point);
				reader.Read();
			}
			return points;
		}
		
		/// <inheritdoc />
		public override void WriteValue(DataWriter writer, string name, object value) {
			var points = value as Collection<Point>;
			var i = 0;
			foreach (var point in points) {
				// The name and index are joined directly, so with the name "P" and two points the
				// entries are P0 and P1.
				_converter.WritePoint(writer, name + i, point);
				i++;
			}
		}

		#endregion

	}

	#endregion

}
