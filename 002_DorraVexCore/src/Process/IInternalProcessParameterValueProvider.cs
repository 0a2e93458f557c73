namespace DorraVex.Core.Process
{
	using System;
	using System.Collections.Generic;
	using DorraVex.Common;
	using DorraVex.Core.Entities;

	/// <summary>
	/// Internal value provider that also exposes the flow schema generator and builds readers and
	/// writers.
	/// </summary>
	interface IInternalProcessParameterValueProvider : IProcessParameterValueProvider
	{
		IFlowSchemaGenerator FlowSchemaGenerator { get; }
	
		/// <summary>
		/// Creates an entity object from a schema UId.
		/// </summary>
		Func<Guid, object> CreateEntity { get; }

		IProcessParametersDataReader CreateParameterValueReader(Guid schemaElementUId, IEnumerable<ProcessSchemaParameter> parameters, bool isReExecution);
		
		IProcessParametersDataReader CreateParameterValueReader(ParametersReaderOptions options);
		
		/// <summary>
		/// Returns an empty Option when the element yields no reader.
		/// </summary>
		Option<IProcessParametersDataReader> CreateParameterValueReader(IProcessElementMetaInfo element, ElementParametersReaderOptions options);

		/// <summary>
		/// Returns an empty Option when the element yields no writer.
		/// </summary>
		Option<IProcessInstanceParametersDataWriter> CreateParameterValueWriter(IProcessElementMetaInfo element, ParametersWriterOptions options);

		bool HasExpressionContext(string contextKey);

		/// <summary>
		/// If the context contains composit object - value is taken from <see cref="ICompositeObject"/>.
		/// Otherwise, it is taken from the <see cref="Entity"/> value.
		/// Context is processed in accordance with the value recorded there (in the case of <see cref="ICompositeObject"/> or <see cref="Entity"/>).
		/// </summary>
		/// <param name="contextKey">Key to context with entity or composit object.</param>
		/// <param name="propertyName">Path to propery in buiseness process.</param>
		object GetExpressionContextPropertyValue(string contextKey, string propertyName);

		/// <summary>
		/// If context is composit object, value is taken from <see cref="ICompositeObject"/>.
		/// Otherwise, it is taken from the <see cref="Entity"/> value.
		/// Context is processed in accordance with the value recorded there (in the case of <see cref="ICompositeObject"/> or <see cref="Entity"/>).
		/// </summary>
		/// <param name="propertyName">Path to propery in buiseness process.</param>
		object GetExpressionContextPropertyValue(string propertyName);
	
		/// <summary>
		/// Reads one column of an entity record; the record id and the column come from process
		/// paths.
		/// </summary>
		object GetEntityColumnValue(Guid entitySchemaUId, string recordIdPath, string columnMetaPath);
	}
}
