namespace DorraVex.Core.Process
{
	using System.Reflection;
	using DorraVex.Common;

	#region Class: ProcessUserTaskSchemaManagerItem

	/// <summary>
	/// Represents ProcessUserTask schema item.
	/// </summary>
	internal class ProcessUserTaskSchemaManagerItem: SchemaManagerItem<ProcessUserTaskSchema>
	{

		#region Constructors: Private

		/// <summary>
		/// Initializes a new instance of the <see cref="ProcessUserTaskSchemaManagerItem"/> class.
		/// </summary>
		/// <param name="source">Source item.</param>
		private ProcessUserTaskSchemaManagerItem(ProcessUserTaskSchemaManagerItem source) : base(source) {
			// A full clone shares the source's instance factory instead of creating a new one
			// bound to the clone.
			InstanceFactory = source.InstanceFactory;
		}

		/// <summary>
		/// Initializes a new instance of the <see cref="ProcessUserTaskSchemaManagerItem"/> class.
		/// </summary>
		/// <param name="source">Source item.</param>
		/// <param name="isShallowClone">Flag of shallow copying.</param>
		private ProcessUserTaskSchemaManagerItem(ProcessUserTaskSchemaManagerItem source, bool isShallowClone)
			: base(source, isShallowClone) { }

		#endregion

		#region Constructors: Internal

		/// <summary>
		/// Initializes a new instance of the <see cref="ProcessUserTaskSchemaManagerItem"/> class.
		/// </summary>
		/// <param name="manager">Schema manager.</param>
		/// <param name="instanceFactory">Schema instance factory.</param>
		internal ProcessUserTaskSchemaManagerItem(ProcessUserTaskSchemaManager manager,
			IProcessUserTaskInstanceFactory instanceFactory = null)
			: base(manager)
		{
			Descriptor = new SchemaManagerItemDescriptor();
			// The default factory is bound to this item.
			InstanceFactory = instanceFactory ?? new ProcessUserTaskInstanceFactory(this);
		}

		#endregion

		#region Properties: Private

		private Option<AssemblyName> _assemblyName;
		private string _namespace;

		#endregion

		#region Properties: Internal

		internal IProcessUserTaskInstanceFactory InstanceFactory { get; }

		internal AssemblyName AssemblyName {
			// Without an explicit value, the manager resolves the name on every read; it is not
			// cached.
			get => _assemblyName.HasValue ? _assemblyName.Value : Manager.GetAssemblyName(this);
			set => _assemblyName = Option<AssemblyName>.Some(value);
		}

		internal string Namespace {
			get {
				// A null or empty namespace falls back to the manager's namespace, so assigning an
				// empty string restores the default.
				if (_namespace.IsNullOrEmpty()) {
					_namespace = Manager.Namespace;
				}
				return _namespace;
			}
			set => _namespace = value;
		}

		#endregion

		#region Properties: Public

		/// <summary>
		/// The instance of the schema.
		/// </summary>
		public override ProcessUserTaskSchema Instance {
			get {
				var schema = base.Instance;
				// Attaches the item's factory to a loaded schema only if it has none; an existing
				// factory is never replaced.
				if (schema != null && schema.InstanceFactory == null) {
					schema.InstanceFactory = InstanceFactory;
				}
				return schema;
			}
			set => base.Instance = value;
		}

		#endregion

		#region Methods: Public

		///  <inheritdoc cref="SchemaManagerItem{ProcessUserTaskSchema}.Clone"/>
		public override object Clone()
		{
			return new ProcessUserTaskSchemaManagerItem(this);
		}

		/// <see cref="SchemaManagerItem{TSchema}.CloneShallow"/>
		public override object CloneShallow()
		{
			return new ProcessUserTaskSchemaManagerItem(this, true);
		}

		#endregion

	}

	#endregion

}
