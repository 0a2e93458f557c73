/*
 * Defines an abstract user task schema that owns a parameter collection and an optional result
 * parameter, and carries both through copying, metadata reading and writing, and localization. The
 * parameter collection is created lazily on first read, and only then does InitializeParameters
 * add the result parameter, so a result parameter set after that first read is not added by this
 * code. In metadata the parameters are stored as one collection under a single property name, and
 * ApplyMetaDataValue reads them back. Derived types supply InitializeProperties, which runs before
 * the base primary-info initialization. The parameters can also be exposed as a cached virtual
 * entity schema whose columns mirror them.
 */
namespace DorraVex.Core.Process
{
	using System.Collections.Generic;
	using System.Globalization;
	using DorraVex.Common;
	using DorraVex.Core.Entities;

	[MetaType("{76498BDC-2C30-4e37-A36A-205E5EA4FC9B}")]
	[DesignModeClass(ResourceManager = "DorraVex.Core")]
	[DesignModeProperty(Name = "Parameters", UsageType = DesignModeUsageType.None, MetaPropertyName = ParametersPropertyName,
		ForeignPackageEditMode = ForeignPackageEditMode.ItemsAdd | ForeignPackageEditMode.ItemsMove)]
	public abstract class BaseProcessUserTaskSchema : Schema
	{

		#region Constructors: Protected

		protected BaseProcessUserTaskSchema(ISchemaManager schemaManager)
			: base(schemaManager) {
		}

		protected BaseProcessUserTaskSchema(BaseProcessUserTaskSchema source)
			: base(source) {
			// Reading source.Parameters runs its lazy getter, so the source gets a collection if
			// it had none. The copy gets a new collection built from the source's, with this
			// schema as its parent.
			if (source.Parameters != null) {
				_parameters = new ProcessSchemaParameterCollection(source.Parameters) {
					ParentMetaSchema = this,
				};
			}
			// The result parameter is rebuilt from the source's and given this schema as its
			// parent. If the source has none, this schema's result parameter stays null.
			if (source.ResultParameter != null) {
				_resultParameter = new ProcessSchemaParameter(source.ResultParameter) {
					ParentMetaSchema = this,
				};
			}

		}

		#endregion

		#region Constants: Private

		/// <summary>
		/// WriteMetaData and ApplyMetaDataValue both use this name, so the parameters written under
		/// it are found again when the metadata is read.
		/// </summary>
		private const string ParametersPropertyName = "FJ1";

		#endregion

		#region Fields: Private

		private EntitySchema _entitySchema;
		private DataValueTypeManager _dataValueTypeManager;
		private EntitySchemaManager _entitySchemaManager;
		private ProcessSchemaParameterCollection _parameters;
		private ProcessSchemaParameter _resultParameter;

		#endregion

		#region Properties: Public

		public virtual DataValueTypeManager DataValueTypeManager {
			get {
				// Until a value is set internally, each read fetches the application-wide manager
				// again; that fallback is never stored in the field.
				return _dataValueTypeManager ?? (DataValueTypeManager)
						AppManagerProvider.GetManager("DataValueTypeManager");
			}
			internal set {
				_dataValueTypeManager = value;
			}
		}

		public EntitySchemaManager EntitySchemaManager {
			get {
				// Same fallback pattern: the provider's entity schema manager is used until one is
				// set internally.
				return _entitySchemaManager ?? SchemaManagerProvider.GetEntitySchemaManager();
			}
			internal set {
				_entitySchemaManager = value;
			}
		}

		[MetaTypeProperty("{24E51545-40A7-4fcb-9A95-44A1130CA1A8}")]
		public ProcessSchemaParameterCollection Parameters {
			get {
				// The collection is stored in the field before InitializeParameters runs, so that
				// method's own reads of Parameters get this collection instead of re-entering
				// creation.
				if (_parameters == null) {
					_parameters = new ProcessSchemaParameterCollection() {
						ParentMetaSchema = this,
					};
					InitializeParameters();
				}
				return _parameters;
			}
		}

		[MetaTypeProperty("{68C0D685-5FB5-4b09-B94C-3652963198BA}", "{21B591D1-1B7F-4483-AA3D-1707D34F2D8F}")]
		public ProcessSchemaParameter ResultParameter {
			get {
				return _resultParameter;
			}
			set {
				_resultParameter = value;
			}
		}

		#endregion

		#region Methods: Private

		protected override void ApplyMetaDataValue(DataReader reader) {
			base.ApplyMetaDataValue(reader);
			// Only the parameters property is handled here. The reader steps into the collection,
			// the collection reads its items, and the reader steps back out so the next property
			// is read at the outer level.
			if (reader.CurrentName == ParametersPropertyName) {
				reader.ReadInto();
				Parameters.ReadMetaData(reader);
				reader.ReadOut();
			}
		}

		protected virtual void InitializeParameters() {
			// This is the only place that adds the result parameter to the collection, and it runs
			// only during the lazy creation of Parameters.
			if (ResultParameter != null) {
				Parameters.Add(ResultParameter);
			}
		}

		#endregion

		#region Methods: Public

		protected abstract void InitializeProperties();

		/// <inheritdoc />
		public override void InitializePrimaryInfo() {
			// Derived properties are set up first, then the base primary info is initialized.
			InitializeProperties();
			base.InitializePrimaryInfo();
		}

		public override void InitializeLocalizableValues(string resourceManagerName, string resourceGroupName) {
			base.InitializeLocalizableValues(resourceManagerName, resourceGroupName);
			// Each parameter gets its resource group as group.Parameters.name. For example, group
			// "G" and parameter "Amount" give "G.Parameters.Amount". The one-argument overload
			// passes a null group.
			foreach (ProcessSchemaParameter parameter in Parameters) {
				parameter.InitializeLocalizableValues(Storage, resourceManagerName, StringUtilities
					.ConcatIfNotEmpty(new[] { resourceGroupName, "Parameters", parameter.Name }, "."));
			}
		}

		public override void InitializeLocalizableValues(string resourceManagerName) {
			InitializeLocalizableValues(resourceManagerName, null);
		}

		public override void GetLocalizableValues(ICollection<LocalizableValue> values, bool includeInherited) {
			base.GetLocalizableValues(values, includeInherited);
			foreach (ProcessSchemaParameter parameter in Parameters) {
				parameter.GetLocalizableValues(values, includeInherited);
			}
		}

		public override void LoadLocalizableValues() {
			base.LoadLocalizableValues();
			foreach (ProcessSchemaParameter parameter in Parameters) {
				parameter.LoadLocalizableValues();
			}
		}

		/// <summary>
		/// The values of the parameters and elements were read with the metadata, before the resources of the
		/// schema were; they are read again from the resources.
		/// </summary>
		internal override void LoadLocalizableValues(IEnumerable<CultureInfo> culturesInfo) {
			base.LoadLocalizableValues(culturesInfo);
			// Gathers every localizable value, including inherited ones and, through the override,
			// those of the parameters. Each value's culture values are then cleared and reloaded
			// for the given cultures.
			var values = new List<LocalizableValue>();
			GetLocalizableValues(values, true);
			foreach (LocalizableValue value in values) {
				value.ClearCultureValues();
				value.LoadCultureValues(culturesInfo);
			}
		}

		public override void WriteMetaData(DataWriter writer) {
			base.WriteMetaData(writer);
			writer.WriteStartCollection(ParametersPropertyName);
			Parameters.WriteMetaData(writer);
			writer.WriteFinishCollection();
		}

		/// <summary>
		/// The empty body means calling this changes nothing on this schema; the same holds for the
		/// modified-in override below.
		/// </summary>
		public override void InitializeCreatedInSchemaUId() {
		}

		public override void InitializeModifiedInSchemaUId() {
		}

		/// <summary>
		/// Returns the schema with the fields described in the "Input and output parameters" section.
		/// </summary>
		/// <returns>Schema.</returns>
		public EntitySchema GetParameterExpressionsEntitySchema() {
			// The virtual entity schema is built once and then cached, so parameters added to the
			// collection later do not appear in it.
			if (_entitySchema != null) {
				return _entitySchema;
			}
			_entitySchema = new EntitySchema(EntitySchemaManager) {
				Name = Name,
				IsVirtual = true
			};
			foreach (ProcessSchemaParameter parameter in Parameters) {
				_entitySchema.Columns.Add(new EntitySchemaColumn(_entitySchema, parameter.DataValueType) {
					Name = parameter.Name,
					IsVirtual = true,
					DataValueType = parameter.DataValueType
				});
				// The primary column is reassigned on each pass, but always to the first column.
				// It ends up as the first parameter's column; with no parameters, no primary
				// column is set.
				_entitySchema.PrimaryColumn = _entitySchema.Columns[0];
			}
			return _entitySchema;
		}

		#endregion

	}

}
