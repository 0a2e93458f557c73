/*
 * Turns a named system value into an SQL parameter. A subclass supplies only SystemValueName. The
 * first lookup by that name is cached, through either a user connection or a data value type
 * manager. Each SQL build calls SpecifyValueExpression to refresh the lazily created parameter
 * expression with the current value and type, then lets that expression produce the column
 * expression. The same parameter expression is the function's only argument and its source of
 * joins.
 */
namespace DorraVex.Core.Entities
{
	#region Using Directives

	using System.Collections.ObjectModel;
	using DorraVex.Common;
	using DorraVex.Core.DB;

	#endregion

	/// <summary>
	/// Represents query to EntitySchema function, which get current value of the specified system variable.
	/// </summary>
	public abstract class EntitySchemaSystemValueQueryFunction : EntitySchemaQueryFunction
	{

		#region Constructors: Protected

		protected EntitySchemaSystemValueQueryFunction(EntitySchemaQuery parentQuery):
			base(parentQuery) {
		}

		protected EntitySchemaSystemValueQueryFunction(EntitySchemaSystemValueQueryFunction source): base(source) {
		}

		#endregion

		#region Fields: Private

		/// <summary>
		/// Shared by both GetCurrentSystemValue overloads; whichever runs first fixes the instance
		/// for this object's lifetime.
		/// </summary>
		private SystemValue _currentSystemValue;
		private EntitySchemaQueryExpression _valueExpression;

		#endregion

		#region Abtract properties

		public abstract string SystemValueName {
			get;
		}

		#endregion

		#region Properties: Protected

		protected SystemValue CurrentSystemValue {
			get {
				return _currentSystemValue;
			}
		}
		
		/// <summary>
		/// Created as a parameter expression on first use and reused afterwards, so each build
		/// overwrites the same object's value.
		/// </summary>
		protected EntitySchemaQueryExpression ValueExpression {
			get {
				if (_valueExpression == null) {
					_valueExpression = new EntitySchemaQueryExpression(EntitySchemaQueryExpressionType.Parameter);
				}
				return _valueExpression;
			}
		}

		#endregion

		#region Properties: Public

		public override string QueryAlias {
			get {
				return SystemValueName;
			}
		}

		#endregion

		#region Methods: Protected

		/// <summary>
		/// The first caller's connection decides the lookup, and later calls return the cached
		/// instance without looking it up again.
		/// </summary>
		protected SystemValue GetCurrentSystemValue(UserConnection userConnection) {
			if (_currentSystemValue == null) {
				_currentSystemValue = userConnection.SystemValueManager.GetInstanceByName(SystemValueName);
			}
			return _currentSystemValue;
		}

		protected SystemValue GetCurrentSystemValue(DataValueTypeManager dataValueTypeManager) {
			if (_currentSystemValue == null) {
				// The manager is found by name through the provider, so this path works without a
				// user connection, for example when only the result type is needed.
				var systemValueManager = (SystemValueManager)dataValueTypeManager.Provider.GetManager("SystemValueManager");
				_currentSystemValue = systemValueManager.GetInstanceByName(SystemValueName);
			}
			return _currentSystemValue;
		}

		/// <summary>
		/// Subclasses override this to change the value before it is bound. The date-based
		/// functions, for example, offset the value, trim it and can force a column's type.
		/// </summary>
		protected virtual void SpecifyValueExpression(UserConnection userConnection) {
			SystemValue systemValue = GetCurrentSystemValue(userConnection);
			ValueExpression.ParameterValue = systemValue.GetValue(userConnection);
			ValueExpression.ParameterValueForcedType = systemValue.ValueType;
		}

		#endregion

		#region Methods: Internal

		internal override void AddUsingJoinedExpressions(Collection<EntitySchemaQueryExpression> expressions) {
			if (ValueExpression != null) {
				ValueExpression.AddUsingJoinedExpressions(expressions);
			}
		}

		#endregion

		#region Methods: Public

		/// <summary>
		/// The value is read again on every build, so the parameter reflects the moment of building
		/// while the cached system value object stays the same.
		/// </summary>
		public override QueryColumnExpression CreateQueryColumnExpression(DBSecurityEngine dbSecurityEngine) {
			UserConnection userConnection = dbSecurityEngine.UserConnection;
			SpecifyValueExpression(userConnection);
			return ValueExpression.CreateQueryColumnExpression(dbSecurityEngine);
		}

		/// <summary>
		/// Abstract method. Returns the arguments of function.
		/// </summary>
		/// <returns>Instance of <see cref="EntitySchemaQueryExpressionCollection"/> class or its inheritors.</returns>
		public override EntitySchemaQueryExpressionCollection GetArguments() {
			EntitySchemaQueryExpressionCollection arguments = base.GetArguments();
			arguments.Add(ValueExpression);
			return arguments;
		}

		public override DataValueType GetResultDataValueType(DataValueTypeManager dataValueTypeManager) {
			return GetCurrentSystemValue(dataValueTypeManager).ValueType;
		}

		public override bool GetIsSupportedDataValueType(DataValueType dataValueType) {
			// A type is supported only when it is the very same instance the system value reports.
			// An equal but distinct instance is rejected.
			return ReferenceEquals(GetResultDataValueType(dataValueType.DataValueTypeManager), dataValueType);
		}

		#endregion


	}
}
