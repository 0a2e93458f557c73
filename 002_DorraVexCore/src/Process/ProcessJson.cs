/*
 * Adapts the generic JSON reader and writer to process schema data. ProcessJson parses an
 * element-type name into ProcessSchemaEditElementType, ignoring case. The reader turns every
 * property name into camelCase, so element classes can match their camelCase constants, and routes
 * Color, Point, Size and point-collection values to dedicated UI converters. The writer sends the
 * same four types to matching converters, and all other types go to the base classes.
 */
namespace DorraVex.Core.Process
{
	using System;
	using DorraVex.Common;

	#region Class: ProcessJson

	public static class ProcessJson
	{

		#region Methods: Public

		public static ProcessSchemaEditElementType StringToElementType(string value) {
			// Enum.Parse throws on null or on an unknown name; case is ignored, so any
			// capitalisation of a member name parses.
			return(ProcessSchemaEditElementType) Enum.Parse(typeof(ProcessSchemaEditElementType), value, true);
		}

		#endregion

	}

	#endregion

	#region Class: ProcessJsonDataReader

	public class ProcessJsonDataReader: JsonDataReader
	{

		#region Fields: Private

		private readonly ProcessUIColorConverter _colorConverter = new ProcessUIColorConverter();
		private readonly ProcessUIPointConverter _pointConverter = new ProcessUIPointConverter();
		private readonly ProcessUISizeConverter _sizeConverter = new ProcessUISizeConverter();
		private readonly ProcessUIPointCollectionConverter _pointCollectionConverter = new ProcessUIPointCollectionConverter();

		#endregion


		#region Constructors: Protected

		protected ProcessJsonDataReader() {
		}

		#endregion

		#region Constructors: Public

		public ProcessJsonDataReader(string input)
			: base(new System.IO.StringReader(input)) {
		}

		#endregion

		#region Properties: Public

		/// <summary>
		/// For example, a key written as StartOffset is reported as startOffset; a null name stays
		/// null.
		/// </summary>
		public override string CurrentName
		{
			get {
				string currentName = base.CurrentName;
				if (currentName == null) {
					return null;
				}
				return currentName.ToCamelCase();
			}
		}

		#endregion

		#region Methods: Public

		/// <summary>
		/// Types are compared exactly, so subclasses of these types fall through to the base
		/// reader.
		/// </summary>
		public override object GetValue(Type valueType) {
			if(typeof(System.Drawing.Color) == valueType){
				return _colorConverter.ReadValue(this);
			}
			if(typeof(System.Drawing.Point) == valueType){
				return _pointConverter.ReadValue(this);
			}
			if(typeof(System.Drawing.Size) == valueType){
				return _sizeConverter.ReadValue(this);
			}
			if(typeof(System.Collections.ObjectModel.Collection<System.Drawing.Point>) == valueType){
				return _pointCollectionConverter.ReadValue(this);
			}

			return base.GetValue(valueType);
		}

		/// <summary>
		/// Same dispatch as the non-generic overload; the double cast through object turns the
		/// converter's object result into TValue.
		/// </summary>
		public override TValue GetValue<TValue>() {
			Type valueType = typeof(TValue);
			if (typeof(System.Drawing.Color) == valueType) {
				return (TValue)(object)_colorConverter.ReadValue(this);
			}
			if (typeof(System.Drawing.Point) == valueType) {
				return (TValue)(object)_pointConverter.ReadValue(this);
			}
			if (typeof(System.Drawing.Size) == valueType) {
				return (TValue)(object)_sizeConverter.ReadValue(this);
			}
			if(typeof(System.Collections.ObjectModel.Collection<System.Drawing.Point>) == valueType){
				return (TValue)(object)_pointCollectionConverter.ReadValue(this);
			}
			return base.GetValue<TValue>();
		}

		/// <summary>
		/// Reads value from DataReader as DateTime.
		/// </summary>
		/// <returns>DateTime value.</returns>
		public override DateTime GetDateTimeValue() {
			// A missing value or the literal text null yields default(DateTime) instead of being
			// parsed.
			if (CurrentValue == null || string.Equals(CurrentValue as string, "null")){
				return new DateTime();
			}
			return base.GetDateTimeValue();
		}

		#endregion

	}

	#endregion

	#region Class: ProcessJsonDataWriter

	public class ProcessJsonDataWriter: JsonDataWriter
	{

		#region Fields: Private

		private readonly ProcessUIColorConverter _colorConverter = new ProcessUIColorConverter();
		private readonly ProcessUIPointConverter _pointConverter = new ProcessUIPointConverter();
		private readonly ProcessUISizeConverter _sizeConverter = new ProcessUISizeConverter();
		private readonly ProcessUIPointCollectionConverter _pointCollectionConverter = new ProcessUIPointCollectionConverter();

		#endregion

		#region Constructors: Public

		public ProcessJsonDataWriter(JsonDataWriterSettings settings, System.IO.TextWriter output)
			: base(settings, output) {
		}

		#endregion

		#region Methods: Public

		/// <summary>
		/// These four types are written by the converters and return early; defValue is passed only
		/// to the base writer.
		/// </summary>
		public override void WriteValue(string name, Type valueType, Object value, Object defValue) {
			if (typeof(System.Drawing.Color) == valueType) {
				_colorConverter.WriteValue(this, name, value);
				return;
			}
			if (typeof(System.Drawing.Point) == valueType) {
				_pointConverter.WriteValue(this, name, value);
				return;
			}
			if (typeof(System.Drawing.Size) == valueType) {
				_sizeConverter.WriteValue(this, name, value);
				return;
			}
			if(typeof(System.Collections.ObjectModel.Collection<System.Drawing.Point>) == valueType){
				_pointCollectionConverter.WriteValue(this, name, value);
				return;
			}
			base.WriteValue(name, valueType, value, defValue);
		}

		#endregion

	}

	#endregion

}
