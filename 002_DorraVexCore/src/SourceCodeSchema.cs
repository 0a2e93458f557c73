/*
 * Represents a source code schema: its C# text (Body), parent schema, language and localizable
 * strings. The body sits in _body when it comes from meta data (HD2), a copy or ZipBody. When that
 * field is empty, the Body getter reads the text through the schema content reader instead. The
 * parent is stored as a UId (HD1) and resolved to an instance lazily, either from the manager or
 * from meta data. InitializePrimaryInfo runs InitializeProperties and then loads localizable
 * strings.
 */
namespace DorraVex.Core
{
	using DorraVex.Common;
	using DorraVex.Core.DesignMode;
	using DorraVex.Core.Entities;
	using System;
	using System.IO;
	using System.Text;
	using Compressor = DorraVex.Common.CompressionUtilities;

	[MetaType("{5CE60D07-556E-449B-9E80-60769B40D89F}")]
	[DesignModeGroup(Name = "General", Position = 1)]
	[DesignModeClass(ResourceManager = "DorraVex.Core", OverrideResources = true)]
	[DesignModeProperty(Name = "Name", Group = "General", Position = 2, IsRequired = true)]
	[DesignModeProperty(Name = "Caption", Position = 1, Group = "General", ResourceManager = "DorraVex.Core",
		ForeignPackageEditMode = ForeignPackageEditMode.Edit)]
	[DesignModeProperty(Name = "Description", Group = "General", Position = 3,
		UsageType = DesignModeUsageType.Advanced, AllowEditInherited = true)]
	[DesignModeProperty(Name = "Body", UsageType = DesignModeUsageType.None,
		MetaPropertyName = "HD2",
		Editor = "xtype=memoedit;height=440;margin=1;isScriptEditor=true;",
		AllowEditInherited = true)]
	public class SourceCodeSchema : Schema, ISchemaManagerSchema<SourceCodeSchema>
	{
		#region Constants

		private const string ParentSchemaUIdPropertyName = "HD1";
		private const string BodyPropertyName = "HD2";

		#endregion

		#region Fields

		/// <summary>
		/// Created on first use by the Compressor property, which only the ZipBody setter needs.
		/// </summary>
		private Compressor _compressor;
		private readonly SourceCodeSchemaManager _sourceCodeSchemaManager;
		private Guid _parentSchemaUId;
		/// <summary>
		/// Becomes true once ParentSchema has been resolved or assigned, and is reset whenever
		/// ParentSchemaUId changes so the next read looks the parent up again.
		/// </summary>
		private bool _isParentSchemaInitialized;
		private SourceCodeSchema _parentSchema;
		private string _body;
		private ISchemaContentReader _schemaContentReader;

		#endregion

		#region Constructors

		public SourceCodeSchema(SourceCodeSchemaManager sourceCodeSchemaManager) :
			base(sourceCodeSchemaManager)
		{
			_sourceCodeSchemaManager = sourceCodeSchemaManager;
		}

		public SourceCodeSchema(SourceCodeSchema source) : base(source)
		{
			_sourceCodeSchemaManager = source._sourceCodeSchemaManager;
			// The manager's DefSchema serves as a blank template, so its copies get no body or
			// parent. For any other source, reading Body may pull the text from the content
			// reader.
			if (source != _sourceCodeSchemaManager.DefSchema) {
				Body = source.Body;
				ParentSchemaUId = source.ParentSchemaUId;
			}
		}

		#endregion

		#region Properties

		private Compressor Compressor => _compressor ?? (_compressor = new Compressor());

		/// <summary>
		/// Exposes the raw field without the content-reader fallback, so it is empty when the text
		/// lives only outside meta data.
		/// </summary>
		internal string InnerBody => _body;

		/// <summary>
		/// Returns a new Guid on each call, always with the same value; InitializeProperties
		/// assigns it as the schema's UId.
		/// </summary>
		public static Guid BaseSchemaUId => new Guid("{50E3ACC0-26FC-4237-A095-849A1D534BD3}");

		public override IManager Manager => _sourceCodeSchemaManager;

		public SourceCodeSchemaManager SourceCodeSchemaManager => _sourceCodeSchemaManager;

		public Guid ParentSchemaUId {
			get { return _parentSchemaUId; }
			set {
				_parentSchemaUId = value;
				_parentSchema = null;
				_isParentSchemaInitialized = false;
			}
		}

		public SourceCodeSchema ParentSchema {
			get {
				if (!_isParentSchemaInitialized) {
					// Schemas built in memory look up the parent among the manager's instances.
					// Schemas deserialized from meta data load it from meta data through the
					// system user connection. A missing item gives a null parent, and that null is
					// cached like any other result.
					if (!IsDeserializedFromMetaData) {
						_parentSchema = SourceCodeSchemaManager.FindInstanceByUId(ParentSchemaUId);
					} else {
						ISchemaManagerItem<SourceCodeSchema> parentShemaManagerItem =
							SourceCodeSchemaManager.GetItemFromMetaData(ParentSchemaUId, SystemUserConnection);
						_parentSchema = parentShemaManagerItem?.Instance;
					}
					_isParentSchemaInitialized = true;
				}
				return _parentSchema;
			}
			set {
				// Assigning null clears the UId to Guid.Empty, and either way the parent is marked
				// resolved, so the getter performs no lookup.
				_parentSchemaUId = value == null ? Guid.Empty : value.UId;
				_parentSchema = value;
				_isParentSchemaInitialized = true;
			}
		}

		public byte[] ZipBody {
			// The bytes are unzipped and decoded as UTF-8; generated code assigns the body through
			// this setter.
			set { _body = Encoding.UTF8.GetString(Compressor.UnZip(value)); }
		}

		[MetaTypeProperty("{C7383DF4-CE05-49E3-BC76-7B17BEDFCB9B}")]
		public string Body {
			// The fallback result is not stored, so each read of an empty body asks the content
			// reader again.
			get { return _body.IsNullOrEmpty() ? GetBodyFromContentReader() : _body; }
			set { _body = value; }
		}

		[MetaTypeProperty("{347C973B-7085-43F1-98E1-37A452562C4D}", DefValue = SourceCodeLanguage.CSharp)]
		public SourceCodeLanguage Language { get; set; }

		public ISchemaContentReader SchemaContentReader {
			get {
				return _schemaContentReader ?? (_schemaContentReader = _sourceCodeSchemaManager.DesignModeFactory.GetSchemaContentReader());
			}
			internal set { _schemaContentReader = value; }
		}

		#endregion

		#region Methods

		private string GetBodyFromContentReader()
		{
			var itemDescriptor = GetItemDescriptor();
			// The item descriptor identifies this schema to the reader; a null stream gives an
			// empty body.
			Stream bodyStream = SchemaContentReader.ReadCs(itemDescriptor);
			if (bodyStream == null){
				return string.Empty;
			}
			return bodyStream.GetContent();
		}
		
		#endregion

		#region Methods: Protected

		protected override void ApplyMetaDataValue(DataReader reader)
		{
			base.ApplyMetaDataValue(reader);
			switch (reader.CurrentName) {
				case ParentSchemaUIdPropertyName:
					// The value goes through the property so that any cached parent instance is
					// dropped.
					ParentSchemaUId = reader.GetGuidValue();
					break;
				case BodyPropertyName:
					string bodyXml = reader.GetStringValue();
					// An empty HD2 value leads to an immediate load from the content reader. A
					// non-empty value is kept as is, and HasBodyInMetaData records that the body
					// came from meta data.
					if (bodyXml.IsNullOrEmpty()) {
						_body = GetBodyFromContentReader();

					} else {
						_body = bodyXml;
						HasBodyInMetaData = true;
					}
					break;
			}
		}

		protected override void CompleteApplyingMetaDataValues()
		{
			base.CompleteApplyingMetaDataValues();
			// This runs after every meta data value has been applied, so localizable strings are
			// set up from the complete schema.
			InitializeLocalizableValues();
			LoadLocalizableValues();
		}

		protected virtual void InitializeProperties()
		{
			UId = BaseSchemaUId;
			Name = "SourceCode";
		}
		#endregion

		#region Methods: Public

		public override void InitializePrimaryInfo()
		{
			// InitializeProperties runs first so that UId and Name are set before localizable
			// values and base initialization use them.
			InitializeProperties();
			InitializeLocalizableValues();
			LoadLocalizableValues();
			base.InitializePrimaryInfo();
		}

		/// <summary>
		/// Both overrides do nothing, so CreatedInSchemaUId and ModifiedInSchemaUId are left as
		/// they are.
		/// </summary>
		public override void InitializeCreatedInSchemaUId() { }
		public override void InitializeModifiedInSchemaUId() { }

		public override object Clone()
		{
			return new SourceCodeSchema(this);
		}

		public override void WriteMetaData(DataWriter writer)
		{
			base.WriteMetaData(writer);
			writer.WriteValue(ParentSchemaUIdPropertyName, ParentSchemaUId, Guid.Empty);
			// Writes _body rather than Body, so text available only through the content reader
			// does not go into meta data.
			writer.WriteValue(BodyPropertyName, _body, string.Empty);
		}

		public bool AssignParentSchema(SourceCodeSchema parentSchema)
		{
			// Always throws NotSupportedException.
			throw new NotSupportedException();
		}

		public MetaItem FindItemByUId(Guid uid)
		{
			// Item lookups and removal work only on the schema's localizable strings.
			return FindItem(uid, LocalizableStrings.FindByUId);
		}

		public MetaItem FindItemByName(string name)
		{
			return FindItem(name, LocalizableStrings.FindByName);
		}

		public void RemoveItemByUId(Guid uid)
		{
			SchemaLocalizableString item = LocalizableStrings.FindByUId(uid);
			// An unknown UId leaves the collection unchanged.
			if (item != null) {
				LocalizableStrings.Remove(item);
			}
		}

		#endregion
	}
}
