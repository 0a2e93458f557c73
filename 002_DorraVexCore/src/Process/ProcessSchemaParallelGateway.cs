/*
 * Parallel gateway element of a process schema: each constructor runs Initialize to set the BPMN
 * element name and the element manager item, and InitializeProperties sets the gateway image. Its
 * metadata holds an IncomingBranchNames entry that is written as an empty object and skipped on
 * read, so the branch names held in memory are not carried into stored data. UI data adds fixed
 * fill and stroke colors.
 */
namespace DorraVex.Core.Process {
	using System.Collections.Generic;
	using System.Collections.ObjectModel;
	using System.Drawing;

	using DorraVex.Common;

	/// <summary>
	/// Класс схемы параллельного шлюза процессов.
	/// </summary>
	[DesignModeClass(DefNamePrefix = "ParallelGateway", DefCaptionPrefix = "")]
	[DesignModeProperty(Name = "IncomingBranchNames", UsageType = DesignModeUsageType.None,
		 MetaPropertyName = IncomingBranchNamesPropertyName)]
	public class ProcessSchemaParallelGateway : ProcessSchemaGateway {
		
		#region Constants: Private

		private const string IncomingBranchNamesPropertyName = "CG1";

		const string ParallelGatewayImageName = "parallelgateway-img-main.png";
		#endregion
		
		#region Fields: Private

		/// <summary>
		/// Created lazily by the property getter, so it is null until first read. Clone does not
		/// copy it, and the copy starts with an empty collection.
		/// </summary>
		private ICollection<string> _incomingBranchNames;

		#endregion
		
		#region Constructors: Public

		public ProcessSchemaParallelGateway() {
			Initialize();
		}
		
		public ProcessSchemaParallelGateway(ProcessSchemaParallelGateway source) : base(source) {
			Initialize();
		}
		
		public ProcessSchemaParallelGateway(ProcessSchema processSchema) : base(processSchema) {
			Initialize();
		}

		#endregion

		#region Properties: Public

		public ICollection<string> IncomingBranchNames {
			get {
				return _incomingBranchNames ?? (_incomingBranchNames = new Collection<string>());
			}
			set {
				_incomingBranchNames = value;
			}
		}

		#endregion

		#region Methods: private

		private void Initialize() {
			BpmnElementName = "PG";
			ManagerItemUId = ProcessSchemaElementManager.ParallelGatewayUId;
		}

		#endregion

		#region Methods: protected

		protected override void ApplyMetaDataValue(DataReader reader) {
			base.ApplyMetaDataValue(reader);
			// Enters and leaves the nested object without reading its contents, so the reader ends
			// past it and IncomingBranchNames stays as it was.
			if (Equals(reader.CurrentName, IncomingBranchNamesPropertyName)) {
				reader.ReadInto();
				reader.ReadOut();
			}
		}

		internal override void InitializeProperties() {
			base.InitializeProperties();
			ImageName = ParallelGatewayImageName;
		}

		#endregion
		
		#region Methods: Public

		public override void WriteMetaData(DataWriter writer) {
			base.WriteMetaData(writer);
			// Writes an empty object under CG1, the same shape that ApplyMetaDataValue steps over.
			writer.WriteStartObject(IncomingBranchNamesPropertyName);
			writer.WriteFinishObject();
		}

		public override void WriteUIData(DataWriter writer) {
			base.WriteUIData(writer);
			writer.WriteValue("FillColor", typeof(Color), Color.FromArgb(234, 239, 243), Color.Empty);
			writer.WriteValue("StrokeColor", typeof(Color), Color.FromArgb(174, 189, 204), Color.Empty);
		}

		/// <summary>
		/// Writes one of the two colors that WriteUIData also writes. The values are repeated, so a
		/// color change must be made in both methods to stay consistent.
		/// </summary>
		public override void WriteUIPropertyData(DataWriter writer, string propertyName) {
			base.WriteUIPropertyData(writer, propertyName);
			switch (propertyName) {
				case "FillColor":
					writer.WriteValue("FillColor", typeof(Color), Color.FromArgb(234, 239, 243), Color.Empty);
					break;
				case "StrokeColor":
					writer.WriteValue("StrokeColor", typeof(Color), Color.FromArgb(174, 189, 204), Color.Empty);
					break;
			}
		}

		public override object Clone() {
			return new ProcessSchemaParallelGateway(this);
		}

		#endregion
	}
}
