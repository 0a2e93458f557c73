namespace DorraVex.Core.Process
{
	using System;
	using DorraVex.Common;
	using Store;

	/// <summary>
	/// Artifact managemnt service, which is created with the component itself.
	/// </summary>
	public interface IProcessComponentSetStateService : IProcessParameterStore, IFlowSchemaManager
	{
		/// <summary>
		/// Returns the <see cref="ProcessComponentSet"/> by identifier. If the <see cref="ProcessComponentSet"/> does not exist, returns null.
		/// </summary>
		/// <param name="processComponentSetUId">Identifier <see cref="ProcessComponentSet"/>.</param>
		/// <returns>Artifact set.</returns>
		[Obsolete("7.18.5 | Method is not in use and will be removed in upcoming releases")]
		ProcessComponentSet FindProcessComponentSet(Guid processComponentSetUId);

		/// <summary>
		/// Returns the <see cref="FlowSchema"/> by identifier. If the <see cref="FlowSchema"/> does not exist, returns null.
		/// </summary>
		/// <param name="schemaId">Flow schema id.</param>
		/// <returns>Flow schema.</returns>
		[Obsolete("7.18.5 | Method is not in use and will be removed in upcoming releases")]
		FlowSchema FindFlowSchema(Guid schemaId);

		/// <summary>
		/// Returns the <see cref="FlowSchema"/> by identifier. If there is no such <see cref="FlowSchema"/>, an
		/// exception is thrown.
		/// </summary>
		/// <param name="schemaId">Flow schema id.</param>
		/// <returns>Flow schema.</returns>
		[Obsolete("7.18.5 | Method is not in use and will be removed in upcoming releases")]
		FlowSchema GetFlowSchema(Guid schemaId);

		/// <summary>
		/// Saves the <see cref="FlowSchema"/>.
		/// </summary>
		/// <param name="flowSchema">Flow schema.</param>
		[Obsolete("7.18.5 | Method is not in use and will be removed in upcoming releases")]
		void SaveFlowSchema(FlowSchema flowSchema);

		/// <summary>
		/// Deletes the <see cref="FlowVisitor"/>.
		/// </summary>
		/// <param name="processUId">Process identifier.</param>
		[Obsolete("7.18.5 | Method is not in use and will be removed in upcoming releases")]
		void RemoveFlowVisitor(Guid processUId);

		/// <summary>
		/// Deletes the <see cref="ProcessComponentSet"/>.
		/// </summary>
		/// <param name="processComponentSetUId">Identifier <see cref="ProcessComponentSet"/>.</param>
		[Obsolete("7.18.5 | Method is not in use and will be removed in upcoming releases")]
		void RemoveProcessComponentSet(Guid processComponentSetUId);
	}
}
