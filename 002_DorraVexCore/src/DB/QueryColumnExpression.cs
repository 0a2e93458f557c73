#define CODE_ANALYSIS

namespace DorraVex.Core.DB
{
    using System;
    using System.Diagnostics.CodeAnalysis;
    using System.Security;
    using DorraVex.Common;
    using DorraVex.Core.Entities.Optimization;

    #region Class: QueryColumnExpression

    /// <summary>
    /// Describes one column expression. ExpressionType selects which of the properties below holds
    /// the value; the rest normally stay unset.
    /// </summary>
    public class QueryColumnExpression : IQueryExpression, IQueryColumnExpressionConvertible, ICloneable
    {
        #region Fields: Private

        private string _alias;
        private string _sourceAlias;
        private string _sourceColumnAlias;

        #endregion

        #region Constructors: Public

        public QueryColumnExpression() {
        }

        public QueryColumnExpression(string sourceColumnAlias)
        {
            ExpressionType = QueryColumnExpressionType.SourceColumnAlias;
            SourceColumnAlias = sourceColumnAlias;
        }

        public QueryColumnExpression(string sourceAlias, string sourceColumnAlias) {
            ExpressionType = QueryColumnExpressionType.SourceColumnAlias;
            SourceAlias = sourceAlias;
            SourceColumnAlias = sourceColumnAlias;
        }

        public QueryColumnExpression(QueryParameter parameter) {
            ExpressionType = QueryColumnExpressionType.Parameter;
            Parameter = parameter;
        }

        public QueryColumnExpression(Select subSelect) {
            ExpressionType = QueryColumnExpressionType.SubSelect;
            SubSelect = subSelect;
        }

        public QueryColumnExpression(Select subSelect, string alias) : this(subSelect) {
            Alias = alias;
        }

        /// <summary>
        /// Accepts only a Select or null. Any other Query subclass throws InvalidTypeCastException,
        /// and null gives a SubSelect expression with no subquery.
        /// </summary>
        public QueryColumnExpression(Query subSelectQuery) {
            var subSelect = subSelectQuery as Select;
            if (subSelect == null && subSelectQuery != null)
            {
                throw new InvalidTypeCastException(subSelectQuery.GetType(), typeof(Select));
            }
            ExpressionType = QueryColumnExpressionType.SubSelect;
            SubSelect = subSelect;
        }

        public QueryColumnExpression(Query subSelectQuery, string alias) : this(subSelectQuery) {
            Alias = alias;
        }

        public QueryColumnExpression(QueryCase queryCase) {
            ExpressionType = QueryColumnExpressionType.Case;
            Case = queryCase;
        }

        public QueryColumnExpression(QueryCase queryCase, string alias) : this(queryCase) {
            Alias = alias;
        }

        public QueryColumnExpression(QueryFunction queryFunction) {
            ExpressionType = QueryColumnExpressionType.Function;
            Function = queryFunction;
        }

        public QueryColumnExpression(QueryFunction queryFunction, string alias) : this(queryFunction) {
            Alias = alias;
        }

        /// <summary>
        /// Operands are stored by reference, so changing an operand afterwards also changes this
        /// expression.
        /// </summary>
        public QueryColumnExpression(ArithmeticOperation arithmeticOperation, QueryColumnExpression leftArithmeticOperand, QueryColumnExpression rightArithmeticOperand) {
            ExpressionType = QueryColumnExpressionType.ArithmeticOperation;
            ArithmeticOperation = arithmeticOperation;
            LeftArithmeticOperand = leftArithmeticOperand;
            RightArithmeticOperand = rightArithmeticOperand;    
        }

        public QueryColumnExpression(ArithmeticOperation arithmeticOperation,
            QueryColumnExpression leftArithmeticOperand, QueryColumnExpression rightArithmeticOperand, string alias) :
            this(arithmeticOperation, leftArithmeticOperand, rightArithmeticOperand) {
            Alias = alias;
        }
        
        /// <summary>
        /// Bitwise operations reuse the arithmetic operand properties, so code that reads operands
        /// must check ExpressionType and not just the operand fields.
        /// </summary>
        public QueryColumnExpression(BitwiseOperation bitwiseOperation, QueryColumnExpression leftOperand, QueryColumnExpression rightOperand) {
			ExpressionType = QueryColumnExpressionType.BitwiseOperation;
			BitwiseOperation = bitwiseOperation;
			LeftArithmeticOperand = leftOperand;
			RightArithmeticOperand = rightOperand;
		}
		
		/// <summary>
		/// Unary form: only the right operand is set and LeftArithmeticOperand stays null. The ~
		/// operator uses this form.
		/// </summary>
		public QueryColumnExpression(BitwiseOperation bitwiseOperation, QueryColumnExpression operand) {
			ExpressionType = QueryColumnExpressionType.BitwiseOperation;
			BitwiseOperation = bitwiseOperation;
			RightArithmeticOperand = operand;
		}

        /// <summary>
        /// Deep copy of the whole tree. Parameter, subquery, CASE, function, operands and
        /// separate-mode option are rebuilt. ConstValue is assigned as is, so a reference-type
        /// constant stays shared with the source.
        /// </summary>
        public QueryColumnExpression(QueryColumnExpression source) {
            ExpressionType = source.ExpressionType;
            IsBlock = source.IsBlock;
            IsNegative = source.IsNegative;
            // Setting the aliases here runs the SQL-injection check again on the copied values.
            Alias = source.Alias;
            SourceAlias = source.SourceAlias;
            SourceColumnAlias = source.SourceColumnAlias;
            ConstValue = source.ConstValue;
            QueryParameter parameter = source.Parameter;            
            if (parameter != null) {
                Parameter = new QueryParameter(parameter);
            }
            Select subSelect = source.SubSelect;
            if (subSelect != null) {
                SubSelect = new Select(subSelect);
            }
            QueryCase queryCase = source.Case;
            if (queryCase != null) {
                Case = new QueryCase(queryCase);
            }
            QueryFunction function = source.Function;
            if (function != null) {
                Function = (QueryFunction)function.Clone();
            }
            // ArithmeticOperation and BitwiseOperation are both copied.
            ArithmeticOperation = source.ArithmeticOperation;
            BitwiseOperation = source.BitwiseOperation;
            QueryColumnExpression leftArithmeticOperand = source.LeftArithmeticOperand;
            if (leftArithmeticOperand != null) {
                LeftArithmeticOperand = new QueryColumnExpression(leftArithmeticOperand);
            }
            QueryColumnExpression rightArithmeticOperand = source.RightArithmeticOperand;
            if (rightArithmeticOperand != null) {
                RightArithmeticOperand = new QueryColumnExpression(rightArithmeticOperand);
            }
            EntitySchemaQueryExpressionSeparateOption separateModeOption = source.SeparateModeOption;
            if (separateModeOption != null) {
                SeparateModeOption = new EntitySchemaQueryExpressionSeparateOption(separateModeOption);
            }
            // The internal field is copied directly, so copying never hits the DenySqlTextApiUsage
            // check in the SqlText setter.
            InternalSqlText = source.InternalSqlText;
        }

        #endregion

        #region Properties: Internal

        internal EntitySchemaQueryExpressionSeparateOption SeparateModeOption
        {
            get;
            set;
        }

        internal String InternalSqlText
        {
            get;
            set;
        }

        #endregion

        #region Properties: Public

        /// <summary>
        /// Gets or sets the query expression type.
        /// </summary>
        public QueryColumnExpressionType ExpressionType
        {
            get;
            set;
        }

        /// <summary>
        /// Gets or sets block flag. If it's specified the expression will be taken to braces while it is serialized.
        /// </summary>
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
        /// Every alias setter passes the value to CheckSqlInjection before storing it. A rejected
        /// value is never stored, and the constructors that take aliases are checked too.
        /// </summary>
        public string Alias
        {
            get
            {
                return _alias;
            }
            set
            {
                SqlQuerySecurity.SqlQuerySecurity.CheckSqlInjection(value);
                _alias = value;
            }
        }

        /// <summary>
        /// Gets or sets the name of the subquery or join.
        /// </summary>
        public String SourceAlias {
            get
            {
                return _sourceAlias;
            }
            set
            {
                SqlQuerySecurity.SqlQuerySecurity.CheckSqlInjection(value);
                _sourceAlias = value;
            }
        }

        /// <summary>
        /// Gets or sets the query column alias.
        /// </summary>
        public String SourceColumnAlias {
            get
            {
                return _sourceColumnAlias;
            }
            set
            {
                SqlQuerySecurity.SqlQuerySecurity.CheckSqlInjection(value);
                _sourceColumnAlias = value;
            }
        }

        /// <summary>
        /// Gets or sets the constant value.
        /// </summary>
        public Object ConstValue {
            get;
            set;
        }

        /// <summary>
        /// Gets or sets the query parameter.
        /// </summary>
        public QueryParameter Parameter {
            get;
            set;
        }

        /// <summary>
        /// Gets or sets subquery.
        /// </summary>
        public Select SubSelect {
            get;
            set;
        }

        /// <summary>
        /// Gets or sets the Case expression.
        /// </summary>
        [SuppressMessage("Microsoft.Usage", "CA2227:CollectionPropertiesShouldBeReadOnly",
            Justification = "Соответствует спецификации")]
        public QueryCase Case
        {
            get;
            set;
        }

        public QueryFunction Function
        {
            get;
            set;
        }

        public ArithmeticOperation ArithmeticOperation
        {
            get;
            set;
        }
        
        public BitwiseOperation BitwiseOperation
		{
			get;
			set;
		}

        /// <summary>
        /// Gets or sets the left arithmetic operand.
        /// </summary>
        public QueryColumnExpression LeftArithmeticOperand {
            get;
            set;
        }

        /// <summary>
        /// Gets or sets the right arithmetic operand.
        /// </summary>
        public QueryColumnExpression RightArithmeticOperand {
            get;
            set;
        }

		/// <summary>
		/// When GlobalAppSettings.DenySqlTextApiUsage is set, the setter throws SecurityException
		/// and the value is left unchanged. The getter is always allowed.
		/// </summary>
		[Obsolete("This property is obsolete. Use another QueryColumnExpression instead.")]
        public String SqlText {
			
			get {
				return InternalSqlText;
			}

			set {
				if (GlobalAppSettings.DenySqlTextApiUsage) {
					throw new SecurityException(string.Format(
						new LocalizableString("DorraVex.Core", "SecurityException.UsageIsDenied"), "QueryColumnExpression.SqlText"));
				}
				InternalSqlText = value;
			}
        }

		#endregion

		#region Methods: Private

		/// <summary>
		/// Create column expression with bitwise expression
		/// </summary>
		/// <param name="operation"> Bitwise operation </param>
		/// <param name="leftOperand"> Left operand </param>
		/// <param name="rightOperand"> Right operand </param>
		private static QueryColumnExpression CreateBitwiseColumnExpression(BitwiseOperation operation, QueryColumnExpression leftOperand, QueryColumnExpression rightOperand) {
			return new QueryColumnExpression(operation, leftOperand, rightOperand);
		}
		
		private static QueryColumnExpression CreateArithmeticColumnExpression(ArithmeticOperation operation, QueryColumnExpression leftOperand, QueryColumnExpression rightOperand) {
			return new QueryColumnExpression(operation, leftOperand, rightOperand);
		}

		#endregion

		#region Methods: Public

		/// <summary>
		/// Negate the value of a specified <see cref="QueryColumnExpression" /> operand.
		/// </summary>
		public static QueryColumnExpression Negate(QueryColumnExpression operand) {
			// Changes the operand in place and returns that same instance, not a copy.
			return -operand;
		}

		/// <summary>
		/// Negates the value of a specified <see cref="QueryColumnExpression" /> operand.
		/// </summary>
		public static QueryColumnExpression operator -(QueryColumnExpression operand) {
			// Mutates the operand, so negating an expression that is shared elsewhere negates it
			// everywhere it is used. Applying it twice still leaves it negative; it does not
			// toggle.
			operand.IsNegative = true;
			return operand;
		}

		public static QueryColumnExpression Add(QueryColumnExpression leftOperand, QueryColumnExpression rightOperand) {
			return leftOperand + rightOperand;
		}

		public static QueryColumnExpression Add(QueryColumnExpression leftOperand, IQueryColumnExpressionConvertible rightOperand) {
			return leftOperand + rightOperand;
		}

		public static QueryColumnExpression Add(IQueryColumnExpressionConvertible leftOperand, QueryColumnExpression rightOperand) {
			return leftOperand + rightOperand;
		}

		/// <summary>
		/// Builds a new node that refers to both operands without copying them. The same applies to
		/// all the arithmetic and bitwise operators below.
		/// </summary>
		public static QueryColumnExpression operator +(QueryColumnExpression leftOperand, QueryColumnExpression rightOperand) {
			return CreateArithmeticColumnExpression(ArithmeticOperation.Add, leftOperand, rightOperand);
		}

		/// <summary>
		/// Convertible operands are turned into expressions first, so a null convertible throws
		/// NullReferenceException here.
		/// </summary>
		public static QueryColumnExpression operator +(QueryColumnExpression leftOperand, IQueryColumnExpressionConvertible rightOperand) {
			return leftOperand + rightOperand.GetQueryColumnExpression();
		}

		public static QueryColumnExpression operator +(IQueryColumnExpressionConvertible leftOperand, QueryColumnExpression rightOperand) {
			return leftOperand.GetQueryColumnExpression() + rightOperand;
		}

		public static QueryColumnExpression Subtract(QueryColumnExpression leftOperand, QueryColumnExpression rightOperand) {
			return leftOperand - rightOperand;
		}

		public static QueryColumnExpression Subtract(QueryColumnExpression leftOperand, IQueryColumnExpressionConvertible rightOperand) {
			return leftOperand - rightOperand;
		}

        public static QueryColumnExpression Subtract(IQueryColumnExpressionConvertible leftOperand, QueryColumnExpression rightOperand) {
			return leftOperand - rightOperand;
		}

		public static QueryColumnExpression operator -(QueryColumnExpression leftOperand, QueryColumnExpression rightOperand) {
			return CreateArithmeticColumnExpression(ArithmeticOperation.Subtract, leftOperand, rightOperand);
		}

		public static QueryColumnExpression operator -(QueryColumnExpression leftOperand, IQueryColumnExpressionConvertible rightOperand) {
			return leftOperand - rightOperand.GetQueryColumnExpression();
		}

		public static QueryColumnExpression operator -(IQueryColumnExpressionConvertible leftOperand, QueryColumnExpression rightOperand) {
			return leftOperand.GetQueryColumnExpression() - rightOperand;
		}

		public static QueryColumnExpression Multiply(QueryColumnExpression leftOperand, QueryColumnExpression rightOperand) {
			return leftOperand * rightOperand;
		}

		public static QueryColumnExpression Multiply(QueryColumnExpression leftOperand, IQueryColumnExpressionConvertible rightOperand) {
			return leftOperand * rightOperand;
		}

		public static QueryColumnExpression Multiply(IQueryColumnExpressionConvertible leftOperand, QueryColumnExpression rightOperand) {
			return leftOperand * rightOperand;
		}

		public static QueryColumnExpression operator *(QueryColumnExpression leftOperand, QueryColumnExpression rightOperand) {
			return CreateArithmeticColumnExpression(ArithmeticOperation.Multiply, leftOperand, rightOperand);
		}

		public static QueryColumnExpression operator *(QueryColumnExpression leftOperand, IQueryColumnExpressionConvertible rightOperand) {
			return leftOperand * rightOperand.GetQueryColumnExpression();
		}

		public static QueryColumnExpression operator *(IQueryColumnExpressionConvertible leftOperand, QueryColumnExpression rightOperand) {
			return leftOperand.GetQueryColumnExpression() * rightOperand;
		}

		public static QueryColumnExpression Divide(QueryColumnExpression leftOperand, QueryColumnExpression rightOperand) {
			return leftOperand / rightOperand;
		}

		public static QueryColumnExpression Divide(QueryColumnExpression leftOperand, IQueryColumnExpressionConvertible rightOperand) {
			return leftOperand / rightOperand;
		}

		public static QueryColumnExpression Divide(IQueryColumnExpressionConvertible leftOperand, QueryColumnExpression rightOperand) {
			return leftOperand / rightOperand;
		}

		public static QueryColumnExpression operator /(QueryColumnExpression leftOperand, QueryColumnExpression rightOperand) {
			return CreateArithmeticColumnExpression(ArithmeticOperation.Divide, leftOperand, rightOperand);
		}

		public static QueryColumnExpression operator /(QueryColumnExpression leftOperand, IQueryColumnExpressionConvertible rightOperand) {
			return leftOperand / rightOperand.GetQueryColumnExpression();
		}

		public static QueryColumnExpression operator /(IQueryColumnExpressionConvertible leftOperand, QueryColumnExpression rightOperand) {
			return leftOperand.GetQueryColumnExpression() / rightOperand;
		}

        /// <summary>
        /// Performs a bitwise AND on two specified <see cref="QueryColumnExpression" /> operands.
        /// </summary>
        public static QueryColumnExpression BitwiseAnd(QueryColumnExpression leftOperand, QueryColumnExpression rightOperand) {
			return leftOperand & rightOperand;
		}

        /// <summary>
        /// Performs a bitwise AND on two specified <see cref="QueryColumnExpression" /> operands.
        /// </summary>
        public static QueryColumnExpression BitwiseAnd(QueryColumnExpression leftOperand, IQueryColumnExpressionConvertible rightOperand) {
			return leftOperand & rightOperand;
		}

        /// <summary>
        /// Performs a bitwise AND on two specified <see cref="IQueryColumnExpressionConvertible" /> operands.
        /// </summary>
        public static QueryColumnExpression BitwiseAnd(IQueryColumnExpressionConvertible leftOperand, QueryColumnExpression rightOperand) {
			return leftOperand & rightOperand;
		}

        /// <summary>
        /// Performs a bitwise AND on two specified <see cref="QueryColumnExpression" /> operands.
        /// </summary>
        public static QueryColumnExpression operator &(QueryColumnExpression leftOperand, QueryColumnExpression rightOperand) {
			return CreateBitwiseColumnExpression(BitwiseOperation.And, leftOperand, rightOperand);
		}

        /// <summary>
        /// Performs a bitwise AND on two specified <see cref="QueryColumnExpression" /> operands.
        /// </summary>
        public static QueryColumnExpression operator &(QueryColumnExpression leftOperand, IQueryColumnExpressionConvertible rightOperand) {
			return leftOperand & rightOperand.GetQueryColumnExpression();
		}

        /// <summary>
        /// Performs a bitwise AND on two specified <see cref="IQueryColumnExpressionConvertible" /> operands.
        /// </summary>
        public static QueryColumnExpression operator &(IQueryColumnExpressionConvertible leftOperand, QueryColumnExpression rightOperand) {
			return leftOperand.GetQueryColumnExpression() & rightOperand;
		}

		/// <summary>
		/// Performs a bitwise OR on two specified <see cref="QueryColumnExpression" /> operands.
		/// </summary>
		public static QueryColumnExpression BitwiseOr(QueryColumnExpression leftOperand, QueryColumnExpression rightOperand) {
			return leftOperand | rightOperand;
		}

		/// <summary>
		/// Performs a bitwise OR on two specified <see cref="QueryColumnExpression" /> operands.
		/// </summary>
		public static QueryColumnExpression BitwiseOr(QueryColumnExpression leftOperand, IQueryColumnExpressionConvertible rightOperand) {
			return leftOperand | rightOperand;
		}

		/// <summary>
		/// Performs a bitwise OR on two specified <see cref="IQueryColumnExpressionConvertible" /> operands.
		/// </summary>
		public static QueryColumnExpression BitwiseOr(IQueryColumnExpressionConvertible leftOperand, QueryColumnExpression rightOperand) {
			return leftOperand | rightOperand;
		}

		/// <summary>
		/// Performs a bitwise OR on two specified <see cref="QueryColumnExpression" /> operands.
		/// </summary>
		public static QueryColumnExpression operator |(QueryColumnExpression leftOperand, QueryColumnExpression rightOperand) {
			return CreateBitwiseColumnExpression(BitwiseOperation.Or, leftOperand, rightOperand);
		}

		/// <summary>
		/// Performs a bitwise OR on two specified <see cref="QueryColumnExpression" /> operands.
		/// </summary>
		public static QueryColumnExpression operator |(QueryColumnExpression leftOperand, IQueryColumnExpressionConvertible rightOperand) {
			return leftOperand | rightOperand.GetQueryColumnExpression();
		}

		/// <summary>
		/// Performs a bitwise OR on two specified <see cref="IQueryColumnExpressionConvertible" /> operands.
		/// </summary>
		public static QueryColumnExpression operator |(IQueryColumnExpressionConvertible leftOperand, QueryColumnExpression rightOperand) {
			return leftOperand.GetQueryColumnExpression() | rightOperand;
		}

		/// <summary>
		/// Performs a bitwise exclusive OR (XOR) on two specified <see cref="QueryColumnExpression" /> operands.
		/// </summary>
		public static QueryColumnExpression Xor(QueryColumnExpression leftOperand, QueryColumnExpression rightOperand) {
			return leftOperand ^ rightOperand;
		}

		/// <summary>
		/// Performs a bitwise exclusive OR (XOR) on two specified <see cref="QueryColumnExpression" /> operands.
		/// </summary>
		public static QueryColumnExpression Xor(QueryColumnExpression leftOperand, IQueryColumnExpressionConvertible rightOperand) {
			return leftOperand ^ rightOperand;
		}

		/// <summary>
		/// Performs a bitwise exclusive OR (XOR) on two specified <see cref="IQueryColumnExpressionConvertible" /> operands.
		/// </summary>
		public static QueryColumnExpression Xor(IQueryColumnExpressionConvertible leftOperand, QueryColumnExpression rightOperand) {
			return leftOperand ^ rightOperand;
		}

		/// <summary>
		/// Performs a bitwise exclusive OR (XOR) on two specified <see cref="QueryColumnExpression" /> operands.
		/// </summary>
		public static QueryColumnExpression operator ^(QueryColumnExpression leftOperand, QueryColumnExpression rightOperand) {
			return CreateBitwiseColumnExpression(BitwiseOperation.Xor, leftOperand, rightOperand);
		}

		/// <summary>
		/// Performs a bitwise exclusive OR (XOR) on two specified <see cref="QueryColumnExpression" /> operands.
		/// </summary>
		public static QueryColumnExpression operator ^(QueryColumnExpression leftOperand, IQueryColumnExpressionConvertible rightOperand) {
			return leftOperand ^ rightOperand.GetQueryColumnExpression();
		}

		/// <summary>
		/// Performs a bitwise exclusive OR (XOR) on two specified <see cref="IQueryColumnExpressionConvertible" /> operands.
		/// </summary>
		public static QueryColumnExpression operator ^(IQueryColumnExpressionConvertible leftOperand, QueryColumnExpression rightOperand) {
			return leftOperand.GetQueryColumnExpression() ^ rightOperand;
		}

		/// <summary>
		/// Invert each bit of the value of a specified <see cref="QueryColumnExpression" /> operand.
		/// That is, 0 becomes one; and 1 becomes zero.
		/// </summary>
		public static QueryColumnExpression OnesComplement(QueryColumnExpression operand) {
			return ~operand;
		}

		/// <summary>
		/// Invert each bit of the value of a specified <see cref="QueryColumnExpression" /> operand.
		/// That is, 0 becomes one; and 1 becomes zero.
		/// </summary>
		public static QueryColumnExpression operator ~(QueryColumnExpression operand) {
			// Builds the unary bitwise form; the operand is stored as RightArithmeticOperand.
			return new QueryColumnExpression(BitwiseOperation.OnesComplement, operand);
		}

		/// <summary>
		/// Creates a copy of this instance.
		/// </summary>
		public object Clone() {
			return new QueryColumnExpression(this);
		}

		#endregion

		#region Methods: Public

		/// <summary>
		/// Marks this instance as a block and returns it, so calls can be chained inside operator
		/// expressions.
		/// </summary>
		public QueryColumnExpression Block() {
			IsBlock = true;
			return this;
		}

        public QueryColumnExpression GetQueryColumnExpression() {
            return this;
        }
        
        #endregion
    }
	
    #endregion
}
