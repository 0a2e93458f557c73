namespace DorraVex.Core.Process
{
    using System;
    using DorraVex.Common;

    /// <summary>
    /// Represents the base class of the artifacts of the process schema.
    /// </summary>
    public class ProcessSchemaArtifact : ProcessSchemaBaseElement
	{
		#region Fields: Private

		private IProcessSchemaFlowElementsContainer _container;
        private Guid _containerUId;
		private bool _isContainerInitialized;

		#endregion

		#region Constructors: Public

        /// <summary>
        /// Initializes a new instance of the <see cref="ProcessSchemaArtifact" /> class.
        /// </summary>
        public ProcessSchemaArtifact() {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="ProcessSchemaArtifact" /> class.
        /// </summary>
        /// <param name="processSchema">The process schema which contains this artifact.</param>
        public ProcessSchemaArtifact(ProcessSchema processSchema) : base(processSchema) {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="ProcessSchemaArtifact" /> class.
        /// </summary>
        /// <param name="source">The source.</param>
        public ProcessSchemaArtifact(ProcessSchemaArtifact source) : base(source) {
        }

		#endregion

		#region Properties: Public

        /// <summary>
        /// Gets or sets the unique identifier of the container element.
        /// </summary>
        /// <value>The container unique identifier.</value>
        public override Guid ContainerUId {
            get {
                return _containerUId;
            }
            set {
                // Setting the same identifier keeps the resolved container; a new identifier
                // forces it to be looked up again.
                if (value.Equals(_containerUId)) {
                    return;
                }
                _containerUId = value;
                _isContainerInitialized = false;
            }
        }

        /// <summary>
        /// Gets or sets the container that owns the artifact.
        /// </summary>
        /// <value>The container.</value>
        public IProcessSchemaFlowElementsContainer Container {
            get {
                // A cached null is never trusted, so the lookup is retried until a container is
                // found.
                if (_isContainerInitialized && _container != null) {
                    return _container;
                }
                // An association always belongs to the process schema itself.
                if (this is ProcessSchemaAssociation) {
                    _container = ProcessSchema;
                } else if (ContainerUId.Equals(ProcessSchema.UId)) {
                    _container = ProcessSchema;
                } else {
                    ProcessSchemaBaseElement container = ProcessSchema.FindBaseElementByUId(ContainerUId);
                    // When no element has the identifier, null is returned and nothing is cached,
                    // so a later call can still resolve it.
                    if (container == null) {
                        return null;
                    }
                    // An element that cannot hold flow elements falls back to the process schema
                    // itself.
                    _container = container as IProcessSchemaFlowElementsContainer ?? ProcessSchema;
                 }
                _isContainerInitialized = true;
                return _container;
            }
            set {
                _container = value;
                _isContainerInitialized = true;
            }
        }

        #endregion

		#region Methods: Public

        /// <summary>
        /// Adds schema base element to a container.
        /// </summary>
        public override void AddToProcessSchema() {
            ProcessSchema.Artifacts.Add(this);
            var group = this as ProcessSchemaGroup;
            if (group != null) {
                // A group whose ContainerUId names another group is also registered in that
                // group's categorized elements.
                var processSchemaGroup = ProcessSchema.FindBaseElementByUId(ContainerUId) as ProcessSchemaGroup;
                processSchemaGroup?.CategorizedFlowElements.Add(this);
            }
        }

        /// <summary>
        /// Creates a copy of the current object.
        /// </summary>
        /// <returns>Returns a copy of the current object.</returns>
        public override object Clone() {
            return new ProcessSchemaArtifact(this);
        }

		#endregion
    }
}
