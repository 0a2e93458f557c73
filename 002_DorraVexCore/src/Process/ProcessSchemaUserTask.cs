/*
 * Represents a process element that points to a separately stored user-task schema by UId and
 * takes its parameters, icon and optional SerializeToDB flag from that schema. The schema is
 * resolved lazily through the user-task schema manager. The result is cached, including a null
 * result, until SchemaUId is assigned again. Assigning SchemaUId also clears the cached icon URL
 * and re-runs parameter synchronization. Metadata round-trips through WriteMetaData and
 * ApplyMetaDataValue under the keys J6 (schema UId) and J7 (after-save script).
 */
using DorraVex.Common;
using DorraVex.Core.DI;
using DorraVex.Core.Entities;
using DorraVex.Core.Store;
using System;
using System.Diagnostics;
using System.Text;

namespace DorraVex.Core.Process
{
	[DebuggerDisplay("Name = {Name} UId = {UId}")]
	[MetaType("{74E1A78F-DFBC-4eb4-B545-97656C3A9308}")]
	[DesignModeClass(ResourceManager = "DorraVex.Core",
		DefNamePrefix = "UserTask")]
	[DesignModeProperty(Name = "Caption", UsageType = DesignModeUsageType.General,
		ForeignPackageEditMode = ForeignPackageEditMode.Edit)]
	[DesignModeProperty(Name = "FillColor", UsageType = DesignModeUsageType.None)]
	[DesignModeProperty(Name = nameof(SchemaUId),
		MetaPropertyName = "J6", UsageType = DesignModeUsageType.General, IsRequired = true,
		ValuesProvider = nameof(ProcessUserTaskSchemaManagerExceptedUIdValuesProvider))]
	[DesignModeProperty(Name = nameof(AfterActivitySaveScript), DefValue = "",
		Editor = "xtype=memoedit;height=440;margin=1;isScriptEditor=true;",
		Group = "Behaviour", Position = 10,
		UsageType = DesignModeUsageType.Advanced, MetaPropertyName = "J7")]
	public class ProcessSchemaUserTask : ProcessSchemaTask
	{

		#region Constants: Private


		/// <summary>
		/// Имя свойства UId схемы пользовательской задачи.
		/// </summary>
		private const string SchemaUIdPropertyName = "J6";

		/// <summary>
		/// Название свойства AfterActivitySaveScriptPropertyName.
		/// </summary>
		private const string AfterActivitySaveScriptPropertyName = "J7";

		/// <summary>
		/// NAme of user task icon.
		/// </summary>
		private const string UserTaskImageName = "usertask-img-main.png";

		#endregion

		#region Fields: Private

		private Guid _schemaUId;
		/// <summary>
		/// Together with _imageUri, this flag forms the cache filled by the ImageUri getter; the
		/// SchemaUId setter clears it so the icon is recomputed for the new schema.
		/// </summary>
		private bool _isImageUriInitialized;
		private string _imageUri;
		/// <summary>
		/// This flag separates "not looked up yet" from "looked up and found nothing", so a missing
		/// or empty schema UId costs one manager lookup until SchemaUId changes.
		/// </summary>
		private bool _isSchemaInitialized;
		private ProcessUserTaskSchema _schema;
		private string _afterActivitySaveScript = string.Empty;

		#endregion

		#region Properies: Internal

		/// <summary>
		/// The global setting is read once, when the instance is created; while it is false,
		/// SynchronizeParameters stops after the base step.
		/// </summary>
		internal bool FeatureProcessParameterCollections { get; set; } = GlobalAppSettings.FeatureProcessParameterCollections;

		#endregion

		#region Constructors: Public

		public ProcessSchemaUserTask() {
			Initialize();
		}

		/// <summary>
		/// The UId is copied into the field rather than through the setter, so the clone neither
		/// re-synchronizes parameters nor shares the source's resolved schema; the schema is
		/// resolved on first access.
		/// </summary>
		public ProcessSchemaUserTask(ProcessSchemaUserTask source) : base(source) {
			_schemaUId = source.SchemaUId;
			AfterActivitySaveScript = source.AfterActivitySaveScript;
			Initialize();
		}

		public ProcessSchemaUserTask(ProcessSchema processSchema)
			: base(processSchema) {
			Initialize();
		}

		/// <summary>
		/// SchemaUId must be set before Name and Caption because both are read from Schema, which
		/// resolves from that UId; the UId must name an existing user-task schema, since
		/// Schema.Name is read unguarded.
		/// </summary>
		public ProcessSchemaUserTask(ProcessSchema processSchema, Guid taskSchemaUId)
			: base(processSchema) {
			SchemaUId = taskSchemaUId;
			Name = Schema.Name;
			Caption = new LocalizableString(Schema.Caption);
			Initialize();
		}

		[Obsolete("7.13.4 | Constructor is not in use and will be removed in upcoming releases. Use ProcessSchemaUserTask(ProcessSchema processSchema, Guid taskSchemaUId) instead.")]
		public ProcessSchemaUserTask(
				ProcessSchema processSchema,
				string taskSchemaManagerName, Guid taskSchemaUId)
			: this(processSchema, taskSchemaUId) { }

		#endregion

		#region Properties: Public

		[Obsolete("7.13.4 | Property is not in use and will be removed in upcoming releases. Use ProcessUserTaskSchemaManagerName instead.")]
		[MetaTypeProperty("{1BA3647A-43B6-49cc-A972-4A3332666A5C}")]
		public string TaskSchemaManagerName { get; set; } = ProcessUserTaskSchemaManagerName;

		public static string ProcessUserTaskSchemaManagerName {
			get {
				return "ProcessUserTaskSchemaManager";
			}
		}

		/// <summary>
		/// Идентификатор схемы пользовательской задачи.
		/// </summary>
		[MetaTypeProperty("{080847EC-92CE-42e2-8E4D-394E7B523485}")]
		public override Guid SchemaUId {
			get {
				return _schemaUId;
			}
			// Resetting the caches makes the next Schema and ImageUri access resolve against the
			// new UId; parameters are then synchronized with the new schema immediately.
			set {
				_schemaUId = value;
				_isSchemaInitialized = false;
				_schema = null;
				_isImageUriInitialized = false;
				((IParametrizedProcessSchemaElement)this).SynchronizeParameters();
			}
		}

		/// <inheritdoc cref="ProcessFlowElementEntity.EntitySchemaUId"/> 
		public override Guid EntitySchemaUId { get; set; }

		/// <inheritdoc cref="ProcessSchemaFlowElement.ImageUri" />
		public override string ImageUri {
			get {
				// A schema with a large image gets a manager-based URL built from its UId.
				// Otherwise the resource image named by ImageName is used, and an empty ImageName
				// falls back to the core user-task icon. The result stays cached until SchemaUId
				// changes.
				if (!_isImageUriInitialized) {
					if (Schema != null && Schema.LargeImage.HasValue) {
						_imageUri = ImageUrlBuilder.GetImageUrl(ProcessUserTaskSchemaManagerName, SchemaUId, "LargeImage");
					} else {
						if (string.IsNullOrEmpty(ImageName)) {
							ImageName = UserTaskImageName;
							ImageList = "DorraVex.Core";
						}
						_imageUri = ImageUrlBuilder.GetImageUrl(ImageList, ImageName, "res");
					}
					_isImageUriInitialized = true;
				}
				return _imageUri;
			}
		}

		/// <summary>
		/// Схема пользовательской задачи.
		/// </summary>
		public ProcessUserTaskSchema Schema {
			get {
				if (_isSchemaInitialized) {
					return _schema;
				}
				// Each resolution fetches the manager from the base schema's provider and casts it
				// to the generic user-task schema manager.
				var userTaskManager = (SchemaManager<ProcessUserTaskSchema>) BaseProcessSchema.SchemaManagerProvider
					.GetManager(ProcessUserTaskSchemaManagerName);
				// An empty UId, or one the manager does not know, resolves to null, and that null
				// is cached like any other result.
				if ((GuidUtilities.IsEmpty(_schemaUId))
						|| (userTaskManager.FindItemByUId(_schemaUId) == null)) {
					_schema = null;
				} else {
					// Elements loaded from metadata get the metadata-based instance; all others
					// get the regular instance by UId.
					_schema = IsDeserializedFromMetaData
						? userTaskManager.GetInstanceFromMetaData(_schemaUId)
						: userTaskManager.GetInstanceByUId(_schemaUId);
					// The flag is copied only when the schema is both serialized to the database
					// and a user task, so this step can turn SerializeToDB on but never off.
					if (_schema.SerializeToDB && _schema.IsUserTask) {
						SerializeToDB = _schema.SerializeToDB;
					}
				}
				_isSchemaInitialized = true;
				return _schema;
			}
			// Unlike the SchemaUId setter, this clears neither the icon cache nor re-synchronizes
			// parameters. A null schema stores Guid.Empty as the UId and still counts as resolved.
			set {
				if (_schema == value) {
					return;
				}
				_schema = value;
				_schemaUId = _schema?.UId ?? Guid.Empty;
				_isSchemaInitialized = true;
			}
		}

		/// <inheritdoc cref="ProcessSchemaUserTask.AfterActivitySaveScript" />
		public byte[] ZipAfterActivitySaveScript {
			// The getter returns null; only the setter has an effect, unzipping the bytes and
			// decoding them as UTF-8 into the after-save script.
			get {
				return null;
			}
			set {
				_afterActivitySaveScript = Encoding.UTF8.GetString(
					Compressor.UnZip(value));
			}
		}

		/// <summary>
		/// Скрипт, выполняемый после сохранения активности.
		/// </summary>
		[MetaTypeProperty("{116E850D-2D73-44F1-B9E1-3523919006CD}")]
		public virtual string AfterActivitySaveScript {
			get {
				return _afterActivitySaveScript;
			}
			set {
				_afterActivitySaveScript = value;
			}
		}

		#endregion

		#region Methods: Private

		/// <summary>
		/// Every constructor calls this, after any base-constructor copy, so the BPMN name and
		/// manager item UId are always the user-task ones.
		/// </summary>
		private void Initialize () {
			BpmnElementName = "UT";
			ManagerItemUId = ProcessSchemaElementManager.UserTaskUId;
		}

		#endregion

		#region Methods: Protected

		/// <inheritdoc />
		protected override void ApplyMetaDataValue(DataReader reader) {
			base.ApplyMetaDataValue(reader);
			var propertyName = reader.CurrentName;
			// These keys match the ones written in WriteMetaData. The UId goes straight into the
			// field, so a loaded element keeps any cached schema and skips parameter
			// synchronization.
			switch (propertyName) {
				case SchemaUIdPropertyName:
					_schemaUId = reader.GetGuidValue();
					break;
				case AfterActivitySaveScriptPropertyName:
					AfterActivitySaveScript = reader.GetStringValue();
					break;
			}
		}

		/// <inheritdoc />
		protected override ProcessSchemaParameter FindSchemaParameterByUId(Guid schemaParameterUId) {
			// Reading Schema triggers lazy resolution, which leaves _schema holding the same
			// value, so the field is safe to use on the next line.
			if (Schema == null) {
				return null;
			}
			return (ProcessSchemaParameter)_schema.FindItemByUId(schemaParameterUId);
		}

		/// <inheritdoc />
		protected override ProcessSchemaParameterCollection GetSchemaParameters() {
			// A missing schema yields a fresh empty collection rather than null.
			return Schema == null
				? new ProcessSchemaParameterCollection()
				: Schema.Parameters;
		}

		#endregion

		#region Methods: Internal

		/// <inheritdoc cref="ProcessSchemaFlowElement.InitializeProperties" />
		internal override void InitializeProperties() {
			base.InitializeProperties();
			// This default image is what ImageUri falls back to when the schema has no large
			// image.
			ImageName = UserTaskImageName;
		}

		#endregion

		#region Methods: Public

		/// <inheritdoc />
		public override void SynchronizeParameters() {
			// The base step runs first. Then, only with the feature enabled, the parameter
			// definitions come from either the manager item's schema extension or the schema
			// instance, depending on the manager's UseSchemaInstanceFromMetaData. An unknown
			// SchemaUId makes the lookup return null, and nothing more happens.
			base.SynchronizeParameters();
			if (!FeatureProcessParameterCollections) {
				return;
			}
			var schemaManager =
				(ProcessUserTaskSchemaManager)BaseProcessSchema.SchemaManagerProvider.GetManager("ProcessUserTaskSchemaManager");
			if (schemaManager.UseSchemaInstanceFromMetaData) {
				var schemaItem = (ProcessUserTaskSchemaManagerItem)schemaManager.FindItemByUId(SchemaUId);
				schemaItem?.InstanceFactory.GetSchemaExtension().SynchronizeParameters(this);
			} else {
				var schema = schemaManager.FindInstanceByUId(SchemaUId);
				schema?.SynchronizeParameters(this);
			}
		}

		/// <inheritdoc cref="ProcessSchemaElement.WriteUIData"/>
		public override void WriteUIData(DataWriter writer) {
			base.WriteUIData(writer);
			// TaskType is written as User, with Task passed as the default value.
			writer.WriteValue("TaskType", ProcessSchemaEditTaskType.User.ToString(),
				ProcessSchemaEditTaskType.Task.ToString());
		}

		/// <inheritdoc />
		public override object Clone() {
			return new ProcessSchemaUserTask(this);
		}

		/// <inheritdoc />
		public override void WriteMetaData(DataWriter writer) {
			base.WriteMetaData(writer);
			// The defaults, Guid.Empty and an empty string, pair with the keys read back in
			// ApplyMetaDataValue.
			writer.WriteValue(SchemaUIdPropertyName, SchemaUId, Guid.Empty);
			writer.WriteValue(AfterActivitySaveScriptPropertyName, AfterActivitySaveScript, string.Empty);
		}

		/// <inheritdoc cref="IProcessFlowElement.WriteUIPropertyData"/>
		public override void WriteUIPropertyData(DataWriter writer, string propertyName) {
			base.WriteUIPropertyData(writer, propertyName);
			// Changing the task schema can change the icon, so a SchemaUId property update also
			// sends the current ImageUri.
			if (propertyName == nameof(SchemaUId))
				writer.WriteValue(nameof(ImageUri), ImageUri, string.Empty);
		}

		/// <inheritdoc cref="ProcessUserTaskSchema.GetParameterExpressionsEntitySchema"/>
		public EntitySchema GetParameterExpressionsEntitySchema() {
			// This requires a resolvable schema, because Schema is dereferenced without a null
			// check.
			return Schema.GetParameterExpressionsEntitySchema();
		}

		#endregion

	}
}
