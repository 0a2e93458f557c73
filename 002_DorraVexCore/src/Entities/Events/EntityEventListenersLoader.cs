/*
 * Keeps a map from schema name to listener types, filled from assemblies or explicit
 * registrations, and turns it into listener instances on request. Types are grouped by each of
 * their attributes and bound in ClassFactory under their assembly-qualified name, with one
 * instance created when first bound. GetListeners asks ClassFactory for each schema-specific type
 * and then each global one, substituting the no-op listener when creation fails. Instance hands
 * out one shared loader while listeners are enabled and a fresh empty loader otherwise.
 */
using Common.Logging;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using DorraVex.Common;
using DorraVex.Core.Entities.Events.Interfaces;
using DorraVex.Core.Factories;

namespace DorraVex.Core.Entities.Events
{
	/// <summary>
	/// Provides base methods for managing entity event listeners.
	/// </summary>
	/// <seealso cref="IEntityEventListenersLoader"/>
	/// <seealso cref="BaseEntityEventListener"/>
	/// <seealso cref="EntityEventListenerAttribute"/>
	internal class EntityEventListenersLoader : IEntityEventListenersLoader
	{
		#region Fields:Private
		private Dictionary<string, IEnumerable<Type>> _schemaListenerTypes;

		/// <summary>
		/// Global listeners are stored under this key, so GetListeners appends them to every
		/// schema's list.
		/// </summary>
		private readonly string _globalListenersSchemaName = "BaseEntity";

		private ILog _logger;
		private static readonly Lazy<IEntityEventListenersLoader> _lazyEventListenerLoader =
			new Lazy<IEntityEventListenersLoader>(() => new EntityEventListenersLoader());
		#endregion

		#region Constructors: Private

		/// <summary>
		/// Initializes a new instance of the <see cref="EntityEventListenersLoader"/> class.
		/// </summary>
		private EntityEventListenersLoader() {
		}
		#endregion

		#region Properties: Private
		private Dictionary<string, IEnumerable<Type>> SchemaListenerTypes =>
			_schemaListenerTypes ?? (_schemaListenerTypes = new Dictionary<string, IEnumerable<Type>>());

		private ILog Logger => _logger ?? (_logger = LogManager.GetLogger(typeof(EntityEventListenersLoader)));
		#endregion

		#region Properties: Public
		/// <summary>
		/// Gets an instance of the loader type <see cref="IEntityEventListenersLoader"/>.
		/// </summary>
		public static IEntityEventListenersLoader Instance
		{
			get
			{
				// The setting is read on every access, so each call while disabled builds a new
				// empty loader.
				if (!IsEntityEventListenerEnabled()) {
					IEntityEventListenersLoader emptyLoader = new EmptyEntityEventListenersLoader();
					return emptyLoader;
				}
				return _lazyEventListenerLoader.Value;
			}
		}
		#endregion
		
		#region Methods: Private
		private static bool IsEntityEventListenerEnabled() {
			return GlobalAppSettings.UseEntityEventListeners;
		}

		private IEnumerable<Type> GetAssemblyTypes(Assembly assembly) {
			try {
				return assembly?.GetTypes();
			}
			catch (ReflectionTypeLoadException e) {
				// When some types fail to load, the loaded ones are still scanned; entries left
				// null for the failed types are dropped.
				return e.Types.Where(t => t != default);
			}
		}

		private void AddSchemasListenerTypes(IEnumerable<Type> types) {
			IEnumerable<Type> listenerTypes = types
				.Where(type => type.IsSubclassOf(typeof(BaseEntityEventListener))
					&&  HasListenerAttribute(type));
			foreach (var type in listenerTypes) {
				var listenerAttributes = GetListenerAttributes(type);
				foreach (var attribute in listenerAttributes) {
					if (attribute == null) {
						continue;
					}
					// Attributes neither global nor named are ignored. A type marked with
					// SchemaName "Contact" and also with IsGlobal true is listed under both
					// "Contact" and the global key.
					if (attribute.IsGlobal || !attribute.SchemaName.IsEmpty()) {
						string schemaName = attribute.IsGlobal ? _globalListenersSchemaName
							: attribute.SchemaName;
						// The stored list is copied and replaced, not changed in place; a type
						// already listed under the key, compared by assembly-qualified name, is
						// skipped.
						var typeList = SchemaListenerTypes.ContainsKey(schemaName)
							? SchemaListenerTypes[schemaName].ToList()
							: new List<Type>();
						if (!typeList.Any(t => t.AssemblyQualifiedName == type.AssemblyQualifiedName)) {
							typeList.Add(type);
							SchemaListenerTypes[schemaName] = typeList;
							// The binding is made once per type; the instance created here is
							// discarded, so a creation failure only appears in the log.
							if (!ClassFactory.HasBinding(typeof(BaseEntityEventListener), type.AssemblyQualifiedName)) {
								ClassFactory.Bind(typeof(BaseEntityEventListener), type, type.AssemblyQualifiedName);
								CreateListenerInstance(type);
							}
						}
					}
				}
			}
		}

		private EntityEventListenerAttribute[] GetListenerAttributes(Type type) {
			return type.GetCustomAttributes(typeof(EntityEventListenerAttribute), true)
				as EntityEventListenerAttribute[];
		}
		
		private bool HasListenerAttribute(Type type) {
			var attribute = type.GetCustomAttributes(typeof(EntityEventListenerAttribute), true)
				as EntityEventListenerAttribute[];
			return attribute != null;
		}

		private BaseEntityEventListener CreateListenerInstance(Type classType) {
			// Starts from the shared no-op listener, which is returned if ClassFactory throws, so
			// the result is never null.
			var eventListener = (BaseEntityEventListener)NullableEntityEventListener.Instance;
			try
			{
				eventListener = ClassFactory.Get<BaseEntityEventListener>(classType.AssemblyQualifiedName);
			}
			catch (Exception e)
			{
				Logger.Error($"Error while creating entity event instance of type {classType.Name}", e);
			}
			return eventListener;
		}

		#endregion

		#region Methods: Public

		/// <summary>
		/// Includes entity event listeners with schema attributes from assembly to load.
		/// </summary>
		/// <param name="assembly">Assembly instance.</param>
		/// <exception cref="ArgumentNullException">parameter <paramref name="assembly"/> is <see langword="null"/>.</exception>
		public void IncludeListeners(Assembly assembly) {
			// While disabled, assemblies are not scanned; the registrations overload has no such
			// check.
			if (!IsEntityEventListenerEnabled()) {
				return;
			}
			ValidateUtilities.CheckArgumentNull(assembly, nameof(assembly));
			IEnumerable<Type> types = GetAssemblyTypes(assembly);
			AddSchemasListenerTypes(types);
		}

		/// <summary>
		/// Includes specific schema's entity listener type to the load.
		/// </summary>
		/// <param name="registrations">Instance of the collection implementing the interface
		///  <see cref="IEntityEventListenerRegistration"/>.</param>
		/// <exception cref="ArgumentNullException">parameter <paramref name="registrations"/> is <see langword="null"/>.</exception>
		public void IncludeListeners(IEnumerable<IEntityEventListenerRegistration> registrations) {
			ValidateUtilities.CheckArgumentNull(registrations, nameof(registrations));
			IEnumerable<Type> types = registrations.Select(registration => registration.ListenerType);
			AddSchemasListenerTypes(types);
		}

		/// <summary>
		/// Returns all loaded listeners for <see cref="EntityEvent"/>.
		/// </summary>
		/// <returns>Collection of the <see cref="BaseEntityEventListener"/> implementors, executing listeners.</returns>
		public IEnumerable<BaseEntityEventListener> GetListeners(string schemaName) {
			var entityEventListeners = new List<BaseEntityEventListener>();
			if (schemaName.IsNullOrEmpty()) {
				return entityEventListeners;
			}
			// Schema-specific types come first, then global ones; a type listed under both is
			// created twice.
			var listenersType = SchemaListenerTypes.GetValueOrDefault(schemaName, new List<Type>()).ToList();
			IEnumerable<Type> globalListenersType =
				SchemaListenerTypes.GetValueOrDefault(_globalListenersSchemaName, new List<Type>());
			listenersType.AddRange(globalListenersType);
			foreach (Type type in listenersType) {
				entityEventListeners.Add(CreateListenerInstance(type));
			}
			return entityEventListeners;
		}

		/// <summary>
		/// Only the map is cleared; ClassFactory bindings remain, so types included again are
		/// listed but not rebound or created at include time.
		/// </summary>
		public void Reset() {
			SchemaListenerTypes.Clear();
		}
		
		
		#endregion
	}

}
