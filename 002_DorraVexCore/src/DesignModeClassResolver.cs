/*
 * Builds designer descriptors of a class by walking its base classes from the most basic down and
 * merging the DesignMode class, property and event attributes declared at each level. A deeper
 * level overrides a base level by name, and its usage type can hide an inherited item. Descriptors
 * are cached per type, item kind and usage type, so all ResolveClass overloads funnel into one
 * GetOrAdd call and repeated requests return the same instance.
 */
namespace DorraVex.Core
{
	using System;
	using System.Collections.Concurrent;
	using System.Collections.Generic;
	using System.Linq;
	using System.Reflection;
	using DorraVex.Common;
	using DorraVex.Core.Configuration;

	#region Class: DesignModeClassResolver

	/// <summary>
	/// Строит описания классов для дизайнера по атрибутам DesignMode* класса и его базовых классов.
	/// </summary>
	public class DesignModeClassResolver
	{

		#region Fields: Private

		/// <summary>
		/// Cache of built descriptors. Under concurrent first requests, GetOrAdd may run the
		/// factory more than once for one key, but only one result is stored and returned.
		/// </summary>
		private readonly ConcurrentDictionary<Tuple<Type, DesignModeItemKind, DesignModeUsageType>,
			DesignModeClassDescriptor> _descriptors =
				new ConcurrentDictionary<Tuple<Type, DesignModeItemKind, DesignModeUsageType>, DesignModeClassDescriptor>();

		#endregion

		#region Constructors: Public

		/// <summary>
		/// Создает построитель описаний.
		/// </summary>
		public DesignModeClassResolver() {
		}

		/// <summary>
		/// Создает построитель описаний приложения.
		/// </summary>
		/// <param name="appConnection">Приложение.</param>
		public DesignModeClassResolver(AppConnection appConnection) {
			AppConnection = appConnection;
		}

		#endregion

		#region Properties: Public

		/// <summary>
		/// Приложение.
		/// </summary>
		public AppConnection AppConnection { get; }

		#endregion

		#region Methods: Private

		/// <summary>
		/// The class and its base classes, the most basic first, so that a derived class overrides.
		/// </summary>
		private static List<Type> GetTypeChain(Type type) {
			var types = new List<Type>();
			// For C : B : A this yields [A, B, C]; object and interfaces are never included.
			for (Type current = type; current != null && current != typeof(object); current = current.BaseType) {
				types.Insert(0, current);
			}
			return types;
		}

		private static T[] GetAttributes<T>(MemberInfo member) where T : Attribute {
			// Inherit is false, so each level of the chain gives only its own attributes and base
			// attributes are not counted twice.
			return (T[])member.GetCustomAttributes(typeof(T), false);
		}

		private static PropertyInfo FindProperty(Type type, string name) {
			for (Type current = type; current != null; current = current.BaseType) {
				// DeclaredOnly per level makes the nearest declaration win when a derived class
				// hides a property with the same name, instead of a lookup that could match both;
				// returns null when no level declares the name.
				PropertyInfo property = current.GetProperty(name, BindingFlags.Public | BindingFlags.NonPublic |
					BindingFlags.Instance | BindingFlags.DeclaredOnly);
				if (property != null) {
					return property;
				}
			}
			return null;
		}

		private static LocalizableString CreateCaption(string resourceManager, string resourceItemName, string defValue) {
			// Without a resource manager the caption is the literal default text instead of a
			// resource reference.
			return string.IsNullOrEmpty(resourceManager)
				? new LocalizableString(defValue)
				: new LocalizableString(resourceManager, resourceItemName);
		}

		private static void AddEventArguments(Type type, DesignModeEventDescriptor descriptor) {
			EventInfo eventInfo = type.GetEvent(descriptor.Name, BindingFlags.Public | BindingFlags.NonPublic |
				BindingFlags.Instance);
			MethodInfo invokeMethod = eventInfo?.EventHandlerType?.GetMethod("Invoke");
			ParameterInfo[] parameters = invokeMethod?.GetParameters();
			if (parameters == null || parameters.Length == 0) {
				return;
			}
			// The last parameter of the handler's Invoke is taken as the arguments class, e.g. T
			// for EventHandler<T>(object sender, T e); public instance properties of that class,
			// inherited ones included, become the arguments.
			Type argumentsType = parameters[parameters.Length - 1].ParameterType;
			foreach (PropertyInfo property in argumentsType.GetProperties(BindingFlags.Public | BindingFlags.Instance)) {
				if (property.DeclaringType == typeof(EventArgs)) {
					continue;
				}
				descriptor.Arguments.Add(new DesignModeEventArgumentDescriptor {
					Name = property.Name,
					PropertyInfo = property
				});
			}
		}

		private static DesignModeClassDescriptor CreateDescriptor(Type type, DesignModeItemKind itemKind,
				DesignModeUsageType usageType) {
			var descriptor = new DesignModeClassDescriptor(type) {
				UsageType = DesignModeUsageType.All
			};
			var properties = new List<DesignModePropertyDescriptor>();
			var events = new List<DesignModeEventDescriptor>();
			foreach (Type current in GetTypeChain(type)) {
				// Starts from the manager inherited from base levels and is replaced only when
				// this level names its own, so captions use the nearest manager set at or above
				// this level.
				string classResourceManager = descriptor.ResourceManager;
				foreach (DesignModeClassAttribute classAttribute in GetAttributes<DesignModeClassAttribute>(current)) {
					if (!string.IsNullOrEmpty(classAttribute.ResourceManager)) {
						descriptor.ResourceManager = classResourceManager = classAttribute.ResourceManager;
					}
					// The last class attribute processed wins the usage type, while a null prefix
					// keeps the inherited one.
					descriptor.UsageType = classAttribute.UsageType;
					descriptor.DefNamePrefix = classAttribute.DefNamePrefix ?? descriptor.DefNamePrefix;
					descriptor.DefCaptionPrefix = classAttribute.DefCaptionPrefix ?? descriptor.DefCaptionPrefix;
				}
				if ((itemKind & DesignModeItemKind.Property) != 0) {
					IEnumerable<DesignModePropertyAttribute> propertyAttributes = GetAttributes<DesignModePropertyAttribute>(current)
						.Concat(current.GetProperties(BindingFlags.Public | BindingFlags.Instance | BindingFlags.DeclaredOnly)
							.SelectMany(GetAttributes<DesignModePropertyAttribute>));
					foreach (DesignModePropertyAttribute attribute in propertyAttributes) {
						// The same-named item is removed before the usage check, so a derived
						// level that redeclares a name with a usage outside the requested one
						// hides the base item instead of keeping it.
						properties.RemoveAll(item => item.Name == attribute.Name);
						if ((attribute.UsageType & usageType) == 0) {
							continue;
						}
						string resourceManager = attribute.ResourceManager ?? classResourceManager;
						properties.Add(new DesignModePropertyDescriptor {
							Attribute = attribute,
							PropertyInfo = FindProperty(type, attribute.Name),
							Caption = CreateCaption(resourceManager,
								attribute.CaptionResourceItem ?? current.Name + "." + attribute.Name + ".Caption",
								attribute.Name)
						});
					}
				}
				if ((itemKind & DesignModeItemKind.Event) != 0) {
					foreach (DesignModeEventAttribute attribute in GetAttributes<DesignModeEventAttribute>(current)) {
						events.RemoveAll(item => item.Name == attribute.Name);
						if ((attribute.UsageType & usageType) == 0) {
							continue;
						}
						var eventDescriptor = new DesignModeEventDescriptor {
							Attribute = attribute,
							Caption = CreateCaption(classResourceManager, current.Name + "." + attribute.Name + ".Caption",
								attribute.Name)
						};
						AddEventArguments(type, eventDescriptor);
						events.Add(eventDescriptor);
					}
				}
			}
			descriptor.Caption = CreateCaption(descriptor.ResourceManager, type.Name + ".Caption", type.Name);
			// The description falls back to an empty string when no resource manager is set.
			descriptor.Description = CreateCaption(descriptor.ResourceManager, type.Name + ".Description", string.Empty);
			// OrderBy is stable, so items with equal positions keep chain order, base items first.
			foreach (DesignModePropertyDescriptor property in properties.OrderBy(item => item.Position)) {
				descriptor.Properties.Add(property);
			}
			foreach (DesignModeEventDescriptor eventDescriptor in events.OrderBy(item => item.Attribute.Position)) {
				descriptor.Events.Add(eventDescriptor);
			}
			return descriptor;
		}

		#endregion

		#region Methods: Public

		/// <summary>
		/// Возвращает описание класса со всеми свойствами и событиями.
		/// </summary>
		public DesignModeClassDescriptor ResolveClass(Type type) {
			return ResolveClass(type, DesignModeItemKind.All, DesignModeUsageType.All);
		}

		/// <summary>
		/// Возвращает описание класса рабочего пространства со всеми свойствами и событиями.
		/// </summary>
		public DesignModeClassDescriptor ResolveClass(Type type, SysWorkspace workspace) {
			return ResolveClass(type, workspace, DesignModeItemKind.All, DesignModeUsageType.All);
		}

		/// <summary>
		/// Возвращает описание класса рабочего пространства с элементами заданного вида и способа применения.
		/// </summary>
		public DesignModeClassDescriptor ResolveClass(Type type, SysWorkspace workspace, DesignModeItemKind itemKind,
				DesignModeUsageType usageType) {
			// The workspace is not part of the cache key, so the same descriptor is returned for
			// every workspace.
			return ResolveClass(type, itemKind, usageType);
		}

		/// <summary>
		/// Возвращает описание класса с элементами заданного вида и способа применения.
		/// </summary>
		/// <param name="type">Класс.</param>
		/// <param name="itemKind">Виды элементов: свойства, события.</param>
		/// <param name="usageType">Способы применения элементов.</param>
		public DesignModeClassDescriptor ResolveClass(Type type, DesignModeItemKind itemKind,
				DesignModeUsageType usageType) {
			if (type == null) {
				// Checked before the cache is touched, so a null type never reaches
				// CreateDescriptor.
				throw new ArgumentNullException(nameof(type));
			}
			return _descriptors.GetOrAdd(Tuple.Create(type, itemKind, usageType),
				key => CreateDescriptor(key.Item1, key.Item2, key.Item3));
		}

		#endregion

	}

	#endregion

}
