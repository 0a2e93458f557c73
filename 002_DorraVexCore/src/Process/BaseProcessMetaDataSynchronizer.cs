/*
 * Base for writing per-element process metadata rows to one entity table through a query executor.
 * Subclasses name the table and implement SaveData and RemoveData with the helpers, which build
 * Insert and Delete queries against that table.
 */
using System;
using System.Collections.Generic;
using DorraVex.Common;
using DorraVex.Core.DB;

namespace DorraVex.Core.Process
{
	internal abstract class BaseProcessMetaDataSynchronizer : IProcessMetaDataSynchronizer
	{

		protected BaseProcessMetaDataSynchronizer(IQueryExecutor queryExecutor) {
			QueryExecutor = queryExecutor;
		}

		protected IQueryExecutor QueryExecutor { get; } 
		
		protected abstract string EntitySchemaName { get; }
		
		public abstract void SaveData(ProcessSchema process);
		
		public abstract void RemoveData(ProcessSchema process);
		
		/// <summary>
		/// Returns the parent UId unless it is empty or equals the default schema's UId. Example:
		/// parent P, default D and own U give P; parent D gives U.
		/// </summary>
		protected Guid GetParentOrProcessUId(Guid uId, Guid parentUId, Guid defaultSchemaUId) {
			if (!parentUId.IsEmpty() && parentUId != defaultSchemaUId) {
				return parentUId;
			}
			return uId;
		}

		/// <summary>
		/// The tuple holds, in order: the manager, the default schema UId, the resolved
		/// parent-or-own UId and the process's own UId.
		/// </summary>
		protected (ProcessSchemaManager, Guid, Guid, Guid) PrepareProcessData(ProcessSchema process) {
			var schemaManager = process.ProcessSchemaManager;
			var defaultProcessUId = schemaManager.DefSchema.UId;
			var processUId = GetParentOrProcessUId(process.UId, process.ParentSchemaUId, defaultProcessUId);
			return (schemaManager, defaultProcessUId, processUId, process.UId);
		}
		
		protected void RemoveBindedProcessDataByColumns(ProcessSchema process, string bindedColumn,
			params string[] additionalBindedColumns) {
			var processUIdParam = Column.Parameter(process.UId);
			var delete = (Delete)new Delete()
				.From(EntitySchemaName)
				.Where(bindedColumn).IsEqual(processUIdParam);
			foreach (var column in additionalBindedColumns) {
				delete.Or(column).IsEqual(processUIdParam);
			}
			QueryExecutor.Execute(delete);
		}
		
		/// <summary>
		/// One Insert runs per element, and dataApplier must fill in its columns before it
		/// executes.
		/// </summary>
		protected void SaveElementData<T>(T processElement, Action<Insert, T> dataApplier) where T : BaseProcessSchemaElement {
			var insert = new Insert().Into(EntitySchemaName);
			dataApplier(insert, processElement);
			QueryExecutor.Execute(insert);
		}

		protected void SaveElementsData<T>(IEnumerable<T> processElements, Action<Insert, T> dataApplier) where T : BaseProcessSchemaElement {
			foreach (var processElement in processElements) {
				SaveElementData(processElement, dataApplier);
			}
		}
		
	}
}
