namespace DorraVex.Core.Services
{
	using System;
	using System.Collections.Generic;
	using DorraVex.Common;

	#region Class: ServiceSchema

	/// <summary>
	/// Schema of a web service: its address and the methods that a process calls over HTTP.
	/// </summary>
	public class ServiceSchema : Schema, ISchemaManagerSchema<ServiceSchema>
	{

		#region Constants: Private

		private const string UriPropertyName = "SS1";
		private const string MethodsPropertyName = "SS2";

		#endregion

		#region Fields: Private

		private readonly ServiceSchemaManager _serviceSchemaManager;
		private ServiceSchema _parentSchema;

		#endregion

		#region Constructors: Public

		/// <summary>
		/// Initializes a new instance of the <see cref="ServiceSchema"/> class.
		/// </summary>
		public ServiceSchema(ServiceSchemaManager serviceSchemaManager) : base(serviceSchemaManager) {
			_serviceSchemaManager = serviceSchemaManager;
		}

		/// <summary>
		/// Initializes a new instance of the <see cref="ServiceSchema"/> class as a copy of the source.
		/// </summary>
		public ServiceSchema(ServiceSchema source) : base(source) {
			_serviceSchemaManager = source._serviceSchemaManager;
			Uri = source.Uri;
			Methods = new FactoryMetaItemCollection<ServiceSchemaMethod>(source.Methods);
		}

		#endregion

		#region Properties: Public

		/// <inheritdoc />
		public override IManager Manager => _serviceSchemaManager;

		/// <summary>
		/// Address of the service; a method is called at the address followed by the method's name.
		/// </summary>
		public string Uri { get; set; } = string.Empty;

		/// <summary>
		/// Methods of the service.
		/// </summary>
		public FactoryMetaItemCollection<ServiceSchemaMethod> Methods { get; private set; } =
			new FactoryMetaItemCollection<ServiceSchemaMethod>();

		/// <summary>
		/// Parent schema identifier.
		/// </summary>
		public Guid ParentSchemaUId { get; set; }

		/// <summary>
		/// Parent schema.
		/// </summary>
		public ServiceSchema ParentSchema {
			get => _parentSchema;
			set {
				ParentSchemaUId = value?.UId ?? Guid.Empty;
				_parentSchema = value;
			}
		}

		#endregion

		#region Methods: Protected

		/// <inheritdoc />
		protected override void ApplyMetaDataValue(DataReader reader) {
			base.ApplyMetaDataValue(reader);
			switch (reader.CurrentName) {
				case UriPropertyName:
					Uri = reader.GetStringValue();
					break;
				case MethodsPropertyName:
					reader.ReadInto();
					Methods.ReadMetaData(reader);
					reader.ReadOut();
					break;
			}
		}

		#endregion

		#region Methods: Public

		/// <inheritdoc />
		public override void InitializePrimaryInfo() {
			UId = new Guid("{6F2C0D7B-4E1A-4F3B-9C55-2B8E7A1D3C90}");
			Name = "Service";
			base.InitializePrimaryInfo();
		}

		/// <inheritdoc />
		public override void WriteMetaData(DataWriter writer) {
			base.WriteMetaData(writer);
			writer.WriteValue(UriPropertyName, Uri, string.Empty);
			Methods.WriteMetaData(MethodsPropertyName, writer);
		}

		/// <inheritdoc />
		public override void GetMetaItems(ICollection<IMetaItem> metaItems) {
			base.GetMetaItems(metaItems);
			foreach (ServiceSchemaMethod method in Methods) {
				metaItems.Add(method);
			}
		}

		/// <summary>
		/// Service schema items do not track the schema that created them.
		/// </summary>
		public override void InitializeCreatedInSchemaUId() {
		}

		/// <summary>
		/// Service schema items do not track the schema that modified them.
		/// </summary>
		public override void InitializeModifiedInSchemaUId() {
		}

		/// <summary>
		/// Service schemas do not inherit: the parent is not assigned.
		/// </summary>
		public bool AssignParentSchema(ServiceSchema parentSchema) {
			return false;
		}

		/// <inheritdoc />
		public override object Clone() {
			return new ServiceSchema(this);
		}

		#endregion

	}

	#endregion

}
