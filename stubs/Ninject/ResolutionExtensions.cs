// Stub of Ninject (not served by the package source here): a small working replacement of the members DorraVex.Core calls.
namespace Ninject
{
	using System;
	using System.Collections.Generic;
	using System.Linq;
	using Ninject.Parameters;

	/// <summary>
	/// Resolution methods of the kernel.
	/// </summary>
	public static class ResolutionExtensions
	{

		#region Methods: Public

		/// <summary>
		/// Gets an instance of the service; throws <see cref="ActivationException"/> when none can be made.
		/// </summary>
		public static T Get<T>(this IKernel kernel, params IParameter[] parameters) {
			return (T)Get(kernel, typeof(T), null, parameters);
		}

		/// <summary>
		/// Gets an instance of the service with the binding name given.
		/// </summary>
		public static T Get<T>(this IKernel kernel, string name, params IParameter[] parameters) {
			return (T)Get(kernel, typeof(T), name, parameters);
		}

		/// <summary>
		/// Gets an instance of the service.
		/// </summary>
		public static object Get(this IKernel kernel, Type service, params IParameter[] parameters) {
			return Get(kernel, service, null, parameters);
		}

		/// <summary>
		/// Gets an instance of the service, or the default value when none can be made.
		/// </summary>
		public static T TryGet<T>(this IKernel kernel, params IParameter[] parameters) {
			return TryGet<T>(kernel, null, parameters);
		}

		/// <summary>
		/// Gets an instance of the service with the binding name given, or the default value when none can be made.
		/// </summary>
		public static T TryGet<T>(this IKernel kernel, string name, params IParameter[] parameters) {
			object instance = TryGet(kernel, typeof(T), name, parameters);
			return instance == null ? default(T) : (T)instance;
		}

		/// <summary>
		/// Gets an instance of the service, or null when none can be made.
		/// </summary>
		public static object TryGet(this IKernel kernel, Type service, params IParameter[] parameters) {
			return TryGet(kernel, service, null, parameters);
		}

		/// <summary>
		/// Gets the instances of all bindings of the service.
		/// </summary>
		public static IEnumerable<T> GetAll<T>(this IKernel kernel, params IParameter[] parameters) {
			return kernel.Resolve(typeof(T), null, parameters, false, null).Cast<T>().ToList();
		}

		/// <summary>
		/// Gets the instances of the bindings of the service with the name given.
		/// </summary>
		public static IEnumerable<T> GetAll<T>(this IKernel kernel, string name, params IParameter[] parameters) {
			return kernel.Resolve(typeof(T), name, parameters, false, null).Cast<T>().ToList();
		}

		#endregion

		#region Methods: Private

		private static object Get(IKernel kernel, Type service, string name, IParameter[] parameters) {
			object instance = kernel.Resolve(service, name, parameters, true, null).FirstOrDefault();
			if (instance == null) {
				throw new ActivationException($"No binding of '{service}'" +
					(name == null ? string.Empty : $" named '{name}'") + " can be activated.");
			}
			return instance;
		}

		private static object TryGet(IKernel kernel, Type service, string name, IParameter[] parameters) {
			try {
				return kernel.Resolve(service, name, parameters, true, null).FirstOrDefault();
			} catch (ActivationException) {
				return null;
			}
		}

		#endregion

	}
}
