namespace DorraVex.Core
{
	using System;
	using System.Linq;
	using System.Reflection;

	/// <summary>
	/// Object implementing search and resolve strategy for assemblies used in application domain. Resolver supports injection resolve strategy.
	/// </summary>
	internal class AssemblyResolver : IAssemblyResolver, IDisposable
	{

		#region Fields: Private

		/// <summary>
		/// Custom resolve strategy that accepts name of assembly and returns instance of assembly or null if assembly not found.
		/// </summary>
		private readonly Func<string, Assembly> _customResolver;

		/// <summary>
		/// Event listener installer responsible for resolve events and bening used <see cref="ResolveAssemblyByName(string)"/> method.
		/// </summary>
		private IAssemblyResolveListenerInstaller _listenerInstaller;

		#endregion

		#region Constructor: Public

		/// <summary>
		/// Initializes a new instance of <see cref="AssemblyResolver"/>
		/// </summary>
		/// <param name="customResolver">Custom resolve strategy that accepts name of assembly and returns instance of assembly
		/// or null if assembly not found. Null to use default strategy.</param>
		public AssemblyResolver(Func<string, Assembly> customResolver) {
			_customResolver = customResolver;
			CurrentDomainAssembliesProvider = AppDomain.CurrentDomain.GetAssemblies;
		}

		#endregion

		#region Properties: Internal

		/// <summary>
		/// This can be replaced to supply the assembly list used by the fallback lookup.
		/// </summary>
		internal Func<Assembly[]> CurrentDomainAssembliesProvider { get; set; }

		internal IAssemblyResolveListenerInstaller ListenerInstaller {
			get {
				// The default installer is created lazily. Because Dispose reads this getter, a
				// resolver that was never installed also gets a default installer, which is then
				// disposed.
				return _listenerInstaller ?? (_listenerInstaller = new CurrentDomainListenerInstaller());
			}
			set {
				_listenerInstaller = value;
			}

		}

		#endregion

		#region Methods: Private

		/// <summary>
		/// Applies <see cref="AssemblyResolver._customResolver"/> to find assembly by name and if not found applies
		/// default resolve strategy by name of <paramref name="name"/> or its part.
		/// </summary>
		/// <param name="name">Assembly full name.</param>
		/// <returns>Instance of founded assembly or null.</returns>
		private Assembly ResolveAssemblyByName(string name) {
			// The custom strategy is tried first. A null result, or no strategy at all, falls
			// through to matching against the loaded assemblies.
			Assembly resolvedAssembly = _customResolver?.Invoke(name);
			if (resolvedAssembly != null) {
				return resolvedAssembly;
			}
			Assembly[] assemblies = CurrentDomainAssembliesProvider();
			var requestedAssembly = new AssemblyName(name);
			// Matching uses only the simple name and ignores version, culture and public key. When
			// several versions are loaded, the highest version wins; when none match, the result
			// is null.
			resolvedAssembly = assemblies.Where(assembly => assembly.GetName().Name == requestedAssembly.Name)
				.OrderByDescending(assembly => assembly.GetName().Version)
				.FirstOrDefault();
			return resolvedAssembly;
		}

		#endregion
		#region IDisposable Members

		public void Dispose() {
			ListenerInstaller?.Dispose();
		}

		#endregion
		#region IAssemblyResolver Members

		public void Install() {
			ListenerInstaller.Install(ResolveAssemblyByName);
		}

		#endregion

		#region Nested classes: CurrentDomainListenerInstaller

		/// <summary>
		/// Listener installer for <see cref="AppDomain.CurrentDomain"/> events.
		/// </summary>
		private class CurrentDomainListenerInstaller : IAssemblyResolveListenerInstaller
		{

			private ResolveEventHandler _resolveEventHandler;

			public void Dispose() {
				// The handler is unsubscribed from the domain-wide event. Removing a null handler
				// does nothing.
				AppDomain.CurrentDomain.AssemblyResolve -= _resolveEventHandler;
				_resolveEventHandler = null;
			}
			#region IAssemblyResolveListenerInstaller Members

			public void Install(Func<string, Assembly> resolveFunc) {
				// The previous handler is removed before the new one is added, so calling Install
				// repeatedly leaves exactly one subscription.
				AppDomain.CurrentDomain.AssemblyResolve -= _resolveEventHandler;
				_resolveEventHandler = (sender, args) => resolveFunc(args.Name);
				AppDomain.CurrentDomain.AssemblyResolve += _resolveEventHandler;
			}

			#endregion

		}

		#endregion

	}

}
