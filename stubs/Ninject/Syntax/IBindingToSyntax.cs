// Stub of Ninject (not served by the package source here): a small working replacement of the members DorraVex.Core calls.
namespace Ninject.Syntax
{
	using System;
	using Ninject.Activation;

	/// <summary>
	/// The syntax that says what a binding provides.
	/// </summary>
	public interface IBindingToSyntax<T> : IBindingSyntax
	{

		#region Methods: Public

		/// <summary>
		/// Binds the service to the type <typeparamref name="TImplementation"/>.
		/// </summary>
		IBindingWhenInNamedWithOrOnSyntax<TImplementation> To<TImplementation>() where TImplementation : T;

		/// <summary>
		/// Binds the service to the type <paramref name="implementation"/>.
		/// </summary>
		IBindingWhenInNamedWithOrOnSyntax<T> To(Type implementation);

		/// <summary>
		/// Binds the service to the method that provides its instance.
		/// </summary>
		IBindingWhenInNamedWithOrOnSyntax<T> ToMethod(Func<IContext, T> method);

		#endregion

	}
}
