/*
 * Flow element with element name "FBT" that records a background token type. The type is written
 * under "BTT" after the base properties, with Iteration passed as the default value, and it is
 * read back only when the reader is positioned on that name. Clone copies the type through the
 * private copy constructor.
 */
using System;
using DorraVex.Common;

namespace DorraVex.Core.Process
{
	internal class FlowBackgroundToken : FlowElement
	{
		private const string TypePropertyName = "BTT";

		#region Constructors: Private

		private FlowBackgroundToken(FlowBackgroundToken source)
			: base(source)
		{
			Type = source.Type;
		}

		#endregion
		
		#region Constructors: Public

		public FlowBackgroundToken(FlowSchema flowSchema) : base(flowSchema, "FBT") {}

		#endregion

		#region Properties: Public

		public BackgroundTokenType Type { get; set; }

		#endregion

		#region Methods: Public

		/// <inheritdoc />
		public override void WriteProperties(DataWriter dataWriter) {
			base.WriteProperties(dataWriter);
			dataWriter.WriteValue(TypePropertyName, Type, BackgroundTokenType.Iteration);
		}

		/// <inheritdoc />
		public override void ReadProperties(DataReader dataReader) {
			base.ReadProperties(dataReader);
			if (dataReader.CurrentName == TypePropertyName) {
				Type = dataReader.GetEnumValue<BackgroundTokenType>();
			}
		}

		/// <inheritdoc />
		public override FlowElement Clone() {
			return new FlowBackgroundToken(this);
		}

		#endregion
	}
}
