// Stub of Ninject (not served by the package source here): a small working replacement of the members DorraVex.Core calls.
namespace Ninject.Modules
{
	using System;
	using Ninject.Syntax;

	/// <summary>
	/// A set of bindings that a kernel loads.
	/// </summary>
	public abstract class NinjectModule
	{

		#region Properties: Public

		/// <summary>
		/// The kernel that loads the module.
		/// </summary>
		public IKernel Kernel { get; private set; }

		#endregion

		#region Methods: Public

		/// <summary>
		/// Adds the bindings of the module.
		/// </summary>
		public abstract void Load();

		/// <summary>
		/// Loads the module into the kernel.
		/// </summary>
		public void OnLoad(IKernel kernel) {
			Kernel = kernel;
			Load();
		}

		#endregion

		#region Methods: Protected

		/// <summary>
		/// Starts a binding of the service.
		/// </summary>
		protected IBindingToSyntax<object> Bind(Type service) {
			return Kernel.Bind(service);
		}

		#endregion

	}
}
