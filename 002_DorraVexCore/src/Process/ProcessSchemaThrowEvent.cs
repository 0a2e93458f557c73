/*
 * Base for throwing events that adds the ThrowToBase flag and keeps it in metadata under the FY1
 * key.
 */
using DorraVex.Common;

namespace DorraVex.Core.Process
{
	#region Class: ProcessSchemaThrowEvent

	[DesignModeProperty(
		Name = "ThrowToBase", MetaPropertyName = "FY1")]
	public class ProcessSchemaThrowEvent : ProcessSchemaEvent
	{

		#region Constants: Private

		private const string ThrowToBasePropertyName = "FY1";

		#endregion

		#region Constructors: Public

		public ProcessSchemaThrowEvent() {
		}

		public ProcessSchemaThrowEvent(ProcessSchemaThrowEvent source) : base(source) {
		}

		public ProcessSchemaThrowEvent(ProcessSchema processSchema) : base(processSchema) {
		}
		#endregion

		#region Properties: Public

		[MetaTypeProperty("{E87B222F-8BE2-4F39-B72F-B5DCE33FE33D}")]
		public bool ThrowToBase {
			get;
			set;
		}
		#endregion

		#region Methods: Protected

		/// <summary>
		/// The flag is read only when the reader is on the FY1 key; other keys go to the base
		/// alone.
		/// </summary>
		protected override void ApplyMetaDataValue(DataReader reader) {
			base.ApplyMetaDataValue(reader);
			if (reader.CurrentName == ThrowToBasePropertyName) {
				ThrowToBase = reader.GetBoolValue();
			}
		}
		#endregion

		#region Methods: Public

		/// <summary>
		/// The flag follows the base metadata, with false passed as the default value.
		/// </summary>
		public override void WriteMetaData(DataWriter writer) {
			base.WriteMetaData(writer);
			writer.WriteValue(ThrowToBasePropertyName, ThrowToBase, false);
		}

		public override object Clone() {
			return new ProcessSchemaThrowEvent(this);
		}
		#endregion
	}

	#endregion

}
