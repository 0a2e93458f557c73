/*
 * Internal factory that exposes schema-related collaborators as properties and creates a process
 * element factory for a given component set.
 */
namespace DorraVex.Core.Process
{
	using System.Collections.Generic;

	/// <summary>
	/// Factory that is accessible only within this assembly.
	/// </summary>
	internal interface IProcessSchemaDependencyFactory
	{
		#region Properties: Public

		IFlowSchemaGenerator FlowSchemaGenerator { get; }

		/// <summary>
		/// This is an enumerator, not a collection, so callers must call MoveNext before reading
		/// Current.
		/// </summary>
		IEnumerator<BaseProcessSchemaElement> ElementsEnumerator { get; }

		IElementExtraDataBuilder ElementExtraDataBuilder { get; }

		IFlowSchemaStorage FlowSchemaStorage { get; }

		#endregion

		#region Methods: Public

		IProcessElementFactory CreateProcessElementFactory(ProcessComponentSet process);

		#endregion
	}
}
