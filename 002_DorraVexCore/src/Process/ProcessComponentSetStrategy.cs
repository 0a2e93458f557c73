namespace DorraVex.Core.Process
{
	using System;
	using System.Reflection;

    /// <summary>
    /// Defines the comparing strategy for two process components sets.
    /// </summary>
    public class ProcessComponentSetStrategy
	{
        #region Properties: Internal

        /// <summary>
        /// Gets or sets check complete process flag delegate.
        /// </summary>
        internal Func<ProcessComponentSet, bool> CompleteProcess { get; set; }

        /// <summary>
        /// Gets or sets forcing flow element instance delegate.
        /// </summary>
        internal Func<string, ProcessFlowElement> ForceGetFlowElementInstance { get; set; }

        /// <summary>
        /// Gets or sets getting current assembly method delegate.
        /// </summary>
        internal Func<Assembly> GetAssembly { get; set; }

        /// <summary>
        /// Gets or sets getting namespace method delegate.
        /// </summary>
        internal Func<string> GetNamespaceName { get; set; }

        /// <summary>
        /// Gets or sets create process model method delegate.
        /// </summary>
        internal Func<IProcessModel> CreateProcessModel { get; set; }

        /// <summary>
        /// Gets or sets create flow engine process model method delegate.
        /// </summary>
        internal Func<UserConnection, FlowEngine> CreateFlowEngine { get; set; }

        #endregion
    }
}
