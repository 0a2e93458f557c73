/*
 * A base schema that carries an embedded events process schema, which is read from and written to
 * metadata under a property key and built lazily when first read. The EventsProcessSchema getter
 * calls the abstract InitializeEventsProcessSchema whenever the initialized flag is still false,
 * then copies the package UId into the process and localizes it. The setter takes effect only
 * while that flag is false and then sets it. Localization stores the resource manager and group
 * names in fields so that a process created later can be localized with them. References and meta
 * items of the events process are merged into those of the schema, and CreateEventsProcess builds
 * the generated runtime class by name.
 */
namespace DorraVex.Core.Process
{
	using System;
	using System.Collections.Generic;
	using DorraVex.Common;
	using DorraVex.Core.CodeGeneration;
	using DorraVex.Core.Entities;
	using DorraVex.Core.Packages;

	#region Struct: WorkspaceEventsProcessSchemaItem

	public struct WorkspaceEventsProcessSchemaItem
	{
		public Guid UId;
		public string ManagerName;
		public Guid OwnerUId;
		public DateTime ModifiedOn;
		public string SchemaCode;
		public Guid PackageUId;
	}

	#endregion

	/// <summary>
	/// Base schema with process.
	/// </summary>
	[DesignModeProperty(Name = "EventsProcessSchema", UsageType = DesignModeUsageType.None, MetaPropertyName = "EG1")]
	public abstract class ProcessBasedSchema : Schema
	{

		#region Fields: Protected

		/// <summary>
		/// Set by InitializeLocalizableValues and ReInitializeLocalizableValues and reused each
		/// time the events process is localized.
		/// </summary>
		protected string _resourceManagerName;
		protected string _resourceGroupName;
		/// <summary>
		/// Becomes true only after a non-null process has been localized, so the getter skips
		/// localizing it again.
		/// </summary>
		protected bool _isInitializedEventsProcessSchemaLocalizableValues = false;

		#endregion

		#region Fields: Private

		private ProcessSchema _eventsProcessSchema;

		#endregion

		#region Fields: Protected

		/// <summary>
		/// ParentProcessBasedSchema reads its Value, so this must be assigned before that property
		/// is read.
		/// </summary>
		protected Lazy<ProcessBasedSchema> _parentProcessBasedSchema;

		#endregion

		/// <summary>
		/// Returns schemas manager.
		/// </summary>
		public abstract ProcessSchemaManager ProcessSchemaManager { get; }
		/// <summary>
		/// The EventsProcessSchema getter calls this each time the initialized flag is false.
		/// </summary>
		protected abstract void InitializeEventsProcessSchema();

		#region Constructors: Protected

		protected ProcessBasedSchema(ISchemaManager schemaManager) : base(schemaManager) {
		}

		/// <summary>
		/// Create schema copy.
		/// </summary>
		/// <param name="source">Source schema.</param>
		protected ProcessBasedSchema(ProcessBasedSchema source) : base(source) {
			// The flag is copied first so the clone step below and the copy's later getter calls
			// behave as they do on the source.
			IsEventsProcessSchemaInitialized = source.IsEventsProcessSchemaInitialized;
			if (IsEventsProcessSchemaInitialized && source.EventsProcessSchema != null) {
				// The cloned process is pointed at this copy as its owner, so it does not keep
				// referring to the source schema.
				_eventsProcessSchema = (EmbeddedProcessSchema)source.EventsProcessSchema.Clone();
				_eventsProcessSchema.OwnerSchema = this;
			}
		}

		#endregion

		#region Properties: Internal

		/// <summary>
		/// When the runtime-metadata feature is on and this is true, ApplyMetaDataValue does not
		/// build the events process.
		/// </summary>
		internal bool IsRuntimeSchema { get; set; }
		#endregion

		#region Properties: Protected

		protected bool IsEventsProcessSchemaInitialized { get; set; }
		#endregion

		#region Properties: Public

		/// <summary>
		/// Schema of process.
		/// </summary>
		public ProcessSchema EventsProcessSchema {
			get {
				if (!IsEventsProcessSchemaInitialized) {
					InitializeEventsProcessSchema();
					InitializeEventsProcessSchemaProperties();
					// The process is localized here only if InitializeLocalizableValues did not
					// already manage it.
					if (!_isInitializedEventsProcessSchemaLocalizableValues) {
						InitializeEventsProcessSchemaLocalizableValues();
					}
				}
				return _eventsProcessSchema;
			}
			set {
				if (!IsEventsProcessSchemaInitialized) {
					_eventsProcessSchema = value;
					if (_eventsProcessSchema != null) {
						_eventsProcessSchema.OwnerSchema = this;
					}
					// This is set even for a null value, so a null process counts as initialized
					// and the getter will not call InitializeEventsProcessSchema again.
					IsEventsProcessSchemaInitialized = true;
				}
			}
		}

		/// <summary>
		/// Returns parent schema.
		/// </summary>
		public ProcessBasedSchema ParentProcessBasedSchema {
			get {
				return _parentProcessBasedSchema.Value;
			}
		}

		#endregion

		#region Methods: Private

		private void InitializeEventsProcessSchemaProperties() {
			if (_eventsProcessSchema != null) {
				_eventsProcessSchema.PackageUId = PackageUId;
			}
		}

		#endregion

		#region Methods: Protected

		protected override void ApplyMetaDataValue(DataReader reader) {
			base.ApplyMetaDataValue(reader);
			string propertyName = reader.CurrentName;

			// Either of two keys is accepted, but WriteMetaData writes only
			// EventsProcessSchemaPropertyName.
			if (propertyName == EventsProcessSchemaPropertyName || propertyName == EventsProcessSchemaPropertyNameOld) {
				// ReadInto and ReadOut bracket the nested object, so the reader ends up after it
				// even when nothing inside is read.
				reader.ReadInto();
				if (!GlobalAppSettings.FeatureUseRuntimeEntitySchemaMetadata || !this.IsRuntimeSchema) {
					// This goes through the setter. If the schema is already initialized, the new
					// object is discarded and the next line reads metadata into the existing
					// process.
					EventsProcessSchema = new EmbeddedProcessSchema(this.ProcessSchemaManager, this);
					EventsProcessSchema.ReadMetaData(reader);
				}
				reader.ReadOut();
			}
		}

		#endregion

		#region Methods: Public

		/// <summary>
		/// Process schema name for designer view.
		/// </summary>
		public const string EventsProcessPartName = "EventsProcess";
		private const string EventsProcessSchemaPropertyName = "EG1";
		private const string EventsProcessSchemaPropertyNameOld = "CN1";

		/// <summary>
		/// Namespace of the generated classes of the events processes.
		/// </summary>
		private const string EventsProcessNamespace = "DorraVex.Configuration";

		/// <summary>
		/// Creates the embedded process of the schema events: the generated class of the workspace
		/// assembly, or an empty embedded process when the workspace has no such class.
		/// </summary>
		/// <param name="userConnection">User connection.</param>
		public virtual EmbeddedProcess CreateEventsProcess(UserConnection userConnection) {
			System.Reflection.Assembly assembly = userConnection.Workspace.WorkspaceAssembly;
			// A schema named Account resolves to DorraVex.Configuration.AccountEventsProcess. A
			// null assembly or a missing type falls back to EmptyEmbeddedProcess.
			Type processType = assembly?.GetType($"{EventsProcessNamespace}.{Name}{EventsProcessPartName}", false)
				?? typeof(EmptyEmbeddedProcess);
			// The chosen type needs a constructor that accepts the UserConnection.
			return (EmbeddedProcess)Activator.CreateInstance(processType, userConnection);
		}

		public override void WriteMetaData(DataWriter writer) {
			base.WriteMetaData(writer);
			// Reading the property can trigger lazy initialization, so writing may build the
			// process first.
			if (EventsProcessSchema != null) {
				writer.WriteStartObject(EventsProcessSchemaPropertyName);
				EventsProcessSchema.WriteMetaData(writer);
				writer.WriteFinishObject();
			}
		}

		public override CodeCompilerReferenceCollection GetSchemaReferences() {
			CodeCompilerReferenceCollection referenceCollection = base.GetSchemaReferences();
			if (EventsProcessSchema != null) {
				// Collects both the references of the method collection and the references of each
				// method.
				foreach (var reference in EventsProcessSchema.Methods.References) {
					referenceCollection.Add(reference);
				}
				foreach (var method in EventsProcessSchema.Methods) {
					foreach (var reference in method.References) {
						referenceCollection.Add(reference);
					}
				}
			}
			return referenceCollection;
		}

		public override void InitializeLocalizableValues(string resourceManagerName, string resourceGroupName = null) {
			base.InitializeLocalizableValues(resourceManagerName, resourceGroupName);
			// The names are stored after the base call so the process is localized with the same
			// values.
			_resourceGroupName = resourceGroupName;
			_resourceManagerName = resourceManagerName;
			InitializeEventsProcessSchemaLocalizableValues();
		}

		public override void ReInitializeLocalizableValues(string resourceManagerName, string resourceGroupName = null) {
			base.ReInitializeLocalizableValues(resourceManagerName, resourceGroupName);
			_resourceGroupName = resourceGroupName;
			_resourceManagerName = resourceManagerName;
			InitializeEventsProcessSchemaLocalizableValues();
		}

		public override void GetMetaItems(ICollection<IMetaItem> metaItems) {
			base.GetMetaItems(metaItems);
			// A null process adds no meta items, as in WriteMetaData and GetSchemaReferences.
			if (EventsProcessSchema != null) {
				EventsProcessSchema.GetMetaItems(metaItems);
			}
		}

		public void InitializeEventsProcessSchemaLocalizableValues() {
			if (_eventsProcessSchema == null) {
				// Returning leaves the localized flag false, so the getter tries again once a
				// process exists.
				return;
			}
			// Combines the stored group name with the EventsProcessSchema suffix through
			// ConcatIfNotEmpty, using a dot separator.
			string resourceGroupName = StringUtilities.ConcatIfNotEmpty(new[] { _resourceGroupName, "EventsProcessSchema" }, ".");
			_eventsProcessSchema.InitializeLocalizableValues(_resourceManagerName, resourceGroupName);
			_isInitializedEventsProcessSchemaLocalizableValues = true;
		}

		#endregion


	}
}
