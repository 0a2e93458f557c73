// Stub of Ninject (not served by the package source here): a small working replacement of the members DorraVex.Core calls.
namespace Ninject.Syntax
{
	using System;
	using Ninject.Activation;
	using Ninject.Planning.Bindings;

	/// <summary>
	/// Builds a binding that is added to the kernel when the building starts.
	/// </summary>
	public class BindingBuilder<T> : IBindingToSyntax<T>, IBindingWhenInNamedWithOrOnSyntax<T>, IBindingWithOrOnSyntax<T>
	{

		#region Constructors: Public

		public BindingBuilder(IKernel kernel, Type service) {
			var binding = new Binding(service);
			kernel.AddBinding(binding);
			Kernel = kernel;
			BindingConfiguration = binding.BindingConfiguration;
		}

		public BindingBuilder(IKernel kernel, IBindingConfiguration bindingConfiguration) {
			Kernel = kernel;
			BindingConfiguration = bindingConfiguration;
		}

		#endregion

		#region Properties: Public

		/// <inheritdoc />
		public IKernel Kernel { get; }

		/// <inheritdoc />
		public IBindingConfiguration BindingConfiguration { get; }

		#endregion

		#region Methods: Public

		/// <inheritdoc />
		public IBindingWhenInNamedWithOrOnSyntax<TImplementation> To<TImplementation>() where TImplementation : T {
			BindingConfiguration.ImplementationType = typeof(TImplementation);
			return new BindingBuilder<TImplementation>(Kernel, BindingConfiguration);
		}

		/// <inheritdoc />
		public IBindingWhenInNamedWithOrOnSyntax<T> To(Type implementation) {
			BindingConfiguration.ImplementationType = implementation;
			return this;
		}

		/// <inheritdoc />
		public IBindingWhenInNamedWithOrOnSyntax<T> ToMethod(Func<IContext, T> method) {
			BindingConfiguration.ProviderCallback = context => method(context);
			return this;
		}

		/// <inheritdoc />
		public IBindingWithOrOnSyntax<T> Named(string name) {
			BindingConfiguration.Metadata.Name = name;
			return this;
		}

		#endregion

	}
}
