namespace DorraVex.Core.Services
{
	using DorraVex.Common;

	#region Class: ServiceSchemaMethod

	/// <summary>
	/// Method of a service schema: its name, the parameters of its request and those of its response.
	/// </summary>
	public class ServiceSchemaMethod : MetaItem
	{

		#region Constants: Private

		private const string RequestPropertyName = "SM1";
		private const string ResponsePropertyName = "SM2";

		#endregion

		#region Constructors: Public

		/// <summary>
		/// Initializes a new instance of the <see cref="ServiceSchemaMethod"/> class.
		/// </summary>
		public ServiceSchemaMethod() {
		}

		/// <summary>
		/// Initializes a new instance of the <see cref="ServiceSchemaMethod"/> class as a copy of the source.
		/// </summary>
		public ServiceSchemaMethod(ServiceSchemaMethod source) : base(source) {
			Request = new FactoryMetaItemCollection<ServiceSchemaParameter>(source.Request);
			Response = new FactoryMetaItemCollection<ServiceSchemaParameter>(source.Response);
		}

		#endregion

		#region Properties: Public

		/// <summary>
		/// Parameters sent in the request.
		/// </summary>
		public FactoryMetaItemCollection<ServiceSchemaParameter> Request { get; private set; } =
			new FactoryMetaItemCollection<ServiceSchemaParameter>();

		/// <summary>
		/// Parameters read from the response.
		/// </summary>
		public FactoryMetaItemCollection<ServiceSchemaParameter> Response { get; private set; } =
			new FactoryMetaItemCollection<ServiceSchemaParameter>();

		#endregion

		#region Methods: Protected

		/// <inheritdoc />
		protected override void ApplyMetaDataValue(DataReader reader) {
			base.ApplyMetaDataValue(reader);
			switch (reader.CurrentName) {
				case RequestPropertyName:
					reader.ReadInto();
					Request.ReadMetaData(reader);
					reader.ReadOut();
					break;
				case ResponsePropertyName:
					reader.ReadInto();
					Response.ReadMetaData(reader);
					reader.ReadOut();
					break;
			}
		}

		#endregion

		#region Methods: Public

		/// <inheritdoc />
		public override void WriteMetaData(DataWriter writer) {
			base.WriteMetaData(writer);
			Request.WriteMetaData(RequestPropertyName, writer);
			Response.WriteMetaData(ResponsePropertyName, writer);
		}

		/// <inheritdoc />
		public override object Clone() {
			return new ServiceSchemaMethod(this);
		}

		#endregion

	}

	#endregion

}
