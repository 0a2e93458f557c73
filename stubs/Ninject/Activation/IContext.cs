// Stub of Ninject (not served by the package source here): a small working replacement of the members DorraVex.Core calls.
namespace Ninject.Activation
{
	using System;
	using System.Collections.Generic;
	using Ninject.Parameters;

	/// <summary>
	/// The context of one activation.
	/// </summary>
	public interface IContext
	{

		#region Properties: Public

		/// <summary>
		/// The kernel that activates.
		/// </summary>
		IKernel Kernel { get; }

		/// <summary>
		/// The requested service.
		/// </summary>
		Type Service { get; }

		/// <summary>
		/// The parameters of the activation.
		/// </summary>
		IReadOnlyList<IParameter> Parameters { get; }

		/// <summary>
		/// The context of the activation that needs this one, or null.
		/// </summary>
		IContext Parent { get; }

		#endregion

	}
}
