/*
 * Abstract base that supplies a process schema of type T with its collaborators. Subclasses supply
 * the flow schema generator and the process element factory. Element enumeration, an empty
 * extra-data builder and a lazily resolved flow schema storage come by default.
 */
using DorraVex.Core.DI;

namespace DorraVex.Core.Process
{
    using System.Collections.Generic;

    internal abstract class BaseProcessSchemaDependencyFactory<T> : IProcessSchemaDependencyFactory where T : BaseProcessSchema
    {
        #region Fields: Private

        private IFlowSchemaStorage _flowSchemaStorage;

        #endregion

        #region Properties: Public

        public abstract IFlowSchemaGenerator FlowSchemaGenerator { get; }

        #endregion

        public abstract IProcessElementFactory CreateProcessElementFactory(ProcessComponentSet process);
        #region Properties: Protected

        protected T Schema { get; set; }

        #endregion

        #region Properties: Public

        /// <summary>
        /// Each read builds a new enumerator over Schema's base elements, so Schema must be set
        /// before this is used.
        /// </summary>
        public virtual IEnumerator<BaseProcessSchemaElement> ElementsEnumerator =>
            Schema.GetBaseSchemaElements().GetEnumerator();

        public virtual IElementExtraDataBuilder ElementExtraDataBuilder =>
            EmptyElementExtraDataBuilder.Instance;

        public IFlowSchemaStorage FlowSchemaStorage {
            get {
                // Resolved from the container on first read and kept in the field, so later reads
                // return that same instance.
                return _flowSchemaStorage ??
                    (_flowSchemaStorage = CoreApiContainer.Resolve<IFlowSchemaStorage>());
            }
        }

        #endregion
    }
}
