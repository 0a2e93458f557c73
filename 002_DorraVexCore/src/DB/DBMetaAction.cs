/*
 * Models one database action that holds a parameterized query, reaches its DB engines through the
 * user connection, and produces localized captions from resource item names. Subclasses supply the
 * query, the caption resource items and the execution order by overriding the protected Get
 * methods; each base version throws InvalidObjectStateException, except GetActionTypeOrder, which
 * returns None. Execute runs the query once per action and flips Executed, which raises
 * ExecutedChanged. Selected pushes its value up to a parent GroupAction, using the
 * BeginUpdate/EndUpdate counter around that call. Changes to the schema, the names or the modify
 * type set QueryParametersChanged and reset any caption that was not set explicitly.
 */
namespace DorraVex.Core.DB {
	using System;
	using System.ComponentModel;
	using System.Data;
	using System.CodeDom;
	using DorraVex.Common;
	using DorraVex.Core.DB;
	using DorraVex.Core;
	using DorraVex.Core.Entities;

	#region Delegate: ExecutedChangedEventHandler

	/// <summary>
	/// Represents the method that will handle the Executed property changed event.
	/// </summary>
	/// <param name="sender">Executed property owner.</param>
	/// <param name="e">Event argument.</param>
	public delegate void ExecutedChangedEventHandler(object sender, ExecutedChangedEventArgs e);

	#endregion

	#region Class: DBMetaAction

	/// <summary>
	/// The base class for actions under the database.
	/// </summary>
	public class DBMetaAction : MetaItem, IManagerItemInstance {

		#region Constructors: Public

		/// <summary>
		/// Leaves UserConnection unset, so reading DBEngine, DBMetaEngine or DBMetaScript throws
		/// until a connection is assigned.
		/// </summary>
		public DBMetaAction() {
			UId = Guid.NewGuid();
			ActionType = ActionType.Query;
		}

		public DBMetaAction(UserConnection userConnection, EntitySchema entitySchema) {
			CheckIsArgumentNull(userConnection, "userConnection");
			UId = Guid.NewGuid();
			// _counter is static and shared by every instance, so the first action built this way
			// is named "Action1", the next "Action2", and so on across all schemas.
			Name = "Action" + (_counter++).ToString().ToString();
			ActionType = ActionType.Query;
			UserConnection = userConnection;
			EntitySchema = entitySchema;
		}

		/// <summary>
		/// Copies the cached engines, query, list links and caption state, but takes a fresh UId so
		/// the copy stays distinct. The update counter, IsChildUpdating and ExecutedChanged
		/// subscribers are not copied, so they start at zero, false and empty.
		/// </summary>
		public DBMetaAction(DBMetaAction source) : base(source) {
			UId = Guid.NewGuid();
			ManagerItem = source.ManagerItem;
			UserConnection = source.UserConnection;
			_dbEngine = source._dbEngine;
			_dbMetaEngine = source._dbMetaEngine;
			_dbMetaScript = source._dbMetaScript;
			_query = source._query;
			_queryParametersChanged = source._queryParametersChanged;
			Prior = source.Prior;
			Next = source.Next;
			ActionType = source.ActionType;
			_actionModifyType = source._actionModifyType;
			_parentAction = source._parentAction;
			_selected = source._selected;
			_executed = source._executed;
			_entitySchema = source._entitySchema;
			_entitySchemaName = source._entitySchemaName;
			_entitySchemaCaption = source._entitySchemaCaption;
			_captionResourceItem = source._captionResourceItem;
			_shortCaptionResourceItem = source._shortCaptionResourceItem;
			_caption = source._caption;
			_shortCaption = source._shortCaption;
			_actionTypeOrder = source._actionTypeOrder;
			_isCustomCaption = source._isCustomCaption;
			_isCustomShortCaption = source._isCustomShortCaption;
			_isCustomCaptionResourceItem = source._isCustomCaptionResourceItem;
			_isCustomShortCaptionResourceItem = source._isCustomShortCaptionResourceItem;
			_oldEntitySchemaName = source._oldEntitySchemaName;
		}

		#endregion

		#region Constants: Private

		private const string ResourceManagerName = "DorraVex.Core";

		#endregion

		#region Fields: Private
		private static int _counter = 1;
		private int _updateCount = 0;
		/// <summary>
		/// Starts true so a new action counts as having changed parameters until a caller clears
		/// the flag.
		/// </summary>
		private bool _queryParametersChanged = true;
		private bool _isCustomCaption = false;
		private bool _isCustomShortCaption = false;
		private bool _isCustomCaptionResourceItem = false;
		private bool _isCustomShortCaptionResourceItem = false;
		#endregion

		#region Properties: Protected

		private DBEngine _dbEngine;

		/// <summary>
		/// Resolved from UserConnection on first read and then cached, so assigning a different
		/// UserConnection later does not change the engine already returned; the two getters below
		/// follow the same rule.
		/// </summary>
		protected DBEngine DBEngine {
			get {
				if (_dbEngine == null) {
					CheckIsActionRequiredPropertyNull(UserConnection, "UserConnection");
					_dbEngine = UserConnection.DBEngine;
				}
				return _dbEngine;
			}
		}

		private DBMetaEngine _dbMetaEngine;

		protected DBMetaEngine DBMetaEngine {
			get {
				if (_dbMetaEngine == null) {
					CheckIsActionRequiredPropertyNull(UserConnection, "UserConnection");
					_dbMetaEngine = UserConnection.DBMetaEngine;
				}
				return _dbMetaEngine;
			}
		}

		private DBMetaScript _dbMetaScript;

		protected DBMetaScript DBMetaScript {
			get {
				if (_dbMetaScript == null) {
					CheckIsActionRequiredPropertyNull(UserConnection, "UserConnection");
					_dbMetaScript = UserConnection.DBMetaScript;
				}
				return _dbMetaScript;
			}
		}

		private string _captionResourceItem;

		/// <summary>
		/// The resource item name is computed once; the ActionModifyType setter and
		/// SetCaptionResourceItem are the ways to reset or replace it.
		/// </summary>
		protected string CaptionResourceItem {
			get {
				return _captionResourceItem ?? (_captionResourceItem = GetCaptionResourceItemText());
			}
		}

		private string _shortCaptionResourceItem;

		protected string ShortCaptionResourceItem {
			get {
				return _shortCaptionResourceItem ?? (_shortCaptionResourceItem = GetShortCaptionResourceItemText());
			}
		}

		#endregion

		#region Properties: Public
		public override IMetaSchema ParentMetaSchema {
			get {
				return base.ParentMetaSchema;
			}
			// Keeps _parentAction in step with the parent schema; a parent that is not a
			// DBMetaAction sets _parentAction to null.
			set {
				base.ParentMetaSchema = value;
				_parentAction = value as DBMetaAction;
			}
		}

		/// <summary>
		/// Manager instance.
		/// </summary>
		public IManager Manager {
			get {
				if (ManagerItem == null) {
					return null;
				}
				return ManagerItem.Manager;
			}
		}

		/// <summary>
		/// Object, implementing the IManagerItem interface.
		/// </summary>
		public IManagerItem ManagerItem {
			get;
			set;
		}

		/// <summary>
		/// User connection.
		/// </summary>
		public UserConnection UserConnection {
			get;
			set;
		}

		private ActionTypeOrder _actionTypeOrder;

		/// <summary>
		/// Sequence/order of action execution.
		/// </summary>
		public ActionTypeOrder ActionTypeOrder {
			get {
				// None means no explicit order was set, so the subclass's GetActionTypeOrder is
				// used; the base version also returns None.
				return (_actionTypeOrder != ActionTypeOrder.None) ? _actionTypeOrder : GetActionTypeOrder();
			}
			set {
				_actionTypeOrder = value;
			}
		}

		private IParametrizedQuery _query;

		/// <summary>
		/// Parameterized query.
		/// </summary>
		public IParametrizedQuery Query {
			// Built lazily by GetQuery on first read; in the base class that call throws, so
			// either a subclass overrides it or a query is assigned first.
			get {
				return _query ?? (_query = GetQuery());
			}
			set {
				_query = value;
				_queryParametersChanged = true;
			}
		}

		/// <summary>
		/// Parameters changing flag.
		/// </summary>
		public bool QueryParametersChanged {
			get {
				return _queryParametersChanged;
			}
			protected set {
				_queryParametersChanged = value;
			}
		}

		/// <summary>
		/// Previous action in a list.
		/// </summary>
		public DBMetaAction Prior {
			get;
			set;
		}

		/// <summary>
		/// Subsequent action in a list.
		/// </summary>
		public DBMetaAction Next {
			get;
			set;
		}

		/// <summary>
		/// Action type.
		/// </summary>
		public virtual ActionType ActionType {
			get;
			set;
		}

		private ActionModifyType _actionModifyType;

		/// <summary>
		/// Modification type of action.
		/// </summary>
		public ActionModifyType ActionModifyType {
			get {
				return _actionModifyType;
			}
			// Clears the cached caption and short caption so they are rebuilt for the new modify
			// type, but only where they were not set explicitly; a custom resource item name
			// survives even when the cached text is cleared.
			set {
				_actionModifyType = value;
				if (!_isCustomCaption) {
					_caption = null;
					if (!_isCustomCaptionResourceItem) {
						_captionResourceItem = null;
					}
				}
				if (!_isCustomShortCaption) {
					_shortCaption = null;
					if (!_isCustomShortCaptionResourceItem) {
						_shortCaptionResourceItem = null;
					}
				}
				QueryParametersChanged = true;
			}
		}

		private DBMetaAction _parentAction;

		/// <summary>
		/// Parent action.
		/// </summary>
		public DBMetaAction ParentAction {
			get {
				return _parentAction;
			}
			set {
				_parentAction = value;
			}
		}

		private bool _selected = true;

		/// <summary>
		/// The flag indicating that action should be executed.
		/// </summary>
		public virtual bool Selected {
			get {
				return _selected;
			}
			set {
				_selected = value;
				// Pushes the value to a parent GroupAction inside BeginUpdate/EndUpdate, so the
				// parent's IsUpdating is true while its own Selected setter runs. The
				// IsChildUpdating check is made on this action, not on the parent.
				if ((_parentAction != null) && !IsChildUpdating && (_parentAction is GroupAction)) {
					_parentAction.BeginUpdate();
					try {
						_parentAction.Selected = value;
					} finally {
						_parentAction.EndUpdate();
					}
				}
			}
		}

		public bool IsChildUpdating {
			get;
			set;
		}

		private bool _executed = false;

		/// <summary>
		/// Flag of action executing.
		/// </summary>
		public bool Executed {
			get {
				return _executed;
			}
			// Raises ExecutedChanged only when the value actually changes, so setting true twice
			// fires one event.
			protected internal set {
				if (value != _executed) {
					_executed = value;
					ExecutedChangedEventArgs args = new ExecutedChangedEventArgs(_executed);
					OnExecutedChanged(args);
				}
			}
		}

		/// <summary>
		/// Flag indicating whether action is in an update state.
		/// True - update processing.
		/// </summary>
		public bool IsUpdating {
			// Nested BeginUpdate calls stack: after two BeginUpdate calls and one EndUpdate the
			// action is still updating.
			get {
				return _updateCount > 0;
			}
		}

		private EntitySchema _entitySchema;

		/// <summary>
		/// Entity schema instance.
		/// </summary>
		public EntitySchema EntitySchema {
			get {
				return _entitySchema;
			}
			set {
				_entitySchema = value;
				_entitySchemaCaption = null;
				QueryParametersChanged = true;
			}
		}

		private string _entitySchemaName;

		/// <summary>
		/// Entity schema name.
		/// </summary>
		[DBMetaTypeProperty(DBMetaInfoItemType.Schema)]
		public string EntitySchemaName {
			// An explicit name wins; a null or empty name falls back to EntitySchema.Name, and
			// this throws InvalidObjectStateException when no schema is set either.
			get {
				if (string.IsNullOrEmpty(_entitySchemaName)) {
					CheckIsActionRequiredPropertyNull(EntitySchema, "EntitySchema");
					return EntitySchema.Name;
				}
				return _entitySchemaName;
			}
			set {
				_entitySchemaName = value;
				QueryParametersChanged = true;
			}
		}

		private string _oldEntitySchemaName;

		/// <summary>
		/// Entity schema name before the action apply
		/// </summary>
		public string OldEntitySchemaName {
			get {
				return _oldEntitySchemaName;
			}
			set {
				_oldEntitySchemaName = value;
				QueryParametersChanged = true;
			}
		}

		private string _entitySchemaCaption = null;

		/// <summary>
		/// Entity schema caption.
		/// </summary>
		public string EntitySchemaCaption {
			get {
				// Cached after the first read, and cleared only by the EntitySchema setter. An
				// empty schema caption falls back to EntitySchemaName.
				if (_entitySchemaCaption == null) {
					CheckIsActionRequiredPropertyNull(EntitySchema, "EntitySchema");
					_entitySchemaCaption = EntitySchema.Caption;
					if (string.IsNullOrEmpty(_entitySchemaCaption)) {
						_entitySchemaCaption = EntitySchemaName;
					}
				}
				return _entitySchemaCaption;
			}
		}

		private string _caption;

		/// <summary>
		/// Action caption.
		/// </summary>
		public string Caption {
			get {
				// An empty caption is rebuilt from the localized resource item, and reading
				// CaptionResourceItem can throw if no subclass or SetCaptionResourceItem supplies
				// it.
				if (string.IsNullOrEmpty(_caption)) {
					_caption = new LocalizableString(ResourceManagerName, CaptionResourceItem);
				}
				// Only non-custom captions pass through FormatByObjProperties with this action;
				// text assigned through the setter is returned exactly as given.
				if (!_isCustomCaption) {
					return StringUtilities.FormatByObjProperties(_caption, this);
				} else {
					return _caption;
				}
			}
			set {
				_caption = value;
				_isCustomCaption = true;
			}
		}

		private string _shortCaption;

		/// <summary>
		/// Action caption in a short form.
		/// </summary>
		public string ShortCaption {
			get {
				if (string.IsNullOrEmpty(_shortCaption)) {
					_shortCaption = new LocalizableString(ResourceManagerName, ShortCaptionResourceItem);
				}
				if (!_isCustomShortCaption) {
					return StringUtilities.FormatByObjProperties(_shortCaption, this);
				} else {
					return _shortCaption;
				}
			}
			set {
				_shortCaption = value;
				_isCustomShortCaption = true;
			}
		}

		/// <summary>
		/// Requires the _query field itself, so the lazy GetQuery path is not tried here.
		/// BuildParametersAsValue is left true on the shared query after the call, and Execute sets
		/// it back to false.
		/// </summary>
		public virtual string SqlText {
			get {
				CheckIsActionRequiredPropertyNull(_query, "Query");
				Query.BuildParametersAsValue = true;
				return Query.GetSqlText();
			}
		}

		#endregion

		#region Methods: Private
		#endregion

		#region Events

		/// <summary>
		/// Occurs when the Executed property has been changed.
		/// </summary>
		[Description("Fires when the Executed property has been changed")]
		public event ExecutedChangedEventHandler ExecutedChanged;

		#endregion

		#region Methods: Protected
		/// <summary>
		/// Occurs when the Executed is changed.
		/// </summary>
		/// <param name="e">Event argument.</param>
		protected virtual void OnExecutedChanged(ExecutedChangedEventArgs e) {
			if (ExecutedChanged != null) {
				ExecutedChanged(this, e);
			}
		}

		/// <summary>
		/// The base version throws, so a subclass must override this or callers must use
		/// SetCaptionResourceItem before Caption is read.
		/// </summary>
		protected virtual string GetCaptionResourceItemText() {
			throw new InvalidObjectStateException(string.Format(
				new LocalizableString(ResourceManagerName, "Common.Exception.ActionRequiredPropertyIsNull"),
				"CaptionResourceItem"));
		}

		protected virtual string GetShortCaptionResourceItemText() {
			throw new InvalidObjectStateException(string.Format(new LocalizableString(ResourceManagerName,
				"Common.Exception.ActionRequiredPropertyIsNull"), "ShortCaptionResourceItem"));
		}

		protected virtual IParametrizedQuery GetQuery() {
			throw new InvalidObjectStateException(string.Format(new LocalizableString(ResourceManagerName,
				"Common.Exception.ActionRequiredPropertyIsNull"), "Query"));
		}

		protected virtual ActionTypeOrder GetActionTypeOrder() {
			return ActionTypeOrder.None;
		}
		#endregion

		#region Methods: Internal

		/// <summary>
		/// Goes through the Selected setter, so the value also reaches a parent GroupAction.
		/// </summary>
		internal virtual void ForceSelect() {
			Selected = true;
		}

		#endregion

		/// <summary>
		/// The executor from EnsureDBConnection is disposed when the call returns. The
		/// parameterless overload is used when the query has no parameters, and the int returned by
		/// InternalExecute is passed back to the caller.
		/// </summary>
		protected internal int QueryExecute() {
			string sql = Query.GetSqlText();
			using (DBExecutor dbExecutor = UserConnection.EnsureDBConnection()) {
				return Query.HasParameters ? dbExecutor.InternalExecute(sql, Query.Parameters) : dbExecutor.InternalExecute(sql);
			}
		}

		/// <summary>
		/// The caller owns dbExecutor and the returned reader; this method disposes neither.
		/// </summary>
		protected internal IDataReader QueryExecuteReader(DBExecutor dbExecutor) {
			string sql = Query.GetSqlText();
			return Query.HasParameters ? dbExecutor.InternalExecuteReader(sql, Query.Parameters) : dbExecutor.InternalExecuteReader(sql);
		}

		/// <summary>
		/// Throws InvalidObjectStateException with the localized "required property is null"
		/// message formatted with name.
		/// </summary>
		public static void CheckIsActionRequiredPropertyNull(object value, string name) {
			if (value == null) {
				throw new InvalidObjectStateException(string.Format(new LocalizableString(ResourceManagerName,
					"Common.Exception.ActionRequiredPropertyIsNull"), name));
			}
		}

		/// <summary>
		/// Same as the null check, but an empty string also counts as missing.
		/// </summary>
		public static void CheckIsActionRequiredPropertyNullOrEmpty(string value, string name) {
			if (string.IsNullOrEmpty(value)) {
				throw new InvalidObjectStateException(string.Format(new LocalizableString(ResourceManagerName,
					"Common.Exception.ActionRequiredPropertyIsNull"), name));
			}
		}

		/// <summary>
		/// Unlike the two checks above, this throws ArgumentNullException and is meant for
		/// arguments, not action state.
		/// </summary>
		public static void CheckIsArgumentNull(object value, string name) {
			if (value == null) {
				throw new ArgumentNullException(name);
			}
		}

		public override object Clone() {
			return new DBMetaAction(this);
		}

		/// <summary>
		/// Two null or empty schema names count as equal, and otherwise names are compared
		/// ordinally. EntitySchema must be the same instance. Reading EntitySchemaName on either
		/// side throws when that action has neither a name nor a schema.
		/// </summary>
		public virtual bool Compare(DBMetaAction instance) {
			return ActionModifyType == instance.ActionModifyType &&
					ActionType == instance.ActionType &&
					Next == instance.Next &&
					Prior == instance.Prior &&
					ReferenceEquals(EntitySchema, instance.EntitySchema) &&
					((string.IsNullOrEmpty(EntitySchemaName) && (string.IsNullOrEmpty(instance.EntitySchemaName))) ||
						(string.CompareOrdinal(EntitySchemaName, instance.EntitySchemaName) == 0));
		}

		public void BeginUpdate() {
			_updateCount++;
		}

		/// <summary>
		/// Extra EndUpdate calls stop at zero rather than going negative.
		/// </summary>
		public void EndUpdate() {
			if (_updateCount > 0) {
				_updateCount--;
			}
		}

		/// <summary>
		/// Replaces both resource item names and clears the cached captions so the next read
		/// rebuilds them. The names are marked custom, so later ActionModifyType changes keep them.
		/// </summary>
		public void SetCaptionResourceItem(string resourceItemName, string shortResourceItemName) {
			_captionResourceItem = resourceItemName;
			_shortCaptionResourceItem = shortResourceItemName;
			_caption = _shortCaption = null;
			_isCustomCaptionResourceItem = true;
			_isCustomShortCaptionResourceItem = true;
		}

		/// <summary>
		/// Joins prefix and name directly: prefix "A." with name "B" gives "A.B", with no separator
		/// added.
		/// </summary>
		public void SetCaptionResourceItem(string prefix, string resourceItemName, string shortResourceItemName) {
			_captionResourceItem = prefix + resourceItemName;
			_shortCaptionResourceItem = prefix + shortResourceItemName;
			_caption = _shortCaption = null;
			_isCustomCaptionResourceItem = true;
			_isCustomShortCaptionResourceItem = true;
		}

		/// <summary>
		/// Does nothing when the action is not selected or has already run, so a second call is a
		/// no-op.
		/// </summary>
		public virtual void Execute(ActionsConfig actionsConfig = ActionsConfig.Default) {
			if (!Selected || Executed) {
				return;
			}
			// Checks the _query field, so the query must already be assigned or have been read
			// through Query; this check never calls GetQuery.
			CheckIsActionRequiredPropertyNull(_query, "Query");
			Query.BuildParametersAsValue = false;
			// An empty SQL text returns without setting Executed, so the action still counts as
			// not executed.
			if (string.IsNullOrEmpty(Query.GetSqlText())) {
				return;
			}
			QueryExecute();
			// Set only after QueryExecute returns; if execution throws, Executed stays false and
			// ExecutedChanged is not raised.
			Executed = true;
		}

	}

	#endregion

}
