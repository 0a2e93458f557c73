/*
 * Represents a boundary event on a process diagram. Every constructor sets its BPMN element name.
 * It adds an attached-element UId, which is saved under its own metadata key and read back from
 * that key. When executed it does no work and returns false.
 */
using System;
using DorraVex.Common;
using DorraVex.Core.Factories;
namespace DorraVex.Core.Process
{

	#region Class: ProcessSchemaBoundaryEvent

	[MetaType("{BAE0686D-EBE6-4F1C-BF7B-FA1AEE7AFCCD}")]
	[DesignModeClass(DefNamePrefix = "BoundaryEvent", DefCaptionPrefix = "")]
	[DesignModeProperty(Name = "AttachedToElementUId", UsageType = DesignModeUsageType.None, MetaPropertyName = "AT1")]
	public class ProcessSchemaBoundaryEvent : ProcessSchemaUnsupportedElement
	{
		/// <summary>
		/// The metadata key for AttachedToElementUId, used for both reading and writing.
		/// </summary>
		private const string AttachedToPropertyName = "AT1";

		#region Constructors: Public

		public ProcessSchemaBoundaryEvent() {
			Initialize();
		}

		/// <summary>
		/// Initialize runs after the base copy, so the BPMN name is set even if the base copy
		/// changed it.
		/// </summary>
		public ProcessSchemaBoundaryEvent(ProcessSchemaBoundaryEvent source)
			: base(source) {
			Initialize();
			AttachedToElementUId = source.AttachedToElementUId;
		}

		public ProcessSchemaBoundaryEvent(ProcessSchema processSchema)
			: base(processSchema) {
			Initialize();
		}

		#endregion

		#region Properties: Public

		[MetaTypeProperty("{45514038-F910-44E9-9F8E-A8D1BB375513}")]
		public Guid AttachedToElementUId {
			get;
			set;
		}

		#endregion

		#region Methods: Private

		private void Initialize() {
			BpmnElementName = "BE";
		}

		#endregion

		#region Methods: Protected

		protected override void ApplyMetaDataValue(DataReader reader) {
			base.ApplyMetaDataValue(reader);
			// Base keys are handled first; only this class's key is read here.
			if (reader.CurrentName == AttachedToPropertyName) {
				AttachedToElementUId = reader.GetGuidValue();
			}
		}

		/// <summary>
		/// Execution does no work and always reports false.
		/// </summary>
		protected override bool InternalExecute(ProcessExecutingContext context) {
			return false;
		}

		#endregion

		#region Methods: Public

		public override void WriteMetaData(DataWriter writer) {
			base.WriteMetaData(writer);
			writer.WriteValue(AttachedToPropertyName, AttachedToElementUId, Guid.Empty);
		}

		public override object Clone() {
			return new ProcessSchemaBoundaryEvent(this);
		}
		#endregion
	}

	#endregion

}
