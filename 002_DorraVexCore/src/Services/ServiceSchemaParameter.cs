namespace DorraVex.Core.Services
{
	using System;
	using DorraVex.Common;

	#region Class: ServiceSchemaParameter

	/// <summary>
	/// Request or response parameter of a service method: its name and data value type.
	/// </summary>
	public class ServiceSchemaParameter : MetaItem
	{

		#region Constants: Private

		private const string DataValueTypeUIdPropertyName = "SP1";

		#endregion

		#region Constructors: Public

		/// <summary>
		/// Initializes a new instance of the <see cref="ServiceSchemaParameter"/> class.
		/// </summary>
		public ServiceSchemaParameter() {
		}

		/// <summary>
		/// Initializes a new instance of the <see cref="ServiceSchemaParameter"/> class as a copy of the source.
		/// </summary>
		public ServiceSchemaParameter(ServiceSchemaParameter source) : base(source) {
			DataValueTypeUId = source.DataValueTypeUId;
		}

		#endregion

		#region Properties: Public

		/// <summary>
		/// Data value type identifier of the parameter.
		/// </summary>
		public Guid DataValueTypeUId { get; set; }

		#endregion

		#region Methods: Protected

		/// <inheritdoc />
		protected override void ApplyMetaDataValue(DataReader reader) {
			base.ApplyMetaDataValue(reader);
			if (reader.CurrentName == DataValueTypeUIdPropertyName) {
				DataValueTypeUId = reader.GetGuidValue();
			}
		}

		#endregion

		#region Methods: Public

		/// <inheritdoc />
		public override void WriteMetaData(DataWriter writer) {
			base.WriteMetaData(writer);
			writer.WriteValue(DataValueTypeUIdPropertyName, DataValueTypeUId, Guid.Empty);
		}

		/// <inheritdoc />
		public override object Clone() {
			return new ServiceSchemaParameter(this);
		}

		#endregion

	}

	#endregion

}
