using System;
using System.Linq;
using System.Reflection;
using DorraVex.Common;
using Ninject;
using Ninject.Activation;
using Ninject.Modules;
using Ninject.Planning.Bindings;
using Ninject.Syntax;
using DorraVex.Core.DI;
using System.Collections.Generic;
using Ninject.Parameters;
using Ninject.Infrastructure;
using Ninject.Planning.Targets;

namespace DorraVex.Core.Factories
{
	/// <summary>
	/// Represents class constructor argument.
	/// </summary>
	public class ConstructorArgument
	{
		public ConstructorArgument(string name, object value) {
			Name = name;
			Value = value;
		}

		public string Name { get; }

		public object Value { get; }
	}

	/// <summary>
	/// Provides methods for working with DI container.
	/// </summary>
	public static class ClassFactory
	{

		#region Fields :Private

		/// <summary>
		/// ClassFactory lock object.
		/// </summary>
		private static readonly object _lockObject = new object();

		/// <summary>
		/// List of assemblies containing DI mappings.
		/// </summary>
		private static Assembly[] _assemblies;

		/// <summary>
		/// DI container
		/// </summary>
		private static IKernel _kernel;
		#endregion

		#region Properties : Private

		/// <summary>
		/// Kernel that wraps DI container.
		/// </summary>
		private static IKernel Kernel => _kernel ?? CreateKernel();


		#endregion


		#region Methods :Puplic

		/// <summary>
		/// Resolves object implementing interface T.
		/// </summary>
		/// <typeparam name="T">Type of the object oto resolve.</typeparam>
		/// <param name="constructorArguments">Object consctructor arguments.</param>
		/// <returns>Object implementing interface T.</returns>
		public static T Get<T>(params ConstructorArgument[] constructorArguments) where T : class {
			IParameter[] parameters = GetConstructorParameters(constructorArguments);
			// Constructor arguments are matched by parameter name, not position.
			return GetInstance<T>(() => Kernel.Get<T>(parameters));
		}

		/// <summary>
		/// Resolves object implementing interface T.
		/// </summary>
		/// <param name="type">Resolving type.</param>
		/// <returns>Object implementing provided type.</returns>
		public static object Get(Type type) {
			return GetInstance<object>(() => Kernel.Get(type));
		}

		/// <summary>
		/// Resolves object implementing interface T with the mapping name specified.
		/// </summary>
		/// <typeparam name="T">Type of the object oto resolve.</typeparam>
		/// <param name="name">Mapping name.</param>
		/// <param name="constructorArguments">Object consctructor arguments.</param>
		/// <returns>Object implementing interface T.</returns>
		public static T Get<T>(string name, params ConstructorArgument[] constructorArguments) where T : class {
			IParameter[] parameters = GetConstructorParameters(constructorArguments);
			return GetInstance<T>(() => Kernel.Get<T>(name, parameters));
		}

		/// <summary>
		/// Resolves object implementing interface T with the mapping name specified.
		/// </summary>
		/// <typeparam name="T">Type of the object oto resolve.</typeparam>
		/// <param name="name">Mapping name.</param>
		/// <param name="instance">Object implementing interface T.</param>
		/// <param name="constructorArguments">Object consctructor arguments.</param>
		/// <returns>True if object implementing interface T successfuly resolved.</returns>
		public static bool TryGet<T>(string name, out T instance, params ConstructorArgument[] constructorArguments)
				where T : class {
			IParameter[] parameters = GetConstructorParameters(constructorArguments);
			// TryGet returns null instead of throwing when there is no binding, so the result
			// tells whether it resolved.
			instance = GetInstance<T>(() => Kernel.TryGet<T>(name, parameters));
			return instance != null;
		}

		/// <summary>
		/// Checks for existing bind and create an instance of the requested class.
		/// </summary>
		/// <typeparam name="T">Interface type.</typeparam>
		/// <param name="fullClassName">Full type name.</param>
		/// <param name="constructorArguments">The constructor arguments.</param>
		/// <returns>Object implementing interface T with.</returns>
		public static T ForceGet<T>(string fullClassName, params ConstructorArgument[] constructorArguments) where T : class {
			// The name is used both as a binding name and as the type name to load, so it must be
			// an assembly-qualified name for a type outside this assembly or mscorlib.
			T instance;
			if (!TryGet(fullClassName, out instance, constructorArguments)) {
				// Without a binding the class is created directly, its arguments passed in order,
				// and then bound under its assembly-qualified name so the next call resolves it
				// through the container.
				instance = GetInstance<T>(fullClassName, constructorArguments);
				// The binding name comes from AssemblyQualifiedName; it only matches fullClassName
				// when fullClassName was that exact string.
				Bind<T>(instance.GetType());
			}
			return instance;
		}

		/// <summary>
		/// Resolves collection of objects implementing interface T.
		/// </summary>
		/// <typeparam name="T">Resolving service type.</typeparam>
		/// <param name="constructorArguments">Object consctructor arguments.</param>
		/// <returns>Collection of resolved objects.</returns>
		public static IEnumerable<T> GetAll<T>(params ConstructorArgument[] constructorArguments) where T : class {
			IParameter[] parameters = GetConstructorParameters(constructorArguments);
			return GetInstance(() => Kernel.GetAll<T>(parameters));
		}

		/// <summary>
		/// Resolves collection of objects implementing interface T with the mapping name specified.
		/// </summary>
		/// <typeparam name="T">Resolving service type.</typeparam>
		/// <param name="name">Mapping name.</param>
		/// <param name="constructorArguments">Object consctructor arguments.</param>
		/// <returns>Collection of resolved objects.</returns>
		public static IEnumerable<T> GetAll<T>(string name, params ConstructorArgument[] constructorArguments) where T : class {
			IParameter[] parameters = GetConstructorParameters(constructorArguments);
			return GetInstance(() => Kernel.GetAll<T>(name, parameters));
		}

		/// <summary>
		/// Registers TImpl to service type T with specified mapping name.
		/// </summary>
		/// <typeparam name="T">Service type that the implementation is registered under.</typeparam>
		/// <typeparam name="TImpl">Implementation type that will be returned when a T is requested.</typeparam>
		/// <param name="name">Mapping name.</param>
		public static void Bind<T, TImpl>(string name) where T : class where TImpl : T {
			// Bind adds a binding next to the existing ones; a second unnamed binding for T makes
			// a plain Get<T> ambiguous.
			lock (_lockObject) {
				IBindingWhenInNamedWithOrOnSyntax<TImpl> kernelBinding = Kernel.Bind<T>().To<TImpl>();
				// A null, empty or blank name leaves the binding unnamed.
				if (!string.IsNullOrWhiteSpace(name)) {
					kernelBinding.Named(name);
				}
			}
		}

		/// <summary>
		/// Registers TImpl to service type T with TImpl metadata name mapping.
		/// </summary>
		/// <typeparam name="T">Service type that the implementation is registered under.</typeparam>
		/// <typeparam name="TImpl">Implementation type that will be returned when a T is requested.</typeparam>
		public static void Bind<T, TImpl>() where T : class where TImpl : T {
			Bind<T, TImpl>(null);
		}

		/// <summary>
		/// Registers implementation to service type with specified mapping name.
		/// </summary>
		/// <param name="service">Service type that the implementation is registered under.</param>
		/// <param name="implementation">Implementation type that will be returned when a T is requested.</param>
		/// <param name="name">Mapping name.</param>
		public static void Bind(Type service, Type implementation, string name) {
			lock (_lockObject) {
				IBindingWhenInNamedWithOrOnSyntax<object> kernelBinding = Kernel.Bind(service).To(implementation);
				if (!string.IsNullOrWhiteSpace(name)) {
					kernelBinding.Named(name);
				}
			}
		}

		/// <summary>
		/// Registers implementation to service type with implementation type metadata name mapping.
		/// </summary>
		/// <param name="service">Service type that the implementation is registered under.</param>
		/// <param name="implementation">Implementation type that will be returned when a T is requested.</param>
		public static void Bind(Type service, Type implementation) {
			Bind(service, implementation, null);
		}

		/// <summary>
		/// Registers <paramref name="classType"/> in DI container.
		/// </summary>
		/// <param name="classType">Binding type.</param>
		public static void Bind<T>(Type classType) where T : class {
			// A null classType is ignored without error.
			lock (_lockObject) {
				if (classType != null) {
					string name = classType.AssemblyQualifiedName;
					Kernel.Bind<T>().To(classType).Named(name);
				}
			}
		}

		/// <summary>
		/// Registers factory method that providers instance of <typeparamref name="T"/>
		/// </summary>
		public static void Bind<T>(Func<T> resolveMethod) where T : class {
			ValidateUtilities.CheckArgumentNull(resolveMethod, nameof(resolveMethod));
			lock (_lockObject) {
				// The delegate runs on every resolve, so its caching decides whether instances are
				// shared.
				Kernel.Bind<T>().ToMethod(context => resolveMethod());
			}
		}

		/// <summary>
		/// Rebinds the factory method that providers instance of <typeparamref name="T"/>
		/// </summary>
		public static void RebindWithFactoryMethod<T>(Func<T> resolveMethod) where T : class {
			ValidateUtilities.CheckArgumentNull(resolveMethod, nameof(resolveMethod));
			lock (_lockObject) {
				// Rebind removes all bindings of T, named ones included, before adding this one.
				Kernel.Rebind<T>().ToMethod(context => resolveMethod());
			}
		}

		/// <summary>
		/// Registers factory method that providers instance of <typeparamref name="T"/>
		/// </summary>
		public static void Bind<T>(Func<T> resolveMethod, string name) where T : class {
			ValidateUtilities.CheckArgumentNull(resolveMethod, nameof(resolveMethod));
			lock (_lockObject) {
				IBindingWhenInNamedWithOrOnSyntax<T> bindingSyntax = Kernel.Bind<T>().ToMethod(context => resolveMethod());
				if (!string.IsNullOrWhiteSpace(name)) {
					bindingSyntax.Named(name);
				}
			}
		}

		/// <summary>
		/// Rebinds the factory method that provides instance of <typeparamref name="T"/> with the mapping name specified.
		/// </summary>
		public static void RebindWithFactoryMethod<T>(Func<T> resolveMethod, string name) where T : class {
			ValidateUtilities.CheckArgumentNull(resolveMethod, nameof(resolveMethod));
			lock (_lockObject) {
				// The binding is added unnamed at first and then named, and ReplaceExistingImpl
				// swaps it for its copy.
				var binding = Kernel.Bind<T>().ToMethod(context => resolveMethod());
				ReplaceExistingImpl<T>(binding.Named(name));
			}
		}

		/// <summary>
		/// Rebind interface of type T into instance of type TImpl.
		/// Original implementation will not be resolved anymore. 
		/// To enable original implementation use <see cref="ClassFactory.Bind{T, TImpl}()"/> method.
		/// </summary>
		/// <typeparam name="T">Interface type.</typeparam>
		/// <typeparam name="TImpl">Implementation type.</typeparam>
		public static void ReBind<T, TImpl>() where T : class where TImpl : T {
			lock (_lockObject) {
				Kernel.Rebind<T>().To<TImpl>();
			}
		}

		/// <summary>
		/// Rebind interface of type T into instance of TImpl.
		/// Original implementation will not be resolved anymore. 
		/// To enable original implementation use <see cref="ClassFactory.Bind{T, TImpl}()"/> method.
		/// </summary>
		/// <typeparam name="T">Interface type.</typeparam>
		/// <typeparam name="TImpl">Implementation type.</typeparam>
		public static void ReBind<T, TImpl>(string name) where T : class where TImpl : T {
			lock (_lockObject) {
				// Only bindings with the same name are replaced; T's other named and unnamed
				// bindings stay.
				var binding = Kernel.Bind<T>().To<TImpl>().Named(name);
				ReplaceExistingImpl<T>(binding);
			}
		}

		/// <summary>
		/// Returns a value indicating whether there is kernel binding for specified type.
		/// </summary>
		/// <typeparam name="T">Resolving type.</typeparam>
		/// <returns>True if there is binding for specified type.</returns>
		public static bool HasBinding<T>() where T : class {
			return HasBinding(typeof(T));
		}
		/// <summary>
		/// Returns a boolean value indicating whether there is a binding in the container
		/// for the specified type or name.
		/// </summary>
		/// <param name="type">Registered type.</param>
		/// <param name="name">Mapping name.</param>
		/// <returns>True if there is a binding, otherwise – false.</returns>
		public static bool HasBinding(Type type, string name) {
			// Without a name, any binding counts, named or not.
			IEnumerable<IBinding> bindings = Kernel.GetBindings(type);
			if (StringUtilities.IsNotNullOrEmpty(name)) {
				return bindings.Any(b => string.Equals(b.Metadata.Name, name,
				StringComparison.Ordinal));
			}
			return bindings.Any();
		}

		/// <summary>
		/// Returns a boolean value indicating whether there is a binding in the container
		/// for the specified type.
		/// </summary>
		/// <param name="type">Registered type.</param>
		/// <returns>True if there is a binding, otherwise – false.</returns>
		public static bool HasBinding(Type type) {
			return HasBinding(type, null);
		}

		#endregion

		#region Methods : Internal

		/// <summary>
		/// Initialize class factory DI container.
		/// </summary>
		/// <param name="assemblies">List of assemblies with DI mappings.</param>
		internal static void Initialize(params Assembly[] assemblies) {
			// Clearing the kernel makes the next access rebuild it with InitializeModule over
			// these assemblies; binds made before this are lost.
			lock (_lockObject) {
				_kernel = null;
				_assemblies = assemblies;
			}
		}

		/// <summary>
		/// Gets an object of type <paramref name="type"/> and its dependencies from DI container.
		/// </summary>
		/// <param name="type">Required type.</param>
		/// <param name="userConnection">UserConnection.</param>
		/// <returns>Provided type object.</returns>
		internal static object Get(Type type, UserConnection userConnection) {
			TypeMatchingConstructorArgument constructorArgument = GetUserConnectionArgument(userConnection);
			// Any constructor parameter of type UserConnection gets this connection, whatever its
			// name.
			return GetInstance<object>(() => Kernel.Get(type, constructorArgument));
		}

		/// <summary>
		/// Gets collection implementing type <typeparamref name="T"/> and its dependencies from DI container.
		/// </summary>
		/// <typeparam name="T">Required type.</typeparam>
		/// <param name="userConnection">UserConnection.</param>
		/// <returns>Collection implementing provided type.</returns>
		internal static IEnumerable<T> GetAll<T>(UserConnection userConnection) {
			TypeMatchingConstructorArgument constructorArgument = GetUserConnectionArgument(userConnection);
			return GetInstance(() => Kernel.GetAll<T>(constructorArgument));
		}

		/// <summary>
		/// Resolves object implementing interface T. If there is no binding in DI container use CoreApiContainer for resolving.
		/// </summary>
		/// <typeparam name="T">Type of the object oto resolve.</typeparam>
		/// <returns>Object implementing interface T.</returns>
		internal static T Resolve<T>() where T : class {
			// Falls back to CoreApiContainer only when there is no binding at all; a binding that
			// can't be resolved returns null from TryGet.
			if (!HasBinding<T>()) {
				return CoreApiContainer.Resolve<T>();
			}
			return GetInstance<T>(() => Kernel.TryGet<T>());
		}

		/// <summary>
		/// Resolves object implementing type T. If there is no binding in DI container use CoreApiContainer for resolving.
		/// </summary>
		/// <param name="type">Resolving type.</param>
		/// <returns>Object implementing provided type.</returns>
		internal static object Resolve(Type type) {
			if (!HasBinding(type)) {
				return CoreApiContainer.Resolve(type);
			}
			return GetInstance(() => Kernel.TryGet(type));
		}

		#endregion

		#region Methods: private

		/// <summary>
		/// Creates the kernel and binds the classes marked with <see cref="DefaultBindingAttribute"/> of this assembly
		/// and of the application's DorraVex assemblies marked for dependency injection bindings.
		/// </summary>
		private static IKernel CreateKernel() {
			lock (_lockObject) {
				if (_kernel == null) {
					_kernel = new DorraVexKernel(new InitializeModule());
					DefaultBinder.BindDefaultImplementationsToServices(typeof(ClassFactory).Assembly);
					DefaultBinder.BindDefaultImplementationsToServices(GetApplicationAssemblies().GetDIBoundOnly());
				}
				return _kernel;
			}
		}

		/// <summary>
		/// Loads the DorraVex assemblies of the application's folder.
		/// </summary>
		private static IEnumerable<Assembly> GetApplicationAssemblies() {
			return System.IO.Directory.GetFiles(AppContext.BaseDirectory, "DorraVex.*.dll")
				.Select(file => Assembly.Load(AssemblyName.GetAssemblyName(file)));
		}

		/// <summary>
		/// The binding built through Bind has already been added by Kernel.Bind, so after the
		/// same-named bindings, itself included, are removed, a fresh Binding is made from its
		/// configuration and added.
		/// </summary>
		private static void ReplaceExistingImpl<T>(IBindingSyntax bindingInSyntax) {
			var kernel = bindingInSyntax.Kernel;
			ValidateUtilities.CheckArgumentNull(kernel, nameof(kernel));
			// Name match is ordinal; an unnamed binding has a null name, so only other unnamed
			// bindings match it.
			var existingBindings = kernel.GetBindings(typeof(T)).Where(b =>
						string.Equals(b.Metadata.Name, bindingInSyntax.BindingConfiguration.Metadata.Name,
					StringComparison.Ordinal));
			foreach (var bind in existingBindings) {
				kernel.RemoveBinding(bind);
			}
			var newBinding = new Binding(typeof(T), bindingInSyntax.BindingConfiguration);
			kernel.AddBinding(newBinding);
		}

		/// <summary>
		/// TypeMatchingConstructorArgument containing user connection.
		/// </summary>
		private static TypeMatchingConstructorArgument GetUserConnectionArgument(UserConnection userConnection) {
			// The final true makes the argument carry to nested resolutions, so dependencies
			// deeper in the graph get the same connection.
			return new TypeMatchingConstructorArgument(typeof(UserConnection), (context, target) => userConnection, true);
		}

		/// <summary>
		/// Creation DI constructor arguments from <see cref="ConstructorArgument"/>.
		/// </summary>
		/// <param name="constructorArguments">Constructor arguments.</param>
		/// <returns>DI constructor arguments.</returns>
		private static IParameter[] GetConstructorParameters(IEnumerable<ConstructorArgument> constructorArguments) {
			IParameter[] parameters = constructorArguments
				.Select(constructorArg => new Ninject.Parameters.ConstructorArgument(constructorArg.Name, constructorArg.Value))
				.ToArray();
			return parameters;
		}

		/// <summary>
		/// Creation DI constructor arguments from <see cref="ConstructorArgument"/> for activator.
		/// </summary>
		/// <param name="constructorArguments">Constructor arguments.</param>
		/// <returns>DI constructor arguments.</returns>
		private static object[] GetConstructorParametersForActivator(IEnumerable<ConstructorArgument> constructorArguments) {
			return constructorArguments.Select(constructorArg => constructorArg.Value).ToArray();
		}

		/// <summary>
		/// Returns instance using resolve method
		/// </summary>
		private static T GetInstance<T>(Func<T> action) {
			// Every resolve takes the global lock, so resolves are serialized, and a factory
			// method that itself calls ClassFactory on another thread would deadlock.
			lock (_lockObject) {
				try {
					return action();
				} catch (ActivationException e) {
					throw new InstanceActivationException(typeof(T), e);
				}
			}
		}

		/// <summary>
		/// Returns instance of class by assembly qualified name
		/// </summary>
		/// <param name="fullClassName">Instance assembly qualified name</param>
		/// <param name="constructorArguments">Class constructor arguments</param>
		private static T GetInstance<T>(string fullClassName, ConstructorArgument[] constructorArguments) where T : class {
			lock (_lockObject) {
				try {
					var parameters = GetConstructorParametersForActivator(constructorArguments);
					// A type name that can't be loaded gives null to CreateInstance, and that
					// error is wrapped like any other; a created object not of type T comes back
					// as null.
					return Activator.CreateInstance(Type.GetType(fullClassName), parameters) as T;
				} catch (Exception e) {
					throw new InstanceActivationException(typeof(T), e);
				}
			}
		}


		/// <summary>
		/// Initialize classes that have override attribute.
		/// </summary>
		private static IList<KeyValuePair<Type, Type>> GetBindingTypes() {
			List<KeyValuePair<Type, Type>> bindingTypes = new List<KeyValuePair<Type, Type>>();
			if (_assemblies == null) {
				return bindingTypes;
			}
			var overrideAttribType = typeof(OverrideAttribute);
			var objectType = typeof(object);
			IEnumerable<Type> types = new AssemblyTypeLoader().GetTypes(_assemblies);
			foreach (var type in types) {
				// Only a type with OverrideAttribute declared on itself, not inherited, and with a
				// base class other than object is mapped from base to override.
				if (type.GetCustomAttributes(overrideAttribType, false).Length > 0 && type.BaseType != objectType) {
					bindingTypes.Add(new KeyValuePair<Type, Type>(type.BaseType, type));
				}
			}
			// The assemblies are cleared after one scan, so a later rebuild of the kernel finds no
			// overrides unless Initialize runs again.
			_assemblies = null;
			return bindingTypes;
		}

		private static IEnumerable<KeyValuePair<Type, Type>> GetCorrespondingBindingTypes(
			IList<KeyValuePair<Type, Type>> bindingTypes) {
			foreach (KeyValuePair<Type, Type> bindingType in bindingTypes) {
				Type type = bindingType.Key;
				// Follows override chains to the end: if B overrides A and C overrides B, A maps
				// to C, and B maps to C too.
				Type bindingImplType = GetLastChildType(type, bindingTypes);
				yield return new KeyValuePair<Type, Type>(type, bindingImplType);
			}
		}

		/// <summary>
		/// A loop in the pairs, where a type is reached again through its own overrides, would
		/// recurse until the stack overflows.
		/// </summary>
		private static Type GetLastChildType(Type type, IList<KeyValuePair<Type, Type>> bindingTypes) {
			foreach (KeyValuePair<Type, Type> bindingType in bindingTypes) {
				if (bindingType.Key == type) {
					return GetLastChildType(bindingType.Value, bindingTypes);
				}
			}
			return type;
		}

		#endregion

		#region Class: InitializeModule

		/// <summary>
		/// A ninject module to initialize classes that have overriding attribute
		/// </summary>
		private class InitializeModule : NinjectModule
		{
			public override void Load() {
				IEnumerable<KeyValuePair<Type, Type>> correspondingTypes = GetCorrespondingBindingTypes(GetBindingTypes());
				foreach (KeyValuePair<Type, Type> correspondingType in correspondingTypes) {
					// Each base class gets exactly one binding, to its deepest override.
					Bind(correspondingType.Key).To(correspondingType.Value);
				}
			}
		}

		#endregion
	}
}
