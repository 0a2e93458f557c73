namespace DorraVex.Core.Entities
{
	using System;
	using System.Collections.ObjectModel;
	using DorraVex.Common;
	using DorraVex.Core.DB;
	using DorraVex.Core.Entities.Optimization;

	/// <summary>
	/// Represents query expression that operates with schema columns.
	/// </summary>
	public class EntitySchemaQueryExpression : MetaItem
	{
		#region Constants: Private

		/// <summary>
		/// These short keys are the property names in saved metadata, so changing them makes
		/// previously saved data unreadable.
		/// </summary>
		private const string ExpressionTypePropertyName = "O1";
		private const string SourceNamePropertyName = "O2";
		private const string SourceAliasPropertyName = "O3";
		private const string PathPropertyName = "O4";
		private const string FunctionPropertyName = "O5";
		private const string ParameterValuePropertyName = "O6";
		private const string ParameterValueForcedTypePropertyName = "O7";
		private const string QueryColumnAliasPropertyName = "O8";

		#endregion

		#region Constants: Private

		private const string FunctionTypeNamePropertyName = "O9";
		private const string ParameterValueTypeUIdPropertyName = "O10";
		private const string SubQueryPropertyName = "O11";
		private const string ArithmeticOperationPropertyName = "O12";
		private const string LeftArithmeticOperandPropertyName = "O13";
		private const string RightArithmeticOperandPropertyName = "O14";
		private const string IsBlockPropertyName = "O15";
		private const string IsNegativePropertyName = "O16";

		#endregion

		#region Fields: Private

		private DataValueTypeManager _dataValueTypeManager;
		private string _functionTypeName;
		private Guid _parameterValueTypeUId;
		private QueryColumnExpression _localizationExpression;
		bool _isIsLocalizableInitialized;
		private bool _isLocalizable;
		bool _isLocalizationJoinPathInitialized;
		private string _localizationJoinPath;
		private EntitySchemaQueryExpressionType _expressionType;
		private string _path;
		private string _joinPath;
		private string _schemaColumnName;
		private EntitySchemaColumn _schemaColumn;
		private EntitySchemaQueryFunction _function;
		private object _parameterValue;
		private DataValueType _parameterValueForcedType;
		private EntitySchemaQuery _subQuery;
		private bool _isInExpressionTypeChanging;
		private bool _isInExpressionTypeChanged;
		private bool _isInFunctionChanging;
		private bool _isInFunctionChanged;
		private bool _isInParameterValueChanging;
		private bool _isInParameterValueChanged;
		private bool _isInParameterValueForcedTypeChanging;
		private bool _isInParameterValueForcedTypeChanged;

		#endregion

		#region Constructors: Public

		/// <summary>
		/// Initializes a new instance of the <see cref="EntitySchemaQueryExpression"/> class. 
		/// </summary>
		public EntitySchemaQueryExpression()
		{
		}

		/// <summary>
		/// Initializes a new instance of the <see cref="EntitySchemaQueryExpression"/> class. 
		/// </summary>
		/// <param name="expressionType"><see cref="EntitySchemaQueryExpressionType"/>.</param>
		public EntitySchemaQueryExpression(EntitySchemaQueryExpressionType expressionType)
		{
			ExpressionType = expressionType;
		}

		/// <summary>
		/// Initializes a new instance of the <see cref="EntitySchemaQueryExpression"/> class. 
		/// </summary>
		/// <param name="rootSchema"><see cref="EntitySchema"/>.</param>
		/// <param name="schemaColumnPath">Column.Path.</param>
		public EntitySchemaQueryExpression(EntitySchema rootSchema, string schemaColumnPath)
		{
			RootSchema = rootSchema;
			ExpressionType = EntitySchemaQueryExpressionType.SchemaColumn;
			Path = schemaColumnPath;
		}

		/// <summary>
		/// Initializes a new instance of the <see cref="EntitySchemaQueryExpression"/> class. 
		/// </summary>
		/// <param name="rootSchema"><see cref="EntitySchema"/>.</param>
		/// <param name="schemaColumn"><see cref="EntitySchemaColumn"/>.</param>
		/// <param name="schemaColumnPath">Column.Path.</param>
		public EntitySchemaQueryExpression(EntitySchema rootSchema, EntitySchemaColumn schemaColumn, string schemaColumnPath)
		{
			RootSchema = rootSchema;
			ExpressionType = EntitySchemaQueryExpressionType.SchemaColumn;
			SchemaColumn = schemaColumn;
			Path = schemaColumnPath;
		}

		/// <summary>
		/// Initializes a new instance of the <see cref="EntitySchemaQueryExpression"/> class. 
		/// </summary>
		/// <param name="function"><see cref="EntitySchemaQueryFunction"/>.</param>
		public EntitySchemaQueryExpression(EntitySchemaQueryFunction function)
		{
			ExpressionType = EntitySchemaQueryExpressionType.Function;
			Function = function;
		}

		/// <summary>
		/// Initializes a new instance of the <see cref="EntitySchemaQueryExpression"/> class. 
		/// </summary>
		/// <param name="subQuery">SELECT SubQuery.</param>
		public EntitySchemaQueryExpression(EntitySchemaQuery subQuery)
		{
			ExpressionType = EntitySchemaQueryExpressionType.SubQuery;
			SubQuery = subQuery;
		}

		/// <summary>
		/// Initializes a new instance of the <see cref="EntitySchemaQueryExpression"/> class. 
		/// </summary>
		/// <param name="arithmeticOperation">Mathematic operation.</param>
		/// <param name="leftArithmeticOperand">Left value of mathematic operation.</param>
		/// <param name="rightArithmeticOperand">Right value of mathematic operation.</param>
		public EntitySchemaQueryExpression(ArithmeticOperation arithmeticOperation, EntitySchemaQueryExpression leftArithmeticOperand,
			EntitySchemaQueryExpression rightArithmeticOperand)
		{
			ExpressionType = EntitySchemaQueryExpressionType.ArithmeticOperation;
			ArithmeticOperation = arithmeticOperation;
			LeftArithmeticOperand = leftArithmeticOperand;
			RightArithmeticOperand = rightArithmeticOperand;
		}

		/// <summary>
		/// Initializes a new instance of the <see cref="EntitySchemaQueryExpression"/> class.
		/// </summary>
		/// <param name="source"><see cref="EntitySchemaQueryExpression"/>.</param>
		public EntitySchemaQueryExpression(EntitySchemaQueryExpression source) : base(source)
		{
			// Function, SubQuery and both operands are cloned deeply, while RootSchema,
			// SchemaColumn, ParentQuery and SubQueryOptions are shared references. The private
			// path fields are copied directly to avoid re-parsing Path.
			ExpressionType = source.ExpressionType;
			SourceName = source.SourceName;
			SourceAlias = source.SourceAlias;
			_path = source.Path;
			_joinPath = source.JoinPath;
			_schemaColumnName = source.SchemaColumnName;
			RootSchema = source.RootSchema;
			if (RootSchema != null)
			{
				// A column is copied only when there is a root schema; otherwise the copy resolves
				// it again from Path when it is first needed.
				SchemaColumn = source.SchemaColumn;
			}
			if (source.Function != null)
			{
				Function = (EntitySchemaQueryFunction)source.Function.Clone();
			}
			ParameterValue = source.ParameterValue;
			ParameterValueForcedType = source.ParameterValueForcedType;
			if (source.SubQuery != null)
			{
				// SubQueryOptions is assigned after SubQuery because the SubQuery setter resets
				// the options to null.
				SubQuery = (EntitySchemaQuery)source.SubQuery.Clone();
				if (source.SubQueryOptions != null)
				{
					SubQueryOptions = source.SubQueryOptions;
				}
			}
			ArithmeticOperation = source.ArithmeticOperation;
			if (source.LeftArithmeticOperand != null)
			{
				LeftArithmeticOperand = (EntitySchemaQueryExpression)source.LeftArithmeticOperand.Clone();
			}
			if (source.RightArithmeticOperand != null)
			{
				RightArithmeticOperand = (EntitySchemaQueryExpression)source.RightArithmeticOperand.Clone();
			}
			QueryColumnAlias = source.QueryColumnAlias;
			ParentQuery = source.ParentQuery;
		}

		#endregion

		#region Properties: Internal

		internal string ForcedQueryColumnAlias
		{
			get;
			set;
		}

		internal bool UseIsNullFunction
		{
			get;
			set;
		}

		/// <summary>
		/// The value is taken from SchemaColumn on first read and then kept. If no column has
		/// resolved yet, the stored value is returned and nothing is cached, so a later read can
		/// still pick up the column.
		/// </summary>
		internal bool IsLocalizable
		{
			get
			{
				if (_isIsLocalizableInitialized || SchemaColumn == null)
				{
					return _isLocalizable;
				}
				_isLocalizable = SchemaColumn.IsLocalizable;
				_isIsLocalizableInitialized = true;
				return _isLocalizable;
			}
			set
			{
				_isLocalizable = value;
				_isIsLocalizableInitialized = true;
			}
		}

		/// <summary>
		/// This is null for non-localizable terms and is computed once. A root-level column joins
		/// from the root schema, while a joined column joins from its column's parent schema under
		/// the existing JoinPath. For example, JoinPath "Account" gives
		/// "Account.[SysAccountLcz:RecordId]" when the setting is off.
		/// </summary>
		internal string LocalizationJoinPath
		{
			get
			{
				if (!IsLocalizable)
				{
					return null;
				}
				if (_isLocalizationJoinPathInitialized)
				{
					return _localizationJoinPath;
				}
				if (StringUtilities.IsNullOrEmpty(JoinPath))
				{
					_localizationJoinPath = GetSchemaLocalizationJoinPath(RootSchema);
				}
				else
				{
					var schemaJoinPath = GetSchemaLocalizationJoinPath(SchemaColumn.ParentSchema);
					_localizationJoinPath = string.Format("{0}.{1}", JoinPath, schemaJoinPath);
				}
				_isLocalizationJoinPathInitialized = true;
				return _localizationJoinPath;
			}
		}

		internal string ReplacementSourceAlias
		{
			get;
			set;
		}

		internal EntitySchemaQueryExpressionSeparateOption SeparateOption
		{
			get;
			set;
		}

		#endregion

		#region Properties: Public

		/// <summary>
		/// Gets or sets expression type.
		/// </summary>
		/// <value>
		/// Expression type.
		/// </value>
		public EntitySchemaQueryExpressionType ExpressionType
		{
			get
			{
				return _expressionType;
			}
			set
			{
				// The Changing handler can cancel the change through e.Cancel; in that case the
				// field is not assigned and Changed is not raised.
				bool hasChanges = (_expressionType != value);
				if (hasChanges)
				{
					var e = new EntitySchemaQueryExpressionTypeBeforeChangedEventArgs(_expressionType, value);
					OnExpressionTypeChanging(e);
					if (e.Cancel)
					{
						return;
					}
				}
				EntitySchemaQueryExpressionType oldValue = _expressionType;
				_expressionType = value;
				if (hasChanges)
				{
					var e = new EntitySchemaQueryExpressionTypeChangedEventArgs(oldValue, value);
					OnExpressionTypeChanged(e);
				}
			}
		}

		public bool IsBlock
		{
			get;
			set;
		}

		public bool IsNegative
		{
			get;
			set;
		}

		/// <summary>
		/// Gets source name.
		/// </summary>
		/// <value>
		/// Source name.
		/// </value>
		public string SourceName
		{
			get;
			internal set;
		}

		/// <summary>
		/// Gets source alias. Source alias used for identification source with other sources in query.
		/// </summary>
		/// <value>
		/// Source alias.
		/// </value>
		public string SourceAlias
		{
			get;
			internal set;
		}

		/// <summary>
		/// Gets column path schema. <seealso cref="SchemaColumn"/>.
		/// </summary>
		/// <value>
		/// Column path.
		/// </value>
		public string Path
		{
			get
			{
				return _path;
			}
			set
			{
				_path = value;
				if (string.IsNullOrEmpty(value))
				{
					_joinPath = null;
					_schemaColumnName = null;
					return;
				}
				// The split is made at the last dot: "Account.Owner.Name" gives JoinPath
				// "Account.Owner" and column "Name". A leading dot (index 0) is not treated as a
				// separator, so the whole string becomes the column name.
				int dotIndex = _path.LastIndexOf('.');
				if (dotIndex > 0)
				{
					_joinPath = _path.Substring(0, dotIndex);
					_schemaColumnName = _path.Substring(dotIndex + 1);
				}
				else
				{
					_joinPath = null;
					_schemaColumnName = _path;
				}
			}
		}

		/// <summary>
		/// Gets join path.
		/// </summary>
		/// <value>
		/// Join path.
		/// </value>
		public string JoinPath
		{
			get
			{
				return _joinPath;
			}
		}

		/// <summary>
		/// Gets schema column name.
		/// </summary>
		/// <value>
		/// Schema column name.
		/// </value>
		public string SchemaColumnName
		{
			get
			{
				return _schemaColumnName;
			}
		}

		/// <summary>
		/// Gets root schema. It is schema by which the query is built.
		/// </summary>
		/// <value>
		/// Root schema.
		/// </value>
		public EntitySchema RootSchema
		{
			get;
			internal set;
		}

		/// <summary>
		/// Gets schema column.
		/// </summary>
		/// <value>
		/// Schema column.
		/// </value>
		public EntitySchemaColumn SchemaColumn
		{
			get
			{
				// The column is resolved lazily from Path and cached. Changing Path or RootSchema
				// afterwards does not clear a column that has already been resolved.
				return _schemaColumn ?? (_schemaColumn = RootSchema?.GetSchemaColumnByPath(Path));
			}
			internal set
			{
				_schemaColumn = value;
			}
		}

		/// <summary>
		/// Gets or sets SELECT columns function.
		/// </summary>
		/// <value>
		/// Function.
		/// </value>
		public EntitySchemaQueryFunction Function
		{
			get
			{
				return _function;
			}
			set
			{
				// This is true whenever the old and new values differ by Equals, including a
				// change to or from null.
				bool hasChanges = ((_function != null) && !_function.Equals(value)) || (!object.Equals(_function, value));
				if (hasChanges)
				{
					var e = new EntitySchemaQueryPropertyBeforeChangedEventArgs<EntitySchemaQueryFunction>(_function, value);
					OnFunctionChanging(e);
					if (e.Cancel)
					{
						return;
					}
				}
				EntitySchemaQueryFunction oldValue = _function;
				_function = value;
				if (hasChanges)
				{
					var e = new EntitySchemaQueryPropertyChangedEventArgs<EntitySchemaQueryFunction>(oldValue, value);
					OnFunctionChanged(e);
				}
			}
		}

		/// <summary>
		/// Gets value indicating that the expression is aggregation function.
		/// </summary>
		/// <value>
		/// <c>True</c> - Is aggregation function, <c>false</c> - not.
		/// </value>
		public bool IsAggregationFunction
		{
			get
			{
				return (ExpressionType == EntitySchemaQueryExpressionType.Function) && (Function is EntitySchemaAggregationQueryFunction);
			}
		}

		/// <summary>
		/// Gets value indicating that the expression is subquery.
		/// </summary>
		/// <value>
		/// <c>True</c> - Is subquery, <c>false</c> - not.
		/// </value>
		public bool IsSubQuery
		{
			get
			{
				return (ExpressionType == EntitySchemaQueryExpressionType.SubQuery);
			}
		}

		/// <summary>
		/// Gets or sets parameter value.
		/// </summary>
		/// <value>
		/// Parameter value.
		/// </value>
		public object ParameterValue
		{
			get
			{
				return _parameterValue;
			}
			set
			{
				bool hasChanges = ((_parameterValue != null) && !_parameterValue.Equals(value)) || (!object.Equals(_parameterValue, value));
				if (hasChanges)
				{
					var e = new EntitySchemaQueryPropertyBeforeChangedEventArgs<object>(_parameterValue, value);
					OnParameterValueChanging(e);
					if (e.Cancel)
					{
						return;
					}
				}
				object oldValue = _parameterValue;
				_parameterValue = value;
				if (hasChanges)
				{
					var e = new EntitySchemaQueryPropertyChangedEventArgs<object>(oldValue, value);
					OnParameterValueChanged(e);
				}
			}
		}

		/// <summary>
		/// Gets or sets forcible data type of parameter value.
		/// </summary>
		/// <value>
		/// Forcible data type of parameter.
		/// </value>
		public DataValueType ParameterValueForcedType
		{
			get
			{
				return _parameterValueForcedType;
			}
			set
			{
				bool hasChanges = ((_parameterValueForcedType != null) && !_parameterValueForcedType.Equals(value)) || (!object.Equals(_parameterValueForcedType, value));
				if (hasChanges)
				{
					var e = new EntitySchemaQueryPropertyBeforeChangedEventArgs<DataValueType>(_parameterValueForcedType, value);
					OnParameterValueForcedTypeChanging(e);
					if (e.Cancel)
					{
						return;
					}
				}
				DataValueType oldValue = _parameterValueForcedType;
				_parameterValueForcedType = value;
				if (hasChanges)
				{
					var e = new EntitySchemaQueryPropertyChangedEventArgs<DataValueType>(oldValue, value);
					OnParameterValueForcedTypeChanged(e);
				}
			}
		}

		/// <summary>
		/// Gets or sets the display text of the parameter value.
		/// </summary>
		/// <value>
		/// The display text of the parameter value.
		/// </value>
		public string DisplayValue
		{
			get;
			set;
		}

		/// <summary>
		/// Gets or sets a subquery.
		/// </summary>
		/// <value>
		/// SubQuery.
		/// </value>
		public EntitySchemaQuery SubQuery
		{
			get
			{
				return _subQuery;
			}
			set
			{
				if (_subQuery == value)
				{
					return;
				}
				_subQuery = value;
				// Replacing the subquery discards options that were set for the previous one.
				SubQueryOptions = null;
			}
		}

		/// <summary>
		/// Gets or sets a subquery options.
		/// </summary>
		/// <value>
		/// SubQuery options.
		/// </value>
		public EntitySchemaQueryOptions SubQueryOptions
		{
			get;
			set;
		}

		/// <summary>
		/// Gets query column alias.
		/// </summary>
		/// <value>
		/// Query column alias.
		/// </value>
		public string QueryColumnAlias
		{
			get;
			internal set;
		}

		/// <summary>
		/// Gets parent query.
		/// </summary>
		/// <value>
		/// Parent query.
		/// </value>
		public EntitySchemaQuery ParentQuery
		{
			get;
			set;
		}

		/// <summary>
		/// Gets or sets arithmetic operation type. It works in combination with LeftArithmeticOperand and RightArithmeticOperand properties.
		/// </summary>
		/// <value>
		/// Arithmetic operation.
		/// </value>
		public ArithmeticOperation ArithmeticOperation
		{
			get;
			set;
		}

		/// <summary>
		/// Gets or sets an expression that works in combination with ArithmeticOperation and RightArithmeticOperand properties.
		/// </summary>
		/// <value>
		/// Left value of arithmetic expression.
		/// </value>
		public EntitySchemaQueryExpression LeftArithmeticOperand
		{
			get;
			set;
		}

		/// <summary>
		/// Gets or sets an expression that works in combination with ArithmeticOperation and LeftArithmeticOperand properties.
		/// </summary>
		/// <value>
		/// Right value of arithmetic expression.
		/// </value>
		public EntitySchemaQueryExpression RightArithmeticOperand
		{
			get;
			set;
		}

		#endregion

		#region Events: Public

		/// <summary>
		/// Occurs before change expression type (ExpressionType propeprty).
		/// </summary>
		public event EventHandler<EntitySchemaQueryExpressionTypeBeforeChangedEventArgs> ExpressionTypeChanging;

		/// <summary>
		/// Gets value indicating that flow in ExpressionTypeChanging event.
		/// </summary>
		public bool IsInExpressionTypeChanging
		{
			get
			{
				return _isInExpressionTypeChanging;
			}
		}

		/// <summary>
		/// Launches event ExpressionTypeChanging.
		/// </summary>
		/// <param name="e"><see cref="EntitySchemaQueryExpressionTypeBeforeChangedEventArgs"/> instance containing the event data.</param>
		protected virtual void OnExpressionTypeChanging(EntitySchemaQueryExpressionTypeBeforeChangedEventArgs e)
		{
			var handler = ExpressionTypeChanging;
			// The flag stops a handler from re-entering: if the handler sets the property again,
			// the nested change is applied without raising the event a second time. The same
			// pattern is used by every Changing and Changed event below.
			if ((handler != null) && (!_isInExpressionTypeChanging))
			{
				_isInExpressionTypeChanging = true;
				try
				{
					handler(this, e);
				}
				finally
				{
					_isInExpressionTypeChanging = false;
				}
			}
		}

		/// <summary>
		/// Occurs after change type of the expression (ExpressionType property).
		/// </summary>
		public event EventHandler<EntitySchemaQueryExpressionTypeChangedEventArgs> ExpressionTypeChanged;

		/// <summary>
		/// Gets value indicating that flow in ExpressionTypeChanged event.
		/// </summary>
		public bool IsInExpressionTypeChanged
		{
			get
			{
				return _isInExpressionTypeChanged;
			}
		}

		/// <summary>
		/// Launches event ExpressionTypeChanged.
		/// </summary>
		/// <param name="e"><see cref="EntitySchemaQueryExpressionTypeChangedEventArgs"/> instance containing the event data.</param>
		protected virtual void OnExpressionTypeChanged(EntitySchemaQueryExpressionTypeChangedEventArgs e)
		{
			var handler = ExpressionTypeChanged;
			if ((handler != null) && (!_isInExpressionTypeChanged))
			{
				_isInExpressionTypeChanged = true;
				try
				{
					handler(this, e);
				}
				finally
				{
					_isInExpressionTypeChanged = false;
				}
			}
		}

		/// <summary>
		/// Occurs before change function (Function property).
		/// </summary>
		public event EventHandler<EntitySchemaQueryPropertyBeforeChangedEventArgs<EntitySchemaQueryFunction>> FunctionChanging;

		/// <summary>
		/// Gets value indicating that flow in FunctionChanging event.
		/// </summary>
		public bool IsInFunctionChanging
		{
			get
			{
				return _isInFunctionChanging;
			}
		}

		/// <summary>
		/// Launches event FunctionChanging.
		/// </summary>
		/// <param name="e"><see cref="EntitySchemaQueryPropertyBeforeChangedEventArgs{T}"/> instance containing the event data.</param>
		protected virtual void OnFunctionChanging(EntitySchemaQueryPropertyBeforeChangedEventArgs<EntitySchemaQueryFunction> e)
		{
			var handler = FunctionChanging;
			if ((handler != null) && (!_isInFunctionChanging))
			{
				_isInFunctionChanging = true;
				try
				{
					handler(this, e);
				}
				finally
				{
					_isInFunctionChanging = false;
				}
			}
		}

		/// <summary>
		/// Occurs after change function (Function property).
		/// </summary>
		public event EventHandler<EntitySchemaQueryPropertyChangedEventArgs<EntitySchemaQueryFunction>> FunctionChanged;

		/// <summary>
		/// Gets value indicating that flow in FunctionChanged event.
		/// </summary>
		public bool IsInFunctionChanged
		{
			get
			{
				return _isInFunctionChanged;
			}
		}

		/// <summary>
		/// Launches event FunctionChanged.
		/// </summary>
		/// <param name="e"><see cref="EntitySchemaQueryPropertyChangedEventArgs{T}"/> instance containing the event data.</param>
		protected virtual void OnFunctionChanged(EntitySchemaQueryPropertyChangedEventArgs<EntitySchemaQueryFunction> e)
		{
			var handler = FunctionChanged;
			if ((handler != null) && (!_isInFunctionChanged))
			{
				_isInFunctionChanged = true;
				try
				{
					handler(this, e);
				}
				finally
				{
					_isInFunctionChanged = false;
				}
			}
		}

		/// <summary>
		/// Occurs before change value of parameter (ParameterValue property).
		/// </summary>
		public event EventHandler<EntitySchemaQueryPropertyBeforeChangedEventArgs<object>> ParameterValueChanging;

		/// <summary>
		/// Gets value indicating that flow in ParameterValueChanging event.
		/// </summary>
		public bool IsInParameterValueChanging
		{
			get
			{
				return _isInParameterValueChanging;
			}
		}

		/// <summary>
		/// Launches event ParameterValueChanging.
		/// </summary>
		/// <param name="e"><see cref="EntitySchemaQueryPropertyBeforeChangedEventArgs{T}"/> instance containing the event data.</param>
		protected virtual void OnParameterValueChanging(EntitySchemaQueryPropertyBeforeChangedEventArgs<object> e)
		{
			var handler = ParameterValueChanging;
			if ((handler != null) && (!_isInParameterValueChanging))
			{
				_isInParameterValueChanging = true;
				try
				{
					handler(this, e);
				}
				finally
				{
					_isInParameterValueChanging = false;
				}
			}
		}

		/// <summary>
		/// Occurs after change value of parameter (ParameterValue property).
		/// </summary>
		public event EventHandler<EntitySchemaQueryPropertyChangedEventArgs<object>> ParameterValueChanged;

		/// <summary>
		/// Gets value indicating that flow in ParameterValueChanged event.
		/// </summary>
		public bool IsInParameterValueChanged
		{
			get
			{
				return _isInParameterValueChanged;
			}
		}

		/// <summary>
		/// Launches event ParameterValueChanged.
		/// </summary>
		/// <param name="e"><see cref="EntitySchemaQueryPropertyChangedEventArgs{T}"/> instance containing the event data.</param>
		protected virtual void OnParameterValueChanged(EntitySchemaQueryPropertyChangedEventArgs<object> e)
		{
			var handler = ParameterValueChanged;
			if ((handler != null) && (!_isInParameterValueChanged))
			{
				_isInParameterValueChanged = true;
				try
				{
					handler(this, e);
				}
				finally
				{
					_isInParameterValueChanged = false;
				}
			}
		}

		/// <summary>
		/// Occurs before change forcible type of parameter value (ParameterValueForcedType property).
		/// </summary>
		public event EventHandler<EntitySchemaQueryPropertyBeforeChangedEventArgs<DataValueType>> ParameterValueForcedTypeChanging;

		/// <summary>
		/// Gets value indicating that flow in ParameterValueForcedTypeChanging event.
		/// </summary>
		public bool IsInParameterValueForcedTypeChanging
		{
			get
			{
				return _isInParameterValueForcedTypeChanging;
			}
		}

		/// <summary>
		/// Launches event ParameterValueForcedTypeChanging.
		/// </summary>
		/// <param name="e"><see cref="EntitySchemaQueryPropertyBeforeChangedEventArgs{T}"/> instance containing the event data.</param>
		protected virtual void OnParameterValueForcedTypeChanging(EntitySchemaQueryPropertyBeforeChangedEventArgs<DataValueType> e)
		{
			var handler = ParameterValueForcedTypeChanging;
			if ((handler != null) && (!_isInParameterValueForcedTypeChanging))
			{
				_isInParameterValueForcedTypeChanging = true;
				try
				{
					handler(this, e);
				}
				finally
				{
					_isInParameterValueForcedTypeChanging = false;
				}
			}
		}

		/// <summary>
		/// Occurs after change forcible type of parameter value (ParameterValueForcedType property).
		/// </summary>
		public event EventHandler<EntitySchemaQueryPropertyChangedEventArgs<DataValueType>> ParameterValueForcedTypeChanged;

		/// <summary>
		/// Gets value indicating that flow in ParameterValueForcedTypeChanged event.
		/// </summary>
		public bool IsInParameterValueForcedTypeChanged
		{
			get
			{
				return _isInParameterValueForcedTypeChanged;
			}
		}

		/// <summary>
		/// Launches event ParameterValueForcedTypeChanged.
		/// </summary>
		/// <param name="e"><see cref="EntitySchemaQueryPropertyChangedEventArgs{T}"/> instance containing the event data.</param>
		protected virtual void OnParameterValueForcedTypeChanged(EntitySchemaQueryPropertyChangedEventArgs<DataValueType> e)
		{
			var handler = ParameterValueForcedTypeChanged;
			if ((handler != null) && (!_isInParameterValueForcedTypeChanged))
			{
				_isInParameterValueForcedTypeChanged = true;
				try
				{
					handler(this, e);
				}
				finally
				{
					_isInParameterValueForcedTypeChanged = false;
				}
			}
		}

		#endregion

		#region Methods: Private

		/// <summary>
		/// Builds a Parameter term with a new UId, used by the operators that take a double as the
		/// right operand.
		/// </summary>
		private static EntitySchemaQueryExpression CreateParameterExpression(object parameterValue)
		{
			EntitySchemaQueryExpression result = new EntitySchemaQueryExpression(EntitySchemaQueryExpressionType.Parameter) {
				ParameterValue = parameterValue,
				UId = Guid.NewGuid()
			};
			return result;
		}

		private string GetSchemaColumnSourceName()
		{
			if (SchemaColumn == null || SchemaColumn.ParentMetaSchema == null)
			{
				return SourceName;
			}
			return SchemaColumn.ParentMetaSchema.Name;
		}

		/// <summary>
		/// Builds IsNull(check, replacement) over two copies of this expression and caches the
		/// result in _localizationExpression, so later calls return the same object even if
		/// settings such as SourceAlias or ParentQuery have changed since.
		/// </summary>
		private QueryColumnExpression GetLocalizationQueryColumnExpression(DBSecurityEngine dbSecurityEngine)
		{
			if (_localizationExpression != null)
			{
				return _localizationExpression;
			}
			var schemaColumnSourceName = GetSchemaColumnSourceName();
			// Without read access the whole term becomes a constant null, and that null is cached
			// as well.
			if (!dbSecurityEngine.GetIsEntitySchemaColumnReadingAllowed(schemaColumnSourceName, SchemaColumnName))
			{
				return _localizationExpression = Column.Const(null);
			}
			EntitySchemaQueryExpression leftExpression = new EntitySchemaQueryExpression(this) {
				UseIsNullFunction = false
			};
			// The replacement copy is marked not localizable and given a fresh UId so it is
			// treated as a separate term; it may also be pointed at ReplacementSourceAlias instead
			// of this term's source alias.
			EntitySchemaQueryExpression rightExpression = new EntitySchemaQueryExpression(this) {
				UseIsNullFunction = false,
				IsLocalizable = false,
				UId = Guid.NewGuid()
			};
			if (StringUtilities.IsNotNullOrEmpty(ReplacementSourceAlias))
			{
				rightExpression.SourceAlias = ReplacementSourceAlias;
			}
			EntitySchemaQueryFunction isNullFunction = new EntitySchemaIsNullQueryFunction(ParentQuery) {
				CheckExpression = leftExpression,
				ReplacementExpression = rightExpression
			};
			// The alias moves to the wrapping function expression, so the result column keeps this
			// term's QueryColumnAlias.
			EntitySchemaQueryExpression leftExpr = new EntitySchemaQueryExpression(isNullFunction) {
				QueryColumnAlias = QueryColumnAlias
			};
			return _localizationExpression = leftExpr.CreateQueryColumnExpression(dbSecurityEngine);
		}

		/// <summary>
		/// A caption is built as "left op right", for example "Amount * Quantity". This requires
		/// both operands to be set, and any operation other than the four listed throws.
		/// </summary>
		private string GetArithmeticExpressionCaption()
		{
			string operation;
			switch (ArithmeticOperation)
			{
				case ArithmeticOperation.Add:
					operation = " + ";
					break;
				case ArithmeticOperation.Subtract:
					operation = " - ";
					break;
				case ArithmeticOperation.Multiply:
					operation = " * ";
					break;
				case ArithmeticOperation.Divide:
					operation = " / ";
					break;
				default:
					throw new UnsupportedTypeException(ArithmeticOperation.ToString());
			}
			return LeftArithmeticOperand.GetCaption() + operation + RightArithmeticOperand.GetCaption();
		}

		private DataValueType GetParameterResultDataValueType(DataValueTypeManager dataValueTypeManager)
		{
			// A forced type takes priority over the runtime type of the value. A null value is
			// accepted only when a forced type exists, because the value alone cannot give a type.
			if ((ParameterValue == null) && (ParameterValueForcedType == null))
			{
				throw new InvalidObjectStateException(new LocalizableString("DorraVex.Core", "EntitySchemaQueryExpression.Exception.ParameterValueAndParameterValueTypeAreNull"), SchemaColumnName);
			}
			if (ParameterValueForcedType != null)
			{
				return ParameterValueForcedType;
			}
			Type valueType = ParameterValue.GetType();
			if (valueType == typeof(string))
			{
				return dataValueTypeManager.GetInstanceByName("Text");
			}
			if (valueType == typeof(int))
			{
				return dataValueTypeManager.GetInstanceByName("Integer");
			}
			// All floating and decimal CLR values map to Float2, whatever their precision.
			if ((valueType == typeof(float)) || (valueType == typeof(double)) || (valueType == typeof(decimal)))
			{
				return dataValueTypeManager.GetInstanceByName("Float2");
			}
			if (valueType == typeof(bool))
			{
				return dataValueTypeManager.GetInstanceByName("Boolean");
			}
			if (valueType == typeof(DateTime))
			{
				return dataValueTypeManager.GetInstanceByName("DateTime");
			}
			if (valueType == typeof(Guid))
			{
				return dataValueTypeManager.GetInstanceByName("Guid");
			}
			if (valueType == typeof(TimeSpan))
			{
				return dataValueTypeManager.GetInstanceByName("Time");
			}
			throw new UnsupportedTypeException(valueType);
		}

		private DataValueType GetSubQueryResultDataValueType(DataValueTypeManager dataValueTypeManager)
		{
			if (SubQuery == null)
			{
				throw new InvalidObjectStateException(new LocalizableString("DorraVex.Core", "EntitySchemaQueryExpression.Exception.ParameterValueIsNull"), "SubQuery");
			}
			DataValueType resultDataValueType = null;
			// Exactly one selected column is required; a second selected column or none at all
			// throws.
			foreach (var queryColumn in SubQuery.Columns)
			{
				if (queryColumn.IsSelecting)
				{
					if (resultDataValueType == null)
					{
						resultDataValueType = queryColumn.GetResultDataValueType(dataValueTypeManager);
					}
					else
					{
						throw new InvalidObjectStateException();
					}
				}
			}
			if (resultDataValueType == null)
			{
				throw new InvalidObjectStateException("EntitySchemaQueryColumn.Exception.EmptySelectQueryColumns");
			}
			return resultDataValueType;
		}

		private DataValueType GetArithmeticOperationResultDataValueType(DataValueTypeManager dataValueTypeManager)
		{
			DataValueType leftValueType = LeftArithmeticOperand?.GetResultDataValueType(dataValueTypeManager);
			DataValueType rightValueType = RightArithmeticOperand?.GetResultDataValueType(dataValueTypeManager);
			var leftIsInteger = leftValueType is IntegerDataValueType;
			var rightIsInteger = rightValueType is IntegerDataValueType;
			var leftIsFloat = leftValueType is FloatDataValueType;
			var rightIsFloat = rightValueType is FloatDataValueType;
			// The rules run in order: integer with float takes the right-hand float type; integer
			// divided by integer gives Float2; float with float keeps the type with the higher
			// precision, and the right one on a tie; otherwise the left type, or else the right
			// type, is used. Float with integer therefore keeps the left float type.
			if (leftIsInteger & rightIsFloat)
			{
				return rightValueType;
			}
			if ((ArithmeticOperation == ArithmeticOperation.Divide) && leftIsInteger && rightIsInteger)
			{
				return dataValueTypeManager.GetInstanceByName("Float2");
			}
			if (leftIsFloat && rightIsFloat)
			{
				int leftPrecision = (leftValueType as FloatDataValueType).Precision;
				int rightPrecision = (rightValueType as FloatDataValueType).Precision;
				return (leftPrecision > rightPrecision) ? leftValueType : rightValueType;
			}
			if (leftValueType != null)
			{
				return leftValueType;
			}
			if (rightValueType != null)
			{
				return rightValueType;
			}
			throw new InvalidObjectStateException(string.Format(new LocalizableString("DorraVex.Core", "EntitySchemaQueryExpression.Exception.TwoParameterValuesAreNull")
					.ToString(),
				ExpressionType.ToString(),
				"LeftArithmeticOperand",
				"RightArithmeticOperand"));
		}

		private DataValueTypeManager GetDataValueTypeManager(UserConnection userConnection)
		{
			// The manager from the first connection is cached; later calls with another connection
			// still get that first manager.
			return _dataValueTypeManager ?? (_dataValueTypeManager = userConnection.DataValueTypeManager);
		}

		private DataValueTypeManager GetMetaDataValueTypeManager()
		{
			return _dataValueTypeManager
				?? (RootSchema?.Manager.Provider.GetManager("DataValueTypeManager") as DataValueTypeManager)
				?? LeftArithmeticOperand?.GetMetaDataValueTypeManager()
				?? RightArithmeticOperand?.GetMetaDataValueTypeManager();
		}

		private string GetParentQueryRootSchemaAlias()
		{
			// This returns null when there is no parent query, and the caller then falls back to
			// the root schema name.
			return ParentQuery?.GetRootSchemaAlias(ParentQuery.RootSchema?.Name);
		}

		private QueryColumnExpression CreateSchemaColumnQueryColumnExpression(DBSecurityEngine dbSecurityEngine)
		{
			QueryColumnExpression result;
			// With no SourceName set, the root schema becomes the source, and the parent query's
			// root alias is preferred over the schema name. This assigns SourceName and
			// SourceAlias on the instance, so later calls keep these values.
			if (StringUtilities.IsNullOrEmpty(SourceName))
			{
				SourceName = RootSchema.Name;
				var rootSchemaAlias = GetParentQueryRootSchemaAlias();
				SourceAlias = rootSchemaAlias ?? RootSchema.Name;
			}
			string sourceName = GetSchemaColumnSourceName();
			// Secure-typed values are hidden before any permission check, so HideSecurityValue
			// wins even when reading the column would be allowed.
			if ((ParentQuery != null) && ParentQuery.HideSecurityValue && SchemaColumn.DataValueType.IsSecure)
			{
				result = Column.Const(null);
			}
			else if (((ParentQuery != null) && !ParentQuery.UseAdminRights) || dbSecurityEngine.GetIsEntitySchemaColumnReadingAllowed(sourceName, SchemaColumnName))
			{
				result = new QueryColumnExpression(SourceAlias, SchemaColumnName);
			}
			else
			{
				result = Column.Const(null);
			}
			return result;
		}

		private QueryColumnExpression CreateParameterQueryColumnExpression(DBSecurityEngine dbSecurityEngine)
		{
			var parameter = new QueryParameter(ParameterValue) {
				ValueType = GetParameterResultDataValueType(GetDataValueTypeManager(dbSecurityEngine.UserConnection))
			};
			return new QueryColumnExpression(parameter);
		}

		private QueryColumnExpression CreateSubQueryQueryColumnExpression(DBSecurityEngine dbSecurityEngine)
		{
			if (SubQueryOptions == null)
			{
				return new QueryColumnExpression(SubQuery.GetSelectQuery(dbSecurityEngine.UserConnection));
			}
			return new QueryColumnExpression(SubQuery.GetSelectQuery(dbSecurityEngine.UserConnection, SubQueryOptions));
		}

		private QueryColumnExpression CreateArithmeticOperationQueryColumnExpression(DBSecurityEngine dbSecurityEngine)
		{
			return new QueryColumnExpression(ArithmeticOperation, LeftArithmeticOperand.CreateQueryColumnExpression(dbSecurityEngine), RightArithmeticOperand.CreateQueryColumnExpression(dbSecurityEngine));
		}

		private string GetSchemaLocalizationJoinPath(string schemaName)
		{
			// Schema names that already start with "Sys" only get "Lcz" appended; any other name
			// also gets "Sys" in front. For example, "Contact" gives "[SysContactLcz:RecordId]"
			// and "SysAdminUnit" gives "[SysAdminUnitLcz:RecordId]".
			var lczSchemaName = schemaName.StartsWith("Sys") ? $"{schemaName}Lcz" : $"Sys{schemaName}Lcz";
			return $"[{lczSchemaName}:RecordId]";
		}

		private string GetSchemaLocalizationJoinPath(EntitySchema schema)
		{
			// When the global setting is off, the name is built from the schema name; when it is
			// on, the schema's own LocalizationSchemaName is used.
			if (!GlobalAppSettings.UseEntitySchemaLczNaming)
			{
				return GetSchemaLocalizationJoinPath(schema.Name);
			}
			var lczSchemaName = schema.LocalizationSchemaName;
			return $"[{lczSchemaName}:RecordId]";
		}

		#endregion

		#region Methods: Protected

		protected override void ApplyMetaDataValue(DataReader reader)
		{
			base.ApplyMetaDataValue(reader);
			Guid guid;
			string valueAsString;

			switch (reader.CurrentName)
			{
				case ExpressionTypePropertyName:
					ExpressionType = reader.GetEnumValue<EntitySchemaQueryExpressionType>();
					break;

				case IsBlockPropertyName:
					IsBlock = reader.GetBoolValue();
					break;

				case IsNegativePropertyName:
					IsNegative = reader.GetBoolValue();
					break;

				case SourceNamePropertyName:
					SourceName = reader.GetStringValue();
					break;

				case SourceAliasPropertyName:
					SourceAlias = reader.GetStringValue();
					break;

				case PathPropertyName:
					Path = reader.GetStringValue();
					break;

				case QueryColumnAliasPropertyName:
					QueryColumnAlias = reader.GetStringValue();
					break;

				case FunctionTypeNamePropertyName:
					_functionTypeName = reader.GetStringValue();
					break;

				// An empty Guid means no forced type was stored, so reading stops for this
				// property.
				case ParameterValueForcedTypePropertyName:
					guid = reader.GetGuidValue();
					if (guid.Equals(Guid.Empty))
					{
						return;
					}
					var dataValueTypeManager = GetMetaDataValueTypeManager();
					ParameterValueForcedType = dataValueTypeManager.GetInstanceByUId(guid);
					break;

				case ParameterValueTypeUIdPropertyName:
					_parameterValueTypeUId = reader.GetGuidValue();
					break;

				// ParameterValue is converted using the forced type or the stored type UId, so one
				// of those properties must be read before this one. If the resolved CLR type is
				// null, the raw string is kept.
				case ParameterValuePropertyName:
					valueAsString = reader.GetStringValue();
					if (string.IsNullOrEmpty(valueAsString))
					{
						return;
					}
					Type forcedType;
					if (ParameterValueForcedType == null)
					{
						var dVTManager = GetMetaDataValueTypeManager();
						forcedType = dVTManager.GetInstanceByUId(_parameterValueTypeUId).ValueType;
					}
					else
					{
						forcedType = ParameterValueForcedType.ValueType;
					}
					ParameterValue = (forcedType == null) ? valueAsString : DataTypeUtilities.ValueAsType(valueAsString, forcedType);
					break;

				// The subquery content is not restored; only an empty marker object is written for
				// it.
				case SubQueryPropertyName:
					break;

				// This relies on the function type name having been read first. An unknown type
				// name leaves Function null, and its nested content is then not consumed.
				case FunctionPropertyName:
					switch (_functionTypeName)
					{
						case "EntitySchemaAggregationQueryFunction":
							Function = new EntitySchemaAggregationQueryFunction(ParentQuery);
							break;

						case "EntitySchemaIsNullQueryFunction":
							Function = new EntitySchemaIsNullQueryFunction(ParentQuery);
							break;
					}
					if (Function == null)
					{
						return;
					}
					reader.ReadInto();
					Function.ReadMetaData(reader);
					reader.ReadOut();
					break;

				case ArithmeticOperationPropertyName:
					ArithmeticOperation = reader.GetEnumValue<ArithmeticOperation>();
					break;

				case LeftArithmeticOperandPropertyName:
					LeftArithmeticOperand = new EntitySchemaQueryExpression {
						_dataValueTypeManager = GetMetaDataValueTypeManager()
					};
					reader.ReadInto();
					LeftArithmeticOperand.ReadMetaData(reader);
					reader.ReadOut();
					break;

				case RightArithmeticOperandPropertyName:
					RightArithmeticOperand = new EntitySchemaQueryExpression {
						_dataValueTypeManager = GetMetaDataValueTypeManager()
					};
					reader.ReadInto();
					RightArithmeticOperand.ReadMetaData(reader);
					reader.ReadOut();
					break;
			}
		}

		#endregion

		#region Methods: Internal

		internal void AddUsingJoinedExpressions(Collection<EntitySchemaQueryExpression> expressions)
		{
			// Only schema columns that have a JoinPath are collected. Other kinds of terms pass
			// the request on to their nested function, subquery or operands.
			switch (_expressionType)
			{
				case EntitySchemaQueryExpressionType.SchemaColumn:
					if (!string.IsNullOrEmpty(JoinPath))
					{
						expressions.Add(this);
					}
					break;

				case EntitySchemaQueryExpressionType.Function:
					if (Function == null)
					{
						return;
					}
					Function.AddUsingJoinedExpressions(expressions);
					break;

				case EntitySchemaQueryExpressionType.SubQuery:
					if (SubQuery == null)
					{
						return;
					}
					SubQuery.AddUsingJoinedExpressions(expressions);
					break;

				case EntitySchemaQueryExpressionType.ArithmeticOperation:
					if (LeftArithmeticOperand != null)
					{
						LeftArithmeticOperand.AddUsingJoinedExpressions(expressions);
					}
					if (RightArithmeticOperand != null)
					{
						RightArithmeticOperand.AddUsingJoinedExpressions(expressions);
					}
					break;
			}
		}

		#endregion

		#region Operators: public

		/// <summary>
		/// Addition operator.
		/// </summary>
		/// <param name="leftOperand">Left operand.</param>
		/// <param name="rightOperand">Right operand.</param>
		/// <returns>Result of operator.</returns>
		public static EntitySchemaQueryExpression operator +(EntitySchemaQueryExpression leftOperand, EntitySchemaQueryExpression rightOperand)
		{
			return new EntitySchemaQueryExpression(ArithmeticOperation.Add, leftOperand, rightOperand);
		}

		/// <summary>
		/// Addition operator.
		/// </summary>
		/// <param name="leftOperand">Left operand.</param>
		/// <param name="rightOperand">Right operand.</param>
		/// <returns>Result of operator.</returns>
		public static EntitySchemaQueryExpression operator +(EntitySchemaQueryExpression leftOperand, double rightOperand)
		{
			return new EntitySchemaQueryExpression(ArithmeticOperation.Add, leftOperand, CreateParameterExpression(rightOperand));
		}

		/// <summary>
		/// Subtraction operator.
		/// </summary>
		/// <param name="leftOperand">Left operand.</param>
		/// <param name="rightOperand">Right operand.</param>
		/// <returns>Result of operator.</returns>
		public static EntitySchemaQueryExpression operator -(EntitySchemaQueryExpression leftOperand, EntitySchemaQueryExpression rightOperand)
		{
			return new EntitySchemaQueryExpression(ArithmeticOperation.Subtract, leftOperand, rightOperand);
		}

		/// <summary>
		/// Subtraction operator.
		/// </summary>
		/// <param name="leftOperand">Left operand.</param>
		/// <param name="rightOperand">Right operand.</param>
		/// <returns>Result of operator.</returns>
		public static EntitySchemaQueryExpression operator -(EntitySchemaQueryExpression leftOperand, double rightOperand)
		{
			return new EntitySchemaQueryExpression(ArithmeticOperation.Subtract, leftOperand, CreateParameterExpression(rightOperand));
		}

		/// <summary>
		/// Multiplication operator.
		/// </summary>
		/// <param name="leftOperand">Left operand.</param>
		/// <param name="rightOperand">Right operand.</param>
		/// <returns>Result of operator.</returns>
		public static EntitySchemaQueryExpression operator *(EntitySchemaQueryExpression leftOperand, EntitySchemaQueryExpression rightOperand)
		{
			return new EntitySchemaQueryExpression(ArithmeticOperation.Multiply, leftOperand, rightOperand);
		}

		/// <summary>
		/// Multiplication operator.
		/// </summary>
		/// <param name="leftOperand">Left operand.</param>
		/// <param name="rightOperand">Right operand.</param>
		/// <returns>Result of operator.</returns>
		public static EntitySchemaQueryExpression operator *(EntitySchemaQueryExpression leftOperand, double rightOperand)
		{
			return new EntitySchemaQueryExpression(ArithmeticOperation.Multiply, leftOperand, CreateParameterExpression(rightOperand));
		}

		/// <summary>
		/// Division operator.
		/// </summary>
		/// <param name="leftOperand">Left operand.</param>
		/// <param name="rightOperand">Right operand.</param>
		/// <returns>Result of operator.</returns>
		public static EntitySchemaQueryExpression operator /(EntitySchemaQueryExpression leftOperand, EntitySchemaQueryExpression rightOperand)
		{
			return new EntitySchemaQueryExpression(ArithmeticOperation.Divide, leftOperand, rightOperand);
		}

		/// <summary>
		/// Division operator.
		/// </summary>
		/// <param name="leftOperand">Left operand.</param>
		/// <param name="rightOperand">Right operand.</param>
		/// <returns>Result of operator.</returns>
		public static EntitySchemaQueryExpression operator /(EntitySchemaQueryExpression leftOperand, double rightOperand)
		{
			return new EntitySchemaQueryExpression(ArithmeticOperation.Divide, leftOperand, CreateParameterExpression(rightOperand));
		}

		/// <summary>
		/// Gets the join path of the specified column path.
		/// </summary>
		/// <param name="columnPath"> ColumnPath.</param>
		/// <returns>Join path.</returns>
		public static string GetJoinPath(string columnPath)
		{
			if (string.IsNullOrEmpty(columnPath))
			{
				throw new ArgumentNullOrEmptyException("columnPath");
			}
			// This splits the same way as Path, but returns an empty string rather than null when
			// there is no join part, and throws on null or empty input.
			int dotIndex = columnPath.LastIndexOf('.');
			if (dotIndex <= 0)
			{
				return string.Empty;
			}
			return columnPath.Substring(0, dotIndex);
		}

		#endregion

		#region Methods: Public

		/// <summary>
		/// Writes the metadata of the entity schema query expression.
		/// </summary>
		/// <param name="writer"><see cref="DataWriter"/> of the target.</param>
		public override void WriteMetaData(DataWriter writer)
		{
			base.WriteMetaData(writer);
			writer.WriteValue(ExpressionTypePropertyName, ExpressionType, EntitySchemaQueryExpressionType.SchemaColumn);
			writer.WriteValue(IsBlockPropertyName, IsBlock, false);
			writer.WriteValue(IsNegativePropertyName, IsNegative, false);
			writer.WriteValue(SourceNamePropertyName, SourceName, string.Empty);
			writer.WriteValue(SourceAliasPropertyName, SourceAlias, string.Empty);
			writer.WriteValue(PathPropertyName, Path, string.Empty);
			if (Function != null)
			{
				writer.WriteValue(FunctionTypeNamePropertyName, Function.GetType().Name, string.Empty);
			}
			if (ParameterValueForcedType != null)
			{
				writer.WriteValue(ParameterValueForcedTypePropertyName, ParameterValueForcedType.UId, Guid.Empty);
			}
			if (ParameterValue != null)
			{
				// Without a forced type, the inferred type UId is written so the value can be
				// converted back to the same type on load.
				if (ParameterValueForcedType == null)
				{
					var dataValueTypeManager = GetMetaDataValueTypeManager();
					var resultType = GetResultDataValueType(dataValueTypeManager);
					writer.WriteValue(ParameterValueTypeUIdPropertyName, resultType.UId, Guid.Empty);
				}
				writer.WriteValue(ParameterValuePropertyName, ParameterValue.GetType(), ParameterValue, null);
			}
			writer.WriteValue(QueryColumnAliasPropertyName, QueryColumnAlias, string.Empty);
			if (Function != null)
			{
				writer.WriteStartObject(FunctionPropertyName);
				Function.WriteMetaData(writer);
				writer.WriteFinishObject();
			}
			if (SubQuery != null)
			{
				writer.WriteStartObject(SubQueryPropertyName);
				writer.WriteFinishObject();
			}
			writer.WriteValue(ArithmeticOperationPropertyName, ArithmeticOperation, ArithmeticOperation.Add);
			if (LeftArithmeticOperand != null)
			{
				LeftArithmeticOperand._dataValueTypeManager = LeftArithmeticOperand._dataValueTypeManager ?? GetMetaDataValueTypeManager();
				writer.WriteStartObject(LeftArithmeticOperandPropertyName);
				LeftArithmeticOperand.WriteMetaData(writer);
				writer.WriteFinishObject();
			}
			if (RightArithmeticOperand != null)
			{
				RightArithmeticOperand._dataValueTypeManager = RightArithmeticOperand._dataValueTypeManager ?? GetMetaDataValueTypeManager();
				writer.WriteStartObject(RightArithmeticOperandPropertyName);
				RightArithmeticOperand.WriteMetaData(writer);
				writer.WriteFinishObject();
			}
		}

		/// <summary>
		/// Creates a copy of the entity schema query expression.
		/// </summary>
		/// <returns><see cref="EntitySchemaQueryExpression"/>.</returns>
		public override object Clone()
		{
			return new EntitySchemaQueryExpression(this);
		}

		/// <summary>
		/// Creates DB query column expression.
		/// </summary>
		/// <param name="dbSecurityEngine">Database security engine.</param>
		/// <returns>DB query column expression.</returns>
		public QueryColumnExpression CreateQueryColumnExpression(DBSecurityEngine dbSecurityEngine)
		{
			QueryColumnExpression result;
			switch (ExpressionType)
			{
				case EntitySchemaQueryExpressionType.SchemaColumn:
					// A localizable column is wrapped in an IsNull over itself only when
					// UseIsNullFunction is set; the wrapped copies clear that flag, so building
					// them does not recurse back into this branch.
					if (IsLocalizable && UseIsNullFunction)
					{
						result = GetLocalizationQueryColumnExpression(dbSecurityEngine);
					}
					else
					{
						result = CreateSchemaColumnQueryColumnExpression(dbSecurityEngine);
					}
					break;

				case EntitySchemaQueryExpressionType.Function:
					result = Function.CreateQueryColumnExpression(dbSecurityEngine);
					break;

				case EntitySchemaQueryExpressionType.Parameter:
					result = CreateParameterQueryColumnExpression(dbSecurityEngine);
					break;

				case EntitySchemaQueryExpressionType.SubQuery:
					result = CreateSubQueryQueryColumnExpression(dbSecurityEngine);
					break;

				case EntitySchemaQueryExpressionType.ArithmeticOperation:
					result = CreateArithmeticOperationQueryColumnExpression(dbSecurityEngine);
					break;

				default:
					throw new UnsupportedTypeException(ExpressionType.ToString());
			}
			// Alias, block, negation and separate-mode settings are applied to whichever kind of
			// expression was built, including the constant nulls returned when access is denied.
			result.Alias = QueryColumnAlias;
			result.IsBlock = IsBlock;
			result.IsNegative = IsNegative;
			result.SeparateModeOption = SeparateOption;
			return result;
		}

		/// <summary>
		/// Gets expression type of the data value.
		/// </summary>
		/// <param name="dataValueTypeManager">Data value type.</param>
		/// <returns>Type of data value.</returns>
		public DataValueType GetResultDataValueType(DataValueTypeManager dataValueTypeManager)
		{
			switch (ExpressionType)
			{
				case EntitySchemaQueryExpressionType.SchemaColumn:
					return SchemaColumn.DataValueType;

				case EntitySchemaQueryExpressionType.Function:
					return Function.GetResultDataValueType(dataValueTypeManager);

				case EntitySchemaQueryExpressionType.Parameter:
					return GetParameterResultDataValueType(dataValueTypeManager);

				case EntitySchemaQueryExpressionType.SubQuery:
					return GetSubQueryResultDataValueType(dataValueTypeManager);

				case EntitySchemaQueryExpressionType.ArithmeticOperation:
					return GetArithmeticOperationResultDataValueType(dataValueTypeManager);

				default:
					throw new UnsupportedTypeException(ExpressionType.ToString());
			}
		}

		public string GetCaption()
		{
			switch (ExpressionType)
			{
				case EntitySchemaQueryExpressionType.SchemaColumn:
					if (SchemaColumn.IsLookupType)
					{
						if (string.IsNullOrEmpty(JoinPath))
						{
							return SchemaColumn.Caption;
						}
						// For a lookup column addressed through a value column other than its own,
						// the caption of the joined path is used; otherwise the caption of the
						// full path is used.
						return RootSchema.GetSchemaColumnFullCaptionByPath(SchemaColumn.ColumnValueName != SchemaColumnName ? JoinPath : Path);
					}
					return RootSchema.GetSchemaColumnFullCaptionByPath(Path);

				case EntitySchemaQueryExpressionType.Function:
					return Function.GetCaption();

				case EntitySchemaQueryExpressionType.Parameter:
					return new LocalizableString("DorraVex.Core", "EntitySchemaQueryExpression.ParameterCaption");

				case EntitySchemaQueryExpressionType.SubQuery:
					return SubQuery.Caption;

				case EntitySchemaQueryExpressionType.ArithmeticOperation:
					return GetArithmeticExpressionCaption();

				default:
					throw new UnsupportedTypeException(ExpressionType.ToString());
			}
		}

		#endregion
	}
}
