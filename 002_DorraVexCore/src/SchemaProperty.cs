namespace DorraVex.Core
{
	using System;
	using DorraVex.Common;
	using DorraVex.Core.Entities;

	#region Class: SchemaProperty

	/// <summary>
	/// Property of a schema: a named item with caption, description, data value type and the schemas it
	/// refers to.
	/// </summary>
	[DesignModeProperty(Name = "DataValueType", MetaPropertyName = DataValueTypePropertyName)]
	[DesignModeProperty(Name = "ReferenceSchemaUId", MetaPropertyName = ReferenceSchemaUIdPropertyName)]
	[DesignModeProperty(Name = "ReferenceValueListSchemaUId", MetaPropertyName = ReferenceValueListSchemaUIdPropertyName)]
	public abstract class SchemaProperty : MetaItem
	{

		#region Constants: Private

		/// <summary>
		/// Metadata keys of the data value type and of the referenced schemas, stored as unique identifiers.
		/// </summary>
		private const string DataValueTypePropertyName = "B1";
		private const string ReferenceSchemaUIdPropertyName = "B2";
		private const string ReferenceValueListSchemaUIdPropertyName = "B3";

		private const string DefEntitySchemaManagerName = "EntitySchemaManager";
		private const string DefValueListSchemaManagerName = "ValueListSchemaManager";

		#endregion

		#region Fields: Private

		private bool _isIsInheritedInitialized;
		private bool _isInherited;
		private DataValueType _dataValueType;
		private Guid _dataValueTypeUId;
		private EntitySchema _referenceSchema;
		private Guid _referenceSchemaUId;
		private ValueListSchema _referenceValueListSchema;
		private Guid _referenceValueListSchemaUId;
		private EntitySchemaManager _entitySchemaManager;
		private ValueListSchemaManager _valueListSchemaManager;
		private string _entitySchemaManagerName = DefEntitySchemaManagerName;
		private string _valueListSchemaManagerName = DefValueListSchemaManagerName;

		#endregion

		#region Constructors: Protected

		protected SchemaProperty() {
		}

		protected SchemaProperty(MetaSchema parentSchema, DataValueType dataValueType) {
			ParentMetaSchema = parentSchema;
			DataValueType = dataValueType;
		}

		protected SchemaProperty(SchemaProperty source) : base(source) {
			DataValueTypeManager = source.DataValueTypeManager;
			_dataValueType = source._dataValueType;
			_dataValueTypeUId = source._dataValueTypeUId;
			EntitySchemaManagerName = source.EntitySchemaManagerName;
			ValueListSchemaManagerName = source.ValueListSchemaManagerName;
		}

		#endregion

		#region Properties: Private

		private UserConnection SystemUserConnection => (ParentMetaSchema as Schema)?.SystemUserConnection;

		#endregion

		#region Properties: Public

		/// <summary>
		/// Gets or sets the manager of data value types.
		/// </summary>
		public DataValueTypeManager DataValueTypeManager { get; set; }

		/// <summary>
		/// Gets or sets the data value type. A type known only by its unique identifier (as read from
		/// metadata) is taken from <see cref="DataValueTypeManager"/> on first access.
		/// </summary>
		public virtual DataValueType DataValueType {
			get {
				if (_dataValueType == null && _dataValueTypeUId.IsNotEmpty() && DataValueTypeManager != null) {
					_dataValueType = DataValueTypeManager.GetInstanceByUId(_dataValueTypeUId);
				}
				return _dataValueType;
			}
			set {
				_dataValueType = value;
				_dataValueTypeUId = value?.UId ?? Guid.Empty;
			}
		}

		/// <summary>
		/// Gets or sets the unique identifier of the data value type.
		/// </summary>
		public Guid DataValueTypeUId {
			get => _dataValueType?.UId ?? _dataValueTypeUId;
			set {
				if (_dataValueTypeUId != value) {
					_dataValueType = null;
				}
				_dataValueTypeUId = value;
			}
		}

		/// <summary>
		/// Gets whether the data value type is a lookup.
		/// </summary>
		public bool IsLookupType => DataValueType != null && DataValueType.IsLookup;

		/// <summary>
		/// Gets whether the data value type is a value list.
		/// </summary>
		public bool IsValueListType => DataValueType is ValueListDataValueType;

		/// <summary>
		/// Gets or sets caption value.
		/// </summary>
		public abstract LocalizableString Caption { get; set; }

		/// <summary>
		/// Gets or sets description value.
		/// </summary>
		public abstract LocalizableString Description { get; set; }

		/// <summary>
		/// Gets or sets whether the property belongs to a parent schema. When not set, it is true when the
		/// property was created in another schema than its own; the result is cached once a parent schema is set.
		/// </summary>
		public bool IsInherited {
			get {
				if (_isIsInheritedInitialized) {
					return _isInherited;
				}
				if (ParentMetaSchema == null || CreatedInSchemaUId == Guid.Empty) {
					return false;
				}
				_isInherited = !CreatedInSchemaUId.Equals(ParentMetaSchema.UId);
				_isIsInheritedInitialized = true;
				return _isInherited;
			}
			set {
				_isInherited = value;
				_isIsInheritedInitialized = true;
			}
		}

		/// <summary>
		/// Gets or sets the name of the manager of the referenced entity schema.
		/// </summary>
		public string EntitySchemaManagerName {
			get => _entitySchemaManagerName;
			set {
				_entitySchemaManagerName = value;
				_entitySchemaManager = null;
			}
		}

		/// <summary>
		/// Gets the manager of the referenced entity schema.
		/// </summary>
		public EntitySchemaManager EntitySchemaManager => _entitySchemaManager ??
			(_entitySchemaManager = (EntitySchemaManager)SystemUserConnection?.GetSchemaManager(EntitySchemaManagerName));

		/// <summary>
		/// Gets or sets the name of the manager of the referenced value list schema.
		/// </summary>
		public string ValueListSchemaManagerName {
			get => _valueListSchemaManagerName;
			set {
				_valueListSchemaManagerName = value;
				_valueListSchemaManager = null;
			}
		}

		/// <summary>
		/// Gets the manager of the referenced value list schema.
		/// </summary>
		public ValueListSchemaManager ValueListSchemaManager => _valueListSchemaManager ??
			(_valueListSchemaManager = (ValueListSchemaManager)SystemUserConnection?.GetSchemaManager(ValueListSchemaManagerName));

		/// <summary>
		/// Gets or sets the referenced entity schema; read from <see cref="EntitySchemaManager"/> by
		/// <see cref="ReferenceSchemaUId"/> on first access.
		/// </summary>
		public virtual EntitySchema ReferenceSchema {
			get {
				if (_referenceSchema == null && _referenceSchemaUId.IsNotEmpty() && EntitySchemaManager != null) {
					_referenceSchema = EntitySchemaManager.FindInstanceByUId(_referenceSchemaUId);
				}
				return _referenceSchema;
			}
			set {
				_referenceSchema = value;
				_referenceSchemaUId = value?.UId ?? Guid.Empty;
			}
		}

		/// <summary>
		/// Gets or sets the unique identifier of the referenced entity schema.
		/// </summary>
		public virtual Guid ReferenceSchemaUId {
			get => _referenceSchemaUId;
			set {
				if (_referenceSchemaUId != value) {
					_referenceSchema = null;
				}
				_referenceSchemaUId = value;
			}
		}

		/// <summary>
		/// Gets or sets the referenced value list schema; read from <see cref="ValueListSchemaManager"/> by
		/// <see cref="ReferenceValueListSchemaUId"/> on first access.
		/// </summary>
		public virtual ValueListSchema ReferenceValueListSchema {
			get {
				if (_referenceValueListSchema == null && _referenceValueListSchemaUId.IsNotEmpty() &&
						ValueListSchemaManager != null) {
					_referenceValueListSchema = ValueListSchemaManager.FindInstanceByUId(_referenceValueListSchemaUId);
				}
				return _referenceValueListSchema;
			}
			set {
				_referenceValueListSchema = value;
				_referenceValueListSchemaUId = value?.UId ?? Guid.Empty;
			}
		}

		/// <summary>
		/// Gets or sets the unique identifier of the referenced value list schema.
		/// </summary>
		public virtual Guid ReferenceValueListSchemaUId {
			get => _referenceValueListSchemaUId;
			set {
				if (_referenceValueListSchemaUId != value) {
					_referenceValueListSchema = null;
				}
				_referenceValueListSchemaUId = value;
			}
		}

		#endregion

		#region Methods: Protected

		protected override void ApplyMetaDataValue(DataReader reader) {
			base.ApplyMetaDataValue(reader);
			switch (reader.CurrentName) {
				case DataValueTypePropertyName:
					DataValueTypeUId = reader.GetGuidValue();
					break;
				case ReferenceSchemaUIdPropertyName:
					ReferenceSchemaUId = reader.GetGuidValue();
					break;
				case ReferenceValueListSchemaUIdPropertyName:
					ReferenceValueListSchemaUId = reader.GetGuidValue();
					break;
			}
		}

		/// <summary>
		/// Sets the resource information of the caption and the description, under the group's
		/// "Caption" and "Description" keys.
		/// </summary>
		protected internal void InitializeLocalizableValues(IResourceStorage storage, string resourceManagerName,
				string resourceGroupName, bool resetCachedValues) {
			Caption.SetResourceInfo(storage, resourceManagerName,
				StringUtilities.ConcatIfNotEmpty(resourceGroupName, "Caption", "."), resetCachedValues);
			Description.SetResourceInfo(storage, resourceManagerName,
				StringUtilities.ConcatIfNotEmpty(resourceGroupName, "Description", "."), resetCachedValues);
		}

		#endregion

		#region Methods: Public

		/// <summary>
		/// Writes the metadata of the item, with the data value type and the referenced schemas.
		/// </summary>
		/// <param name="writer">Data writer.</param>
		public override void WriteMetaData(DataWriter writer) {
			base.WriteMetaData(writer);
			writer.WriteValue(DataValueTypePropertyName, DataValueTypeUId, Guid.Empty);
			writer.WriteValue(ReferenceSchemaUIdPropertyName, ReferenceSchemaUId, Guid.Empty);
			writer.WriteValue(ReferenceValueListSchemaUIdPropertyName, ReferenceValueListSchemaUId, Guid.Empty);
		}

		#endregion

	}

	#endregion

}
