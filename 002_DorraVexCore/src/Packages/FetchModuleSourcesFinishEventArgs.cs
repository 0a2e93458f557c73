/*
 * Finish event data for fetching a module's sources. It is built either as a failure that carries
 * the exception or as a success that carries the source file paths.
 */
using System;
using System.Collections.Generic;

namespace DorraVex.Core.Packages
{
	public class FetchModuleSourcesFinishEventArgs : BaseFinishEventArgs
	{
		internal FetchModuleSourcesFinishEventArgs(ModuleDescriptor moduleDescriptor, Exception exception)
			: base(false)
		{
			// The failure form requires an exception. In that form SourceFilePathes stays null.
			if (exception == null) {
				throw new ArgumentNullException(nameof(exception));
			}
			ModuleDescriptor = moduleDescriptor;
			Exception = exception;
		}

		internal FetchModuleSourcesFinishEventArgs(ModuleDescriptor moduleDescriptor, IEnumerable<string> sourceFilePathes)
			: base(true)
		{
			// The success form rejects a null path sequence. In that form Exception stays null.
			if (sourceFilePathes == null) {
				throw new ArgumentNullException("sourcesPath");
			}
			ModuleDescriptor = moduleDescriptor;
			// The sequence reference is stored as given and is not enumerated here.
			SourceFilePathes = sourceFilePathes;
		}

		public ModuleDescriptor ModuleDescriptor { get; private set; }

		public IEnumerable<string> SourceFilePathes { get; private set; }

		public Exception Exception { get; private set; }
	}
}
