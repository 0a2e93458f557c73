/*
 * Finds campaign event handler classes, groups them by the event interfaces they implement, and
 * invokes them for a campaign schema. The handler map is static and built once, by the first
 * executor constructed, either from a supplied type list or by scanning the workspace assembly.
 * Later executors reuse that map whatever list they pass. HandleEvent validates the event
 * interface, then creates each handler in order, gives it the connection and schema, and calls the
 * interface's single method.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Runtime.ExceptionServices;
using DorraVex.Common;
using DorraVex.Core.Attributes;

namespace DorraVex.Core.Campaign.EventHandler
{

	internal class CampaignEventExecutor
	{
		private UserConnection _userConnection;
		private static readonly object _lockObject = new object();
		/// <summary>
		/// Reassigned by every constructor with the same nine interfaces; these are the only events
		/// the handler map has keys for.
		/// </summary>
		static private List<Type> _eventTypes;
		/// <summary>
		/// Maps each event interface to its handler classes, already sorted by order; it is shared
		/// by all instances.
		/// </summary>
		static private Dictionary<Type, List<Type>> _eventHandlers;

		internal CampaignEventExecutor(UserConnection userConnection) : this(userConnection, null) {
		}

		internal CampaignEventExecutor(UserConnection userConnection, IEnumerable<Type> eventHandlers) {
			_userConnection = userConnection;
			InitEventTypes();
			InitEventHandlers(eventHandlers);
		}

		private static void InitEventTypes() {
			_eventTypes = new List<Type> {
					typeof(IOnCampaignBeforeSave),
					typeof(IOnCampaignAfterSave),
					typeof(IOnCampaignDelete),
					typeof(IOnCampaignCopy),
					typeof(IOnCampaignValidate),
					typeof(IOnCampaignStart),
					typeof(IOnCampaignFinalize),
					typeof(IOnCampaignStop),
					typeof(IOnCampaignExecutionTerminate),
			};
		}

		/// <summary>
		/// Keeps the types that implement eventType and sorts them ascending by Order. OrderBy is
		/// stable, so for example Order 2, no attribute and Order -1 run as -1, then 0, then 2, and
		/// ties keep the input order.
		/// </summary>
		private List<Type> GetFilteredAndSortedHandlers(IEnumerable<Type> handlersTypes, Type eventType) {
			return handlersTypes
				.Where(t => eventType.IsAssignableFrom(t))
				.OrderBy(t => GetOrder(t.GetInterfaceMap(eventType), eventType))
				.ToList();
		}

		/// <summary>
		/// Only sealed, concrete, non-generic subclasses with a public parameterless constructor
		/// qualify, since HandleEvent creates handlers with Activator.
		/// </summary>
		private IEnumerable<Type> GetTypesFromAssembly(Assembly workspaceAssembly, Type baseType) {
			return workspaceAssembly.GetTypes()
				.Where(t => t.IsSubclassOf(baseType) && t.IsClass && !t.IsAbstract && t.IsSealed &&
							!t.IsGenericType && t.GetConstructor(Type.EmptyTypes) != null);
		}

		/// <summary>
		/// Takes the interface's first method, finds its slot in the mapping, and reads
		/// OrderAttribute from the class's implementing method; without the attribute the order is
		/// 0.
		/// </summary>
		private int GetOrder(InterfaceMapping map, Type eventType)
		{
			var signatureMethod = eventType.GetMethods().FirstOrDefault();
			int index = Array.IndexOf(map.InterfaceMethods, signatureMethod);
			var attribute = map.TargetMethods[index].GetCustomAttribute(typeof(OrderAttribute)) as OrderAttribute;
			if (attribute == null) {
				return 0;
			}
			return attribute.Order;
		}

		private void InitEventHandlers(IEnumerable<Type> predefinedHandlers) {
			// The first unlocked check lets calls skip the lock once the map exists.
			if (_eventHandlers != null) {
				return;
			}
			lock (_lockObject)
			{
				// The second check inside the lock stops two threads that both passed the first
				// check from building the map twice.
				if (_eventHandlers != null)
				{
					return;
				}
				var eventHandlers = new Dictionary<Type, List<Type>>();
				// A supplied list takes precedence over the assembly scan; each event type gets
				// its own filtered list.
				var handlersTypes = predefinedHandlers ?? GetTypesFromAssembly(_userConnection.Workspace.WorkspaceAssembly, typeof(CampaignEventHandlerBase));
				foreach (var eventType in _eventTypes) {
					eventHandlers[eventType] = GetFilteredAndSortedHandlers(handlersTypes, eventType);
				}
				// The shared field is assigned only after the dictionary is fully built, so other
				// threads never see a partial map.
				_eventHandlers = eventHandlers;
			}
		}

		/// <summary>
		/// The checks run in this order: null, not an interface, not a supported event, not exactly
		/// one method. Each one throws a localized message.
		/// </summary>
		private void ValidateEventType(Type eventType)
		{
			if (eventType == null) {
				throw new NullReferenceException(new LocalizableString(GetType().Assembly.GetName().Name,
					"CampaignEventExecutor.Exception.EventTypeIsNull"));
			}
			if (!eventType.IsInterface) {
				throw new ArgumentException(string.Format(new LocalizableString(GetType().Assembly.GetName().Name,
					"CampaignEventExecutor.Exception.EventTypeIsNotInterface"), eventType.Name));
			}
			if (!_eventHandlers.ContainsKey(eventType)) {
				throw new InvalidOperationException(string.Format(new LocalizableString(GetType().Assembly.GetName().Name,
					"CampaignEventExecutor.Exception.EventTypeIsUnsupported"), eventType.Name));
			}
			if (eventType.GetMethods().Count() != 1) {
				throw new MismatchItemsCountException(string.Format(new LocalizableString(GetType().Assembly.GetName().Name,
					"CampaignEventExecutor.Exception.EventTypeContainsMoreThanOneMethod"), eventType.Name));
			}
		}

		internal void HandleEvent(CampaignSchema campaignSchema, Type eventType)
		{
			ValidateEventType(eventType);
			// A new handler instance is created for each call.
			foreach (var handler in _eventHandlers[eventType]) {
				var methodInfo = eventType.GetMethods().FirstOrDefault();
				var createdHandler = Activator.CreateInstance(handler) as CampaignEventHandlerBase;
				createdHandler.UserConnection = _userConnection;
				createdHandler.CampaignSchema = campaignSchema;
				try {
					methodInfo.Invoke(createdHandler, Array.Empty<object>());
				} catch (TargetInvocationException ex) {
					// The inner exception is rethrown with its original stack trace instead of the
					// reflection wrapper; the remaining handlers are skipped.
					ExceptionDispatchInfo.Capture(ex.InnerException).Throw();
				}
			}
		}

	}

}
