namespace DorraVex.Core.Process {
    using DorraVex.Common;

    /// <summary>
    /// Represents the collection of the process schema elements.
    /// </summary>
    public class ProcessSchemaArtifactCollection : ProcessSchemaFactoryMetaItemCollection<ProcessSchemaArtifact>
    {
        /// <summary>
        /// Container for artifacts.
        /// </summary>
        public IProcessSchemaFlowElementsContainer Container { get; }

        #region Constructors: Public

        /// <summary>
        /// Initializes a new instance of the <see cref="ProcessSchemaArtifactCollection"/> class.
        /// </summary>
        /// <param name="container">The container of the artifacts.</param>
        public ProcessSchemaArtifactCollection(IProcessSchemaFlowElementsContainer container) {
            // Artifacts inserted later get this container, provided the collection's parent is a
            // ProcessSchema.
            Container = container;
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="ProcessSchemaArtifactCollection"/> class.
        /// </summary>
        /// <param name="source">A copy of the <see cref="ProcessSchemaArtifactCollection"/> object.</param>
        public ProcessSchemaArtifactCollection(ProcessSchemaArtifactCollection source) {
            // Non-association artifacts are cloned first so that groups and text notes are already
            // in the copy when the associations that link them are added.
            foreach (ProcessSchemaArtifact element in source) {
                if (element is ProcessSchemaAssociation) {
                    continue;
                }
                Add((ProcessSchemaArtifact)element.Clone());
            }
            // Associations are added in a second pass, so in the copy they always come after every
            // other artifact.
            foreach (ProcessSchemaArtifact element in source) {
                if (element is ProcessSchemaAssociation) {
                    Add((ProcessSchemaArtifact)element.Clone());
                }
            }
        }

        #endregion

        #region Methods: Protected

        /// <summary>
        /// Inserts an item into the collection at the specified index.
        /// </summary>
        /// <param name="index">The index at which the item is inserted.</param>
        /// <param name="artifact">An item to be inserted into the collection.</param>
        protected override void InsertItem(int index, ProcessSchemaArtifact artifact) {
            // Owner and container are stamped only when the collection belongs to a ProcessSchema;
            // otherwise the artifact keeps its own values.
            var metaSchema = ParentMetaSchema as ProcessSchema;
            if (metaSchema != null) {
                artifact.ProcessSchema = metaSchema;
                artifact.Container = Container;
            }
            base.InsertItem(index, artifact);
        }

        /// <summary>
        /// Removes the item with the specified index from the collection.
        /// </summary>
        /// <param name="index">The index of the item to be removed from the collection.</param>
        protected override void RemoveItem(int index) {
            var element = this[index];
            // The parent link is cleared after removal, so a removed artifact no longer points at
            // the schema it left.
            base.RemoveItem(index);
            element.ParentMetaSchema = null;
        }

        #endregion

        #region Methods: Public

        /// <summary>
        /// Creates a copy of the current object.
        /// </summary>
        /// <returns>Returns a copy of the current object.</returns>
        public object Clone() {
            return new ProcessSchemaArtifactCollection(this);
        }

        #endregion

    }
}
