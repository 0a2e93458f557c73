namespace DorraVex.Core.Process
{
	using System;
	using System.Collections.Generic;
	using DorraVex.Common;
	using Store;

	/// <summary>
	/// Flow schemas manager.
	/// </summary>
	public interface IFlowSchemaStateService : IProcessParameterStore
	{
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
		/// Returns the <see cref="FlowVisitor"/> by identifier.
		/// </summary>
		/// <param name="processUId">Process id.</param>
		/// <param name="flowSchema">Flow schema instance.</param>
		/// <returns>Flow visitor instance.</returns>
		[Obsolete("7.18.5 | Method is not in use and will be removed in upcoming releases")]
		FlowVisitor FindFlowVisitor(Guid processUId, FlowSchema flowSchema);

		/// <summary>
		/// Saves the <see cref="FlowSchema"/>.
		/// </summary>
		/// <param name="flowSchema">Flow schema.</param>
		[Obsolete("7.18.5 | Method is not in use and will be removed in upcoming releases")]
		void SaveFlowSchema(FlowSchema flowSchema);

		/// <summary>
		/// Saves the <see cref="FlowVisitor"/>.
		/// </summary>
		/// <param name="flowVisitor">Flow visitor instance</param>
		[Obsolete("7.18.5 | Method is not in use and will be removed in upcoming releases")]
		void SaveFlowVisitor(FlowVisitor flowVisitor);

		/// <summary>
		/// Deletes the <see cref="FlowSchema"/>.
		/// </summary>
		/// <param name="flowSchemaId">Flow schema id.</param>
		[Obsolete("7.18.5 | Method is not in use and will be removed in upcoming releases")]
		void RemoveFlowSchema(Guid flowSchemaId);

		/// <summary>
		/// Deletes the <see cref="FlowVisitor"/>.
		/// </summary>
		/// <param name="processUId">Process identifier.</param>
		[Obsolete("7.18.5 | Method is not in use and will be removed in upcoming releases")]
		void RemoveFlowVisitor(Guid processUId);
	}
	
	/// <summary>
	/// Persists flow schemas as raw bytes together with their parameter paths.
	/// </summary>
	interface IFlowSchemaStorage
	{
		/// <summary>
		/// Stores the id of the contact who saved the schema next to the bytes.
		/// </summary>
		void SaveFlowSchema(Guid schemaId, Guid contactId, byte[] bytes);

		/// <summary>
		/// The Find prefix signals that an unknown schema id gives no bytes rather than an error.
		/// </summary>
		byte[] FindFlowSchema(Guid schemaId);

		void RemoveFlowSchema(Guid schemaId);

		void SaveParameterPaths(Guid schemaId, ISet<string> parameterPaths);

		/// <summary>
		/// Parameter paths are given back keyed by Guid, though they are saved as a set of strings.
		/// </summary>
		IDictionary<Guid, string> GetParameterPaths(Guid schemaId);
	}
}
