/*
 * Temporary files tied to a process: created and fetched per process with a user connection, and
 * removed per process through a DBExecutor or in bulk for many processes.
 */
namespace DorraVex.Core.Process
{
	using System;
	using System.Collections.Generic;
	using DorraVex.Core.DB;
	using DorraVex.File.Abstractions;

	interface IProcessFileStorage
	{
		IFile CreateTempFile(Guid processId, UserConnection userConnection);

		IFile GetTempFile(Guid processId, Guid fileId, UserConnection userConnection);

		void RemoveTempFiles(Guid processId, DBExecutor dbExecutor);

		void RemoveTempFiles(IEnumerable<Guid> processIds);
	}
}
