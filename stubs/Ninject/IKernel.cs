// Stub of Ninject (not served by the package source here): a small working replacement of the members DorraVex.Core calls.
namespace Ninject
{
	using System;
	using System.Collections.Generic;
	using Ninject.Activation;
	using Ninject.Parameters;
	using Ninject.Planning.Bindings;
	using Ninject.Syntax;

	/// <summary>
	/// A container of bindings that resolves service instances.
	/// </summary>
	public interface IKernel
	{

		#region Methods: Public

		/// <summary>
		/// Starts a binding of the service <typeparamref name="T"/>.
		/// </summary>
		IBindingToSyntax<T> Bind<T>();

		/// <summary>
		/// Starts a binding of the service <paramref name="service"/>.
		/// </summary>
		IBindingToSyntax<object> Bind(Type service);

		/// <summary>
		/// Removes all bindings of the service <typeparamref name="T"/> and starts a new one.
		/// </summary>
		IBindingToSyntax<T> Rebind<T>();

		/// <summary>
		/// Returns the bindings of the service.
		/// </summary>
		IEnumerable<IBinding> GetBindings(Type service);

		/// <summary>
		/// Adds the binding.
		/// </summary>
		void AddBinding(IBinding binding);

		/// <summary>
		/// Removes the binding.
		/// </summary>
		void RemoveBinding(IBinding binding);

		/// <summary>
		/// Creates the instances of the service that the bindings with the name given (or all, when the name is null)
		/// provide.
		/// </summary>
		IEnumerable<object> Resolve(Type service, string name, IEnumerable<IParameter> parameters, bool isUnique,
			IContext parentContext);

		#endregion

	}
}
