namespace DorraVex.Core
{
	using System;
	using DorraVex.Common;

	#region Class: SchemaMethodArgument

	/// <summary>
	/// Defines a schema method argument.
	/// </summary>
	[DesignModeClass(ResourceManager = "DorraVex.Core", DefNamePrefix = "Argument")]
	[DesignModeProperty(Name = "Name", UsageType = DesignModeUsageType.General, IsRequired = true)]
	[DesignModeProperty(Name = "Direction", UsageType = DesignModeUsageType.General, MetaPropertyName = "AA1")]
	[DesignModeProperty(Name = "ValueTypeName", UsageType = DesignModeUsageType.General, MetaPropertyName = "AA2")]
	[DesignModeProperty(Name = "IsParams", UsageType = DesignModeUsageType.General, MetaPropertyName = "AA3")]
	public class SchemaMethodArgument: MetaItem, IDesignItem
	{

		/// <summary>
		/// Initializes a new instance of the <see cref="SchemaMethodArgument"/> class.
		/// </summary>
		public SchemaMethodArgument() { }

		/// <summary>
		/// Initializes a new instance of the <see cref="SchemaMethodArgument"/> class.
		/// </summary>
		/// <param name="method">The schema method.</param>
		public SchemaMethodArgument(SchemaMethod method) {
			// Each new argument gets its own UId but takes the schema and package origin from its
			// method.
			UId = Guid.NewGuid();
			CreatedInSchemaUId = method.CreatedInSchemaUId;
			ModifiedInSchemaUId = method.ModifiedInSchemaUId;
			CreatedInPackageId = method.CreatedInPackageId;
		}

		#region Constructor: SchemaMethodArgument

		/// <summary>
		/// Initializes a new instance of the <see cref="SchemaMethodArgument"/> class.
		/// </summary>
		/// <param name="source">Source SchemaMethodArgument.</param>
		public SchemaMethodArgument(SchemaMethodArgument source) : base(source) {
			Direction = source.Direction;
			ValueTypeName = source.ValueTypeName;
			IsParams = source.IsParams;
			if (source.Caption != null) {
				Caption = new LocalizableString(source.Caption);
			}
		}
		#endregion
		/// <summary>
		/// Gets or sets identifier.
		/// </summary>
		public string ID {get; set; }

		/// <summary>
		/// Gets or sets caption value.
		/// </summary>
		[MetaTypeProperty("{1CBD6474-E4C4-455F-9454-E0F10E3A9BCE}")]
		public virtual LocalizableString Caption  {
			get {
				return _caption;
			}
			set {
				// Values are merged into the existing caption instead of replacing it, so cultures
				// already set are kept.
				_caption = LocalizableString.Merge(_caption, value);
			}
		}

		/// <summary>
		/// Gets or sets the direction of method argument.
		/// </summary>
		public ParameterDirection Direction {get; set; }

		/// <summary>
		/// Gets or sets argument data type name.
		/// </summary>
		public string ValueTypeName {
			get {
				return _valueTypeName;
			}
			set {
				_valueTypeName = value;
			}
		}

		/// <summary>
		/// Gets or sets variable that takes via the params keyword.
		/// </summary>
		public bool IsParams {
			get;
			set;
		}

		/// <summary>
		/// Gets or sets owner schema.
		/// </summary>
		public IMetaSchema ParentSchema { get; set; }

		/// <summary>
		/// Gets if argument belongs to parent schem.
		/// </summary>
		public bool IsInherited {
			get {
				// The result is cached after the first evaluation; a change to ParentMetaSchema
				// later is not seen.
				if (_isIsInheritedInitialized) {
					return _isInherited;
				}
				if (ParentMetaSchema == null) {
					// Without a parent schema it returns false and caches nothing, so a later call
					// evaluates again.
					return false;
				}
				Guid currentSchemaUId = CreatedInSchemaUId;
				_isInherited = !currentSchemaUId.Equals(ParentMetaSchema.UId);
				_isIsInheritedInitialized = true;
				return _isInherited;
			}
		}

		/// <summary>
		/// Gets or sets a flag that indicates whether argument has been override from parent schema.
		/// </summary>
		public bool IsOverride {
			get;
			set;
		}

		/// <summary>
		/// Gets or sets the flag that indicates whether the argument is used
		/// by the schema designers.
		/// </summary>
		public bool IsDesignMode {
			get;
			set;
		}

		#region Constants: Private

		/// <summary>
		/// These keys must match the MetaPropertyName values in the class attributes for designer
		/// mapping.
		/// </summary>
		private const string DirectionPropertyName = "AA1";
		private const string ValueTypeNamePropertyName = "AA2";
		private const string IsParamsPropertyName = "AA3";

		#endregion

		#region Fields: Private

		private LocalizableString _caption;
		private bool _isIsInheritedInitialized;
		private bool _isInherited;
		/// <summary>
		/// New arguments default to "string", but WriteMetaData omits only an empty value, so
		/// "string" is always written.
		/// </summary>
		private string _valueTypeName = "string";

		#endregion

		#region Methods: Protected

		protected override void ApplyMetaDataValue(DataReader reader) {
			base.ApplyMetaDataValue(reader);
			switch (reader.CurrentName) {
				case DirectionPropertyName: {
						Direction = reader.GetEnumValue<ParameterDirection>();
						break;
				}
				case ValueTypeNamePropertyName: {
						ValueTypeName = reader.GetStringValue();
						break;
				}
				case IsParamsPropertyName: {
						IsParams = reader.GetBoolValue();
						break;
				}
			}
		}

		protected internal virtual void InitializeLocalizableValues(IResourceStorage storage, string resourceManagerName,
				string resourceGroupName) {
			// A caption is created on demand so resource info can be attached even when none was
			// loaded.
			if (Caption == null) {
				Caption = new LocalizableString();
			}
			Caption.SetResourceInfo(storage, resourceManagerName, StringUtilities.ConcatIfNotEmpty(resourceGroupName, "Caption", "."), false);
		}

		protected internal virtual void GetLocalizableValues(System.Collections.Generic.ICollection<LocalizableValue> values) {
			if (Caption != null) {
				values.Add(Caption);
			}
		}

		protected internal virtual void LoadLocalizableValues() {
			if (Caption != null) {
				Caption.LoadCultureValues();
			}
		}

		#endregion

		#region Methods: Public

		/// <summary>
		/// Writes object data to the storage.
		/// </summary>
		/// <param name="writer">Data writer.</param>
		public override void WriteMetaData(DataWriter writer) {
			base.WriteMetaData(writer);
			// Each value equal to its given default is treated as a default by the writer, keeping
			// the stored metadata short.
			writer.WriteValue(DirectionPropertyName, Direction, ParameterDirection.None);
			writer.WriteValue(ValueTypeNamePropertyName, ValueTypeName, string.Empty);
			writer.WriteValue(IsParamsPropertyName, IsParams, false);
		}

		public override object Clone() {
			return new SchemaMethodArgument(this);
		}

		/// <summary>
		/// Collects all meta items includes in that one into collection.
		/// </summary>
		/// <param name="metaItems">Meta items collection.</param>
		public void GetMetaItems(System.Collections.Generic.ICollection<IMetaItem> metaItems) {
			metaItems.Add(this);
		}
		#endregion
	}
	#endregion
}
