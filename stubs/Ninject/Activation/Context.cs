// Stub of Ninject (not served by the package source here): a small working replacement of the members DorraVex.Core calls.
namespace Ninject.Activation
{
	using System;
	using System.Collections.Generic;
	using System.Linq;
	using Ninject.Parameters;

	/// <summary>
	/// The context of one activation.
	/// </summary>
	public class Context : IContext
	{

		#region Constructors: Public

		public Context(IKernel kernel, Type service, IEnumerable<IParameter> parameters, IContext parent) {
			Kernel = kernel;
			Service = service;
			Parameters = (parameters ?? Enumerable.Empty<IParameter>()).ToList();
			Parent = parent;
		}

		#endregion

		#region Properties: Public

		/// <inheritdoc />
		public IKernel Kernel { get; }

		/// <inheritdoc />
		public Type Service { get; }

		/// <inheritdoc />
		public IReadOnlyList<IParameter> Parameters { get; }

		/// <inheritdoc />
		public IContext Parent { get; }

		#endregion

	}
}
