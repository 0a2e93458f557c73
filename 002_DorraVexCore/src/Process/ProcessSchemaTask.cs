/*
 * Base for task-like activities that stores a fill colour, keeps it in metadata under the CL2 key
 * and gives tasks no schema parameters of their own. The copy constructor carries over position
 * and fill colour. UI data uses fixed fill and stroke colours rather than the stored FillColor.
 */
using System.Drawing;
using DorraVex.Common;

namespace DorraVex.Core.Process
{
	#region Class: ProcessSchemaTask

	/// <summary>
	/// Base class for activities like user and script tasks.
	/// </summary>
	[DesignModeProperty(
		Name = "FillColor", MetaPropertyName = "CL2", UsageType = DesignModeUsageType.None)]
	public class ProcessSchemaTask : ProcessSchemaActivity
	{

		#region Constants: Private

		private const string FillColorPropertyName = "CL2";

		#endregion

		#region Fields: Private

		private CompressionUtilities _compressor;
		/// <summary>
		/// Opaque white, the same value WriteMetaData passes as the default.
		/// </summary>
		private Color _fillColor = Color.FromArgb(255, 255, 255, 255);

		#endregion

		#region Constructors: Public

		public ProcessSchemaTask() {
		}

		public ProcessSchemaTask(ProcessSchemaTask source) : base(source) {
			Position = source.Position;
			FillColor = source.FillColor;
		}

		public ProcessSchemaTask(ProcessSchema processSchema) : base(processSchema) {
		}
		#endregion

		#region Properties: Protected

		/// <summary>
		/// Created on first use and reused by this element afterwards.
		/// </summary>
		protected CompressionUtilities Compressor {
			get {
				return _compressor ?? (_compressor = new CompressionUtilities());
			}
		}

		#endregion

		#region Properties: Public

		[MetaTypeProperty("{1CE6E594-BC83-4c59-A8FC-68BBB1C0D068}")]
		public Color FillColor {
			get {
				return _fillColor;
			}
			set {
				_fillColor = value;
			}
		}
		#endregion

		#region Methods: Protected

		/// <summary>
		/// Tasks reference no schema, so the lookup finds nothing and the list is always a new
		/// empty collection.
		/// </summary>
		protected override ProcessSchemaParameter FindSchemaParameterByUId(System.Guid schemaParameterUId) {
			return null;
		}
		
		protected override ProcessSchemaParameterCollection GetSchemaParameters() {
			return new ProcessSchemaParameterCollection();
		}

		/// <summary>
		/// The colour is read only when the reader is on the CL2 key; other keys go to the base
		/// alone.
		/// </summary>
		protected override void ApplyMetaDataValue(DataReader reader) {
			base.ApplyMetaDataValue(reader);
			if (reader.CurrentName == FillColorPropertyName) {
				FillColor = reader.GetValue<Color>();
			}
		}
		#endregion

		#region Methods: Public

		public override void WriteMetaData(DataWriter writer) {
			base.WriteMetaData(writer);
			writer.WriteValue(FillColorPropertyName, typeof(Color), FillColor, Color.FromArgb(255, 255, 255, 255));
		}

		public override void WriteUIData(DataWriter writer) {
			base.WriteUIData(writer);
			// Both colours are constants, independent of FillColor.
			writer.WriteValue("FillColor", typeof(Color), Color.FromArgb(234, 239, 243), Color.Empty);
			writer.WriteValue("StrokeColor", typeof(Color), Color.FromArgb(174, 189, 204), Color.Empty);
		}
		#endregion

	}
	#endregion

}
