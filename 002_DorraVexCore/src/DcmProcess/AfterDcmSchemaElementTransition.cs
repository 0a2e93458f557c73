/*
 * Defines a process transition whose source element is stored as a UId, read and written under the
 * metadata name "IP1". Validate requires the base checks, a non-empty source UId, and source and
 * target in the same container. CreateFlowElement checks validity, then asks the flow schema for a
 * conditional sequence flow with a gateway from source to target.
 */
namespace DorraVex.Core.DcmProcess
{
	using System;
	using DorraVex.Common;
	using DorraVex.Core.Process;
	using DorraVex.Core.Entities;

	[MetaType("{F38307AE-26D6-4E66-AC91-1D07A0E1F252}")]
	[DesignModeProperty(Name= "SourceElementUId", MetaPropertyName= "IP1")]
	public class AfterDcmSchemaElementTransition : DcmSchemaElementTransition
	{	
		private const string SourceElementUIdPropertyName = "IP1";

		public AfterDcmSchemaElementTransition() {
		}
		
		/// <summary>
		/// Copy constructor used by Clone: the base copies inherited state, and this copies the
		/// source UId.
		/// </summary>
		private AfterDcmSchemaElementTransition(AfterDcmSchemaElementTransition source) : base(source) {
			this.SourceElementUId = source.SourceElementUId;
		}

		#region Properties: Public

		public override BaseProcessSchemaElement SourceElement {
			get {
				// The source is looked up by UId on every read rather than held as a reference, so
				// it resolves to whichever element carries that UId in the schema.
				return FindElement(SourceElementUId);
			}
		}

		[MetaTypeProperty(
			"{D9BCF2EE-48D9-4060-9AFD-B9E049709C21}"
		)]
		public Guid SourceElementUId {
			get; set;
		}
		#endregion

		#region Methods

		protected override void ApplyMetaDataValue(DataReader reader) {
			// The base reads its own properties first; only the "IP1" entry is handled here.
			base.ApplyMetaDataValue(reader);
			if (reader.CurrentName == SourceElementUIdPropertyName) {
				SourceElementUId = reader.GetGuidValue();
			}
		}

		public override FlowElement CreateFlowElement(FlowSchema flowSchema) {
			// Validity is checked before the flow schema is touched.
			CheckIsValid();
			return flowSchema.CreateConditionalSequenceFlowWithGateway(SourceElement, TargetElement);
		}

		public override void WriteMetaData(DataWriter writer) {
			base.WriteMetaData(writer);
			writer.WriteValue(SourceElementUIdPropertyName, SourceElementUId, Guid.Empty);
		}

		public override object Clone() {
			return new AfterDcmSchemaElementTransition(this);
		}

		public override bool Validate() {
			if (!base.Validate() || SourceElementUId.IsEmpty()) {
				return false;
			}
			var source = SourceElement;
			var target = TargetElement;
			// A transition is valid only when both ends share a container, for example two
			// elements in the same stage.
			return source.ContainerUId.Equals(target.ContainerUId);
		}
		#endregion
	}
}
