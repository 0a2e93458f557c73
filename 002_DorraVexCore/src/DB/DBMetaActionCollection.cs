namespace DorraVex.Core.DB
{
	using System;
	using System.Collections.Generic;
	using System.Collections.ObjectModel;
	using System.Linq;

	#region Class: DBMetaActionCollection

	/// <summary>
	/// Collection of the actions under the database. The actions run in the order given by their
	/// <see cref="DBMetaAction.ActionTypeOrder"/>; actions of the same order keep the order of adding.
	/// </summary>
	public class DBMetaActionCollection : Collection<DBMetaAction>
	{

		#region Constructors: Public

		public DBMetaActionCollection(UserConnection userConnection) : this(userConnection, null) {
		}

		public DBMetaActionCollection(UserConnection userConnection, DBMetaAction ownerAction) {
			UserConnection = userConnection;
			OwnerAction = ownerAction;
		}

		#endregion

		#region Properties: Public

		/// <summary>
		/// User connection.
		/// </summary>
		public UserConnection UserConnection {
			get;
			private set;
		}

		/// <summary>
		/// Action that owns the collection, the parent of its actions.
		/// </summary>
		public DBMetaAction OwnerAction {
			get;
			private set;
		}

		/// <summary>
		/// Validation actions of the collection.
		/// </summary>
		public ICollection<ValidateAction> ValidateActions {
			get {
				return new Collection<ValidateAction>(this.OfType<ValidateAction>().ToList());
			}
		}

		#endregion

		#region Events

		/// <summary>
		/// Occurs when an action of the collection fails. A handler sets
		/// <see cref="DBMetaActionExecuteErrorEventArgs.Continue"/> to go on with the next action.
		/// </summary>
		public event EventHandler<DBMetaActionExecuteErrorEventArgs> ActionExecuteError;

		/// <summary>
		/// Occurs when an action of the collection has been executed.
		/// </summary>
		public event EventHandler<DBMetaActionExecutedEventArgs> ActionExecuted;

		#endregion

		#region Methods: Private

		private static bool GetIsDuplicate(DBMetaAction action, DBMetaAction other) {
			if (ReferenceEquals(action, other)) {
				return true;
			}
			if (action is GroupAction || action.GetType() == typeof(DBMetaAction) ||
					action.GetType() != other.GetType() || !action.Compare(other)) {
				return false;
			}
			return string.Equals(action.SqlText, other.SqlText, StringComparison.Ordinal);
		}

		#endregion

		#region Methods: Protected

		protected override void InsertItem(int index, DBMetaAction item) {
			base.InsertItem(index, item);
			if (OwnerAction != null) {
				item.ParentAction = OwnerAction;
			}
		}

		protected override void SetItem(int index, DBMetaAction item) {
			base.SetItem(index, item);
			if (OwnerAction != null) {
				item.ParentAction = OwnerAction;
			}
		}

		/// <summary>
		/// Raises the <see cref="ActionExecuteError"/> event.
		/// </summary>
		protected virtual void OnActionExecuteError(DBMetaActionExecuteErrorEventArgs e) {
			ActionExecuteError?.Invoke(this, e);
		}

		/// <summary>
		/// Raises the <see cref="ActionExecuted"/> event.
		/// </summary>
		protected virtual void OnActionExecuted(DBMetaActionExecutedEventArgs e) {
			ActionExecuted?.Invoke(this, e);
		}

		#endregion

		#region Methods: Public

		/// <summary>
		/// Removes the actions that repeat an earlier action of the collection: the same action, or an action of
		/// the same type with equal properties and equal SQL text. Groups are kept.
		/// </summary>
		public void RemoveDuplicates() {
			for (int i = Count - 1; i > 0; i--) {
				DBMetaAction action = this[i];
				for (int j = 0; j < i; j++) {
					if (GetIsDuplicate(this[j], action)) {
						RemoveAt(i);
						break;
					}
				}
			}
		}

		/// <summary>
		/// Sorts the actions by their execution order; actions of the same order keep their relative order.
		/// </summary>
		public void Sort() {
			List<DBMetaAction> sortedActions = this.Select((action, index) => new { action, index })
				.OrderBy(item => (int)item.action.ActionTypeOrder)
				.ThenBy(item => item.index)
				.Select(item => item.action)
				.ToList();
			for (int i = 0; i < sortedActions.Count; i++) {
				Items[i] = sortedActions[i];
			}
		}

		/// <summary>
		/// Removes the duplicates, sorts and executes the selected actions. When an action fails, the
		/// <see cref="ActionExecuteError"/> event decides whether the next actions run; otherwise the
		/// <see cref="DBMetaActionExecuteException"/> is thrown. A validation failure always stops the execution.
		/// </summary>
		public void Execute(ActionsConfig actionsConfig = ActionsConfig.Default) {
			RemoveDuplicates();
			Sort();
			foreach (DBMetaAction action in this.ToList()) {
				if (!action.Selected) {
					continue;
				}
				try {
					action.Execute(actionsConfig);
				} catch (DBMetaActionValidationException) {
					throw;
				} catch (Exception exception) {
					var errorEventArgs = new DBMetaActionExecuteErrorEventArgs(action, exception);
					OnActionExecuteError(errorEventArgs);
					if (!errorEventArgs.Continue) {
						throw errorEventArgs.Exception;
					}
					continue;
				}
				OnActionExecuted(new DBMetaActionExecutedEventArgs(action));
			}
		}

		#endregion

	}

	#endregion

}
