// Stub of Ninject (not served by the package source here): a small working replacement of the members DorraVex.Core calls.
namespace Ninject
{
	using System;
	using System.Collections.Generic;
	using System.Linq;
	using System.Reflection;
	using Ninject.Activation;
	using Ninject.Modules;
	using Ninject.Parameters;
	using Ninject.Planning.Bindings;
	using Ninject.Planning.Targets;
	using Ninject.Syntax;

	/// <summary>
	/// The kernel: keeps the bindings and creates transient instances through the longest constructor whose
	/// arguments it can supply.
	/// </summary>
	public class StandardKernel : IKernel
	{

		#region Fields: Private

		private readonly object _lockObject = new object();
		private readonly List<IBinding> _bindings = new List<IBinding>();

		#endregion

		#region Constructors: Public

		public StandardKernel(params NinjectModule[] modules) {
			foreach (NinjectModule module in modules ?? new NinjectModule[0]) {
				module.OnLoad(this);
			}
		}

		#endregion

		#region Methods: Protected

		/// <summary>
		/// Provides the instance of a service that has no binding: a concrete class is created itself, else null.
		/// </summary>
		protected virtual object HandleMissingBinding(Type service, IEnumerable<IParameter> parameters,
				IContext parentContext) {
			if (!IsSelfBindable(service)) {
				return null;
			}
			return CreateInstance(service, new Context(this, service, parameters, parentContext));
		}

		/// <summary>
		/// Creates the instance of <paramref name="implementation"/> in the context given.
		/// </summary>
		protected object CreateInstance(Type implementation, IContext context) {
			IEnumerable<ConstructorInfo> constructors = implementation
				.GetConstructors(BindingFlags.Public | BindingFlags.Instance)
				.OrderByDescending(constructor => constructor.GetParameters().Length);
			foreach (ConstructorInfo constructor in constructors) {
				if (TryGetArguments(constructor, context, out object[] arguments)) {
					try {
						return constructor.Invoke(arguments);
					} catch (TargetInvocationException e) {
						throw new ActivationException($"Error activating '{implementation}'.", e.InnerException);
					}
				}
			}
			throw new ActivationException($"No constructor of '{implementation}' can be satisfied.");
		}

		#endregion

		#region Methods: Private

		private static bool IsSelfBindable(Type service) {
			return service.IsClass && !service.IsAbstract && !service.ContainsGenericParameters
				&& service != typeof(string) && !typeof(Delegate).IsAssignableFrom(service);
		}

		private bool TryGetArguments(ConstructorInfo constructor, IContext context, out object[] arguments) {
			ParameterInfo[] parameters = constructor.GetParameters();
			arguments = new object[parameters.Length];
			for (int i = 0; i < parameters.Length; i++) {
				ParameterInfo parameter = parameters[i];
				var target = new ParameterTarget(parameter);
				IParameter argument = context.Parameters.FirstOrDefault(p => p.AppliesToTarget(context, target));
				if (argument != null) {
					arguments[i] = argument.GetValue(context, target);
					continue;
				}
				IEnumerable<IParameter> inherited = context.Parameters.Where(p => p.ShouldInherit);
				object value = null;
				if (!parameter.ParameterType.IsValueType && parameter.ParameterType != typeof(string)) {
					value = Resolve(parameter.ParameterType, null, inherited, true, context).FirstOrDefault();
				}
				if (value != null) {
					arguments[i] = value;
				} else if (parameter.HasDefaultValue) {
					arguments[i] = parameter.DefaultValue;
				} else {
					return false;
				}
			}
			return true;
		}

		/// <summary>
		/// Each call builds a new object, because this stub keeps no scope or cache for a binding,
		/// unlike Ninject, where a binding set to a scope such as InSingletonScope gives back its
		/// cached instance.
		/// </summary>
		private object Activate(IBinding binding, Type service, IEnumerable<IParameter> parameters, IContext parentContext) {
			var context = new Context(this, service, parameters, parentContext);
			IBindingConfiguration configuration = binding.BindingConfiguration;
			if (configuration.ProviderCallback != null) {
				return configuration.ProviderCallback(context);
			}
			Type implementation = configuration.ImplementationType ?? service;
			return CreateInstance(implementation, context);
		}

		#endregion

		#region Methods: Public

		/// <inheritdoc />
		public IBindingToSyntax<T> Bind<T>() {
			return new BindingBuilder<T>(this, typeof(T));
		}

		/// <inheritdoc />
		public IBindingToSyntax<object> Bind(Type service) {
			return new BindingBuilder<object>(this, service);
		}

		/// <inheritdoc />
		public IBindingToSyntax<T> Rebind<T>() {
			lock (_lockObject) {
				_bindings.RemoveAll(binding => binding.Service == typeof(T));
			}
			return Bind<T>();
		}

		/// <inheritdoc />
		public IEnumerable<IBinding> GetBindings(Type service) {
			lock (_lockObject) {
				return _bindings.Where(binding => binding.Service == service).ToList();
			}
		}

		/// <inheritdoc />
		public void AddBinding(IBinding binding) {
			lock (_lockObject) {
				_bindings.Add(binding);
			}
		}

		/// <inheritdoc />
		public void RemoveBinding(IBinding binding) {
			lock (_lockObject) {
				_bindings.Remove(binding);
			}
		}

		/// <inheritdoc />
		public IEnumerable<object> Resolve(Type service, string name, IEnumerable<IParameter> parameters, bool isUnique,
				IContext parentContext) {
			parameters = parameters?.ToList() ?? new List<IParameter>();
			List<IBinding> bindings = GetBindings(service)
				.Where(binding => name == null || string.Equals(binding.Metadata.Name, name, StringComparison.Ordinal))
				.ToList();
			if (bindings.Count == 0) {
				if (!isUnique || name != null) {
					return new object[0];
				}
				object instance = HandleMissingBinding(service, parameters, parentContext);
				return instance == null ? new object[0] : new[] { instance };
			}
			if (isUnique) {
				if (bindings.Count > 1 && name == null) {
					bindings = bindings.Where(binding => binding.Metadata.Name == null).ToList();
					if (bindings.Count != 1) {
						throw new ActivationException($"More than one binding of '{service}' matches.");
					}
				}
				return new[] { Activate(bindings[0], service, parameters, parentContext) };
			}
			return bindings.Select(binding => Activate(binding, service, parameters, parentContext)).ToList();
		}

		#endregion

	}
}
