/*
 * Creates user task instances and their schema extension for one schema item by loading types by
 * name from the item's namespace and assembly. Both results are built lazily through caching
 * factories. The schema extension is keyed by item name, while the task constructor delegate is
 * keyed by name and UId. If the type fails to load, the failure is stored in the delegate and
 * surfaces when a task is created.
 */
namespace DorraVex.Core.Process
{

	using System;
	using DorraVex.Common;

	#region Class: ProcessUserTaskInstanceFactory

	internal class ProcessUserTaskInstanceFactory: IProcessUserTaskInstanceFactory
	{
		#region Fields: Private

		private readonly Func<IManagerItem, ProcessUserTaskSchemaExtension> _schemaExtensionFactory;
		private readonly Func<IManagerItem, Func<UserConnection, ProcessUserTask>> _userTaskFactory;

		private readonly ProcessUserTaskSchemaManagerItem _item;

		#endregion

		#region Constructors: Public

		public ProcessUserTaskInstanceFactory(ProcessUserTaskSchemaManagerItem item) {
			// Because the keys differ, items sharing a name share one extension but get separate
			// task factories when their UIds differ.
			_schemaExtensionFactory = CachingFactory.Create(
				(IManagerItem managerItem) => managerItem.Name,
				CreateProcessUserTaskSchemaExtension);
			_userTaskFactory = CachingFactory.Create(
				(IManagerItem managerItem) => $"{managerItem.Name}_{managerItem.UId}",
				CreateProcessUserTaskFactory);
			_item = item;
		}

		#endregion

		#region Methods: Private

		private string GetFullTypeName(string typeName) {
			return $"{_item.Namespace}.{typeName}, {_item.AssemblyName}";
		}

		private ProcessUserTaskSchemaExtension CreateProcessUserTaskSchemaExtension() {
			string schemaExtensionClassName = ProcessUserTaskSchemaGenerator.
				GetSchemaExtensionClassName(_item.Name);
			return (ProcessUserTaskSchemaExtension)
				Activator.CreateInstance(
				Type.GetType(GetFullTypeName(schemaExtensionClassName), false) ??
				typeof(ProcessUserTaskSchemaExtension));
		}

		private Func<UserConnection, ProcessUserTask> CreateProcessUserTaskFactory() {
			try {
				string fullTypeName = GetFullTypeName(_item.Name);
				Type userTaskType = Type.GetType(fullTypeName, true);
				return userConnection => {
					var instance = (ProcessUserTask)Activator.CreateInstance(userTaskType, userConnection);
					// Each created task is stamped with the item's UId as its schema UId.
					instance.SchemaUId = _item.UId;
					return instance;
				};
			}
			catch (Exception e) {
				// The load exception is rethrown on every CreateUserTask call instead of when the
				// factory is built.
				return userConnection => { throw e; };
			}
		}

		#endregion

		#region Methods: Public

		public ProcessUserTaskSchemaExtension GetSchemaExtension() {
			return _schemaExtensionFactory(_item);
		}

		public ProcessUserTask CreateUserTask(UserConnection userConnection) {
			return _userTaskFactory(_item).Invoke(userConnection);
		}

		#endregion
	}

	#endregion
}
