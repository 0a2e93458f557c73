using DorraVex.Common;
using DorraVex.Core.Configuration;
using DorraVex.Core.DB.DbStructureReader;
using DorraVex.Core.Entities;
using Common.Logging;
using System;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading;

namespace DorraVex.Core.DB
{
	#region Class: DBEngine

	/// <summary>
	/// This class represents a database specific engine.<br/>
	/// <hr/>
	/// <b>NOTE! If you want to use this class you should change the safety setting:<br/>
	/// Allow Unsafe Code.</b><br/>
	/// <hr/>
	/// </summary>
	public abstract class DBEngine : DbStructureReader.IDbStructureEngine, DbStructureReader.IDbDataValueTypeEngine, IDbDefaultValueEngine,
		IDbDataValueTypeComparer
	{
		/// <exclude/>
		protected const string TriggerStartBodyDefinitionKeyword = "--=START BODY=--";

		/// <exclude/>
		protected const string TriggerEndBodyDefinitionKeyword = "--=END BODY=--";

		/// <exclude/>
		protected const string IntegrityCheckDefinitionKeyword = "INTEGRITY CHECK";

		/// <exclude/>
		protected const string TriggerBeginDefinitionKeyword = "--=BEGIN=--";

		/// <exclude/>
		protected const string StartCommentKeyword = "--=";

		/// <exclude/>
		protected const string EndCommentKeyword = "=--";

		/// <exclude/>
		protected const string SysImageSchemaName = "SysImage";

		/// <exclude/>
		protected const string SysImageSchemaPrimaryColumnName = "Id";

		/// <exclude/>
		protected const string NewLineKeyword = "\n";

		/// <exclude/>
		protected const string TabKeyword = "\t";

		/// <exclude/>
		protected const string StartMultilineCommentKeyword = "/*";

		/// <exclude/>
		protected const string EndMultilineCommentKeyword = "*/";

		/// <exclude/>
		public const string DanglingChildSchemaAlias = "ChildSchema";

		/// <exclude/>
		public const string DanglingReferenceSchemaAlias = "ReferencedSchema";

		/// <exclude/>
		protected Dictionary<TriggerType, string> _triggerActions;

		private bool? _addAdditionalInfoInSqlQuery;

		private DBMetaScript _dbMetaScript;

		/// <summary>
		/// Property, shows is need to use mathod for extended row sorting DB functions.
		/// </summary>
		protected bool _useOrderNullsPosition;

		/// <summary>
		/// Shows whether text expressions are wrapped in the "Upper" function.
		/// </summary>
		protected bool _useUpperExpressions;

		/// <summary>
		/// The maximum allowed count of non-null elements of queries <see cref="QueryStructures.QueryColumnCondition.In"/> and <see cref="QueryStructures.QueryColumnCondition.NotIn"/>. 
		///  </summary>
		protected int _maxElementsInFilterCount;

		/// <summary>
		/// Имя пакета системных хранимых процедур. Используется в скрипте создании хранимых процедур и при обращении к ним в коде.
		/// </summary>
		[System.Diagnostics.CodeAnalysis.SuppressMessage("Microsoft.Design", "CA1051:DoNotDeclareVisibleInstanceFields", Justification = "Meets the specification: Query performance optimization")]
		protected string _systemPackageName;

		/// <summary>
		/// Имя пакета библиотечных хранимых процедур. Используется в скрипте создании хранимых процедур и при обращении к ним в коде.
		/// </summary>
		[System.Diagnostics.CodeAnalysis.SuppressMessage("Microsoft.Design", "CA1051:DoNotDeclareVisibleInstanceFields", Justification = "Meets the specification: Query performance optimization")]
		protected string _coreUtilitiesPackageName;

		private UserConnection _userConnection;

		[System.Diagnostics.CodeAnalysis.SuppressMessage("Microsoft.Design", "CA1051:DoNotDeclareVisibleInstanceFields", Justification = "Meets the specification: Query performance optimization")]
		protected string _startDelimiter;

		[System.Diagnostics.CodeAnalysis.SuppressMessage("Microsoft.Design", "CA1051:DoNotDeclareVisibleInstanceFields", Justification = "Meets the specification: Query performance optimization")]
		protected string _endDelimiter;

		[System.Diagnostics.CodeAnalysis.SuppressMessage("Microsoft.Design", "CA1051:DoNotDeclareVisibleInstanceFields", Justification = "Meets the specification: Query performance optimization")]
		protected string _parameterMarker;

		[System.Diagnostics.CodeAnalysis.SuppressMessage("Microsoft.Design", "CA1051:DoNotDeclareVisibleInstanceFields", Justification = "Meets the specification: Query performance optimization")]
		protected string _anyStringPatternSymbol;

		[System.Diagnostics.CodeAnalysis.SuppressMessage("Microsoft.Design", "CA1051:DoNotDeclareVisibleInstanceFields", Justification = "Meets the specification: Query performance optimization")]
		protected string _concatOperation;

		[System.Diagnostics.CodeAnalysis.SuppressMessage("Microsoft.Design", "CA1051:DoNotDeclareVisibleInstanceFields", Justification = "Meets the specification: Query performance optimization")]
		protected string _topStatement;

		[System.Diagnostics.CodeAnalysis.SuppressMessage("Microsoft.Design", "CA1051:DoNotDeclareVisibleInstanceFields", Justification = "Meets the specification: Query performance optimization")]
		protected string _unicodeDataPrefix;

		private string _currentSchemaName;

		/// <summary>
		/// If empty string equals as null.
		/// </summary>
		[System.Diagnostics.CodeAnalysis.SuppressMessage("Microsoft.Design", "CA1051:DoNotDeclareVisibleInstanceFields", Justification = "Meets the specification: Query performance optimization")]
		protected bool _isEmptyStringEqualNull;

		[System.Diagnostics.CodeAnalysis.SuppressMessage("Microsoft.Design", "CA1051:DoNotDeclareVisibleInstanceFields", Justification = "Meets the specification: Query performance optimization")]
		protected bool _canDeleteHierarchyCascaded;

		#region Properties: Public

		/// <summary>
		/// Gets DB engine type of current query builder instance.
		/// </summary>
				#if (NETCOREAPP)
		public abstract DorraVex.Common.DBEngineType DBEngineType {
			get;
		}
		#else
		public abstract DorraVex.Common.DBEngineType DBEngineType {get;}
		#endif

		/// <summary>
		/// Gets or sets whether argument needs to be wrapped in upper function in query filter.
		/// </summary>
		[ObsoleteAttribute("7.13.0 | Use NeedWrapFilterTextInUpperFunction(EntitySchemaQueryFilter filter) instead", false)]
				#if (NETCOREAPP)
		public abstract bool NeedWrapInUpperFunction {
			get;
		}
		#else
		public abstract bool NeedWrapInUpperFunction {get;}
		#endif

		/// <summary>
		/// Gets or sets, whether query builder ordering texts by max size columns.
		/// </summary>
		[ObsoleteAttribute("7.13.2 | Use NeedCastOrderedTextColumn(TextDataValueType orderedColumnDataValueType) instead", false)]
				#if (NETCOREAPP)
		public abstract bool CanOrderByMaxSizeTextColumn {
			get;
		}
		#else
		public abstract bool CanOrderByMaxSizeTextColumn {get;}
		#endif

		/// <summary>
		/// Gets whether a DBEngine can create one or more active result sets on a single connection.
		/// </summary>
				#if (NETCOREAPP)
		public abstract bool AllowsMars {
			get;
		}
		#else
		public abstract bool AllowsMars {get;}
		#endif

		/// <summary>
		/// Gets the name of the system stored procedures package.
		/// </summary>
		public string SystemPackageName {
			get { return _systemPackageName; }
		}

		/// <summary>
		/// Gets the name of the library stored procedures package.
		/// </summary>
		public string CoreUtilitiesPackageName {
			get { return _coreUtilitiesPackageName; }
		}

		/// <summary>
		/// Gets the user connection.
		/// </summary>
		public UserConnection UserConnection {
			get { return _userConnection; }
			internal set {
				ValidateUtilities.CheckArgumentNull(value, "UserConnection");
				_userConnection = value;
			}
		}

		/// <summary>
		/// Gets the start delimiter of names.
		/// </summary>
		public string StartDelimiter {
			get { return _startDelimiter; }
		}

		/// <summary>
		/// Gets the end delimiter of names.
		/// </summary>
		public string EndDelimiter {
			get { return _endDelimiter; }
		}

		/// <summary>
		/// Gets the parameter marker.
		/// </summary>
		public string ParameterMarker {
			get { return _parameterMarker; }
		}

		/// <summary>
		/// Gets the "any string" pattern symbol.
		/// </summary>
		public string AnyStringPatternSymbol {
			get { return _anyStringPatternSymbol; }
		}

		/// <summary>
		/// Gets the concat operation.
		/// </summary>
		public string ConcatOperation {
			get { return _concatOperation; }
		}

		/// <summary>
		/// Gets the top statement.
		/// </summary>
		public string TopStatement {
			get { return _topStatement; }
		}

		/// <summary>
		/// Gets the unicode data prefix.
		/// </summary>
		public string UnicodeDataPrefix {
			get { return _unicodeDataPrefix; }
		}

		/// <summary>
		/// Gets the current schema name.
		/// </summary>
		public string CurrentSchemaName {
			get { return _currentSchemaName; }
			internal set { _currentSchemaName = value; }
		}

		/// <summary>
		/// Gets whether an empty string equals null.
		/// </summary>
		public bool IsEmptyStringEqualNull {
			get { return _isEmptyStringEqualNull; }
			internal set { _isEmptyStringEqualNull = value; }
		}

		/// <summary>
		/// Gets whether hierarchy can be deleted cascaded.
		/// </summary>
		public bool CanDeleteHierarchyCascaded {
			get { return _canDeleteHierarchyCascaded; }
		}

		#endregion

		#region Properties: Protected

		/// <summary>
		/// Gets the database meta script.
		/// </summary>
		protected DBMetaScript DBMetaScript {
			get { return _dbMetaScript ?? (_dbMetaScript = UserConnection.DBMetaScript); }
		}

		#endregion

		#region Properties: Internal

		internal virtual bool UseOrderNullsPosition {
			get { return _useOrderNullsPosition; }
		}

		internal virtual bool UseUpperExpressions {
			get { return _useUpperExpressions; }
			set { _useUpperExpressions = value; }
		}

		internal int MaxElementsInFilterCount {
			get { return _maxElementsInFilterCount; }
		}

		#endregion

		#region Methods: Protected

		/// <summary>
		/// Gets start check integrity block.
		/// </summary>
		/// <param name="checkEntitySchemaName">Entity schema name for check integrity.</param>
		/// <returns>Start check integrity block.</returns>
		protected abstract string GetStartCheckIntegrityBlock(string checkEntitySchemaName);

		/// <summary>
		/// Builds DateTime SQL expression.
		/// </summary>
		/// <param name="sb">Instance of <see cref="System.Text.StringBuilder" /> for expression building process.</param>
		/// <param name="dateTimeValue">The <see cref="System.DateTime" /> argument of expression for building process.</param>
		protected abstract void BuildDateTimeValueSqlText(StringBuilder sb,
			DateTime dateTimeValue);

		/// <summary>
		/// Builds Date SQL expression.
		/// </summary>
		/// <param name="sb">Instance of <see cref="System.Text.StringBuilder" /> for expression building process.</param>
		/// <param name="dateTimeValue">The <see cref="System.DateTime" /> argument of expression for building process.</param>
		protected abstract void BuildDateValueSqlText(StringBuilder sb,
			DateTime dateTimeValue);

		/// <summary>
		/// Builds Time SQL expression.
		/// </summary>
		/// <param name="sb">Instance of <see cref="System.Text.StringBuilder" /> for expression building process.</param>
		/// <param name="dateTimeValue">The <see cref="System.DateTime" /> argument of expression for building process.</param>
		protected abstract void BuildTimeValueSqlText(StringBuilder sb,
			DateTime dateTimeValue);

		/// <summary>
		/// Builds Time SQL expression.
		/// </summary>
		/// <param name="sb">Instance of <see cref="System.Text.StringBuilder" /> for expression building process.</param>
		/// <param name="timeValue">The <see cref="TimeSpan" /> argument of expression for building process.</param>
		protected abstract void BuildTimeValueSqlText(StringBuilder sb,
			TimeSpan timeValue);

		/// <summary>
		/// Builds Float SQL expression.
		/// </summary>
		/// <param name="sb">Instance of <see cref="System.Text.StringBuilder" /> for expression building process.</param>
		/// <param name="doubleValue">The <see cref="System.Double" /> argument of expression for building process.</param>
		protected abstract void BuildFloatValueSqlText(StringBuilder sb, double doubleValue);

		/// <summary>
		/// Builds Boolean SQL expression.
		/// </summary>
		/// <param name="sb">Instance of <see cref="System.Text.StringBuilder" /> for expression building process.</param>
		/// <param name="value">The <see cref="System.Boolean" /> argument of expression for building process.</param>
		protected abstract void BuildBooleanValueSqlText(StringBuilder sb,
			Boolean value);

		/// <summary>
		/// Builds temporary table source expression text.
		/// </summary>
		/// <param name="tempTableName">Temporary table name.</param>
		/// <returns>Expression result.</returns>
		protected abstract string BuildTemporaryTableSourceExpressionSqlText(string tempTableName);

		/// <summary>
		/// Builds hierarchical <see cref="System.Data.IDbCommand.CommandText"/> select property.
		/// </summary>
		/// <param name="sb">Instance <see cref="System.Text.StringBuilder"/> of command text build process.</param>
		/// <param name="select">Instance <see cref="Select"/> of <see cref="System.Data.IDbCommand.CommandText"/> select build process.</param>
		/// <param name="options">Instance <see cref="HierarchicalSelectOptions"/> of hierarchical select sql text.</param>
		protected abstract void BuildHierarchicalSelectSqlText(StringBuilder sb, Select select,
			HierarchicalSelectOptions options);

		/// <summary>
		/// Builds <see cref="System.Data.IDbCommand.CommandText"/> page first select with hierarchy property.
		/// </summary>
		/// <param name="sb">Instance <see cref="System.Text.StringBuilder"/> of command text build process.</param>
		/// <param name="mainSelect">Instance <see cref="Select"/> of main select query.</param>
		/// <param name="select">Instance <see cref="Select"/> of <see cref="System.Data.IDbCommand.CommandText"/> select build process.</param>
		/// <param name="pageableOptions">Instance <see cref="PageableSelectOptions"/> of user pages parameters.</param>
		/// <param name="hierarchicalOptions">Instance <see cref="HierarchicalSelectOptions"/> of hierarchical select sql text.</param>
		protected abstract void BuildFirstPageWithHierarchySelectSqlText(StringBuilder sb, Select mainSelect, Select select,
			PageableSelectOptions pageableOptions, HierarchicalSelectOptions hierarchicalOptions);

		/// <summary>
		/// Gets <see cref="QueryColumnExpression"/> with Cast query function to short text (string) in expression builder.
		/// </summary>
		/// <param name="columnAlias">The alias columns in builded expression.</param>
		/// <returns><see cref="QueryColumnExpression"/> with Cast query function to short text.</returns>
		protected internal abstract QueryColumnExpression CreateCastToShortTextExpression(string columnAlias);

		/// <summary>
		/// Gets value determining, is need to call method for ordered text column cast.
		/// </summary>
		public abstract bool NeedCastOrderedTextColumn(DataValueType orderedColumnDataValueType);

		/// <summary>
		/// Get sql text for bitwise operation.
		/// </summary>
		/// <param name="columnName">Name of number column.</param>
		/// <param name="operation">Bitwise operation.</param>
		/// <param name="constant">Number constant.</param>
		/// <returns>Sql text for bitwise operation.</returns>
		public abstract string GetBitwiseOperationSqlText(string columnName, Common.BitwiseOperation operation, string constant);

		/// <summary>
		/// Gets value determining, allow type only comparison arithmetics "LIKE", otherwise arithmetics "LIKE" + "=".
		/// </summary>
		/// <param name="dataValueType">Type of database element.</param>
		public abstract bool GetIsOnlyLikeComparison(DataValueType dataValueType);

		/// <summary>
		/// Builds integrity check CREATE or ALTER trigger.
		/// </summary>
		/// <param name="sb">Instance of <see cref="System.Text.StringBuilder" /> for SQL text building process.</param>
		/// <param name="referenceSchema">The <see cref="DorraVex.Core.Entities.EntitySchema"/> argument of SQL text building process.</param>
		public abstract void BuildSysSettingsIntegrityCheckModifyTriggerBody(StringBuilder sb, EntitySchema referenceSchema);

		/// <summary>
		/// Builds SQL text for the NOLOCK hint.
		/// </summary>
		/// <param name="sb">Instance of <see cref="System.Text.StringBuilder" /> for SQL text building process.</param>
		/// <param name="noLockSqlHint">The <see cref="DorraVex.Core.DB.NoLockHint"/> argument of SQL text building process.</param>
		public abstract void BuildNoLockHintSqlText(StringBuilder sb, NoLockHint noLockSqlHint);

		/// <summary>
		/// Builds SQL text for the index hint.
		/// </summary>
		/// <param name="sb">Instance of <see cref="System.Text.StringBuilder" /> for SQL text building process.</param>
		/// <param name="indexSqlHint">The <see cref="DorraVex.Core.DB.IndexHint"/> argument of SQL text building process.</param>
		public abstract void BuildIndexHintSqlText(StringBuilder sb, IndexHint indexSqlHint);


		/// <summary>
		/// Builds SQL text for the query function "IsNull".
		/// </summary>
		/// <param name="sb">Instance of <see cref="System.Text.StringBuilder" /> for SQL text building process.</param>
		/// <param name="isNullQueryFunction">The <see cref="DorraVex.Core.DB.IsNullQueryFunction"/> argument of SQL text building process.</param>
		public abstract void BuildQueryFunctionSqlText(StringBuilder sb,
			IsNullQueryFunction isNullQueryFunction);

		/// <summary>
		/// Builds SQL text for the query function "DatePart".
		/// </summary>
		/// <param name="sb">Instance of <see cref="System.Text.StringBuilder" /> for SQL text building process.</param>
		/// <param name="datePartQueryFunction">The <see cref="DorraVex.Core.DB.DatePartQueryFunction"/> argument of SQL text building process.</param>
		public abstract void BuildQueryFunctionSqlText(StringBuilder sb,
			DatePartQueryFunction datePartQueryFunction);

		/// <summary>
		/// Builds SQL text for the query function "DateAdd".
		/// </summary>
		/// <param name="sb">Instance of <see cref="System.Text.StringBuilder" /> for SQL text building process.</param>
		/// <param name="dateAddQueryFunction">The <see cref="DorraVex.Core.DB.DateAddQueryFunction"/> argument of SQL text building process.</param>
		public abstract void BuildQueryFunctionSqlText(StringBuilder sb,
			DateAddQueryFunction dateAddQueryFunction);

		/// <summary>
		/// Builds SQL text for the query function "DateDiff".
		/// </summary>
		/// <param name="sb">Instance of <see cref="System.Text.StringBuilder" /> for SQL text building process.</param>
		/// <param name="dateDiffQueryFunction">The <see cref="DorraVex.Core.DB.DateDiffQueryFunction"/> argument of SQL text building process.</param>
		public abstract void BuildQueryFunctionSqlText(StringBuilder sb,
			DateDiffQueryFunction dateDiffQueryFunction);

		/// <summary>
		/// Builds SQL text for the query function "CreateGuid".
		/// </summary>
		/// <param name="sb">Instance of <see cref="System.Text.StringBuilder" /> for SQL text building process.</param>
		/// <param name="createGuidQueryFunction">The <see cref="DorraVex.Core.DB.CreateGuidQueryFunction"/> argument of SQL text building process.</param>
		public abstract void BuildQueryFunctionSqlText(StringBuilder sb,
			CreateGuidQueryFunction createGuidQueryFunction);

		/// <summary>
		/// Builds SQL text for the query function "CurrentDateTime".
		/// </summary>
		/// <param name="sb">Instance of <see cref="System.Text.StringBuilder" /> for SQL text building process.</param>
		/// <param name="currentDateTimeQueryFunction">The <see cref="DorraVex.Core.DB.CurrentDateTimeQueryFunction"/> argument of SQL text building process.</param>
		public abstract void BuildQueryFunctionSqlText(StringBuilder sb,
			CurrentDateTimeQueryFunction currentDateTimeQueryFunction);

		/// <summary>
		/// Builds SQL text for the query function "DataLength".
		/// </summary>
		/// <param name="sb">Instance of <see cref="System.Text.StringBuilder" /> for SQL text building process.</param>
		/// <param name="dataLengthQueryFunction">The <see cref="DorraVex.Core.DB.DataLengthQueryFunction"/> argument of SQL text building process.</param>
		public abstract void BuildQueryFunctionSqlText(StringBuilder sb,
			DataLengthQueryFunction dataLengthQueryFunction);

		/// <summary>
		/// Builds SQL text for the query function "Trim".
		/// </summary>
		/// <param name="sb">Instance of <see cref="System.Text.StringBuilder" /> for SQL text building process.</param>
		/// <param name="trimQueryFunction">The <see cref="DorraVex.Core.DB.TrimQueryFunction"/> argument of SQL text building process.</param>
		public abstract void BuildQueryFunctionSqlText(StringBuilder sb, TrimQueryFunction trimQueryFunction);

		/// <summary>
		/// Builds SQL text for the stored procedure query.
		/// </summary>
		/// <param name="sb">Instance of <see cref="System.Text.StringBuilder" /> for SQL text building process.</param>
		/// <param name="storedProcedure">The <see cref="DorraVex.Core.DB.StoredProcedure"/> argument of SQL text building process.</param>
		public abstract void BuildQuerySqlText(StringBuilder sb, StoredProcedure storedProcedure);

		/// <summary>
		/// Builds query sql expression "next value for sequence".
		/// </summary>
		/// <param name="sb">Instance of <see cref="System.Text.StringBuilder"></see> for expression building process.</param>
		/// <param name="sequence">The <see cref="Sequence"/> argument of expression for building process.</param>
		public abstract void BuildNextValueSequenceQuerySqlText(StringBuilder sb, Sequence sequence);

		/// <summary>
		/// Builds query sql expression "current value for sequence".
		/// </summary>
		/// <param name="sb">Instance of <see cref="System.Text.StringBuilder"></see> for expression building process.</param>
		/// <param name="sequence">The <see cref="Sequence"/> argument of expression for building process.</param>
		public abstract void BuildCurrentValueSequenceQuerySqlText(StringBuilder sb, Sequence sequence);

		
		/// <summary>
		/// Builds sql text for drop and create new sequence in database.
		/// </summary>
		/// <param name="sb">Instance of <see cref="System.Text.StringBuilder"></see> for expression building process.</param>
		/// <param name="sequence">The <see cref="Sequence"/> argument of expression for building process.</param>
		public abstract void BuildReCreateSequenceQuerySqlText(StringBuilder sb, Sequence sequence);

		/// <summary>
		/// Builds sql text for checking sequence existence in database.
		/// </summary>
		/// <param name="sb">Instance of <see cref="System.Text.StringBuilder"></see> for expression building process.</param>
		/// <param name="sequence">The <see cref="Sequence"/> argument of expression for building process.</param>
		public abstract void BuildExistSequenceQuerySqlText(StringBuilder sb, Sequence sequence);

		/// <summary>
		/// Builds sql text for drop sequence from database.
		/// </summary>
		/// <param name="sb">Instance of <see cref="System.Text.StringBuilder"></see> for expression building process.</param>
		/// <param name="sequence">The <see cref="Sequence"/> argument of expression for building process.</param>
		public abstract void BuildDropSequenceQuerySqlText(StringBuilder sb, Sequence sequence);

		/// <summary>
		/// Builds user defined function query.
		/// </summary>
		/// <param name="sb">Instance of <see cref="System.Text.StringBuilder" /> for build user defined function query.</param>
		/// <param name="userDefinedFunction">The <see cref="UserDefinedFunction" /> argument build user defined function query.</param>
		public abstract void BuildQuerySqlText(StringBuilder sb, UserDefinedFunction userDefinedFunction);

		/// <summary>
		/// Builds integrity check DELETE trigger header body.
		/// </summary>
		/// <param name="sb">Instance of <see cref="System.Text.StringBuilder" /> for creating SQL text of body integrity check delete trigger header.</param>
		public abstract void BuildIntegrityCheckDeleteTriggerHeaderBody(StringBuilder sb);

		/// <summary>
		/// Builds integrity check DELETE trigger footer body.
		/// </summary>
		/// <param name="sb">Instance of <see cref="System.Text.StringBuilder" /> for creating SQL text of body integrity check delete trigger footer.</param>
		public abstract void BuildIntegrityCheckDeleteTriggerFooterBody(StringBuilder sb);

		/// <summary>
		/// Builds integrity check UPDATE trigger header body.
		/// </summary>
		/// <param name="sb">Instance of <see cref="System.Text.StringBuilder" /> for creating SQL text of body integrity check modify trigger header.</param>
		public abstract void BuildIntegrityCheckModifyTriggerHeaderBody(StringBuilder sb);

		/// <summary>
		/// Builds check integrity UPDATE trigger modify body for null column.
		/// </summary>
		/// <param name="sb">Instance of <see cref="System.Text.StringBuilder" /> for creating SQL text of body integrity check modify trigger footer.</param>
		/// <param name="columnValueName">The column value name.</param>
		/// <param name="columnRequirementType">The column requirement type.</param>
		public abstract void BuildIntegrityCheckModifyTriggerModifyBodyCheckForNullColumn(StringBuilder sb, string columnValueName, EntitySchemaColumnRequirementType columnRequirementType);

		/// <summary>
		/// Builds integrity check UPDATE trigger modify body.
		/// </summary>
		/// <param name="sb">Instance of <see cref="System.Text.StringBuilder" /> for creating SQL text of body integrity check modify trigger footer.</param>
		/// <param name="referenceSchemaName">The schema name of ID column in reference schema.</param>
		/// <param name="columnValueName">The schema name of ID column in reference schema.</param>
		/// <param name="referenceSchemaPrimaryColumnName">The schema name of Id column in reference schema.</param>
		public abstract void BuildIntegrityCheckModifyTriggerCheckModifyBody(StringBuilder sb, string referenceSchemaName, string columnValueName, string referenceSchemaPrimaryColumnName);


		
		/// <summary>
		/// Builds integrity check UPDATE trigger footer body.
		/// </summary>
		/// <param name="sb">Instance of <see cref="System.Text.StringBuilder" /> for creating SQL text of body integrity check modify trigger footer.</param>
		/// <param name="entitySchemaName">The schema name of ID column in reference schema.</param>
		public abstract void BuildIntegrityCheckModifyTriggerFooterBody(StringBuilder sb, string entitySchemaName);

		/// <summary>
		/// Builds integrity check UPDATE trigger modify body for edit action.
		/// </summary>
		/// <param name="sb">Instance of <see cref="System.Text.StringBuilder" /> for creating SQL text of body integrity check modify trigger footer.</param>
		/// <param name="oldEntitySchemaName">The schema name of ID column in reference schema.</param>
		/// <param name="entitySchemaName">The schema name of ID column in reference schema.</param>
		public abstract void BuildEditIntegrityCheckModifyTriggerCheckModifyBody(StringBuilder sb, string oldEntitySchemaName, string entitySchemaName);

		/// <summary>
		/// Builds integrity check CREATE or ALTER trigger.
		/// </summary>
		/// <param name="sb">Instance of <see cref="System.Text.StringBuilder" /> for SQL text building process.</param>
		public abstract void BuildSysSettingsIntegrityCheckModifyTriggerHeaderBody(StringBuilder sb);

		/// <summary>
		/// Builds integrity check CREATE or ALTER trigger SQL text body.
		/// </summary>
		/// <param name="sb">Instance of <see cref="System.Text.StringBuilder" /> for SQL text of body building process.</param>
		/// <param name="id">The SysSettings ID.</param>
		/// <param name="referenceSchemaList">List of <see cref="DorraVex.Core.Configuration.SysSettingsReferenceSchemaCollection" /> argument of SQL text building process.</param>
		public abstract void BuildSysSettingsIntegrityCheckModifyTriggerBody(StringBuilder sb, Guid id, SysSettingsReferenceSchemaCollection referenceSchemaList);

		/// <summary>
		/// Builds integrity check DELETE trigger SQL text body.
		/// </summary>
		/// <param name="sb">Instance of <see cref="System.Text.StringBuilder" /> for SQL text of body building process.</param>
		/// <param name="referenceSchemaName">The <see cref="string" /> argument of SQL text building process.</param>
		/// <param name="referenceSchemaPrimaryColumnName">The <see cref="string" /> argument of SQL text building process.</param>
		/// <param name="sysSettingsId">The <see cref="Guid" /> argument of SQL text building process.</param>
		public abstract void BuildSysSettingsIntegrityCheckDeleteTriggerBody(StringBuilder sb, string referenceSchemaName, string referenceSchemaPrimaryColumnName, Guid sysSettingsId);

		/// <summary>
		/// Get SQL text image lookup after insert or update trigger body.
		/// </summary>
		/// <param name="columnName">ImageLookup column name.</param>
		/// <returns>SQL text image lookup after insert or update trigger body.</returns>
		public abstract string GetImageLookupAfterInsertUpdateTriggerBody(string columnName);

		/// <summary>
		/// Get SQL text image lookup after delete trigger body.
		/// </summary>
		/// <param name="columnName">ImageLookup column name.</param>
		/// <returns>SQL text image lookup after delete trigger body.</returns>
		public abstract string GetImageLookupAfterDeleteTriggerBody(string columnName);

		/// <summary>
		/// Check contain integrity check block in trigger.
		/// </summary>
		/// <param name="sb">Instance of <see cref="System.Text.StringBuilder" />trigger body SQL text.</param>
		/// <returns>True if contain integrity check block in trigger, otherwise false.</returns>
		public abstract bool TriggerBodyHasIntegrityCheckBlocks(StringBuilder sb);

		/// <summary>
		/// Determine whether the <see cref="System.Data.DbType"/> string representation is binary data type.
		/// </summary>
		/// <param name="dataTypeName">The <see cref="System.Data.DbType"/> string representation argument of binary data type determining process.</param>
		/// <returns>True if the <see cref="System.Data.DbType"/> string representation is binary data type, otherwise - False.</returns>
		public abstract bool GetIsBinaryDataType(string dataTypeName);


		/// <summary>
		/// Определяет, является ли база данных регистронезависимой.
		/// </summary>
		public bool IsCaseInsensitive {get; set;} = true;

		#endregion

		#region Methods: Public

		/// <summary>
		/// Gets SQL query text for read entity schema check.
		/// </summary>
		/// <returns>SQL query text for read entity schema check.</returns>
		public abstract string GetIsEntitySchemaExistSqlText();

		/// <summary>
		/// Gets SQL query text for read is not null column.
		/// </summary>
		/// <returns>SQL query text for read is not null column.</returns>
		public abstract string GetIsNotNullColumnSqlText();

		/// <summary>
		/// Gets SQL query text for read entity schema column information.
		/// </summary>
		/// <returns>SQL query text for read entity schema column information.</returns>
		public abstract string GetColumnQuerySqlText();

		/// <summary>
		/// Gets SQL query text for read all entities schema columns information.
		/// </summary>
		/// <returns>SQL query text for read all entities schema columns information.</returns>
		public virtual string GetColumnsQuerySqlText() {
			return GetColumnsQuerySqlText(true);
		}

		/// <summary>
		/// Gets SQL query text for read columns information.
		/// </summary>
		/// <param name="needGetConstraintType">Need to get constraint type.</param>
		/// <returns>SQL query text for read columns information.</returns>
		public abstract string GetColumnsQuerySqlText(bool needGetConstraintType);

		/// <summary>
		/// Gets SQL query text for read list of table and view columns.
		/// </summary>
		/// <returns>SQL query text for read list of table and view columns.</returns>
		public abstract string GetColumnListQuerySqlText();

		/// <summary>
		/// Gets SQL query text for read entity schema column constraints.
		/// </summary>
		/// <returns>SQL query text for read entity schema column constraints.</returns>
		public abstract string GetConstraintsQuerySqlText();

		/// <summary>
		/// Gets SQL query text for read constraint information.
		/// </summary>
		/// <returns>SQL query text for read constraint information.</returns>
		public abstract string GetConstraintQuerySqlText();

		/// <summary>
		/// Gets SQL query text for read entity schema indexes.
		/// </summary>
		/// <returns>SQL query text for read entity schema indexes.</returns>
		public abstract string GetIndexesQuerySqlText();

		/// <summary>
		/// Gets SQL query text for read index information.
		/// </summary>
		/// <returns>SQL query text for read index information.</returns>
		public abstract string GetIndexQuerySqlText();

		/// <summary>
		/// Gets SQL query text for read cross column index information.
		/// </summary>
		/// <returns>SQL query text for read cross column index information.</returns>
		public abstract string GetColumnIndexesQuerySqlText();

		/// <summary>
		/// Builds sql text for create nullable column definition.
		/// </summary>
		/// <param name="sb">Instance of <see cref="System.Text.StringBuilder"></see> for expression building process.</param>
		/// <param name="entitySchema">Instance of <see cref="EntitySchema"></see>.</param>
		/// <param name="entitySchemaName">Schema name for strict disable null and default values determination.</param>
		/// <param name="entitySchemaColumn">Column schema.</param>
		/// <param name="columnName">Column name.</param>
		public abstract void BuildNullableColumnDefinitionSqlText(StringBuilder sb, EntitySchema entitySchema, string entitySchemaName,
			EntitySchemaColumn entitySchemaColumn, string columnName);

		/// <summary>
		/// Builds <see cref="System.Data.IDbCommand.CommandText"/> CREATE DEFAULT
		/// property value.
		/// </summary>
		/// <param name="sb">Instance of <see cref="System.Text.StringBuilder"/> command
		/// text property building process.</param>
		/// <param name="entitySchema">Instance of <see cref="EntitySchema"></see>.</param>
		/// <param name="entitySchemaColumn">Column schema.</param>
		/// <param name="columnName">Column name.</param>
		public abstract void BuildCreateWeakNullableSqlText(StringBuilder sb, EntitySchema entitySchema,
			 EntitySchemaColumn entitySchemaColumn, string columnName);

		/// <summary>
		/// Builds <see cref="System.Data.IDbCommand.CommandText"/> CREATE DEFAULT
		/// property value.
		/// </summary>
		/// <param name="entitySchema">Instance of <see cref="EntitySchema"></see>.</param>
		/// <param name="sb">Instance of <see cref="System.Text.StringBuilder"/> command
		/// text property building process.</param>
		/// <param name="entitySchemaColumn">Column schema.</param>
		public abstract void BuildCreateDefValueSqlText(StringBuilder sb, EntitySchema entitySchema, EntitySchemaColumn entitySchemaColumn);

		/// <summary>
		/// Get command text for change selected primary column type.
		/// </summary>
		/// <param name="dataReader">the <see cref="IDataReader"></see> with selected primary column data.</param>
		/// <param name="entitySchema">Instance of <see cref="EntitySchema"></see>.</param>
		/// <param name="entitySchemaColumn">Selected schema column.</param>
		public abstract string GetEditPrimaryColumnDefinitionSqlText(IDataReader dataReader, EntitySchema entitySchema,
			EntitySchemaColumn entitySchemaColumn);

		/// <summary>
		/// Get SQL query text for read entity schema primary column information.
		/// </summary>
		/// <returns>SQL query text for read entity schema primary column information.</returns>
		public abstract string GetPrimaryKeyQuerySqlText();

		/// <summary>
		/// Gets SQL query text for read <see cref="E:DorraVex.Core.DB.DBEngine.DbConstraintType.Foreign"/> entity schema column constraints.
		/// </summary>
		/// <returns>SQL query text for read foreign key information.</returns>
		public abstract string GetForeignKeysQuerySqlText();

		/// <summary>
		/// Gets SQL query text for read entity schema foreign key information.
		/// </summary>
		/// <returns>SQL query text for read entity schema foreign key information.</returns>
		public abstract string GetForeignKeyQuerySqlText();

		/// <summary>
		/// Gets SQL query text for read trigger information.
		/// </summary>
		/// <returns>SQL query text for read trigger information.</returns>
		public abstract string GetTriggerQuerySqlText();

		/// <summary>
		/// Gets SQL query text for read column foreign key information.
		/// </summary>
		/// <returns>SQL query text for read column foreign key information.</returns>
		public abstract string GetColumnForeignKeyQuerySqlText();

		/// <summary>
		/// Return declare tag primary key value from database with.
		/// </summary>
		/// <returns>Keyword value of tag.</returns>
		public abstract string GetPrimaryKeyParameterValue();

		/// <summary>
		/// Return declare tag foreign key value from database with.
		/// </summary>
		/// <returns>Keyword value of tag.</returns>
		public abstract string GetForeignKeyParameterValue();

		/// <summary>
		/// Gets SQL query text for read is not null column.
		/// </summary>
		/// <param name="entitySchemaName">Schema name for select.</param>
		/// <param name="columnName">Column name for select.</param>
		/// <returns>SQL query text for read is not null column.</returns>
		public abstract string GetIsTextColumnContainGuidQuerySqlText(string entitySchemaName, string columnName);

		/// <summary>
		/// Gets SQL query text for read is not null column.
		/// </summary>
		/// <param name="entitySchemaName">Schema  name, where is not null column.</param>
		/// <param name="columnName">Not null column name.</param>
		/// <param name="referenceSchemaName">Name of refference schema.</param>
		/// <param name="referenceSchemaColumnName">Name of refference schema column.</param>
		/// <param name="skipGuidExpression">Пропустить выполнение выражения проверки текстового столбца на Guid.</param>
		/// <returns>SQL query text for read is not null column.</returns>
		public abstract string GetDanglingReferenceQuerySqlText(string entitySchemaName, string columnName,
			string referenceSchemaName, string referenceSchemaColumnName, bool skipGuidExpression);

		/// <summary>
		/// Получает значение DbDefValue колнки схемы <paramref name="entitySchemaColumn"/>. Ограничивает значение длинной 500 символов с помощью обрезки хвоста значения.
		/// </summary>
		/// <param name="entitySchemaColumn">The <see cref="EntitySchemaColumn"/> argument of the column definition value getting process.</param>
		/// <returns>The string value argument of the column definition value getting process.</returns>
		public abstract string GetColumnDefValue(EntitySchemaColumn entitySchemaColumn);

		/// <summary>
		/// Gets definition value for specified entity column.
		/// </summary>
		/// <param name="entitySchemaColumn">Entity column used to calcuate definition value.</param>
		/// <param name="isWrapped">If the definition value needs to be wrapped with quotes.</param>
		/// <returns>Definition value.</returns>
		public abstract string GetColumnDefValue(EntitySchemaColumn entitySchemaColumn, bool isWrapped);

		/// <summary>
		/// Gets definition value for specified entity column and database default value.
		/// </summary>
		/// <param name="entitySchemaColumn">Entity column used to calcuate definition value.</param>
		/// <param name="dbDefValue">Database default value.</param>
		/// <returns>Definition value.</returns>
		public abstract string GetColumnDefValue(EntitySchemaColumn entitySchemaColumn, string dbDefValue);

		#endregion

		#region Methods: Internal

		/// <summary>
		/// Gets sql text for update field Precess and SolutionSchemaId with value SysRight.ProcessId and SysRight.SolutionId
		/// after deleting one side of many-to-many loookup.
		/// </summary>
		/// <returns>Sql text for update field Precess and SolutionSchemaId with value SysRight.ProcessId and SysRight.SolutionId
		/// after deleting one side of many-to-many loookup.</returns>
		public abstract string GetUpdateSysSolutionRightAfterUnitDeleteSqlText();

		/// <summary>
		/// Gets exception text.
		/// </summary>
		/// <param name="exception">Exception class instance.</param>
		/// <returns>String exception constant.</returns>
		public abstract string FormatException(System.Data.Common.DbException exception);

		#endregion

		#region Methods: Public

		/// <summary>
		/// Gets the name of the integrity check block for SysSettings, with name for given <paramref name="sysSettingsId"/>.
		/// </summary>
		/// <param name="sysSettingsId"> The <see cref="Guid"/> system settings ID.</param>
		/// <returns>Trigger condition for given entity <paramref name="sysSettingsId"/>.</returns>
		public abstract string GetSysSettingsIntegrityCheckBlockName(Guid sysSettingsId);

		/// <summary>
		/// Gets SQL text for system value.
		/// </summary>
		/// <param name="systemValue">Значение <see cref="SystemValue"/>, для которого необходимо получить объект <see cref="IDBExecutable"/>.</param>
		/// <returns>SQL text for system value.</returns>
		public abstract string GetSystemValueSqlText(SystemValue systemValue);

		/// <summary>
		/// Get hierarchy query.
		/// </summary> 
		/// <param name="usePackageHierarchy">Use package hierarchy.</param>
		/// <returns>SQL text.</returns>
		public abstract string GetSysSchemaParentsInPackageHierarchySelectSqlText(bool usePackageHierarchy);
		
		/// <summary>
		/// Gets sql text procedure for handling days of week.
		/// </summary>
		/// <returns>Sql text procedure for handling days of week.</returns>
		public abstract string GetDaysOfWeekSqlText();
			
		/// <summary>
		/// Gets query sql text for select by current number
		/// </summary>
		/// <returns>Query sql text for select by current number</returns>
		public abstract string GetWorkspaceIdByNumberSelectSqlText();

		/// <summary>
		/// Получить текст запроса добавления значения к полю типа BLOB.
		/// </summary>
		/// <param name="entitySchemaName">Наименование схемы сущности.</param>
		/// <param name="columnName">Наименование столбца.</param>
		/// <returns>Текст запроса добавления значения к полю типа BLOB.</returns>
		public abstract string GetAppendBlobSqlText(string entitySchemaName, string columnName);
		
		/// <summary>
		/// Gets value representing either <see cref="string" /> filter text argument requires convertion latin letters into unicode or leaving them as is. 
		/// </summary>
		/// <param name="filter">Instance of <see cref="EntitySchemaQueryFilter"/>.</param>
		/// <returns>True, if the text must be converted, otherwise false.</returns>
		public abstract bool NeedWrapFilterTextInUpperFunction(EntitySchemaQueryFilter filter);

		#endregion

		#region Methods: Internal

		/// <summary>
		/// Builds SQL text about <see cref="DBObjectNameDataValueType"/>.
		/// </summary>
		/// <param name="sb">Instance of <see cref="StringBuilder" />.</param>
		/// <param name="dbObjectNameDataValueType">Exemplary database data type.</param>
		public abstract void BuildDBObjectNameDataValueTypeSqlText(StringBuilder sb,
			DBObjectNameDataValueType dbObjectNameDataValueType);

		/// <summary>
		/// Builds SQL text about <see cref="TextDataValueType"/>.
		/// </summary>
		/// <param name="sb">Instance of <see cref="StringBuilder" />.</param>
		/// <param name="textDataValueType">Exemplary database data type.</param>
		public abstract void BuildTextDataValueTypeSqlText(StringBuilder sb,
			TextDataValueType textDataValueType);

		/// <summary>
		/// Builds SQL text about <see cref="FloatDataValueType"/>.
		/// </summary>
		/// <param name="sb">Instance of <see cref="StringBuilder" />.</param>
		/// <param name="floatDataValueType">Exemplary database data type.</param>
		public abstract void BuildFloatDataValueTypeSqlText(StringBuilder sb,
			FloatDataValueType floatDataValueType);

		/// <summary>
		/// Builds SQL text about <see cref="BooleanDataValueType"/>.
		/// </summary>
		/// <param name="sb">Instance of <see cref="StringBuilder" />.</param>
		/// <param name="booleanDataValueType">Exemplary database data type.</param>
		public abstract void BuildBooleanDataValueTypeSqlText(StringBuilder sb,
			BooleanDataValueType booleanDataValueType);

		/// <summary>
		/// Builds SQL text about <see cref="DateTimeDataValueType"/>.
		/// </summary>
		/// <param name="sb">Instance of <see cref="StringBuilder" />.</param>
		/// <param name="dateTimeDataValueType">Exemplary database data type.</param>
		public abstract void BuildDateTimeDataValueTypeSqlText(StringBuilder sb,
			DateTimeDataValueType dateTimeDataValueType);

		/// <summary>
		/// Builds SQL text about <see cref="GuidDataValueType"/>.
		/// </summary>
		/// <param name="sb">Instance of <see cref="StringBuilder" />.</param>
		/// <param name="guidDataValueType">Exemplary database data type.</param>
		public abstract void BuildGuidDataValueTypeSqlText(StringBuilder sb,
			GuidDataValueType guidDataValueType);

		/// <summary>
		/// Builds SQL text about <see cref="BinaryDataValueType"/>.
		/// </summary>
		/// <param name="sb">Instance of <see cref="StringBuilder" />.</param>
		/// <param name="binaryDataValueType">Exemplary database data type.</param>
		public abstract void BuildBinaryDataValueTypeSqlText(StringBuilder sb,
			BinaryDataValueType binaryDataValueType);

		/// <summary>
		/// Determines whether the <see cref="System.Data.SqlClient.SqlDbType"/> string representation is <see cref="TextDataValueType"/>.
		/// </summary>
		/// <param name="columnDto">Object for read database schema column attributes.</param>
		/// <returns>True if <see cref="System.Data.SqlClient.SqlDbType"/> string representation is <see cref="TextDataValueType"/>, otherwise - False.</returns>
		public abstract bool IsTextDataValueType(DbColumnDto columnDto);

		/// <summary>
		/// Determines whether the <see cref="System.Data.SqlClient.SqlDbType"/> string representation is <see cref="DBObjectNameDataValueType"/>.
		/// </summary>
		/// <param name="columnDto">Object for read database schema column attributes.</param>
		/// <returns>True if <see cref="System.Data.SqlClient.SqlDbType"/> string representation is <see cref="DBObjectNameDataValueType"/>, otherwise - False.</returns>
		public abstract bool IsDbObjectNameDataValueType(DbColumnDto columnDto);

		/// <summary>
		/// Determines whether the <see cref="System.Data.SqlClient.SqlDbType"/> string representation is <see cref="IntegerDataValueType"/>.
		/// </summary>
		/// <param name="columnDto">Object for read database schema column attributes.</param>
		/// <returns>True if <see cref="System.Data.SqlClient.SqlDbType"/> string representation is <see cref="IntegerDataValueType"/>, otherwise - False.</returns>
		public abstract bool IsIntegerDataValueType(DbColumnDto columnDto);

		/// <summary>
		/// Determines whether the <see cref="System.Data.SqlClient.SqlDbType"/> string representation is <see cref="FloatDataValueType"/>.
		/// </summary>
		/// <param name="columnDto">Object for read database schema column attributes.</param>
		/// <returns>True if <see cref="System.Data.SqlClient.SqlDbType"/> string representation is <see cref="FloatDataValueType"/>, otherwise - False.</returns>
		public abstract bool IsFloatDataValueType(DbColumnDto columnDto);

		/// <summary>
		/// Determines whether the <see cref="System.Data.SqlClient.SqlDbType"/> string representation is <see cref="BooleanDataValueType"/>.
		/// </summary>
		/// <param name="columnDto">Object for read database schema column attributes.</param>
		/// <returns>True if <see cref="System.Data.SqlClient.SqlDbType"/> string representation is <see cref="BooleanDataValueType"/>, otherwise - False.</returns>
		public abstract bool IsBooleanDataValueType(DbColumnDto columnDto);

		/// <summary>
		/// Determines whether the <see cref="System.Data.SqlClient.SqlDbType"/> string representation is <see cref="DateTimeDataValueType"/>.
		/// </summary>
		/// <param name="columnDto">Object for read database schema column attributes.</param>
		/// <returns>True if <see cref="System.Data.SqlClient.SqlDbType"/> string representation is <see cref="DateTimeDataValueType"/>, otherwise - False.</returns>
		public abstract bool IsDateTimeDataValueType(DbColumnDto columnDto);

		/// <summary>
		/// Determines whether the <see cref="System.Data.SqlClient.SqlDbType"/> string representation is <see cref="GuidDataValueType"/>.
		/// </summary>
		/// <param name="columnDto">Object for read database schema column attributes.</param>
		/// <returns>True if <see cref="System.Data.SqlClient.SqlDbType"/> string representation is <see cref="GuidDataValueType"/>, otherwise - False.</returns>
		public abstract bool IsGuidDataValueType(DbColumnDto columnDto);

		/// <summary>
		/// Determines whether the <see cref="System.Data.SqlClient.SqlDbType"/> string representation is <see cref="TextDataValueType"/> with <see cref="TextDataValueType.IsMaxSize"/> = true.
		/// </summary>
		/// <param name="columnDto">Object for read database schema column attributes.</param>
		/// <returns>True if <see cref="System.Data.SqlClient.SqlDbType"/> string representation is <see cref="TextDataValueType"/> with <see cref="TextDataValueType.IsMaxSize"/> = true, otherwise - False.</returns>
		public abstract bool IsMaxSizeText(DbColumnDto columnDto);

		/// <summary>
		/// Determines whether the <see cref="System.Data.SqlClient.SqlDbType"/> string representation
		/// is unicode <see cref="TextDataValueType"/>.
		/// </summary>
		/// <param name="columnDto">Object for read database schema column attributes.</param>
		/// The <see cref="DbColumnDto"/> argument of unicode text type determining process.
		/// <returns>True if the <see cref="System.Data.SqlClient.SqlDbType"/> string representation is unicode text type, otherwise - False.</returns>
		public abstract bool IsUnicodeText(DbColumnDto columnDto);

		/// <summary>
		/// Determines whether the <see cref="System.Data.SqlClient.SqlDbType"/> string representation
		/// is UTC saving DateTime type.
		/// </summary>
		/// <param name="columnDto">Object for read database schema column attributes.</param>
		/// <returns>True if the <see cref="System.Data.SqlClient.SqlDbType"/> string representation is UTC saving DateTime type, otherwise - False.</returns>
		public abstract DateTimeValueKind GetDateTimeValueKind(DbColumnDto columnDto);

		/// <summary>
		/// Initializes attributes of database <see cref="DBObjectNameDataValueType"/>.
		/// </summary>
		/// <param name="dataValueType">Exemplary database data type.</param>
		public abstract void InitializeDataValueDbData(DBObjectNameDataValueType dataValueType);

		/// <summary>
		/// Initializes attributes of database <see cref="TextDataValueType"/>.
		/// </summary>
		/// <param name="dataValueType">Exemplary database data type.</param>
		public abstract void InitializeDataValueDbData(TextDataValueType dataValueType);

		/// <summary>
		/// Initializes attributes of database <see cref="IntegerDataValueType"/>.
		/// </summary>
		/// <param name="dataValueType">Exemplary database data type.</param>
		public abstract void InitializeDataValueDbData(IntegerDataValueType dataValueType);

		/// <summary>
		/// Initializes attributes of database <see cref="FloatDataValueType"/>.
		/// </summary>
		/// <param name="dataValueType">Exemplary database data type.</param>
		public abstract void InitializeDataValueDbData(FloatDataValueType dataValueType);

		/// <summary>
		/// Initializes attributes of database <see cref="BooleanDataValueType"/>.
		/// </summary>
		/// <param name="dataValueType">Exemplary database data type.</param>
		public abstract void InitializeDataValueDbData(BooleanDataValueType dataValueType);

		/// <summary>
		/// Initializes attributes of database <see cref="DateTimeDataValueType"/>.
		/// </summary>
		/// <param name="dataValueType">Exemplary database data type.</param>
		public abstract void InitializeDataValueDbData(DateTimeDataValueType dataValueType);

		/// <summary>
		/// Initializes attributes of database <see cref="TimeDataValueType"/>.
		/// </summary>
		/// <param name="dataValueType">Exemplary database data type.</param>
		public abstract void InitializeDataValueDbData(TimeDataValueType dataValueType);

		/// <summary>
		/// Initializes attributes of database <see cref="DateDataValueType"/>.
		/// </summary>
		/// <param name="dataValueType">Exemplary database data type.</param>
		public abstract void InitializeDataValueDbData(DateDataValueType dataValueType);

		/// <summary>
		/// Initializes attributes of database <see cref="GuidDataValueType"/>.
		/// </summary>
		/// <param name="dataValueType">Exemplary database data type.</param>
		public abstract void InitializeDataValueDbData(GuidDataValueType dataValueType);

		/// <summary>
		/// Initializes attributes of database <see cref="BinaryDataValueType"/>.
		/// </summary>
		/// <param name="dataValueType">Exemplary database data type.</param>
		public abstract void InitializeDataValueDbData(BinaryDataValueType dataValueType);

		#endregion

		#region Methods: Private

		private bool AddAdditionalInfoInSqlQuery {
			get {
				if (_addAdditionalInfoInSqlQuery.HasValue) {
					return _addAdditionalInfoInSqlQuery.Value;
				}
				if (UserConnection == null || UserConnection.AppConnection == null) {
					return false;
				}
				_addAdditionalInfoInSqlQuery = UserConnection.AppConnection.AddAdditionalInfoInSqlQuery;
				return _addAdditionalInfoInSqlQuery.HasValue && _addAdditionalInfoInSqlQuery.Value;
			}
		}

		/// <summary>
		/// Resets UTC offset usage mode for all inner functions.
		/// Normal operation of the specified function is not guaranteed.
		/// </summary>
		private static void ResetUtcOffsetUsageForInnerFunctions(QueryColumnExpression expression) {
			var datePartFunction = expression?.Function as DatePartQueryFunction;
			if (datePartFunction == null) {
				return;
			}
			datePartFunction.UseUtcOffset = false;
			ResetUtcOffsetUsageForInnerFunctions(datePartFunction.Expression);
		}

		private static string GetComparisonTypeSqlText(QueryConditionType comparisonType) {
			switch (comparisonType) {
				case QueryConditionType.Equal:
					return " = ";
				case QueryConditionType.NotEqual:
					return " <> ";
				case QueryConditionType.GreaterOrEqual:
					return " >= ";
				case QueryConditionType.Greater:
					return " > ";
				case QueryConditionType.LessOrEqual:
					return " <= ";
				case QueryConditionType.Less:
					return " < ";
				default:
					return string.Empty;
			}
		}

		private string GetDataValueTypeProperty(DataValueType type) {
			StringBuilder sb = new StringBuilder();
			(type as DBDataValueType).BuildSqlText(sb, this);
			return sb.ToString();
		}

		private EntitySchemaColumnCollection GetEntitySchemaColumnsCollection(EntitySchema entitySchema) {
			EntitySchemaColumn inactiveColumn = entitySchema.GetInactiveColumn();
			if (inactiveColumn == null) {
				return entitySchema.Columns;
			}
			EntitySchemaColumnCollection resultColumns = new EntitySchemaColumnCollection(entitySchema);
			resultColumns.AddRange(entitySchema.Columns);
			resultColumns.AddIfNotExists(inactiveColumn);
			return resultColumns;
		}

		private string GetJoinTypeSqlText(JoinType joinType) {
			switch (joinType) {
				case JoinType.Inner:
					return "INNER JOIN ";
				case JoinType.LeftOuter:
					return "LEFT OUTER JOIN ";
				case JoinType.RightOuter:
					return "RIGHT OUTER JOIN ";
				case JoinType.FullOuter:
					return "FULL OUTER JOIN ";
				case JoinType.Cross:
					return "CROSS JOIN " ;
				default:
					throw new UnsupportedTypeException(new LocalizableString("DorraVex.Core",
						"DBEngine.Exception.InvalidJoinType"), joinType.ToString());
			}
		}

		private string GetAggregationTypeSqlText(AggregationTypeStrict aggregationType) {
			switch (aggregationType) {
				case AggregationTypeStrict.Count:
					return "COUNT";
				case AggregationTypeStrict.Sum:
					return "SUM";
				case AggregationTypeStrict.Avg:
					return "AVG";
				case AggregationTypeStrict.Max:
					return "MAX";
				case AggregationTypeStrict.Min:
					return "MIN";
				default:
					throw new UnsupportedTypeException(new LocalizableString("DorraVex.Core", 
							"DBEngine.Exception.InvalidAggregationType"), aggregationType.ToString());
			}
		}

		private string GetAggregationEvalTypeSqlText(AggregationEvalType aggregationEvalType) {
			switch (aggregationEvalType) {
				case AggregationEvalType.All:
					return "ALL";
				case AggregationEvalType.Distinct:
					return "DISTINCT";
				case AggregationEvalType.None:
					return string.Empty;
				default:
					throw new UnsupportedTypeException(new LocalizableString("DorraVex.Core",
							"DBEngine.Exception.InvalidAggregationEvalType"), aggregationEvalType.ToString());
			}
		}

		private string GetArithmeticOperationSqlText(ArithmeticOperation arithmeticOperation) {
			switch (arithmeticOperation) {
				case ArithmeticOperation.Multiply:
					return "*";
				case ArithmeticOperation.Divide:
					return "/";
				case ArithmeticOperation.Add:
					return "+";
				case ArithmeticOperation.Subtract:
					return "-";
				default:
					throw new UnsupportedTypeException(new LocalizableString("DorraVex.Core",
						"DBEngine.Exception.InvalidArithmeticOperation"), arithmeticOperation.ToString());
			}
		}

		private void BuildBetweenConditionSqlText(StringBuilder sb, QueryCondition condition) {
			BuildQueryExpressionSqlText(sb, condition.LeftExpression);
			sb.Append(" BETWEEN ");
			bool isFirst = true;
			foreach (QueryColumnExpression expression in condition.RightExpressions) {
				if (!isFirst) {
					sb.Append(" ");
					sb.Append("AND ");
				}
				BuildQueryExpressionSqlText(sb, expression);
				isFirst = false;
			}
		}

		private void BuildInConditionSqlText(StringBuilder sb, QueryCondition condition) {
			BuildQueryExpressionSqlText(sb, condition.LeftExpression);
			sb.Append(" IN ");
			QueryColumnExpressionCollection rightExpressions = condition.RightExpressions;
			if (rightExpressions.Count == 1) {
				QueryColumnExpression rightExpression;
				if ((rightExpression = rightExpressions[0])
					.ExpressionType == QueryColumnExpressionType.SubSelect) {
					BuildQueryExpressionSqlText(sb, rightExpression);
					return;
				}
			}
			sb.Append("(");
			BuildQueryExpressionsSqlText(sb, rightExpressions);
			sb.Append(")");
		}

		private void BuildLikeConditionSqlText(StringBuilder sb, QueryCondition condition) {
			BuildQueryExpressionSqlText(sb, condition.LeftExpression, UseUpperExpressions);
			AppendLikeKeyword(sb);
			BuildQueryExpressionsSqlText(sb, condition.RightExpressions, UseUpperExpressions);
		}

		private void BuildStartWithConditionSqlText(StringBuilder sb, QueryCondition condition) {
			BuildQueryExpressionSqlText(sb, condition.LeftExpression, UseUpperExpressions);
			AppendLikeKeyword(sb);
			BuildQueryExpressionsSqlText(sb, condition.RightExpressions, UseUpperExpressions);
			sb.Append(_builderConcatOperation);
			BuildUnicodeTextValueSqlText(sb, _anyStringPatternSymbol);
		}

		private void BuildContainConditionSqlText(StringBuilder sb, QueryCondition condition) {
			BuildQueryExpressionSqlText(sb, condition.LeftExpression, UseUpperExpressions);
			AppendLikeKeyword(sb);
			BuildUnicodeTextValueSqlText(sb, _anyStringPatternSymbol);
			sb.Append(_builderConcatOperation);
			BuildQueryExpressionsSqlText(sb, condition.RightExpressions, UseUpperExpressions);
			sb.Append(_builderConcatOperation);
			BuildUnicodeTextValueSqlText(sb, _anyStringPatternSymbol);
		}

		private void BuildEndWithConditionSqlText(StringBuilder sb, QueryCondition condition) {
			BuildQueryExpressionSqlText(sb, condition.LeftExpression, UseUpperExpressions);
			AppendLikeKeyword(sb);
			BuildUnicodeTextValueSqlText(sb, _anyStringPatternSymbol);
			sb.Append(_builderConcatOperation);
			BuildQueryExpressionsSqlText(sb, condition.RightExpressions, UseUpperExpressions);
		}

		private void BuildIsNullConditionSqlText(StringBuilder sb, QueryCondition condition) {
			BuildQueryExpressionSqlText(sb, condition.LeftExpression);
			sb.Append(" IS NULL");
		}

        private void BuildExistConditionWithTemporaryTableSqlText(StringBuilder sb, QueryColumnExpression expression) {
	        var clusterSelect = expression.SeparateModeOption.SeparateSelect;
	        var referenceSelect = expression.SeparateModeOption.ReferenceSelect;
			BuildTemporaryTableSqlText(sb, clusterSelect);
            sb.Append("EXISTS ");
            sb.Append("(");
	        BuildSelectQuerySqlText(sb, referenceSelect);
	        sb.Append(")");
        }

        private void BuildSimpleExistConditionSqlText(StringBuilder sb, QueryCondition condition) {
	        sb.Append("EXISTS ");
	        BuildQueryExpressionsSqlText(sb, condition.RightExpressions);
        }

        private void BuildExistConditionSqlText(StringBuilder sb, QueryCondition condition) {
			var expression = condition.RightExpressions.FirstOrDefault();
			if (expression?.SeparateModeOption != null) {
                BuildExistConditionWithTemporaryTableSqlText(sb, expression);
                return;
            }
            BuildSimpleExistConditionSqlText(sb, condition);
        }

		private void BuildBlankConditionSqlText(StringBuilder sb, QueryCondition condition) {
			foreach (QueryCondition innerCondition in condition) {
				BuildConditionSqlText(sb, innerCondition);
			}
		}

		private void BuildBlockConditionSqlText(StringBuilder sb, QueryCondition condition) {
			sb.Append("(");
			foreach (QueryCondition innerCondition in condition) {
				BuildConditionSqlText(sb, innerCondition);
			}
			sb.Append(")");
		}

		private bool NeedConvertConditionToIsNull(QueryCondition condition) {
			if (condition.ConditionType != QueryConditionType.Equal
				|| condition.RightExpressions.Count != 1
				|| condition.RightExpressions[0].Parameter == null) {
				return false;
			}
			var parameterValue = condition.RightExpressions[0].Parameter.Value;
			return parameterValue is string
				&& string.IsNullOrEmpty((string)parameterValue);
		}

		private void BuildCompareConditionSqlText(StringBuilder sb,
			QueryCondition condition, string leftExpressionSufix = null) {
			BuildQueryExpressionSqlText(sb, condition.LeftExpression);
			if (!string.IsNullOrEmpty(leftExpressionSufix)) {
				sb.Append(leftExpressionSufix);
			}
			if (GlobalAppSettings.UseConvertingEmptyConditionToIsNull && _isEmptyStringEqualNull 
				&& NeedConvertConditionToIsNull(condition)) {
				condition.ParentQuery.IsCacheEnabled = false;
				sb.Append(" IS NULL");
				return;
			}
			sb.Append(GetComparisonTypeSqlText(condition.ConditionType));
			BuildQueryExpressionsSqlText(sb, condition.RightExpressions);
		}

		private void BuildQueryCaseSqlText(StringBuilder sb, QueryCase queryCase) {
			sb.Append("CASE");
			foreach (QueryCaseItem queryCaseItem in queryCase) {
				sb.Append(NewLineKeyword);
				sb.Append(TabKeyword);
				sb.Append("WHEN ");
				BuildConditionSqlText(sb, queryCaseItem.Condition);
				sb.Append(" ");
				sb.Append("THEN ");
				BuildQueryExpressionSqlText(sb, queryCaseItem.ResultExpression);
			}
			if (queryCase.ElseExpression != null) {
				sb.Append(NewLineKeyword);
				sb.Append(TabKeyword);
				sb.Append("ELSE ");
				BuildQueryExpressionSqlText(sb, queryCase.ElseExpression);
			}
			sb.Append(NewLineKeyword);
			sb.Append(TabKeyword);
			sb.Append("END");
		}

		private void BuildTextValueSqlText(StringBuilder sb, string value) {
			sb.Append("'");
			sb.Append((value ?? string.Empty).Replace("'", "''"));
			sb.Append("'");
		}

		private void BuildUnicodeTextValueSqlText(StringBuilder sb, string value) {
			sb.Append(_unicodeDataPrefix);
			BuildTextValueSqlText(sb, value);
		}

		private void BuildModifyQueryColumnsSqlText(StringBuilder sb,
			ModifyQueryColumnCollection columns) {
			if (columns == null) {
				return;
			}
			bool isFirst = true;
			foreach (ModifyQueryColumn queryColumn in columns) {
				if (!isFirst) {
					sb.Append(", ");
				}
				BuildSchemaColumnNameSqlText(sb, queryColumn.SourceColumnAlias);
				isFirst = false;
			}
		}

		private void BuildValueColumnsSqlText(StringBuilder sb, ModifyQueryColumnValueCollection columnValues) {
			bool isFirst = true;
			foreach (ModifyQueryColumnValue columnValue in columnValues) {
				if (!isFirst) {
					sb.Append(",");
				}
				sb.Append(NewLineKeyword);
				sb.Append(TabKeyword);
				BuildSchemaColumnNameSqlText(sb, columnValue.SourceColumnAlias);
				sb.Append(" = ");
				BuildQueryExpressionSqlText(sb, columnValue.ValueExpression);
				isFirst = false;
			}
		}

		private void BuildUnionQueriesSqlText(StringBuilder sb,
			SelectQueryCollection unionQueries) {
			foreach (Select innerSelectQuery in unionQueries) {
				sb.Append(NewLineKeyword);
				sb.Append("UNION");
				if (innerSelectQuery.IsUnionTypeAll) {
					sb.Append(" ");
					sb.Append("ALL");
				}
				if (innerSelectQuery.HasUnionQueries) {
					sb.Append("(");
					BuildSelectQuerySqlText(sb, innerSelectQuery);
					sb.Append(")");
				} else {
					BuildSelectQuerySqlText(sb, innerSelectQuery);
				}
			}
		}

		private void BuildEntitySchemaColumnSqlText(StringBuilder sb, ColumnAction action, bool isCheck) {
			CheckIsArgumentNull(action, "action");
			DBMetaAction.CheckIsActionRequiredPropertyNull(action.EntitySchema, "EntitySchema");
			DBMetaAction.CheckIsActionRequiredPropertyNull(action.EntitySchemaColumn, "EntitySchemaColumn");

			sb.Append("ALTER TABLE ");
			var schemaName = !isCheck || action.ActionType == ActionType.Column
				? action.EntitySchema.Name : action.EntitySchemaName;
			BuildQualifySchemaNameSqlText(sb, schemaName);
		}

		private void BuildAdditionalSqlInfo(StringBuilder sb) {
			if (AddAdditionalInfoInSqlQuery) {
				var additionalInfo = new StringBuilder();
				AddAdditionalSqlInfo(additionalInfo);
				if (additionalInfo.Length > 0) {
					sb.Append(NewLineKeyword);
					sb.Append(StartMultilineCommentKeyword);
					sb.Append(NewLineKeyword);
					sb.Append(additionalInfo);
					sb.Append(EndMultilineCommentKeyword);
				}
			}
		}

		private void PrepareDateTimeColumnValueByTimeZoneOffset(StringBuilder sb, TimeSpan utcOffset,
				QueryColumnExpression expression) {
			if (!utcOffset.Equals(TimeSpan.Zero)) {
				BuildDateTimeColumnValueToLocalTimeSqlText(sb, utcOffset, expression);
			} else {
				BuildQueryExpressionSqlText(sb, expression);
			}
		}

		private void PrepareDateTimeColumnValueByTimeZoneName(StringBuilder sb, string timeZoneName,
				QueryColumnExpression expression) {
			if (!string.IsNullOrEmpty(timeZoneName)) {
				BuildDateTimeColumnValueToLocalTimeSqlText(sb, timeZoneName, expression);
			} else {
				BuildQueryExpressionSqlText(sb, expression);
			}
		}

		#endregion

		#region Methods: Protected

		/// <summary>
		/// Gets trigger keyword for given <see cref="TriggerType" /> value.
		/// </summary>
		/// <param name="triggerType">Trigger type.</param>
		/// <returns>Trigger keyword for given <see cref="TriggerType" /> value.</returns>
		protected string GetTriggerTypeName(TriggerType triggerType) {
			if (!_triggerActions.ContainsKey(triggerType)) {
				throw new InvalidObjectStateException(new LocalizableString("DorraVex.Core",
					"DBEngine.Exception.CannotGetTriggerNameForTriggerType"), triggerType.ToString());
			}
			return _triggerActions[triggerType];
		}

		/// <summary>
		/// Builds sql text for create column.
		/// </summary>
		/// <param name="sb">Instance of <see cref="System.Text.StringBuilder"></see> for expression building process.</param>
		/// <param name="entitySchema">Instance of <see cref="EntitySchema"></see>.</param>
		/// <param name="entitySchemaColumn">Instance of <see cref="EntitySchemaColumn"></see>.</param>
		protected void BuildEditColumnDefinitionSqlText(StringBuilder sb, EntitySchema entitySchema,
			EntitySchemaColumn entitySchemaColumn) {
			string columnName = entitySchemaColumn.ColumnValueName;
			BuildSchemaColumnNameSqlText(sb, columnName);
			sb.Append(" ");
			BuildDataValueTypeSqlText(sb, entitySchemaColumn);
			BuildCreateDefValueSqlText(sb, entitySchema, entitySchemaColumn);
			BuildNullableColumnDefinitionSqlText(sb, entitySchema, entitySchema.Name, entitySchemaColumn, columnName);
		}

		/// <summary>
		/// Gets logical operation keyword for given <see cref="LogicalOperation" /> value.
		/// </summary>
		/// <param name="logicalOperation">Logical operation.</param>
		/// <returns>Logical operation keyword for given <see cref="LogicalOperation" /> value.</returns>
		protected string GetLogicalOperationSqlText(LogicalOperation logicalOperation) {
			switch (logicalOperation) {
				case LogicalOperation.And:
					return "AND ";
				case LogicalOperation.Or:
					return "OR ";
				case LogicalOperation.None:
					return string.Empty;
				default:
					throw new UnsupportedTypeException(new LocalizableString("DorraVex.Core",
						"DBEngine.Exception.InvalidLogicalOperation"), logicalOperation.ToString());
			}
		}

		/// <summary>
		/// Builds sql text for time conversion.
		/// </summary>
		/// <param name="sb">Instance of <see cref="System.Text.StringBuilder"></see>.</param>
		/// <param name="innerExpressionBuilder">Additional expression.</param>
		protected virtual void BuildCastToTimeSqlText(StringBuilder sb, Action<StringBuilder> innerExpressionBuilder) { }

		/// <summary>
		/// Builds sql text for convert datetime value to local time value.
		/// </summary>
		/// <param name="sb">Instance of <see cref="System.Text.StringBuilder"></see>.</param>
		/// <param name="offset">Value UTC offset.</param>
		/// <param name="expression">Instance of <see cref="QueryColumnExpression"></see>.</param>
		protected virtual void BuildDateTimeColumnValueToLocalTimeSqlText(StringBuilder sb, TimeSpan offset, QueryColumnExpression expression) { }

		/// <summary>
		/// Builds sql text for convert datetime value to local time value.
		/// </summary>
		/// <param name="sb">Instance of <see cref="System.Text.StringBuilder"></see>.</param>
		/// <param name="timeZoneName">Time zone name value. The name of the time zone must match the Olson convention.</param>
		/// <param name="expression">Instance of <see cref="QueryColumnExpression"></see>.</param>
		protected virtual void BuildDateTimeColumnValueToLocalTimeSqlText(StringBuilder sb, string timeZoneName, QueryColumnExpression expression) { }

		/// <summary>
		/// Builds JOIN sql expressions for given join collection.
		/// </summary>
		/// <param name="sb">Instance of <see cref="System.Text.StringBuilder"></see>.</param>
		/// <param name="joins">Join expressions collection.</param>
		protected virtual void BuildJoinsSqlText(StringBuilder sb, JoinCollection joins) {
			foreach (Join join in joins) {
				sb.Append(NewLineKeyword);
				sb.Append(TabKeyword);
				sb.Append(GetJoinTypeSqlText(join.JoinType));
				BuildQueryExpressionFullSqlText(sb, join.SourceExpression);
				if (join.JoinType != JoinType.Cross) {
					sb.Append(" ");
					sb.Append("ON ");
					sb.Append("(");
					BuildConditionSqlText(sb, join.Condition);
					sb.Append(")");
				}
			}
		}

		/// <summary>
		/// Builds full sql expression for given source expression (with expression alias).
		/// </summary>
		/// <param name="sb">Instance of <see cref="System.Text.StringBuilder"></see>.</param>
		/// <param name="sourceExpression">Instance of source expression.</param>
		protected virtual void BuildQueryExpressionFullSqlText(StringBuilder sb, QuerySourceExpression sourceExpression) {
			BuildQueryExpressionSqlText(sb, sourceExpression);
			if (!string.IsNullOrEmpty(sourceExpression.Alias)) {
				sb.Append(" ");
				BuildQualifyNameSqlText(sb, sourceExpression.Alias);
			}
		}

		/// <summary>
		/// Builds sql expression about constant GUID value.
		/// </summary>
		/// <param name="sb">Instance of <see cref="System.Text.StringBuilder"></see>.</param>
		/// <param name="value">Guid value.</param>
		protected virtual void BuildConstantGuidValueSqlText(StringBuilder sb, Guid value) {
			// Метод предназначен для определения для каждой базы правила объявления GUID значений. 
			// Для Microsoft SQL Server правилом объявления GUID значений является ограничение значения с обеих сторон одинарной кавычкой.
			BuildParameterValueSqlText(sb, value);
		}

		protected void BuildQueryExpressionFullSqlText(StringBuilder sb, QueryColumnExpression columnExpression) {
			BuildQueryExpressionSqlText(sb, columnExpression);
			if (string.IsNullOrEmpty(columnExpression.Alias)) {
				return;
			}
			sb.Append(" ");
			BuildQualifyNameSqlText(sb, columnExpression.Alias);
		}

		/// <summary>
		/// Builds query sql expression for query function "hour/minute".
		/// </summary>
		/// <param name="sb">Instance of <see cref="System.Text.StringBuilder"></see> for expression building process.</param>
		/// <param name="datePartQueryFunction">The <see cref="DatePartQueryFunction"></see> argument of expression for building process.</param>
		protected void BuildQueryHourMinuteFunctionSqlText(StringBuilder sb,
			DatePartQueryFunction datePartQueryFunction) {
			DatePartQueryFunction innerDatePartQueryFunction = datePartQueryFunction.Expression != null
				? (datePartQueryFunction.Expression.Function as DatePartQueryFunction) : null;
			if (innerDatePartQueryFunction != null &&
				innerDatePartQueryFunction.Interval == DatePartQueryFunctionInterval.HourMinute) {
				BuildQueryHourMinuteFunctionSqlText(sb, innerDatePartQueryFunction);
				return;
			}
			BuildCastToTimeSqlText(sb, stringBuilder => {
				if (datePartQueryFunction.UseUtcOffset) {
					ResetUtcOffsetUsageForInnerFunctions(datePartQueryFunction.Expression);
					PrepareDateTimeColumnValue(stringBuilder, datePartQueryFunction);
				} else {
					BuildQueryExpressionSqlText(stringBuilder, datePartQueryFunction.Expression);
				}
			});
		}

		/// <summary>
		/// Generates sql expression to get user time zone related date time column value.
		/// </summary>
		/// <param name="sb">Instance of <see cref="System.Text.StringBuilder"></see>.</param>
		/// <param name="datePartQueryFunction">Instance of <see cref="DatePartQueryFunction"></see></param>
		protected void PrepareDateTimeColumnValue(StringBuilder sb, DatePartQueryFunction datePartQueryFunction) {
			if(datePartQueryFunction.UtcOffset != null) {
				var timeSpan = TimeSpan.FromMinutes(datePartQueryFunction.UtcOffset.Value);
				PrepareDateTimeColumnValueByTimeZoneOffset(sb, timeSpan, datePartQueryFunction.Expression);
			} else {
				PrepareDateTimeColumnValueByTimeZone(sb, datePartQueryFunction.Expression);
			}
		}

		/// <summary>
		/// Generates sql expression to get user time zone related date time column value.
		/// </summary>
		/// <param name="sb">Instance of <see cref="System.Text.StringBuilder"></see>.</param>
		/// <param name="expression">Instance of <see cref="QueryColumnExpression"></see></param>
		protected void PrepareDateTimeColumnValueByTimeZone(StringBuilder sb, QueryColumnExpression expression) {
			var currentUser = UserConnection?.CurrentUser;
			if (currentUser != null) {
				if (GlobalAppSettings.UseDaylightSavingTimeSupport) {
					string timeZoneName = currentUser.TimeZoneId;
					PrepareDateTimeColumnValueByTimeZoneName(sb, timeZoneName, expression);
				} else {
					var offset = currentUser.GetTimeZoneOffset();
					PrepareDateTimeColumnValueByTimeZoneOffset(sb, offset, expression);
				}
			} else {
				BuildQueryExpressionSqlText(sb, expression);
			}
		}

		/// <summary>
		/// Builds sql text for value Guid data type.
		/// </summary>
		/// <param name="sb">instance of <see cref="System.Text.StringBuilder"></see> for expression building process.</param>
		/// <param name="value">value argument of expression for building process.</param>
		protected void BuildParameterValueSqlText(StringBuilder sb, Guid value) {
			sb.Append("'");
			sb.Append(value.ToString("B").ToUpper(System.Globalization.CultureInfo.InvariantCulture));
			sb.Append("'");
		}
		
		/// <summary>
		/// Build sql text for sequence arguments.
		/// </summary>
		/// <typeparam name="T">Argument type.</typeparam>
		/// <param name="sb">Instance of <see cref="System.Text.StringBuilder"></see>.</param>
		/// <param name="argName">Argument name.</param>
		/// <param name="value">Argument value.</param>
		protected void BuildSequenceArgumentSqlText<T>(StringBuilder sb, string argName, T value) {
			sb.AppendFormat(" \n\t{0} {1}", argName, value);
		}

		/// <summary>
		/// Builds sql text for sequence arguments.
		/// </summary>
		/// <param name="sb">instance of <see cref="System.Text.StringBuilder"></see>.</param>
		/// <param name="sequence">Instance of <see cref="Sequence"></see>.</param>
		protected void BuildSequenceArgumentsSqlText(StringBuilder sb, Sequence sequence) {
			BuildSequenceArgumentSqlText(sb, "START WITH", sequence.StartWith);
			BuildSequenceArgumentSqlText(sb, "INCREMENT BY", sequence.IncrementBy);
		}
		
		/// <summary>
		/// Builds sql text for insert null header tag to the triggers.
		/// </summary>
		/// <param name="sb">instance of <see cref="StringBuilder"></see> for expression building process.</param>
		/// <param name="columnValueName">Column name.</param>
		protected void BuildIntegrityCheckTriggerInsertNullMetaTagHeder(StringBuilder sb, string columnValueName) {
			sb.Append("\n\t--=");
			sb.Append("ENABLE INSERT NULL(");
			sb.Append(columnValueName);
			sb.Append(")=--");
		}
		
		/// <summary>
		/// Builds sql text for insert null footer tag to the triggers.
		/// </summary>
		/// <param name="sb">instance of <see cref="StringBuilder"></see> for expression building process.</param>
		/// <param name="columnValueName">Column name.</param>
		protected void BuildIntegrityCheckTriggerInsertNullMetaTagFooter(StringBuilder sb, string columnValueName) {
			sb.Append("\n\t--=");
			sb.Append("END ENABLE INSERT NULL(");
			sb.Append(columnValueName);
			sb.Append(")=--");
		}

		/// <summary>
		/// Checks specified argument for NULL value. 
		/// If specified argument has NULL value, then exception will be thrown.
		/// </summary>
		/// <param name="value">Checks specified argument for NULL value.</param>
		/// <param name="name">Name of specified argument.</param>
		protected void CheckIsArgumentNull(object value, string name) {
			if (value == null) {
				throw new ArgumentNullException(name);
			}
		}

		/// <summary>
		/// Checks specified argument for NULL or empty value. 
		/// If specified argument has NULL or empty value, then exception will be thrown.
		/// </summary>
		/// <param name="value">Checks specified argument for NULL or empty value.</param>
		/// <param name="name">Name of specified argument.</param>
		protected void CheckIsArgumentNullOrEmpty(string value, string name) {
			if (string.IsNullOrEmpty(value)) {
				throw new ArgumentNullOrEmptyException(name);
			}
		}

		/// <summary>
		/// Builds sql text for given column expressions collection.
		/// </summary>
		/// <param name="sb">Instance of <see cref="System.Text.StringBuilder"></see>.</param>
		/// <param name="columnExpressions">Column expressions collection.</param>
		protected void BuildSelectColumnsSqlText(StringBuilder sb, QueryColumnExpressionCollection columnExpressions) {
			bool isFirst = true;
			foreach (QueryColumnExpression columnExpression in columnExpressions) {
				if (!isFirst) {
					sb.Append(",");
				}
				sb.Append(NewLineKeyword);
				sb.Append(TabKeyword);
				BuildQueryExpressionFullSqlText(sb, columnExpression);
				isFirst = false;
			}
		}

		/// <summary>
		/// Builds sql text for given column name.
		/// </summary>
		/// <param name="sb">Instance of <see cref="System.Text.StringBuilder"></see>.</param>
		/// <param name="columnName">Column name.</param>
		protected void BuildSchemaColumnNameSqlText(StringBuilder sb, string columnName) {
			sb.Append(_startDelimiter);
			sb.Append(columnName);
			sb.Append(_endDelimiter);
		}

		/// <summary>
		/// Builds sql text for given source expression.
		/// </summary>
		/// <param name="sb">Instance of <see cref="System.Text.StringBuilder"></see>.</param>
		/// <param name="sourceExpression">Source expression</param>
		protected void BuildQueryExpressionSqlText(StringBuilder sb, QuerySourceExpression sourceExpression) {
			if( sourceExpression == null ) {
				return;
			}
			{
				switch (sourceExpression.ExpressionType) {
					case QuerySourceExpressionType.TemporaryTable:
						sb.Append(_startDelimiter);
						sb.Append(BuildTemporaryTableSourceExpressionSqlText(sourceExpression.SchemaName));
						sb.Append(_endDelimiter);
						break;
                    case QuerySourceExpressionType.SchemaName:
						BuildQualifySchemaNameSqlText(sb, sourceExpression.SchemaName);
						break;
					case QuerySourceExpressionType.SubSelect:
						sb.Append("(");
						BuildSelectQuerySqlText(sb, sourceExpression.SubSelect);
						sb.Append(")");
						break;
					case QuerySourceExpressionType.SqlText:
						sb.Append(sourceExpression.SqlText);
						break;
					default:
						break;
				}
			}
		}

		/// <summary>
		/// Builds sql text for given column expression.
		/// </summary>
		/// <param name="sb">Instance of <see cref="System.Text.StringBuilder"></see>.</param>
		/// <param name="columnExpression">Column expression.</param>
		protected void BuildQueryExpressionSqlText(StringBuilder sb, QueryColumnExpression columnExpression) {
			BuildQueryExpressionSqlText(sb, columnExpression, false);
		}
		
		protected void BuildQueryExpressionSqlText(StringBuilder sb, QueryColumnExpression columnExpression,
				bool needUpperExpression) {
			if (columnExpression == null) {
				return;
			}
			if (needUpperExpression && UseUpperExpressions) {
				columnExpression = new QueryColumnExpression(Func.Upper(columnExpression));
			}
			if (columnExpression.IsNegative) {
				sb.Append("-");
			}
			if (columnExpression.IsBlock) {
				sb.Append("(");
			}
			switch (columnExpression.ExpressionType) {
				case QueryColumnExpressionType.SourceColumnAlias:
					if (string.IsNullOrEmpty(columnExpression.SourceAlias)) {
						BuildQualifyNameSqlText(sb, columnExpression.SourceColumnAlias);
					} else {
						BuildQualifyNameSqlText(sb, columnExpression.SourceAlias);
						sb = sb.Append(".");
						BuildQualifyNameSqlText(sb, columnExpression.SourceColumnAlias);
					}
					break;
				case QueryColumnExpressionType.SubSelect:
					sb.Append("(");
					BuildSelectQuerySqlText(sb, columnExpression.SubSelect);
					sb.Append(")");
					break;
				case QueryColumnExpressionType.Parameter:
					BuildParameterNameSqlText(sb, columnExpression.Parameter);
					break;
				case QueryColumnExpressionType.Const:
					object constValue = columnExpression.ConstValue;
					if (constValue == null) {
						sb.Append("NULL");
						return;
					}
					System.Type constType = constValue.GetType();
					if (constType == typeof(DateTime)) {
						var constDateTimeValue = (DateTime)constValue;
						BuildDateTimeValueSqlText(sb, constDateTimeValue);
					} else if (constType == typeof(TimeSpan)) {
						var constTimeSpanValue = (TimeSpan)constValue;
						BuildTimeValueSqlText(sb, constTimeSpanValue);
					} else if (constType == typeof(Decimal)) {
						var constDecimalValue = (Decimal)constValue;
						sb.Append(constDecimalValue.ToString(System.Globalization.CultureInfo.InvariantCulture));
					} else if (constType == typeof(Guid)) {
						var constGuidValue = (Guid)constValue;
						BuildConstantGuidValueSqlText(sb, constGuidValue);
					} else if (constType == typeof(string)) {
						BuildUnicodeTextValueSqlText(sb, (string)constValue);
					} else if (constType == typeof(bool)) {
						BuildBooleanValueSqlText(sb, (bool)constValue);
					}
					else {
						sb.Append(constValue);
					}
					break;
				case QueryColumnExpressionType.SqlText:
					sb.Append(columnExpression.InternalSqlText);
					break;
				case QueryColumnExpressionType.Asterisk:
					if (string.IsNullOrEmpty(columnExpression.SourceAlias)) {
						sb.Append("*");
					} else {
						BuildQualifyNameSqlText(sb, columnExpression.SourceAlias);
						sb.Append(".");
						sb.Append("*");
					}
					break;
				case QueryColumnExpressionType.Case:
					BuildQueryCaseSqlText(sb, columnExpression.Case);
					break;
				case QueryColumnExpressionType.Function:
					columnExpression.Function.BuildSqlText(sb, this);
					break;
				case QueryColumnExpressionType.ArithmeticOperation:
					BuildQueryExpressionSqlText(sb, columnExpression.LeftArithmeticOperand);
					sb.Append(" ");
					sb.Append(GetArithmeticOperationSqlText(columnExpression.ArithmeticOperation));
					sb.Append(" ");
					BuildQueryExpressionSqlText(sb, columnExpression.RightArithmeticOperand);
					break;
				case QueryColumnExpressionType.BitwiseOperation:
					GetBitwiseOperationSqlText(sb, columnExpression);
					break;
				default:
					break;
			}
			if (columnExpression.IsBlock) {
				sb.Append(")");
			}
		}

		/// <summary>
		/// Builds sql text for query part after FROM keyword.
		/// </summary>
		/// <param name="sb">Instance of <see cref="System.Text.StringBuilder"></see>.</param>
		/// <param name="query">Instance of <see cref="UpdateSelect"></see></param>
		protected virtual void BuildConditionSqlText(StringBuilder sb, UpdateSelect query) {
			BuildConditionSqlText(sb, query.Condition);
		}
		
		/// <summary>
		/// Builds sql text for query conditional operator.
		/// </summary>
		/// <param name="sb">Instance of <see cref="System.Text.StringBuilder"></see>.</param>
		/// <param name="condition">Instance of query condition.</param>
		/// <param name="leftExpressionSufix">Sufix right after compared expression.</param>
		protected void BuildConditionSqlText(StringBuilder sb, QueryCondition condition, string leftExpressionSufix = null) {
			if (condition.ConditionType != QueryConditionType.None
					&& condition.ConditionType != QueryConditionType.Block
					&& condition.Count > 0) {
				throw new InvalidObjectStateException(new LocalizableString("DorraVex.Core",
					"DBEngine.Exception.InvalidContainerConditionType"));
			}
			if (condition.LogicalOperation != LogicalOperation.None) {
				sb.Append(NewLineKeyword);
				sb.Append(TabKeyword);
				sb.Append(GetLogicalOperationSqlText(condition.LogicalOperation));
			}
			if (condition.IsNot) {
				sb.Append("NOT ");
			}
			switch (condition.ConditionType) {
				case QueryConditionType.Blank:
					BuildBlankConditionSqlText(sb, condition);
					break;
				case QueryConditionType.Block:
					BuildBlockConditionSqlText(sb, condition);
					break;
				case QueryConditionType.Between:
					BuildBetweenConditionSqlText(sb, condition);
					break;
				case QueryConditionType.In:
					BuildInConditionSqlText(sb, condition);
					break;
				case QueryConditionType.Like:
					BuildLikeConditionSqlText(sb, condition);
					break;
				case QueryConditionType.StartWith:
					BuildStartWithConditionSqlText(sb, condition);
					break;
				case QueryConditionType.Contain:
					BuildContainConditionSqlText(sb, condition);
					break;
				case QueryConditionType.EndWith:
					BuildEndWithConditionSqlText(sb, condition);
					break;
				case QueryConditionType.IsNull:
					BuildIsNullConditionSqlText(sb, condition);
					break;
                case QueryConditionType.Exist:
                    BuildExistConditionSqlText(sb, condition);
                    break;
				default:
					BuildCompareConditionSqlText(sb, condition, leftExpressionSufix);
					break;
			}
		}

		/// <summary>
		/// Builds sql text for qualify stored procedure full name.
		/// </summary>
		/// <param name="packageName">Procedure package name.</param>
		/// <param name="baseStoredProcedureName">Base stored procedure name.</param>
		/// <param name="sb">Instance of <see cref="System.Text.StringBuilder"></see>.</param>
		protected void BuildQualifyBaseStoredProcedureNameSqlText(StringBuilder sb, string packageName,
				string baseStoredProcedureName) {
			sb.Append(_startDelimiter);
			sb.Append(_currentSchemaName);
			sb.Append(_endDelimiter);
			sb.Append(".");
			if (!string.IsNullOrEmpty(packageName)) {
				sb.Append(_startDelimiter);
				sb.Append(packageName);
				sb.Append(_endDelimiter);
				sb.Append(".");
			}
			sb.Append(_startDelimiter);
			sb.Append(baseStoredProcedureName);
			sb.Append(_endDelimiter);
		}

		/// <summary>
		/// Builds sql text for query column name with source alias qualifier.
		/// </summary>
		/// <param name="sb">Instance of <see cref="System.Text.StringBuilder" /> for building process.</param>
		/// <param name="sourceAlias">The <see cref="string" /> argument of building process.</param>
		/// <param name="columnName">The <see cref="string" /> argument of building process.</param>
		protected void BuildQueryColumnNameSqlText(StringBuilder sb, string sourceAlias, string columnName) {
			if (!string.IsNullOrEmpty(sourceAlias)) {
				sb.Append(_startDelimiter);
				sb.Append(sourceAlias);
				sb.Append(_endDelimiter);
				sb.Append(".");
			}
			sb.Append(_startDelimiter);
			sb.Append(columnName);
			sb.Append(_endDelimiter);
		}

		/// <summary>
		/// Builds sql text for query parameter name.
		/// </summary>
		/// <param name="sb">Instance of <see cref="System.Text.StringBuilder"></see>.</param>
		/// <param name="parameterName">Parameter name.</param>
		protected void BuildParameterNameSqlText(StringBuilder sb, string parameterName) {
			sb.Append(_parameterMarker);
			sb.Append(parameterName);
		}

		/// <summary>
		/// Building sql-expression for ORDER BY part direction sorting.
		/// </summary>
		/// <param name="sb">Instance of <see cref="System.Text.StringBuilder"></see>.</param>
		/// <param name="orderByItem">Instance of order item.</param>
		protected virtual void BuildOrderNullsPosition(StringBuilder sb, OrderByItem orderByItem) { }

		/// <summary>
		/// Building sql-expression for ORDER BY part direction sorting.
		/// </summary>
		/// <param name="sb">Instance of <see cref="System.Text.StringBuilder"></see>.</param>
		/// <param name="orderDirection">Instance of order direction.</param>
		protected virtual void BuildOrderNullsPositionSqlText(StringBuilder sb,
			OrderDirectionStrict orderDirection) { }

		/// <summary>
		/// Builds sql text for given order by items collection.
		/// </summary>
		/// <param name="sb">Instance of <see cref="System.Text.StringBuilder"></see>.</param>
		/// <param name="orderByItems">Order by items collection.</param>
		protected void BuildOrderByItemsSqlText(StringBuilder sb,
			OrderByItemCollection orderByItems) {
			bool isFirst = true;
			foreach (OrderByItem orderByItem in orderByItems) {
				if (!isFirst) {
					sb.Append(",");
				}
				sb.Append(NewLineKeyword);
				sb.Append(TabKeyword);
				BuildQueryExpressionSqlText(sb, orderByItem.Expression);
				BuildOrderDirectionSqlText(sb, orderByItem.Direction);
				if ((!orderByItem.IsUseOrderNullsPositionChanged && UseOrderNullsPosition)
					|| (orderByItem.IsUseOrderNullsPositionChanged && orderByItem.UseOrderNullsPosition)) {
					BuildOrderNullsPosition(sb, orderByItem);
				}
				isFirst = false;
			}
		}

		/// <summary>
		/// Builds sql text for given order by items collection in select query.
		/// </summary>
		/// <param name="sb">Instance of <see cref="System.Text.StringBuilder"></see>.</param>
		/// <param name="select">Instance of <see cref="Select"></see></param>
		protected void BuildOrderByItemsSqlText(StringBuilder sb, Select select) {
			BuildOrderByItemsSqlText(sb, select.OrderByItems);
			if (select.OffsetFetchPaging) {
				BuildOffsetFetchSqlText(sb, select.RowsOffset, select.RowCount);
			}
		}

		protected virtual void BuildOffsetFetchSqlText(StringBuilder sb, int offset, int fetch) {
			if (fetch >= 0) {
				sb.AppendFormat(" OFFSET {0} ROWS FETCH NEXT {1} ROWS ONLY", offset, fetch);
			}
		}

		/// <summary>
		/// Builds sql text for given select column aliases.
		/// </summary>
		/// <param name="sb">Instance of <see cref="System.Text.StringBuilder"></see>.</param>
		/// <param name="columnExpressions">Select column expressions collection.</param>
		protected void BuildSelectColumnAliasesSqlText(StringBuilder sb,
			QueryColumnExpressionCollection columnExpressions) {
			bool isFirst = true;
			foreach (QueryColumnExpression columnExpression in columnExpressions) {
				if (!isFirst) {
					sb.Append(",");
				}
				isFirst = false;
				sb.Append(NewLineKeyword);
				sb.Append(TabKeyword);
				string alias = columnExpression.Alias;
				if (string.IsNullOrEmpty(alias)) {
					switch (columnExpression.ExpressionType) {
						case QueryColumnExpressionType.SourceColumnAlias:
							alias = columnExpression.SourceColumnAlias;
							break;
						case QueryColumnExpressionType.Asterisk:
							sb.Append("*");
							return;
						default:
							throw new NullOrEmptyException(new LocalizableString("DorraVex.Core",
								"DBEngine.Exception.SelectColumAliasCouldNotBeEmpty"));
					}
				}
				BuildQualifyNameSqlText(sb, alias);
			}
		}

		/// <summary>
		/// Builds sql text for given select column aliases.
		/// </summary>
		/// <param name="sb">Instance of <see cref="System.Text.StringBuilder"></see>.</param>
		/// <param name="sourceAlias">Source alias of select expression.</param>
		/// <param name="columnExpressions">Select column expressions collection.</param>
		protected void BuildSelectColumnAliasesSqlText(StringBuilder sb, string sourceAlias,
			QueryColumnExpressionCollection columnExpressions) {
			bool isFirst = true;
			foreach (QueryColumnExpression columnExpression in columnExpressions) {
				string alias = columnExpression.Alias;
				if (string.IsNullOrEmpty(alias)) {
					throw new InvalidObjectStateException(
						new LocalizableString("DorraVex.Core",
							"DBEngine.Exception.SelectColumAliasCouldNotBeEmpty"));
				}
				if (!isFirst) {
					sb.Append(",");
				}
				sb.Append(NewLineKeyword);
				sb.Append(TabKeyword);
				BuildQueryColumnNameSqlText(sb, sourceAlias, alias);
				isFirst = false;
			}
		}

		/// <summary>
		/// Builds sql text for include level column.
		/// </summary>
		/// <param name="sb">Instance of <see cref="StringBuilder" />.</param>
		/// <param name="name">Target name.</param>
		/// <param name="options">Instance of <see cref="HierarchicalSelectOptions"/>.</param>
		protected void BuildLevelColumnSqlText(StringBuilder sb, string name, HierarchicalSelectOptions options) {
			if (options.IncludeLevelColumn) {
				sb.Append($",{NewLineKeyword}{TabKeyword}");
				sb.Append(name);
				sb.Append(" ");
				BuildQualifyNameSqlText(sb, options.LevelColumnAlias);
			}
		}

		/// <summary>
		/// Builds sql text for query column expressions collection.
		/// </summary>
		/// <param name="sb">Instance of <see cref="System.Text.StringBuilder" />.</param>
		/// <param name="columnExpressions">Query column expressions collection.</param>
		protected void BuildQueryExpressionsSqlText(StringBuilder sb,
			QueryColumnExpressionCollection columnExpressions) {
			BuildQueryExpressionsSqlText(sb, columnExpressions, false);
		}
		
		/// <summary>
		/// Builds sql text for query column expressions collection.
		/// </summary>
		/// <param name="sb">Instance of <see cref="System.Text.StringBuilder" />.</param>
		/// <param name="columnExpressions">Query column expressions collection.</param>
		/// <param name="useUpperExpression">Flag indicating whether expression should be wrapped to query column function "Upper" is enabled.</param>
		protected void BuildQueryExpressionsSqlText(StringBuilder sb,
			QueryColumnExpressionCollection columnExpressions, bool useUpperExpression) {
			if (columnExpressions == null) {
				return;
			}
			bool isFirst = true;
			foreach (var columnExpression in columnExpressions) {
				if (!isFirst) {
					sb.Append(", ");
				}
				BuildQueryExpressionSqlText(sb, columnExpression, useUpperExpression);
				isFirst = false;
			}
		}

		#region Select Queries

		/// <summary>
		/// Builds select query hints, which are displayed before the column list.
		/// </summary>
		/// <param name="sb">Instance of <see cref="System.Text.StringBuilder"></see>.</param>
		/// <param name="hints">Implements <see cref="DorraVex.Core.DB.HintCollection"> hashes</see>.</param>
		protected virtual void BuildHintsBeforeColumnsSqlText(StringBuilder sb, HintCollection hints) {}

		/// <summary>
		/// Builds sql text for query text before columns.
		/// </summary>
		/// <param name="sb">Instance of <see cref="System.Text.StringBuilder"></see>.</param>
		/// <param name="select">Instance of <see cref="Select"></see></param>
		protected virtual void BuildBeforeColumnsSqlText(StringBuilder sb, Select select) { }

		/// <summary>
		/// Builds sql text for query text after columns.
		/// </summary>
		/// <param name="sb">Instance of <see cref="System.Text.StringBuilder"></see>.</param>
		/// <param name="select">Instance of <see cref="Select"></see></param>
		protected virtual void BuildAfterColumnsSqlText(StringBuilder sb, Select select) { }

		/// <summary>
		/// Builds sql text for query text before condition block.
		/// </summary>
		/// <param name="sb">Instance of <see cref="System.Text.StringBuilder"></see>.</param>
		/// <param name="select">Instance of <see cref="Select"></see></param>
		protected virtual void BuildBeforeConditionSqlText(StringBuilder sb, Select select) { }

		/// <summary>
		/// Builds sql text for query text after condition block.
		/// </summary>
		/// <param name="sb">Instance of <see cref="System.Text.StringBuilder"></see>.</param>
		/// <param name="select">Instance of <see cref="Select"></see></param>
		protected virtual void BuildAfterConditionSqlText(StringBuilder sb, Select select) { }

		/// <summary>
		/// Builds additional sql text for query text after condition block.
		/// </summary>
		/// <param name="sb">Instance of <see cref="System.Text.StringBuilder"></see>.</param>
		/// <param name="select">Instance of <see cref="Select"></see></param>
		protected virtual void BuildAdditionalConditionSqlText(StringBuilder sb, Select select) { }

		/// <summary>
		/// Builds sql text for query text before columns for build temporary table.
		/// </summary>
		/// <param name="sb">Instance of <see cref="System.Text.StringBuilder"></see>.</param>
		/// <param name="select">Instance of <see cref="Select"></see></param>
		protected virtual void BuildTemporaryTableSqlText(StringBuilder sb, Select select) { }

		/// <summary>
		/// Builds sql text for query text after columns for build temporary table.
		/// </summary>
		/// <param name="sb">Instance of <see cref="System.Text.StringBuilder"></see>.</param>
		/// <param name="select">Instance of <see cref="Select"></see></param>
		protected virtual void BuildAfterQuerySqlText(StringBuilder sb, Select select) { }
		
		/// <summary>
		/// Builds sql text for current select query.
		/// </summary>
		/// <param name="sb">Instance of <see cref="System.Text.StringBuilder"></see>.</param>
		/// <param name="select">Select query instance.</param>
		protected virtual void BuildSelectQuerySqlText(StringBuilder sb, Select select) {
			if (select.SourceExpression.HasHints) {
				BuildHintsBeforeColumnsSqlText(sb, select.SourceExpression.Hints);
			}
			sb.Append(NewLineKeyword + "SELECT");
			if (select.IsDistinct) {
				sb.Append(" ");
				sb.Append("DISTINCT");
			}
			BuildBeforeColumnsSqlText(sb, select);
			BuildSelectColumnsSqlText(sb, select.Columns);
			BuildAfterColumnsSqlText(sb, select);
			sb.Append(NewLineKeyword);
			sb.Append("FROM");
			sb.Append(NewLineKeyword);
			sb.Append(TabKeyword);
			BuildQueryExpressionFullSqlText(sb, select.SourceExpression);
			if (select.HasJoins) {
				BuildJoinsSqlText(sb, select.Joins);
			}
			if (select.HasCondition) {
				sb.Append(NewLineKeyword);
				sb.Append("WHERE" + NewLineKeyword);
				sb.Append(TabKeyword);
				BuildBeforeConditionSqlText(sb, select);
				BuildConditionSqlText(sb, select.Condition);
				BuildAfterConditionSqlText(sb, select);
			}
			BuildAdditionalConditionSqlText(sb, select);
			if (select.HasGroupByItems) {
				sb.Append(NewLineKeyword);
				sb.Append("GROUP BY" + NewLineKeyword);
				sb.Append(TabKeyword);
				BuildQueryExpressionsSqlText(sb, select.GroupByItems);
			}
			if (select.HasHavingCondition) {
				sb.Append(NewLineKeyword);
				sb.Append("HAVING" + NewLineKeyword);
				sb.Append(TabKeyword);
				BuildConditionSqlText(sb, select.HavingCondition);
			}
			if (select.HasUnionQueries) {
				BuildUnionQueriesSqlText(sb, select.UnionQueries);
			}
			if (select.HasOrderByItems) {
				sb.Append(NewLineKeyword);
				sb.Append("ORDER BY");
				BuildOrderByItemsSqlText(sb, select);
			}
			BuildAfterQuerySqlText(sb, select);
		}
		#endregion

		/// <summary>
		/// Adds additional information to query in sql text.
		/// </summary>
		/// <param name="sb">Instance of <see cref="StringBuilder"/>.</param>
		protected virtual void AddAdditionalSqlInfo(StringBuilder sb) {
			if (UserConnection != null) {
				string sessionId = UserConnection.SessionId;
				if (sessionId.IsNotNullOrWhiteSpace()) {
					sb.AppendFormat("{0}SessionId: {1}{2}",
						TabKeyword, sessionId, NewLineKeyword
					);
				}
			}
		}

		/// <summary>
		/// Builds sql text for insert column block.
		/// </summary>
		/// <param name="sb">the <see cref="StringBuilder"/> for the process.</param>
		/// <param name="insertQuery">Instance of <see cref="Insert"/>.</param>
		/// <exclude />
		protected virtual void BuildInsertColumnsBlock(StringBuilder sb, Insert insertQuery) {
			sb.Append("(");
			var columnValues = insertQuery.ColumnValues;
			bool isFirst = true;
			foreach (ModifyQueryColumnValue columnValue in columnValues) {
				if (!isFirst) {
					sb.Append(", ");
				}
				BuildSchemaColumnNameSqlText(sb, columnValue.SourceColumnAlias);
				isFirst = false;
			}
		}

		/// <summary>
		/// Builds sql text for insert column values.
		/// </summary>
		/// <param name="sb">the <see cref="StringBuilder"/> for the process.</param>
		/// <param name="insertQuery">Instance of <see cref="Insert"/>.</param>
		/// <exclude />
		protected virtual void BuildInsertColumnValuesSqlText(StringBuilder sb, Insert insertQuery) {
			if (insertQuery.UseMultiRowInsert) {
				BuildInsertValuesBlock(sb);
				BuildMultiRowInsertContent(sb, insertQuery.ColumnValuesCollection);
			} else {
				BuildSingleRowInsertContent(sb, insertQuery.ColumnValues);
			}
		}

		/// <summary>
		/// Builds SQL text for query about Insert.
		/// </summary>
		/// <param name="sb">Instance of <see cref="System.Text.StringBuilder" /> for process.</param>
		/// <param name="insertQuery">The <see cref="Insert" /> argument of SQL building process.</param>
		protected virtual void BuildInsertQuerySqlText(StringBuilder sb, Insert insertQuery) {
			BuildInsertHeaderBlock(sb, insertQuery);
			BuildQualifySchemaNameSqlText(sb, insertQuery.Source.SchemaName);
			BuildInsertColumnsBlock(sb, insertQuery);
			BuildInsertColumnValuesSqlText(sb, insertQuery);
		}

		/// <summary>
		/// Builds SQL text for query insert query with one row tied to each column.
		/// </summary>
		/// <param name="sb">Instance of <see cref="System.Text.StringBuilder" /> for process.</param>
		/// <param name="columnValues">The <see cref="System.Collections.Generic.List`ModifyQueryColumnValue" /> argument of SQL building process.</param>
		protected virtual void BuildSingleRowInsertContent(StringBuilder sb, ModifyQueryColumnValueCollection columnValues) {
			BuildInsertValuesBlock(sb);
			BuildInsertQueryValuesSqlText(sb, columnValues);
		}

		/// <summary>
		/// Builds SQL text for query query about Insert with given value.
		/// </summary>
		/// <param name="sb">Instance of <see cref="System.Text.StringBuilder" /> for process.</param>
		/// <param name="columnValues">Instance composition modify query column values <see cref="ModifyQueryColumnValueCollection" />.</param>
		protected virtual void BuildInsertQueryValuesSqlText(StringBuilder sb, ModifyQueryColumnValueCollection columnValues) {
			var isFirst = true;
			sb.Append("(");
			foreach (ModifyQueryColumnValue columnValue in columnValues) {
				if (!isFirst) {
					sb.Append(", ");
				}
				BuildQueryExpressionSqlText(sb, columnValue.ValueExpression);
				isFirst = false;
			}
			sb.Append(")");
		}

		protected virtual void GetBitwiseNotOperationSqlText(StringBuilder sb, QueryColumnExpression columnExpression) {
			sb.Append(_bitwiseNot ?? "");
			BuildQueryExpressionSqlText(sb, columnExpression.RightArithmeticOperand);
		}

		protected virtual void GetBitwiseOperationSqlText(StringBuilder sb, QueryColumnExpression columnExpression) {
			var operation = columnExpression.BitwiseOperation;
			if (operation == Common.BitwiseOperation.Not) {
				GetBitwiseNotOperationSqlText(sb, columnExpression);
				return;
			}
			string operatorText;
			switch (operation) {
				case Common.BitwiseOperation.And:
					operatorText = " " + _bitwiseAnd + " ";
					break;
				case Common.BitwiseOperation.Or:
					operatorText = " " + _bitwiseOr + " ";
					break;
				case Common.BitwiseOperation.Xor:
					operatorText = " " + _bitwiseXor + " ";
					break;
				default: {
					string message = string.Format(
						(string)new LocalizableString("DorraVex.Core", "DBEngine.Exception.UnsupportedBitwiseOperation"),
						operation);
					throw new ArgumentOutOfRangeException("operation", message);
				}
			}
			BuildQueryExpressionSqlText(sb, columnExpression.LeftArithmeticOperand);
			sb.Append(operatorText);
			BuildQueryExpressionSqlText(sb, columnExpression.RightArithmeticOperand);
		}

		/// <summary>
		/// Builds SQL text for query insert query with several rows tied to each column.
		/// </summary>
		/// <param name="sb">Instance of <see cref="System.Text.StringBuilder" /> for process.</param>
		/// <param name="columnValues">The <see cref="System.Collections.Generic.List<ModifyQueryColumnValue>" /> argument of SQL building process.</param>
		protected virtual void BuildMultiRowInsertContent(StringBuilder sb, List<ModifyQueryColumnValueCollection> columnValues) {
			var isFirst = true;
			foreach (ModifyQueryColumnValueCollection queryColumnValues in columnValues) {
				if (!isFirst) {
					sb.Append(",\n\t\t");
				}
				BuildInsertQueryValuesSqlText(sb, queryColumnValues);
				isFirst = false;
			}
		}

		/// <summary>
		/// Building <see cref="Insert" /> section query start statement.
		/// </summary>
		/// <param name="sb">Instance of <see cref="System.Text.StringBuilder" /> for process.</param>
		protected virtual void BuildInsertValuesBlock(StringBuilder sb) {
			sb.Append(")\n\tVALUES");
		}

		/// <summary>
		/// Building header block section instructions query text.
		/// </summary>
		/// <param name="sb">Instance of <see cref="System.Text.StringBuilder" /> for process.</param>
		/// <param name="insertQuery">The <see cref="Insert" /> argument of SQL building process.</param>
		protected virtual void BuildInsertHeaderBlock(StringBuilder sb, Insert insertQuery) {
			sb.AppendFormat("{0}INSERT INTO ", NewLineKeyword);
		}

		/// <summary>
		/// Building sql expression for "insert body" queries with select statement.
		/// </summary>
		/// <param name="sb">Instance of <see cref="System.Text.StringBuilder"></see> for expression building process.</param>
		/// <param name="insertSelectQuery">The <see cref="InsertSelect"></see> argument of expression for building process.</param>
		protected void BuildInsertSelectQuerySqlText(StringBuilder sb, InsertSelect insertSelectQuery) {
			sb.Append("\n");
			sb.Append("INSERT INTO ");
			BuildQualifySchemaNameSqlText(sb, insertSelectQuery.Source.SchemaName);
			sb.Append("(");
			BuildModifyQueryColumnsSqlText(sb, insertSelectQuery.Columns);
			sb.Append(")");
			BuildSelectQuerySqlText(sb, insertSelectQuery.Select);
		}

		/// <summary>
		/// Building sql expression for "update body" queries.
		/// </summary>
		/// <param name="sb">Instance of <see cref="System.Text.StringBuilder"></see> for expression building process.</param>
		/// <param name="updateQuery">The <see cref="Update"></see> argument of expression for building process.</param>
		protected void BuildUpdateQuerySqlText(StringBuilder sb, Update updateQuery) {
			sb.Append("\n");
			sb.Append("UPDATE ");
			BuildModifyQuerySourceSqlText(sb, updateQuery.Source);
			sb.Append("\n");
			sb.Append("SET");
			BuildValueColumnsSqlText(sb, updateQuery.ColumnValues);
			if (updateQuery.HasCondition) {
				sb.Append("\n");
				sb.Append("WHERE\n");
				sb.Append(TabKeyword);
				BuildConditionSqlText(sb, updateQuery.Condition);
			}
		}

		/// <summary>
		/// Building sql expression for "update body" queries with select statement.
		/// </summary>
		/// <param name="sb">Instance of <see cref="System.Text.StringBuilder"></see> for expression building process.</param>
		/// <param name="updateQuery">The <see cref="UpdateSelect" /> argument of expression for building process.</param>
		protected virtual void BuildUpdateSelectQuerySqlText(StringBuilder sb, UpdateSelect updateQuery) {
			sb.Append("\n");
			sb.Append("UPDATE ");
			BuildUpdateSelectTargetSqlText(sb, updateQuery.Source, updateQuery.SourceAlias);
			sb.Append("\n");
			sb.Append("SET");
			BuildValueColumnsSqlText(sb, updateQuery.ColumnValues);
			sb.Append("\n");
			sb.Append("FROM");
			sb.Append("\n");
			sb.Append(TabKeyword);
			BuildQueryExpressionFullSqlText(sb, updateQuery.SourceExpression);

			if (updateQuery.HasJoins) {
				BuildJoinsSqlText(sb, updateQuery.Joins);
			}

			if (updateQuery.HasCondition) {
				sb.Append("\n");
				sb.Append("WHERE\n");
				sb.Append(TabKeyword);
				BuildConditionSqlText(sb, updateQuery);
			}
		}

		/// <summary>
		/// Building sql expression for query body function Source class <see cref="ModifyQuerySource"></see>.
		/// </summary>
		/// <param name="sb">Instance of <see cref="System.Text.StringBuilder"></see> for expression building process.</param>
		/// <param name="modifySource">Instance of resource class <see cref="ModifyQuerySource"></see>.</param>
		protected virtual void BuildModifyQuerySourceSqlText(StringBuilder sb, ModifyQuerySource modifySource) {
			BuildQualifySchemaNameSqlText(sb, modifySource.SchemaName);
		}

		/// <summary>
		/// Building sql source expression <see cref="ModifyQuerySource"></see> to the object being edited query <see cref="UpdateSelect"></see>.
		/// </summary>
		/// <param name="sb">Instance of <see cref="System.Text.StringBuilder"></see> for process.</param>
		/// <param name="modifySource">The <see cref="ModifyQuerySource"></see> argument of SQL building process.</param>
		/// <param name="alias">The <see cref="string"></see> argument of SQL building process.</param>
		protected virtual void BuildUpdateSelectTargetSqlText(StringBuilder sb, ModifyQuerySource modifySource, string alias) {
			BuildQualifySchemaNameSqlText(sb, modifySource.SchemaName);
		}

		/// <summary>
		/// Building sql expression by type query <see cref="Delete"></see>.
		/// </summary>
		/// <param name="sb">Instance of <see cref="System.Text.StringBuilder"></see> for expression building process.</param>
		/// <param name="deleteQuery">The <see cref="Delete"></see> argument of SQL building process.</param>
		protected void BuildDeleteQuerySqlText(StringBuilder sb, Delete deleteQuery) {
			sb.Append("\n");
			sb.Append("DELETE FROM ");
			BuildModifyQuerySourceSqlText(sb, deleteQuery.Source);
			if (deleteQuery.HasCondition) {
				sb.Append("\n");
				sb.Append("WHERE\n");
				sb.Append(TabKeyword);
				BuildConditionSqlText(sb, deleteQuery.Condition);
			}
		}

		/// <summary>
		/// Building sql column expression query definition <see cref="IDbStructureSerializer.Serialize" />.
		/// </summary>
		/// <param name="sb">Instance of <see cref="System.Text.StringBuilder" /> for expression building process.</param>
		/// <param name="entitySchema">The <see cref="DorraVex.Core.Entities.EntitySchema" /> argument of expression for building process.</param>
		/// <param name="entitySchemaName">The <see cref="string" /> argument of expression for building process.</param>
		/// <param name="entitySchemaColumn">The <see cref="DorraVex.Core.Entities.EntitySchemaColumn" /> argument of expression for building process.</param>
		/// <param name="columnName">The <see cref="string" /> argument of expression for building process.</param>
		/// <exclude />
		protected void BuildCreateColumnDefinitionSqlText(StringBuilder sb, EntitySchema entitySchema,
				string entitySchemaName,
				EntitySchemaColumn entitySchemaColumn, string columnName) {
			BuildSchemaColumnNameSqlText(sb, entitySchemaColumn.ColumnValueName);
			sb.Append(" ");
			BuildDataValueTypeSqlText(sb, entitySchemaColumn);
			BuildCreateDefValueSqlText(sb, entitySchema, entitySchemaColumn);
			BuildNullableColumnDefinitionSqlText(sb, entitySchema, entitySchemaName, entitySchemaColumn, columnName);
		}

		/// <summary>
		/// Building sql text for command weak null column.
		/// </summary>
		/// <param name="sb">Instance of <see cref="StringBuilder"></see> for expression building process.</param>
		/// <param name="entitySchema">the <see cref="EntitySchema"></see> argument of expression for building process.</param>
		/// <param name="entitySchemaColumn">The <see cref="EntitySchemaColumn"></see> argument of expression for building process.</param>
		/// <exclude />
		protected void BuildCreateNullableColumnDefinitionSqlText(StringBuilder sb, EntitySchema entitySchema,
			EntitySchemaColumn entitySchemaColumn) {
			string columnName = entitySchemaColumn.ColumnValueName;
			BuildSchemaColumnNameSqlText(sb, columnName);
			sb.Append(" ");
			BuildDataValueTypeSqlText(sb, entitySchemaColumn);
			BuildCreateWeakNullableSqlText(sb, entitySchema, entitySchemaColumn, columnName);
		}

		/// <summary>
		/// Builds <see cref="System.Data.IDbCommand.CommandText" /> EDIT null
		/// property value.
		/// </summary>
		/// <param name="sb">The <see cref="System.Text.StringBuilder" /> argument of command text property building.</param>
		/// <param name="columnAction">The <see cref="ColumnAction" /> argument of command text property building.</param>
		/// <exclude />
		protected void BuildEditNullableColumnDefinitionSqlText(StringBuilder sb, ColumnAction columnAction) {
			EntitySchema entitySchema = columnAction.EntitySchema;
			string entitySchemaName = columnAction.EntitySchemaName;
			if (!string.IsNullOrEmpty(columnAction.OldEntitySchemaName)) {
				entitySchemaName = columnAction.OldEntitySchemaName;
			}
			EntitySchemaColumn entitySchemaColumn = columnAction.EntitySchemaColumn;
			string columnName = columnAction.ColumnName;
			if (!string.IsNullOrEmpty(columnAction.OldColumnName)) {
				columnName = columnAction.OldColumnName;
			}
			BuildSchemaColumnNameSqlText(sb, columnAction.ColumnName);
			sb.Append(" ");
			BuildDataValueTypeSqlText(sb, entitySchemaColumn);
			BuildNullableColumnDefinitionSqlText(sb, entitySchema, entitySchemaName, entitySchemaColumn, columnName);
		}

		/// <summary>
		/// Building sql expression by type command to change property definitions column query to null column.
		/// </summary>
		/// <param name="sb">Instance of <see cref="System.Text.StringBuilder"></see> for expression building process.</param>
		/// <param name="entitySchema">Instance of  <see cref="EntitySchema"></see>.</param>
		/// <param name="entitySchemaColumn">The <see cref="EntitySchemaColumn"></see> argument of expression for building process.</param>
		/// <param name="columnName">The <see cref="string"></see> argument of expression for building process.</param>
		protected void BuildEditWeakNullableColumnDefinitionSqlText(StringBuilder sb, EntitySchema entitySchema, EntitySchemaColumn entitySchemaColumn, string columnName) {
			BuildSchemaColumnNameSqlText(sb, columnName);
			sb.Append(" ");
			BuildDataValueTypeSqlText(sb, entitySchemaColumn);
			BuildCreateWeakNullableSqlText(sb, entitySchema, entitySchemaColumn, columnName);
		}

		/// <summary>
		/// Building sql expression by type command to change property definitions query to null column.
		/// </summary>
		/// <param name="entitySchemaName">The <see cref="string"></see> argument of expression for building process.</param>
		/// <param name="columnName">The <see cref="string"></see> argument of expression for building process.</param>
		/// <param name="sb">Instance of <see cref="System.Text.StringBuilder"></see> for expression building process.</param>
		/// <param name="entitySchemaColumn">The <see cref="EntitySchemaColumn"></see> argument of expression for building process.</param>
		[ObsoleteAttribute("7.13.2 | Method is not in use and will be removed in upcoming releases", false)]
		protected void BuildDeleteNotNullDefinitionSqlText(StringBuilder sb, string entitySchemaName, EntitySchemaColumn entitySchemaColumn, string columnName) {
			BuildSchemaColumnNameSqlText(sb, columnName);
			sb.Append(" ");
			BuildDataValueTypeSqlText(sb, entitySchemaColumn);
			BuildEditNullableColumnSqlText(sb, entitySchemaName, columnName);
		}

		/// <summary>
		/// Building sql expression by type columns query definition query <see cref="IDbStructureSerializer.Serialize" />.
		/// </summary>
		/// <param name="sb">Instance of <see cref="System.Text.StringBuilder"></see> for expression building process.</param>
		/// <param name="entitySchema">Instance of <see cref="EntitySchema"></see>.</param>
		/// <param name="columns">The <see cref="ICollection`EntitySchemaColumn"></see> argument of expression for building process.</param>
		protected void BuildCreateColumnsSqlText(StringBuilder sb, EntitySchema entitySchema,
			ICollection<EntitySchemaColumn> columns) {
			bool isFirst = true;
			foreach (EntitySchemaColumn column in columns) {
				if (!column.IsVirtual) {
					if (!isFirst) {
						sb.Append(",\n\t");
					}
					BuildCreateColumnDefinitionSqlText(sb, entitySchema,
						entitySchema.Name, column, column.ColumnValueName);
					isFirst = false;
				}
			}
		}

		/// <summary>
		/// Building sql expression by type columns query definition query <see cref="IDbStructureSerializer.Serialize" />.
		/// </summary>
		/// <param name="sb">Instance of <see cref="System.Text.StringBuilder"></see> for expression building process.</param>
		/// <param name="entitySchema">Instance of  <see cref="EntitySchema"></see>.</param>
		/// <param name="columns">The <see cref="ICollection`EntitySchemaColumn"></see> argument of expression for building process.</param>
		protected virtual void BuildEditColumnsSqlText(StringBuilder sb, EntitySchema entitySchema,
			ICollection<EntitySchemaColumn> columns) {
			bool isFirst = true;
			foreach (EntitySchemaColumn column in columns) {
				if (!column.IsVirtual) {
					if (!isFirst) {
						sb.Append(",\n\t");
					}
					BuildEditColumnDefinitionSqlText(sb, entitySchema, column);
					isFirst = false;
				}
			}
		}

		/// <summary>
		/// Building sql index string expression.
		/// </summary>
		/// <param name="sb">Instance of <see cref="System.Text.StringBuilder"></see> for expression building process.</param>
		/// <param name="column">The <see cref="EntitySchemaIndexColumn"></see> argument of expression for building process.</param>
		/// <param name="action">The <see cref="IndexAction"></see> argument of expression for building process.</param>
		protected virtual void BuildIndexColumn(StringBuilder sb, EntitySchemaIndexColumn column, IndexAction action) {
			BuildQualifyNameSqlText(sb, column.Column.ColumnValueName);
		}

		/// <summary>
		/// Builds SQL text about index columns.
		/// </summary>
		/// <param name="sb">Instance of <see cref="System.Text.StringBuilder" />.</param>
		/// <param name="action">The <see cref="IndexAction" /> argument of SQL building process.</param>
		protected void BuildIndexColumns(StringBuilder sb, IndexAction action) {
			bool isFirst = true;
			foreach (EntitySchemaIndexColumn column in action.EntitySchemaIndex.Columns) {
				if (!isFirst) {
					sb.Append(", ");
				}
				BuildIndexColumn(sb, column, action);
				BuildOrderDirectionSqlText(sb, column.OrderDirection);
				BuildOrderNullsPositionSqlText(sb, column.OrderDirection);
				isFirst = false;
			}
		}

		/// <summary>
		/// Gets trigger suffix keyword for given <see cref="TriggerType"/> value.
		/// </summary>
		/// <param name="triggerType">Trigger type.</param>
		/// <returns>Trigger suffix keyword for given <see cref="TriggerType"/> value.</returns>
		protected string GetTriggerSuffixName(TriggerType triggerType) {
			switch (triggerType) {
				case TriggerType.BeforeInsert:
					return "BI";
				case TriggerType.AfterInsert:
					return "AI";
				case TriggerType.BeforeUpdate:
					return "BU";
				case TriggerType.AfterUpdate:
					return "AU";
				case TriggerType.BeforeDelete:
					return "BD";
				case TriggerType.AfterDelete:
					return "AD";
				case TriggerType.BeforeInsertUpdate:
					return "BIU";
				case TriggerType.AfterInsertUpdate:
					return "AIU";
				case TriggerType.BeforeInsertDelete:
					return "BID";
				case TriggerType.AfterInsertDelete:
					return "AID";
				case TriggerType.BeforeUpdateDelete:
					return "BUD";
				case TriggerType.AfterUpdateDelete:
					return "AUD";
				case TriggerType.BeforeInsertUpdateDelete:
					return "BIUD";
				case TriggerType.AfterInsertUpdateDelete:
					return "AIUD";
				default:
					throw new InvalidObjectStateException(new LocalizableString("DorraVex.Core",
						"DBEngine.Exception.CannotGetSuffixNameForTriggerType"), triggerType.ToString());
			}
		}

		protected void BuildDropConstraintSqlText(StringBuilder sb, ConstraintAction action) {
			string entitySchemaName = action.OldEntitySchemaName ?? action.EntitySchemaName;
			string constraintName = action.ConstraintName;
			sb.Append("ALTER TABLE ");
			BuildQualifySchemaNameSqlText(sb, entitySchemaName);
			sb.Append(" DROP CONSTRAINT ");
			BuildQualifyNameSqlText(sb, constraintName);
		}

		protected virtual void AppendLikeKeyword(StringBuilder sb) {
			sb.Append(" LIKE ");
		}

		protected bool IsMaxSizeTextType(DataValueType dataValueType)  {
			var textDataValueType = dataValueType as TextDataValueType;
			return textDataValueType != null && textDataValueType.IsMaxSize;
		}

		protected bool IsLongTextType(DataValueType dataValueType) {
			return dataValueType is LongTextDataValueType;
		}

		protected string GetTableNamesFilterText(IEnumerable<string> tableNames, string fromTable) {
			if (tableNames != null && tableNames.Count() > 0) {
				string tablesConstString = string.Join(",", tableNames.Select(name => "'" + name?.Replace("'", "''") + "'"));
				return $"\r\n\t\t\t\t\tAND {fromTable} IN ({tablesConstString})";
			}
			return string.Empty;
		}

		protected string GetTableUIdsFilterText(IEnumerable<Guid> tableUids, string fromTable) {
			if (tableUids != null && tableUids.Count() > 0) {
				string tablesUIdsExpression = string.Join("OR", tableUids.Select(uid => $"{fromTable} LIKE '%" + uid.ToString().ToUpper() + "%'"));
				return $"\r\n\t\t\t\t\tAND ({tablesUIdsExpression})";
			}
			return string.Empty;
		}
		
		internal virtual bool NeedWrapOrderedColumnInUpper(DataValueType valueType) {
			return false;
		}

		internal virtual string GetReadTableMetaPropertiesSqlText(IEnumerable<string> tableNames) {
			return string.Empty;
		}

		internal virtual string GetReadColumnMetaPropertiesSqlText(IEnumerable<string> tableNames) {
			return string.Empty;
		}

		internal virtual string GetReadIndexMetaPropertiesSqlText(IEnumerable<string> tableNames) {
			return string.Empty;
		}

		internal virtual string GetReadConstraintMetaPropertiesSqlText(IEnumerable<string> tableNames) {
			return string.Empty;
		}

		internal string GetTriggerName(EntitySchema entitySchema, TriggerType triggerType,
				EntitySchemaColumn column = null) {
			ValidateUtilities.CheckArgumentNull(entitySchema, "entitySchema");
			string suffix = GetTriggerSuffixName(triggerType);
			string prefix = "TR";
			switch (entitySchema.Kind) {
				case EntitySchemaKind.RecordRight:
					suffix = suffix + "R";
					break;
				case EntitySchemaKind.TrackChangesInDB:
					suffix = suffix + "TC";
					break;
				case EntitySchemaKind.Localization:
					suffix = suffix + "LCZ";
					break;
				default:
					break;
			}
			if (column != null && column.DataValueType.Name == "ImageLookup") {
				prefix = prefix + "IL";
			}
			Guid schemaId = entitySchema.ExtendParent ? entitySchema.ParentSchemaUId : entitySchema.UId;
			if (column != null) {
				return DBUtilities.GetUniqueDBObjectName(prefix, schemaId, column.UId, suffix);
			}
			return DBUtilities.GetUniqueDBObjectName(prefix, schemaId, suffix);
		}

		internal virtual bool NeedWrapConstNullColumnInCast(DataValueType valueType) {
			return false;
		}

		internal void BuildDeleteEntitySchemaSqlText(StringBuilder sb, string entitySchemaName) {
			CheckIsArgumentNull(entitySchemaName, "entitySchemaName");
			sb.Append("DROP TABLE ");
			BuildQualifySchemaNameSqlText(sb, entitySchemaName);
		}

		protected internal virtual string GetRefreshMaterializedViewSqlText(string viewName) {
			return string.Empty;
		}

		/// <summary>
		/// Gets <see cref="QueryColumnExpression"/> about query function "Upper", wrapped around column text value.
		/// </summary>
		/// <param name="expression">Instance of <see cref="QueryColumnExpression"/>, will be wrapped.</param>
		/// <returns>New instance of <see cref="QueryColumnExpression"/> about query function "Upper".</returns>
		protected internal virtual QueryColumnExpression CreateUpperTextExpression(QueryColumnExpression expression) {
			return new QueryColumnExpression(Func.Upper(expression)) {
				SourceColumnAlias = expression.SourceColumnAlias
			};
		}
		
		/// <summary>
		/// Build sql text for delete sequence.
		/// </summary>
		/// <param name="sb">Instance of <see cref="System.Text.StringBuilder"></see>.</param>
		/// <param name="sequence">Instance of <see cref="Sequence"></see>.</param>
		protected internal virtual void InternalBuildDropSequenceQuerySqlText(StringBuilder sb, Sequence sequence) {
			sb.Append("DROP").Append(" ").Append("SEQUENCE").Append(" ");
			BuildQualifySchemaNameSqlText(sb, sequence.Name);
		}

		#endregion

		#region Methods: Public

		/// <summary>
		/// Builds sql text for order direction.
		/// </summary>
		/// <param name="sb">Instance of <see cref="System.Text.StringBuilder"></see>.</param>
		/// <param name="orderDirection">order direction.</param>
		public static void BuildOrderDirectionSqlText(StringBuilder sb,
			OrderDirection orderDirection) {
			sb.Append(orderDirection == OrderDirection.Desc ? " DESC" : " ASC");
		}

		/// <summary>
		/// Builds sql text for order direction.
		/// </summary>
		/// <param name="sb">Instance of <see cref="System.Text.StringBuilder"></see>.</param>
		/// <param name="orderDirection">order direction.</param>
		public static void BuildOrderDirectionSqlText(StringBuilder sb,
					OrderDirectionStrict orderDirection) {
			sb.Append(orderDirection == OrderDirectionStrict.Desc ? " DESC" : " ASC");
		}

		/// <summary>
		/// Initializes DB engine instance with given <see cref="UserConnection" /> instance
		/// and <see cref="DBConfigurationSectionGroup"/> instance.
		/// Shouldn't use this class directly - use <see cref="DBExecutor.DBEngine"/> instead of it.
		/// </summary>
		/// <param name="userConnection">User connection instance.</param>
		/// <param name="dbConfigurationSectionGroup">DB engine configuration info.</param>
		public virtual void Initialize(UserConnection userConnection, DBConfigurationSectionGroup dbConfigurationSectionGroup) {
			_userConnection = userConnection;
			_currentSchemaName = DBExecutor.CurrentSchemaName;
			if (string.IsNullOrEmpty(_currentSchemaName)) {
				throw new ArgumentEmptyException("CurrentSchemaName");
			}
			var generalSection = dbConfigurationSectionGroup.GeneralSection;
			IsCaseInsensitive = generalSection.IsCaseInsensitive;
			if (generalSection.UseOrderNullsPosition.HasValue) {
				_useOrderNullsPosition = generalSection.UseOrderNullsPosition.Value;
			}
		}

		/// <summary>
		/// Gets query object about query function "GetContactCounters".
		/// </summary>
		/// <param name="contactId">The <see cref="Guid"/> argument of query function "GetContactCounters".</param>
		/// <returns>Query object about query function "GetContactCounters".</returns>
		public virtual IDBReadableCommand GetContactCounters(Guid contactId){
			BaseStoredProcedure storedProcedure = new UserDefinedFunction(UserConnection, "fn_GetContactCounters")
				.WithParameter("ContactId", contactId);
			storedProcedure.PackageName = SystemPackageName;
			return storedProcedure;
		}


		/// <summary>
		/// Determines whether the <see cref="System.Data.SqlClient.SqlDbType"/> string representation
		/// is binary data type.
		/// </summary>
		/// <param name="columnDto">Object for read database schema column attributes.</param>
		/// <returns>True if the <see cref="System.Data.SqlClient.SqlDbType"/> string representation is binary data type, otherwise - False.</returns>
		public virtual bool IsBinaryDataValueType(DbColumnDto columnDto) {
			return GetIsBinaryDataType(columnDto.DataTypeName);
		}

		/// <summary>
		/// Builds query sql expression by type query function "ConcatQueryFunction".
		/// </summary>
		/// <param name="sb">Instance of <see cref="System.Text.StringBuilder"></see> for expression building process.</param>
		/// <param name="concatQueryFunction">The <see cref="ConcatQueryFunction"></see> argument of expression for building process.</param>
		public virtual void BuildQueryFunctionSqlText(StringBuilder sb,
			ConcatQueryFunction concatQueryFunction) {
			bool isFirst = false;
			foreach (QueryColumnExpression argument in concatQueryFunction.Expressions) {
				if (isFirst) {
					sb.Append(_builderConcatOperation);
				}
				BuildQueryExpressionSqlText(sb, argument);
				isFirst = true;
			}
		}

		public virtual void BuildQueryFunctionSqlText(StringBuilder sb, SubstringQueryFunction substringQueryFunction)
		{
			sb.Append(_subStrFunctionName + "(");
			BuildQueryExpressionSqlText(sb, substringQueryFunction.Expression);
			sb.Append(", ");
			BuildQueryExpressionSqlText(sb, substringQueryFunction.StartExpression);
			sb.Append(", ");
			BuildQueryExpressionSqlText(sb, substringQueryFunction.LengthExpression);
			sb.Append(")");
		}

		/// <summary>
		/// Builds <see cref="System.Data.IDbCommand.CommandText" /> EDIT null
		/// property value.
		/// </summary>
		/// <param name="sb">the <see cref="System.Text.StringBuilder" /> for the process.</param>
		/// <param name="entitySchemaName">the <see cref="string" /> for the process.</param>
		/// <param name="columnName">the <see cref="string" /> for the process.</param>
		[ObsoleteAttribute("7.13.2 | Method is not in use and will be removed in upcoming releases", false)]
		public virtual void BuildEditNullableColumnSqlText(StringBuilder sb, string entitySchemaName,
					string columnName) {
			sb.Append(" NULL");
		}

		/// <summary>
		/// Building sql text for create new database sequence.
		/// </summary>
		/// <param name="sb">Instance of <see cref="System.Text.StringBuilder"></see> for expression building process.</param>
		/// <param name="sequence">Instance of <see cref="Sequence"></see>.</param>
		public virtual void BuildCreateSequenceQuerySqlText(StringBuilder sb, Sequence sequence) {
			sb.Append("CREATE SEQUENCE ");
			BuildQualifySchemaNameSqlText(sb, sequence.Name);
			BuildSequenceArgumentsSqlText(sb, sequence);
		}

		/// <summary>
		/// Building sql expression about CREATE schema <see cref="EntitySchema"></see> query.
		/// </summary>
		/// <param name="sb">Instance of <see cref="System.Text.StringBuilder" /> for expression building process.</param>
		/// <param name="entitySchema">The <see cref="EntitySchema" /> argument of expression for building process.</param>
		public void BuildCreateEntitySchemaSqlText(StringBuilder sb, EntitySchema entitySchema) {
			CheckIsArgumentNull(entitySchema, "entitySchema");
			sb.Append("CREATE TABLE ");
			BuildQualifySchemaNameSqlText(sb, entitySchema.Name);
			sb.Append(" (");
			sb.Append("\n");
			sb.Append(TabKeyword);
			EntitySchemaColumnCollection columns = GetEntitySchemaColumnsCollection(entitySchema);
			BuildCreateColumnsSqlText(sb, entitySchema, columns);
			sb.Append("\n");
			sb.Append(")");
		}

		/// <summary>
		/// Gets query object about query function "GetAdminUnitList".
		/// </summary>
		/// <param name="userId">The <see cref="Guid"/> argument of query function "GetAdminUnitList".</param>
		/// <returns>Query object about query function "GetAdminUnitList".</returns>
		[DorraVexObsolete("7.15.4")]
		public virtual IDBReadableCommand GetAdminUnitListQuery(Guid userId) {
			return new Select(UserConnection).
				Column("SysAdminUnitInRole", "SysAdminUnitRoleId").As(SysImageSchemaPrimaryColumnName)
				.From("SysAdminUnitInRole")
				.Where("SysAdminUnitInRole", "SysAdminUnitId").IsEqual(Column.Parameter(userId)) as Select;
		}

		/// <summary>
		/// Gets query object about query function "GetAdminUnitList".
		/// </summary>
		/// <param name="userId">The <see cref="Guid"/> argument of query function "GetAdminUnitList".</param>
		/// <returns>Query object about query function "GetAdminUnitList".</returns>
		[ObsoleteAttribute("7.15.4")]
		public IDBReadableCommand GetAdminUnitListWithoutUserTypesQuery(Guid userId) {
			return new Select(UserConnection)
				.Column("SysAdminUnitInRole", "SysAdminUnitRoleId").As(SysImageSchemaPrimaryColumnName)
				.From("SysAdminUnitInRole")
				.InnerJoin("SysAdminUnit").As("Role")
					.On("SysAdminUnitInRole", "SysAdminUnitRoleId").IsEqual("Role", SysImageSchemaPrimaryColumnName)
				.Where("SysAdminUnitInRole", "SysAdminUnitId").IsEqual(Column.Parameter(userId))
				.And()
				.OpenBlock("Role", SysImageSchemaPrimaryColumnName).IsEqual(Column.Parameter(userId))
				.Or()
				.OpenBlock("Role", "SysAdminUnitTypeValue").IsNotEqual(Column.Parameter(SysAdminUnitType.User))
				.And("Role", "SysAdminUnitTypeValue").IsNotEqual(Column.Parameter(SysAdminUnitType.SelfServicePortalUser))
				.CloseBlock()
				.CloseBlock() as Select;
		}

		/// <summary>
		/// Building sql expression about alter schema <see cref="EntitySchema"></see> query.
		/// </summary>
		/// <param name="sb">Instance of <see cref="StringBuilder"></see> for expression building process.</param>
		/// <param name="action">The <see cref="EntitySchemaAction"></see> argument of expression for building process.</param>
		public virtual void BuildEditEntitySchemaSqlText(StringBuilder sb, EntitySchemaAction action) {
			CheckIsArgumentNull(action, "action");
			DBMetaAction.CheckIsActionRequiredPropertyNull(action.EntitySchema, "EntitySchema");
			if (action.NewColumns.Count == 0) {
				throw new InvalidObjectStateException(new LocalizableString("DorraVex.Core",
					"DBEngine.Exception.ActionNewColumnsIsNotEmpty"));
			}
		}

		/// <summary>
		/// Building sql expression about rename schema <see cref="EntitySchema"></see> query.
		/// </summary>
		/// <param name="sb">Instance of <see cref="System.Text.StringBuilder"></see> for expression building process.</param>
		/// <param name="action">The <see cref="EntitySchemaAction"></see> argument of expression for building process.</param>
		public virtual void BuildRenameEntitySchemaSqlText(StringBuilder sb, EntitySchemaAction action) {
			CheckIsArgumentNull(action, "action");
			DBMetaAction.CheckIsActionRequiredPropertyNull(action.EntitySchema, "EntitySchema");
		}

		/// <summary>
		/// Building sql expression about DROP schema <see cref="EntitySchema"></see> query.
		/// </summary>
		/// <param name="sb">Instance of <see cref="System.Text.StringBuilder"></see> for expression building process.</param>
		/// <param name="entitySchema">The <see cref="EntitySchema"></see> argument of expression for building process.</param>
		public void BuildDeleteEntitySchemaSqlText(StringBuilder sb, EntitySchema entitySchema) {
			CheckIsArgumentNull(entitySchema, "entitySchema");
			BuildDeleteEntitySchemaSqlText(sb, entitySchema.Name);
		}

		/// <summary>
		/// Builds SQL text for query about CREATE TABLE column.
		/// </summary>
		/// <param name="sb">Instance of <see cref="System.Text.StringBuilder" /> for creating SQL text process.</param>
		/// <param name="action">The <see cref="ColumnAction" /> argument of SQL text building process.</param>
		public virtual void BuildCreateEntitySchemaColumnSqlText(StringBuilder sb, ColumnAction action) {
			BuildEntitySchemaColumnSqlText(sb, action, false);
		}

		public virtual void BuildCreateNullableColumnSqlText(StringBuilder sb, ColumnAction action) {
			BuildEntitySchemaColumnSqlText(sb, action, false);
		}

		/// <summary>
		/// Builds SQL text for query about ALTER TABLE column.
		/// </summary>
		/// <param name="sb">Instance of <see cref="System.Text.StringBuilder" /> for creating SQL text process.</param>
		/// <param name="action">The <see cref="ColumnAction" /> argument of SQL text building process.</param>
		public virtual void BuildEditEntitySchemaColumnSqlText(StringBuilder sb, ColumnAction action) {
			BuildEntitySchemaColumnSqlText(sb, action, true);
		}

		public virtual void BuildEditNullableColumnSqlText(StringBuilder sb, ColumnAction action) {
			BuildEntitySchemaColumnSqlText(sb, action, true);
		}

		/// <summary>
		/// Building sql expression about rename column <see cref="EntitySchemaColumn"></see> query.
		/// </summary>
		/// <param name="sb">Instance of <see cref="System.Text.StringBuilder"></see> for expression building process.</param>
		/// <param name="action">The <see cref="ColumnAction"></see> argument of expression for building process.</param>
		public virtual void BuildRenameEntitySchemaColumnSqlText(StringBuilder sb, ColumnAction action) {
			CheckIsArgumentNull(action, "action");
			DBMetaAction.CheckIsActionRequiredPropertyNull(action.EntitySchema, "EntitySchema");
			DBMetaAction.CheckIsActionRequiredPropertyNull(action.EntitySchemaColumn, "EntitySchemaColumn");
		}

		/// <summary>
		/// Building sql expression about DROP column <see cref="EntitySchemaColumn"></see> query.
		/// </summary>
		/// <param name="sb">Instance of <see cref="System.Text.StringBuilder"></see> for expression building process.</param>
		/// <param name="action">The <see cref="ColumnAction"></see> argument of expression for building process.</param>
		public void BuildDeleteEntitySchemaColumnSqlText(StringBuilder sb, ColumnAction action) {
			CheckIsArgumentNull(action, "action");
			EntitySchema entitySchema = action.EntitySchema;
			string columnName = action.ColumnName;
			DBMetaAction.CheckIsActionRequiredPropertyNull(entitySchema, "EntitySchema");
			DBMetaAction.CheckIsActionRequiredPropertyNullOrEmpty(columnName, "ColumnName");
			sb.Append("ALTER TABLE ");
			BuildQualifySchemaNameSqlText(sb, entitySchema.Name);
			sb.Append(" DROP COLUMN ");
			BuildSchemaColumnNameSqlText(sb, columnName);
		}

		/// <summary>
		/// Building sql expression about create <see cref="EntitySchemaIndex"></see> query.
		/// </summary>
		/// <param name="sb">Instance of <see cref="System.Text.StringBuilder"></see> for expression building process.</param>
		/// <param name="action">The <see cref="IndexAction"></see> argument of expression for building process.</param>
		public virtual void BuildCreateIndexSqlText(StringBuilder sb, IndexAction action) {
			CheckIsArgumentNull(action, "action");
			DBMetaAction.CheckIsActionRequiredPropertyNull(action.EntitySchema, "EntitySchema");
			DBMetaAction.CheckIsActionRequiredPropertyNull(action.EntitySchemaIndex, "EntitySchemaIndex");
		}

		/// <summary>
		/// Building sql expression about rename <see cref="EntitySchemaIndex"></see> query.
		/// </summary>
		/// <param name="sb">Instance of <see cref="System.Text.StringBuilder"></see> for expression building process.</param>
		/// <param name="action">The <see cref="IndexAction"></see> argument of expression for building process.</param>
		public virtual void BuildRenameIndexSqlText(StringBuilder sb, IndexAction action) {
			CheckIsArgumentNull(action, "action");
			EntitySchemaIndex entitySchemaIndex = action.EntitySchemaIndex;
			DBMetaAction.CheckIsActionRequiredPropertyNull(action.EntitySchema, "EntitySchema");
			DBMetaAction.CheckIsActionRequiredPropertyNull(entitySchemaIndex, "EntitySchemaIndex");
		}

		/// <summary>
		/// Building sql expression about delete <see cref="EntitySchemaIndex"></see> query.
		/// </summary>
		/// <param name="sb">Instance of <see cref="System.Text.StringBuilder"></see> for expression building process.</param>
		/// <param name="action">The <see cref="IndexAction"></see> argument of expression for building process.</param>
		public virtual void BuildDeleteIndexSqlText(StringBuilder sb, IndexAction action) {
			CheckIsArgumentNull(action, "action");
			DBMetaAction.CheckIsActionRequiredPropertyNull(action.EntitySchema, "EntitySchema");
			DBMetaAction.CheckIsActionRequiredPropertyNullOrEmpty(action.IndexName, "IndexName");
		}

		public virtual void BuildCreatePrimaryKeySqlText(StringBuilder sb, PrimaryKeyAction action) {
			CheckIsArgumentNull(action, "action");
			DBMetaAction.CheckIsActionRequiredPropertyNull(action.EntitySchema, "EntitySchema");
			DBMetaAction.CheckIsActionRequiredPropertyNull(action.EntitySchemaColumn, "EntitySchemaColumn");
		}

		/// <summary>
		/// Building sql expression about add constraint CONSTRAINT FOREIGN KEY <see cref="EntitySchemaColumn"></see> query.
		/// </summary>
		/// <param name="sb">Instance of <see cref="StringBuilder"></see> for expression building process.</param>
		/// <param name="action">The <see cref="ForeignKeyAction"></see> argument of expression for building process.</param>
		public void BuildCreateForeignKeySqlText(StringBuilder sb, ForeignKeyAction action) {
			CheckIsArgumentNull(action, "action");
			EntitySchema entitySchema = action.EntitySchema;
			EntitySchemaColumn entitySchemaColumn = action.EntitySchemaColumn;
			DBMetaAction.CheckIsActionRequiredPropertyNull(entitySchema, "EntitySchema");
			DBMetaAction.CheckIsActionRequiredPropertyNull(entitySchemaColumn, "EntitySchemaColumn");
			sb.Append("ALTER TABLE ");
			BuildQualifySchemaNameSqlText(sb, entitySchema.Name);
			sb.Append(" ADD CONSTRAINT ");
			BuildQualifyNameSqlText(sb, action.ConstraintName);
			sb.Append(" FOREIGN KEY(");
			BuildQualifyNameSqlText(sb, entitySchemaColumn.ColumnValueName);
			sb.Append(") REFERENCES ");
			EntitySchema referenceEntitySchema = action.ReferenceSchema;
			BuildQualifySchemaNameSqlText(sb, referenceEntitySchema.Name);
			sb.Append("(");
			EntitySchemaColumn primaryColumn = referenceEntitySchema.PrimaryColumn;
			BuildQualifyNameSqlText(sb, primaryColumn.ColumnValueName);
			sb.Append(")");

			if (entitySchemaColumn.IsCascade && (entitySchema.HierarchyColumn == null
				|| entitySchema.HierarchyColumn.Name != entitySchemaColumn.Name || CanDeleteHierarchyCascaded)) {
				sb.Append(" ON DELETE CASCADE");
			}
		}
		
		/// <summary>
		/// Building sql expression about create <see cref="DefValueAction"></see> query.
		/// </summary>
		/// <param name="sb">Instance of <see cref="System.Text.StringBuilder"></see> for expression building process.</param>
		/// <param name="action">The <see cref="DefValueAction"></see> argument of expression for building process.</param>
		public virtual void BuildCreateDefValueSqlText(StringBuilder sb, DefValueAction action) {
			CheckIsArgumentNull(action, "action");
			DBMetaAction.CheckIsActionRequiredPropertyNull(action.EntitySchema, "EntitySchema");
			DBMetaAction.CheckIsActionRequiredPropertyNull(action.EntitySchemaColumn, "EntitySchemaColumn");
		}

		/// <summary>
		/// Building sql expression about rename by <see cref="ConstraintAction"></see> query.
		/// </summary>
		/// <param name="sb">Instance of <see cref="System.Text.StringBuilder"></see> for expression building process.</param>
		/// <param name="action">The <see cref="ConstraintAction"></see> argument of expression for building process.</param>
		public virtual void BuildRenameConstraintSqlText(StringBuilder sb, ConstraintAction action) {
			CheckIsArgumentNull(action, "action");
			DBMetaAction.CheckIsActionRequiredPropertyNull(action.EntitySchema, "EntitySchema");
			DBMetaAction.CheckIsActionRequiredPropertyNull(action.EntitySchemaColumn, "EntitySchemaColumn");
			DBMetaAction.CheckIsActionRequiredPropertyNull(action.OldConstraintName, "OldConstraintName");
		}

		/// <summary>
		/// Building sql expression about delete constraint by <see cref="ConstraintAction"></see> query.
		/// </summary>
		/// <param name="sb">Instance of <see cref="System.Text.StringBuilder"></see> for expression building process.</param>
		/// <param name="action">The <see cref="ConstraintAction"></see> argument of expression for building process.</param>
		public virtual void BuildDeleteConstraintSqlText(StringBuilder sb, ConstraintAction action) {
			DBMetaAction.CheckIsActionRequiredPropertyNullOrEmpty(action.ConstraintName, "ConstraintName");
		}

		/// <summary>
		/// Building sql expression query by type command EDIT remove property not NULL constraint <see cref="ColumnAction"></see> column definition query to null column.
		/// </summary>
		/// <param name="sb">Instance of <see cref="System.Text.StringBuilder"></see> for expression building process.</param>
		/// <param name="action">The <see cref="ColumnAction"></see> argument of expression for building process.</param>
		[ObsoleteAttribute("7.13.2 | Method is not in use and will be removed in upcoming releases", false)]
		public virtual void BuildDeleteEntitySchemaNotNullConstraintSqlText(StringBuilder sb, ColumnAction action) {
			BuildEntitySchemaColumnSqlText(sb, action, true);
		}

		/// <summary>
		/// Building sql expression query by type command to create new trigger <see cref="TriggerAction"></see>.
		/// </summary>
		/// <param name="sb">Instance of <see cref="System.Text.StringBuilder"></see> for expression building process.</param>
		/// <param name="action">The <see cref="TriggerAction"></see> argument of expression for building process.</param>
		public virtual void BuildCreateTriggerSqlText(StringBuilder sb, TriggerAction action) {
			CheckIsArgumentNull(action, "action");
			DBMetaAction.CheckIsActionRequiredPropertyNull(action.EntitySchema, "EntitySchema");
		}

		/// <summary>
		/// Building sql expression query by type command to delete trigger <see cref="TriggerAction"></see>.
		/// </summary>
		/// <param name="sb">Instance of <see cref="System.Text.StringBuilder"></see> for expression building process.</param>
		/// <param name="action">The <see cref="TriggerAction"></see> argument of expression for building process.</param>
		public void BuildDeleteTriggerSqlText(StringBuilder sb, TriggerAction action) {
			if (string.IsNullOrEmpty(action.TriggerName)) {
				action.TriggerName = GetTriggerName(action.EntitySchema, action.TriggerType);
			}
			sb.Append("DROP TRIGGER ");
			BuildQualifySchemaNameSqlText(sb, action.TriggerName);
		}

		/// <summary>
		/// Building sql expression query by type query function "Length".
		/// </summary>
		/// <param name="sb">Instance of <see cref="System.Text.StringBuilder"></see> for expression building process.</param>
		/// <param name="lengthQueryFunction">The <see cref="LengthQueryFunction"></see> argument of expression for building process.</param>
		public virtual void BuildQueryFunctionSqlText(StringBuilder sb,
			LengthQueryFunction lengthQueryFunction) {
			sb.Append(_lengthFunctionName + "(");
			BuildQueryExpressionSqlText(sb, lengthQueryFunction.Expression);
			sb.Append(")");
		}

		/// <summary>
		/// Building sql expression query by type query function "Cast".
		/// </summary>
		/// <param name="sb">Instance of <see cref="System.Text.StringBuilder"></see> for expression building process.</param>
		/// <param name="castQueryFunction">The <see cref="CastQueryFunction"></see> argument of expression for building process.</param>
		public void BuildQueryFunctionSqlText(StringBuilder sb,
			CastQueryFunction castQueryFunction) {
			sb.Append("CAST(");
			BuildQueryExpressionSqlText(sb, castQueryFunction.Expression);
			sb.Append(" AS ");
			castQueryFunction.CastType.BuildSqlText(sb, this);
			sb.Append(")");
		}

		/// <summary>
		/// Building sql expression query by type query function "CustomQueryFunction"
		/// for Microsoft SQL Server Database Management System.
		/// </summary>
		/// <param name="sb">Instance of <see cref="System.Text.StringBuilder"></see> for expression building process.</param>
		/// <param name="customQueryFunction">The <see cref="CustomQueryFunction"></see> argument of expression for building process.</param>
		public virtual void BuildQueryFunctionSqlText(StringBuilder sb,
			CustomQueryFunction customQueryFunction) {
			string functionName = customQueryFunction.FunctionName;
			QueryColumnExpressionCollection expressions = customQueryFunction.Expressions;
			BuildQualifyBaseStoredProcedureNameSqlText(sb, string.Empty, functionName);
			sb.Append("(");
			bool isFirst = false;
			foreach (QueryColumnExpression argument in expressions) {
				if (isFirst) {
					sb.Append(", ");
				}
				BuildQueryExpressionSqlText(sb, argument);
				isFirst = true;
			}
			sb.Append(")");
		}

		/// <summary>
		/// Building sql expression query by type query function "Upper".
		/// </summary>
		/// <param name="sb">Instance of <see cref="System.Text.StringBuilder"></see> for expression building process.</param>
		/// <param name="upperQueryFunction">The <see cref="UpperQueryFunction"></see> argument of expression for building process.</param>
		public void BuildQueryFunctionSqlText(StringBuilder sb,
			UpperQueryFunction upperQueryFunction) {
			sb.Append("UPPER(");
			BuildQueryExpressionSqlText(sb, upperQueryFunction.Expression);
			sb.Append(")");
		}

		/// <summary>
		/// Deletes trigger creation keywords (BEGIN, END).
		/// </summary>
		/// <param name="sb">Instance of <see cref="System.Text.StringBuilder"></see>.</param>
		/// <param name="triggerName">Trigger name.</param>
		/// <param name="referenceSchemaName">Reference schema name</param>
		public void DeleteTriggerCreationKeywords(StringBuilder sb, string triggerName, string referenceSchemaName) {
			string sbText = sb.ToString().Replace("\r", string.Empty);
			int startBodyIndex = sbText.IndexOf("\n\t" + TriggerStartBodyDefinitionKeyword + "\n");
			if (startBodyIndex == -1) {
				throw new InvalidObjectStateException(string.Format(
				(string)new LocalizableString("DorraVex.Core", "DBMetaScript.MultiLookup.Exception.CannotFindStartTriggerBodyPosition"), triggerName, referenceSchemaName));
			}
			int endBodyIndex = sbText.IndexOf("\n\t" + TriggerEndBodyDefinitionKeyword);
			if (endBodyIndex == -1) {
				throw new InvalidObjectStateException(string.Format(
				(string)new LocalizableString("DorraVex.Core", "DBMetaScript.MultiLookup.Exception.CannotFindEndTriggerBodyPosition"), triggerName, referenceSchemaName));
			}
			endBodyIndex = endBodyIndex + ("\n\t" + TriggerEndBodyDefinitionKeyword).Length;

			string result = sbText.Substring(startBodyIndex, endBodyIndex - startBodyIndex + 1);
			sb.Clear();
			sb.Append(result);
		}

		/// <summary>
		/// The method clear SysSettings trigger body from IntegrityCheckBlock and build new SysSettings trigger body. 
		/// </summary>
		/// <param name="sb">The <see cref="StringBuilder"/> argument of processing section delete step.</param>
		/// <param name="triggerName">The <see cref="string"/> trigger name.</param>
		/// <param name="id">The <see cref="Guid"/> id of <see cref="SysSettings"/>.</param>
		/// <param name="referenceSchemaList">List of <see cref="SysSettingsReferenceSchemaCollection" /> argument of SQL text building process.</param>
		public void BuildEditSysSettingsIntegrityCheckModifyTriggerBody(StringBuilder sb, string triggerName, Guid id,
			SysSettingsReferenceSchemaCollection referenceSchemaList) {
			var body = sb.ToString();
			string integrityCheckBlockName = $"SysSettingsValue({id})";
			string integrityCheckBlockBeginString = NewLineKeyword + TabKeyword + StartCommentKeyword + IntegrityCheckDefinitionKeyword + " "
													+ integrityCheckBlockName + EndCommentKeyword + NewLineKeyword;
			int blockBeginIndex = body.IndexOf(integrityCheckBlockBeginString);
			if (blockBeginIndex != -1) {
				string integrityCheckBlockEndString = NewLineKeyword + TabKeyword + StartCommentKeyword + "END " + IntegrityCheckDefinitionKeyword
													+ " " + integrityCheckBlockName + EndCommentKeyword;
				int blockEndIndex = body.IndexOf(integrityCheckBlockEndString, blockBeginIndex);
				if (blockEndIndex == -1) {
					throw new InvalidObjectStateException(string.Format(
						(string)new LocalizableString("DorraVex.Core", "DBMetaScript.MultiLookup.Exception.CannotFindEndOfIntegrityCheckBlock"),
						triggerName, integrityCheckBlockName, integrityCheckBlockBeginString));
				}
				blockEndIndex = blockEndIndex + integrityCheckBlockEndString.Length;
				sb.Remove(blockBeginIndex, blockEndIndex - blockBeginIndex + 1);
			} else {
				string beginKeyword = NewLineKeyword + TabKeyword + TriggerBeginDefinitionKeyword + NewLineKeyword;
				blockBeginIndex = body.IndexOf(beginKeyword);
				if (blockBeginIndex == -1) {
					throw new InvalidObjectStateException(string.Format(
						(string)new LocalizableString("DorraVex.Core", "DBMetaScript.MultiLookup.Exception.CannotFindTriggerBeginPosition"),
						triggerName, "SysSettingsValue"));
				}
				blockBeginIndex = blockBeginIndex + beginKeyword.Length;
			}
			var sbNew = new StringBuilder();
			BuildSysSettingsIntegrityCheckModifyTriggerBody(sbNew, id, referenceSchemaList);
			sb.Insert(blockBeginIndex, sbNew);
		}

		/// <summary>
		/// The method clear SysSettings trigger body from IntegrityCheckBlock and build new SysSettings trigger body.
		/// </summary>
		/// <param name="sb">The <see cref="StringBuilder"/> argument of processing section delete step.</param>
		/// <param name="triggerName">The <see cref="string"/> trigger name.</param>
		/// <param name="referenceSchemaName">Name of reference schema name for write in exception.</param>
		/// <param name="referenceSchemaPrimaryColumnName">The <see cref="string"/> argument of reference schema.</param>
		/// <param name="sysSettingsId">The <see cref="Guid" /> argument of process.</param>
		public void BuildEditSysSettingsIntegrityCheckDeleteTriggerBody(StringBuilder sb,
			string triggerName, string referenceSchemaName, string referenceSchemaPrimaryColumnName, 
			Guid sysSettingsId) {
			var body = sb.ToString();
			string beginString = NewLineKeyword + TabKeyword + StartCommentKeyword + IntegrityCheckDefinitionKeyword 
											+ " SysSettingsValue(" + sysSettingsId + ")" + EndCommentKeyword + NewLineKeyword;
			int blockBeginIndex = body.IndexOf(beginString);
			if (blockBeginIndex != -1) {
				string endString = NewLineKeyword + TabKeyword + StartCommentKeyword + "END " 
										+ IntegrityCheckDefinitionKeyword + " SysSettingsValue("+ sysSettingsId + ")" + EndCommentKeyword;
				int blockEndIndex = body.IndexOf(endString, blockBeginIndex);
				if (blockEndIndex == -1) {
					throw new InvalidObjectStateException(string.Format(
						(string)new LocalizableString("DorraVex.Core", "DBMetaScript.MultiLookup.Exception.CannotFindEndOfIntegrityCheckBlock"),
						triggerName, referenceSchemaName, beginString));
				}
				blockEndIndex = blockEndIndex + endString.Length;
				sb.Remove(blockBeginIndex, blockEndIndex - blockBeginIndex + 1);
			} else {
				string beginKeyword = NewLineKeyword + TabKeyword + TriggerBeginDefinitionKeyword + NewLineKeyword;
				blockBeginIndex = body.IndexOf(beginKeyword);
				if (blockBeginIndex == -1) {
					throw new InvalidObjectStateException(string.Format(
					(string)new LocalizableString("DorraVex.Core", "DBMetaScript.MultiLookup.Exception.CannotFindTriggerBeginPosition"),
					triggerName, referenceSchemaName));
				}
				blockBeginIndex = blockBeginIndex + beginKeyword.Length;
			}
			var sbNew = new StringBuilder();
			BuildSysSettingsIntegrityCheckDeleteTriggerBody(sbNew, referenceSchemaName,
				referenceSchemaPrimaryColumnName, sysSettingsId);
			sb.Insert(blockBeginIndex, sbNew);
		}

		/// <summary>
		/// Deletes SysSettingsIntegrityCheckDeleteBlock.
		/// </summary>
		/// <param name="sb">The <see cref="StringBuilder"/> argument of deletes IntegrityCheckDeleteBlock.</param>
		/// <param name="triggerName">The <see cref="string"/> trigger name.</param>
		/// <param name="integrityCheckBlockName">The <see cref="string"/> name for integrity check block delete.</param>
		public void DeleteSysSettingsIntegrityCheckDeleteTriggerBody(StringBuilder sb,
			string triggerName, string integrityCheckBlockName) {
			var body = sb.ToString();
			var integrityCheckBlockBeginString = NewLineKeyword + TabKeyword + StartCommentKeyword + IntegrityCheckDefinitionKeyword
				+ " " + integrityCheckBlockName + EndCommentKeyword + NewLineKeyword;
			int blockBeginIndex = body.IndexOf(integrityCheckBlockBeginString);
			if (blockBeginIndex == -1) {
				throw new InvalidObjectStateException(string.Format(
					(string)new LocalizableString("DorraVex.Core", "DBMetaScript.MultiLookup.Exception.CannotFindStartOfIntegrityCheckBlock"),
					triggerName, integrityCheckBlockName, integrityCheckBlockBeginString));
			}
			var integrityCheckBlockEndString = NewLineKeyword + TabKeyword + StartCommentKeyword + "END "
				+ IntegrityCheckDefinitionKeyword + " " + integrityCheckBlockName + EndCommentKeyword;
			int blockEndIndex = body.IndexOf(integrityCheckBlockEndString, blockBeginIndex);
			if (blockEndIndex == -1) {
				throw new InvalidObjectStateException(string.Format(
					(string)new LocalizableString("DorraVex.Core", "DBMetaScript.MultiLookup.Exception.CannotFindEndOfIntegrityCheckBlock"),
					triggerName, integrityCheckBlockName, integrityCheckBlockBeginString));
			}
			blockEndIndex = blockEndIndex + integrityCheckBlockEndString.Length;
			sb.Remove(blockBeginIndex, blockEndIndex - blockBeginIndex + 1);
		}

		/// <summary>
		/// Building value SQL text for parameter by its data type.
		/// </summary>
		/// <param name="sb">Instance of <see cref="System.Text.StringBuilder"></see> for expression building process.</param>
		/// <param name="dataValueType">Parameter data type.</param>
		/// <param name="value">Parameter value.</param>
		public void BuildParameterValueSqlText(StringBuilder sb, DataValueType dataValueType, object value) {
			Type valueType = value.GetType();
			if (valueType.IsEnum) {
				int intValue = (int)value;
				sb.Append(intValue.ToString(System.Globalization.CultureInfo.InvariantCulture));
				return;
			}
			if (valueType == typeof(DateTime)) {
				var dateTimeValue = (DateTime)value;
				if (dataValueType is DateDataValueType) {
					BuildDateValueSqlText(sb, dateTimeValue);
					return;
				}
				if (dataValueType is TimeDataValueType) {
					BuildTimeValueSqlText(sb, dateTimeValue);
					return;
				}
				BuildDateTimeValueSqlText(sb, dateTimeValue);
				return;
			}
			if (valueType == typeof(TimeSpan)) {
				var timeSpanValue = (TimeSpan)value;
				BuildTimeValueSqlText(sb, timeSpanValue);
				return;
			}
			if (valueType == typeof(Decimal)) {
				var decimalValue = (Decimal)value;
				sb.Append(decimalValue.ToString(System.Globalization.CultureInfo.InvariantCulture));
				return;
			}
			if (valueType == typeof(Double)) {
				var doubleValue = (Double)value;
				BuildFloatValueSqlText(sb, doubleValue);
				return;
			}
			if (valueType == typeof(Guid)) {
				var guidValue = (Guid)value;
				BuildParameterValueSqlText(sb, guidValue);
				return;
			}
			if (valueType == typeof(string)) {
				if (dataValueType == null) {
					BuildUnicodeTextValueSqlText(sb, (string)value);
					return;
				}
				TextDataValueType textValueType = dataValueType as TextDataValueType;
				if (textValueType != null && !textValueType.IsUnicode) {
					BuildTextValueSqlText(sb, (string)value);
					return;
				}
				BuildUnicodeTextValueSqlText(sb, (string)value);
				return;
			}
			if (valueType == typeof(Boolean)) {
				BuildBooleanValueSqlText(sb, (Boolean)value);
				return;
			}
			sb.Append(value);
		}

		/// <summary>
		/// Builds sql text for parameter name.
		/// </summary>
		/// <param name="sb">Instance of <see cref="System.Text.StringBuilder"></see>.</param>
		/// <param name="parameter">Instance of query parameter.</param>
		public virtual void BuildParameterNameSqlText(StringBuilder sb, QueryParameter parameter) {
			CheckIsArgumentNull(parameter, "parameter");
			if (parameter.Direction == DorraVex.Common.ParameterDirection.Return ||
				parameter.ParentParametrizedQuery == null ||
				!parameter.ParentParametrizedQuery.BuildParametersAsValue) {
				sb.Append(_parameterMarker);
				sb.Append(parameter.Name);
			} else {
				Stream valueStream = parameter.Value as Stream;
				if (valueStream == null) {
					var arrValue = parameter.Value as byte[];
					if (arrValue != null) {
						valueStream = new MemoryStream(arrValue);
					}
				}
				if (valueStream != null) {
					int length = (int)valueStream.Length;
					string value;
					var reader = new MemoryStream();
					StreamUtilities.Write(valueStream, reader);
					using (var binaryReader = new BinaryReader(reader)) {
						value = System.Text.Encoding.Unicode.GetString(binaryReader.ReadBytes(length));
					}
					BuildUnicodeTextValueSqlText(sb, value);
				} else if (parameter.Value == null) {
					sb.Append("NULL");
				} else {
					BuildParameterValueSqlText(sb, parameter.ValueType, parameter.Value);
				}
			}
		}

		/// <summary>
		/// Builds sql text for column in query.
		/// </summary>
		/// <param name="sb">Instance of <see cref="System.Text.StringBuilder"></see>.</param>
		/// <param name="column">Schema column.</param>
		public void BuildSchemaColumnNameSqlText(StringBuilder sb, EntitySchemaColumn column) {
			CheckIsArgumentNull(column, "column");
			sb.Append(_startDelimiter);
			sb.Append(column.ColumnValueName);
			sb.Append(_endDelimiter);
		}

		/// <summary>
		/// Builds sql text about column data value type.
		/// </summary>
		/// <param name="sb">Instance of <see cref="System.Text.StringBuilder"></see>.</param>
		/// <param name="entitySchemaColumn">Schema column.</param>
		public void BuildDataValueTypeSqlText(StringBuilder sb, EntitySchemaColumn entitySchemaColumn) {
			CheckIsArgumentNull(entitySchemaColumn, "entitySchemaColumn");
			(entitySchemaColumn.DataValueType as DBDataValueType)?.BuildSqlText(sb, this);
		}

		/// <summary>
		/// Builds full sql text for given schema name.
		/// </summary>
		/// <param name="sb">Instance of <see cref="System.Text.StringBuilder"></see>.</param>
		/// <param name="schemaName">Schema name.</param>
		/// <param name="appendCurrentSchemaName">Include current schema name into query.</param>
		public void BuildQualifySchemaNameSqlText(StringBuilder sb, string schemaName,
			bool appendCurrentSchemaName = true) {
			CheckIsArgumentNullOrEmpty(schemaName, "schemaName");
			if (appendCurrentSchemaName) {
				sb.Append(_startDelimiter);
				sb.Append(_currentSchemaName);
				sb.Append(_endDelimiter);
				sb.Append(".");
			}
			sb.Append(_startDelimiter);
			sb.Append(schemaName);
			sb.Append(_endDelimiter);
		}

		public string GetQualifySchemaObjectNameSqlText(string schemaName, string objectName) {
			return _startDelimiter + _currentSchemaName + _endDelimiter + "." +
				   _startDelimiter + schemaName + _endDelimiter + "." +
				   _startDelimiter + objectName + _endDelimiter;
		}

		/// <summary>
		/// Build full sql text of schema objects for given schema name and object name.
		/// </summary>
		/// <param name="sb">Text builder.</param>
		/// <param name="schemaName">Schema name.</param>
		/// <param name="objectName">Object name.</param>
		/// <param name="appendCurrentSchemaName">Include current schema name into query.</param>
		public void BuildQualifySchemaObjectNameSqlText(StringBuilder sb, string schemaName, string objectName, bool appendCurrentSchemaName = true) {
			if (appendCurrentSchemaName) {
				sb.Append(_startDelimiter);
				sb.Append(_currentSchemaName);
				sb.Append(_endDelimiter);
				sb.Append(".");
			}
			sb.Append(_startDelimiter);
			sb.Append(schemaName);
			sb.Append(_endDelimiter);
			sb.Append(".");
			sb.Append(_startDelimiter);
			sb.Append(objectName);
			sb.Append(_endDelimiter);
		}

		/// <summary>
		/// Builds full sql text for given name.
		/// </summary>
		/// <param name="sb">Instance of <see cref="System.Text.StringBuilder"></see>.</param>
		/// <param name="name">Name for qualifying.</param>
		public void BuildQualifyNameSqlText(StringBuilder sb, string name) {
			CheckIsArgumentNullOrEmpty(name, "name");
			sb.Append(_startDelimiter);
			sb.Append(name);
			sb.Append(_endDelimiter);
		}

		/// <summary>
		/// Builds query text by customizable function.
		/// </summary>
		/// <param name="sequence">Instance of <see cref="Sequence"></see>.</param>
		/// <param name="buildSequenceFunc">Query-building function.</param>
		/// <returns>SQL query text.</returns>
		public string GetQuerySqlText(Sequence sequence, Action<StringBuilder, Sequence> buildSequenceFunc) {
			var sb = new StringBuilder(50);
			BuildAdditionalSqlInfo(sb);
			buildSequenceFunc(sb, sequence);
			return sb.ToString();
		}

		/// <summary>
		/// Gets SQL query text for given stored procedure.
		/// </summary>
		/// <param name="storedProcedure">Stored procedure instance.</param>
		/// <returns>SQL query text (command text).</returns>
		public virtual string GetQuerySqlText(StoredProcedure storedProcedure) {
			if (storedProcedure.IsCacheEnabled && !string.IsNullOrEmpty(storedProcedure.CachedSqlText)) {
				return storedProcedure.CachedSqlText;
			}
			var sb = new StringBuilder(100);
			BuildAdditionalSqlInfo(sb);
			BuildQuerySqlText(sb, storedProcedure);
			string result = sb.ToString();
			if (storedProcedure.IsCacheEnabled) {
				storedProcedure.CachedSqlText = result;
			}
			return result;
		}

		/// <summary>
		/// Gets SQL query text for given user defined function.
		/// </summary>
		/// <param name="userDefinedFunction"> Instance of user defined function.</param>
		/// <returns> SQL query text (command text). </returns>
		public string GetQuerySqlText(UserDefinedFunction userDefinedFunction) {
			if (userDefinedFunction.IsCacheEnabled && !string.IsNullOrEmpty(userDefinedFunction.CachedSqlText)) {
				return userDefinedFunction.CachedSqlText;
			}
			var sb = new StringBuilder(100);
			BuildAdditionalSqlInfo(sb);
			BuildQuerySqlText(sb, userDefinedFunction);
			string result = sb.ToString();
			if (userDefinedFunction.IsCacheEnabled) {
				userDefinedFunction.CachedSqlText = result;
			}
			return result;
		}

		/// <summary>
		/// Gets SQL query text for given SELECT query.
		/// </summary>
		/// <param name="selectQuery">Instance of <see cref="Select" />.</param>
		/// <returns>SQL query text (command text).</returns>
		public virtual string GetQuerySqlText(Select selectQuery) {
			if (selectQuery.IsCacheEnabled && !string.IsNullOrEmpty(selectQuery.CachedSqlText)) {
				return selectQuery.CachedSqlText;
			}
			if (selectQuery.HierarchicalOptions != null) {
				if (selectQuery.PageableOptions != null && selectQuery.ConnectBySelect != null) {
					return GetQuerySqlText(selectQuery.ConnectBySelect, selectQuery,
						selectQuery.PageableOptions, selectQuery.HierarchicalOptions);
				} else {
					return GetQuerySqlText(selectQuery, selectQuery.HierarchicalOptions);
				}
			}
			var sb = new StringBuilder(1500);
			BuildQuerySqlText(sb, selectQuery);
			string result = sb.ToString();
			if (selectQuery.IsCacheEnabled) {
				selectQuery.CachedSqlText = result;
			}
			return result;
		}
		
		/// <summary>
		/// Building sql expression by type query <see cref="Select" />.
		/// </summary>
		/// <param name="sb">Instance of <see cref="System.Text.StringBuilder" /> for expression building process.</param>
		/// <param name="selectQuery">The <see cref="Select" /> argument of expression for building process.</param>
		public void BuildQuerySqlText(StringBuilder sb, Select selectQuery) {
			BuildAdditionalSqlInfo(sb);
			BuildSelectQuerySqlText(sb, selectQuery);
		}

		/// <summary>
		/// Gets SQL query text for given INSERT query.
		/// </summary>
		/// <param name="insertQuery">Instance of <see cref="Insert" />.</param>
		/// <returns>SQL query text (command text).</returns>
		public virtual string GetQuerySqlText(Insert insertQuery) {
			if (insertQuery.IsCacheEnabled && !string.IsNullOrEmpty(insertQuery.CachedSqlText)) {
				return insertQuery.CachedSqlText;
			}
			var sb = new StringBuilder(256);
			BuildQuerySqlText(sb, insertQuery);
			string result = sb.ToString();
			if (insertQuery.IsCacheEnabled) {
				insertQuery.CachedSqlText = result;
			}
			return result;
		}

		/// <summary>
		/// Building sql expression by type query <see cref="Insert" />.
		/// </summary>
		/// <param name="sb">Instance of <see cref="System.Text.StringBuilder" /> for expression building process.</param>
		/// <param name="insertQuery">The <see cref="Insert" /> argument of expression for building process.</param>
		public void BuildQuerySqlText(StringBuilder sb, Insert insertQuery) {
			BuildAdditionalSqlInfo(sb);
			BuildInsertQuerySqlText(sb, insertQuery);
		}

		/// <summary>
		/// Gets SQL SELECT INTO text for given INSERT SELECT query.
		/// </summary>
		/// <param name="insertSelectQuery">Instance of <see cref="InsertSelect" />.</param>
		/// <returns>SQL query text (command text).</returns>
		public string GetQuerySqlText(InsertSelect insertSelectQuery) {
			if (insertSelectQuery.IsCacheEnabled && !string.IsNullOrEmpty(insertSelectQuery.CachedSqlText)) {
				return insertSelectQuery.CachedSqlText;
			}
			var sb = new StringBuilder();
			BuildQuerySqlText(sb, insertSelectQuery);
			string result = sb.ToString();
			if (insertSelectQuery.IsCacheEnabled) {
				insertSelectQuery.CachedSqlText = result;
			}
			return result;
		}

		/// <summary>
		/// Building sql expression by type query <see cref="InsertSelect" />.
		/// </summary>
		/// <param name="sb">Instance of <see cref="System.Text.StringBuilder" /> for expression building process.</param>
		/// <param name="insertSelectQuery">The <see cref="InsertSelect" /> argument of expression for building process.</param>
		public void BuildQuerySqlText(StringBuilder sb, InsertSelect insertSelectQuery) {
			BuildAdditionalSqlInfo(sb);
			BuildInsertSelectQuerySqlText(sb, insertSelectQuery);
		}

		/// <summary>
		/// Gets SQL query text for given UPDATE query.
		/// </summary>
		/// <param name="updateQuery">Instance of <see cref="Update" />.</param>
		/// <returns>SQL query text</returns>
		public virtual string GetQuerySqlText(Update updateQuery) {
			if (updateQuery.IsCacheEnabled && !string.IsNullOrEmpty(updateQuery.CachedSqlText)) {
				return updateQuery.CachedSqlText;
			}
			var sb = new StringBuilder(1500);
			BuildQuerySqlText(sb, updateQuery);
			string result = sb.ToString();
			if (updateQuery.IsCacheEnabled) {
				updateQuery.CachedSqlText = result;
			}
			return result;
		}

		/// <summary>
		/// Building sql expression by type query <see cref="Update"></see>.
		/// </summary>
		/// <param name="sb">Instance of <see cref="System.Text.StringBuilder"></see> for expression building process.</param>
		/// <param name="updateQuery">The <see cref="Update"></see> argument of expression for building process.</param>
		public void BuildQuerySqlText(StringBuilder sb, Update updateQuery) {
			BuildAdditionalSqlInfo(sb);
			BuildUpdateQuerySqlText(sb, updateQuery);
		}

		/// <summary>
		/// Gets SQL query text for given UPDATE query.
		/// </summary>
		/// <param name="updateQuery">Instance of <see cref="UpdateSelect" />.</param>
		/// <returns>SQL query text</returns>
		public virtual string GetQuerySqlText(UpdateSelect updateQuery) {
			if (updateQuery.IsCacheEnabled && !string.IsNullOrEmpty(updateQuery.CachedSqlText)) {
				return updateQuery.CachedSqlText;
			}
			var sb = new StringBuilder(1500);
			BuildQuerySqlText(sb, updateQuery);
			string result = sb.ToString();
			if (updateQuery.IsCacheEnabled) {
				updateQuery.CachedSqlText = result;
			}
			return result;
		}

		/// <summary>
		/// Building sql expression by type query <see cref="UpdateSelect" />.
		/// </summary>
		/// <param name="sb">Instance of <see cref="System.Text.StringBuilder" /> for expression building process.</param>
		/// <param name="updateQuery">The <see cref="UpdateSelect" /> argument of expression for building process.</param>
		public void BuildQuerySqlText(StringBuilder sb, UpdateSelect updateQuery) {
			BuildAdditionalSqlInfo(sb);
			BuildUpdateSelectQuerySqlText(sb, updateQuery);
		}

		/// <summary>
		/// Gets SQL query text for given DELETE query.
		/// </summary>
		/// <param name="deleteQuery">Instance of <see cref="Delete" />.</param>
		/// <returns>SQL query text</returns>
		public virtual string GetQuerySqlText(Delete deleteQuery) {
			if (deleteQuery.IsCacheEnabled && !string.IsNullOrEmpty(deleteQuery.CachedSqlText)) {
				return deleteQuery.CachedSqlText;
			}
			var sb = new StringBuilder(1500);
			BuildQuerySqlText(sb, deleteQuery);
			string result = sb.ToString();
			if (deleteQuery.IsCacheEnabled) {
				deleteQuery.CachedSqlText = result;
			}
			return result;
		}

		/// <summary>
		/// Building sql expression by type query <see cref="Delete" />.
		/// </summary>
		/// <param name="sb">Instance of <see cref="System.Text.StringBuilder" /> for expression building process.</param>
		/// <param name="deleteQuery">The <see cref="Delete" /> argument of expression for building process.</param>
		public void BuildQuerySqlText(StringBuilder sb, Delete deleteQuery) {
			BuildAdditionalSqlInfo(sb);
			BuildDeleteQuerySqlText(sb, deleteQuery);
		}
		
		/// <summary>
		/// Gets SQL query text for given hierarchical select query.
		/// </summary>
		/// <param name="select">Instance of <see cref="Select" />.</param>
		/// <param name="options">Instance of <see cref="HierarchicalSelectOptions"/>.</param>
		/// <returns>SQL query text (command text).</returns>
		public string GetQuerySqlText(Select select, HierarchicalSelectOptions options) {
			if (string.IsNullOrEmpty(options.PrimaryColumnName)) {
				throw new InvalidObjectStateException(new LocalizableString("DorraVex.Core",
					"DBEngine.Exception.PrimaryColumnNameIsRequiredForHierarchicalSelect"));
			}
			if (string.IsNullOrEmpty(options.ParentColumnName)) {
				throw new InvalidObjectStateException(new LocalizableString("DorraVex.Core",
					"DBEngine.Exception.ParentColumnNameIsRequiredForHierarchicalSelect"));
			}
			var sb = new StringBuilder();
			BuildAdditionalSqlInfo(sb);
			BuildHierarchicalSelectSqlText(sb, select, options);
			return sb.ToString();
		}

		/// <summary>
		/// Gets SQL query text for given hierarchical select query.
		/// </summary>
		/// <param name="mainSelect">Instance of main <see cref="Select" />.</param>
		/// <param name="select">Instance of <see cref="Select" />.</param>
		/// <param name="pageableOptions">Instance of <see cref="PageableSelectOptions"/>.</param>
		/// <param name="hierarchicalOptions">Instance of <see cref="HierarchicalSelectOptions"/>.</param>
		/// <returns>SQL query text (command text).</returns>
		public string GetQuerySqlText(Select mainSelect, Select select,
			PageableSelectOptions pageableOptions, HierarchicalSelectOptions hierarchicalOptions) {
			if (string.IsNullOrEmpty(hierarchicalOptions.PrimaryColumnName)) {
				throw new InvalidObjectStateException(new LocalizableString("DorraVex.Core",
					"DBEngine.Exception.PrimaryColumnNameIsRequiredForHierarchicalSelect"));
			}
			if (string.IsNullOrEmpty(hierarchicalOptions.ParentColumnName)) {
				throw new InvalidObjectStateException(new LocalizableString("DorraVex.Core",
					"DBEngine.Exception.ParentColumnNameIsRequiredForHierarchicalSelect"));
			}
			var sb = new StringBuilder(2048);
			BuildAdditionalSqlInfo(sb);
			BuildFirstPageWithHierarchySelectSqlText(sb, mainSelect, select, pageableOptions, hierarchicalOptions);
			return sb.ToString();
		}

		/// <summary>
		/// Build sql text for query function "AggregationQueryFunction"
		/// </summary>
		/// <param name="sb">Instance of <see cref="System.Text.StringBuilder"></see>.</param>
		/// <param name="aggregationQueryFunction">query function "AggregationQueryFunction"</param>
		public virtual void BuildQueryFunctionSqlText(StringBuilder sb,
			AggregationQueryFunction aggregationQueryFunction) {
			string aggregationType = GetAggregationTypeSqlText(aggregationQueryFunction.AggregationType);
			sb.Append(aggregationType);
			sb.Append("(");
			string aggregationEvalType = GetAggregationEvalTypeSqlText(aggregationQueryFunction.AggregationEvalType);
			if (!string.IsNullOrEmpty(aggregationEvalType)) {
				sb.Append(aggregationEvalType);
				sb.Append(" ");
			}
			BuildQueryExpressionSqlText(sb, aggregationQueryFunction.Expression);
			sb.Append(")");
		}

		/// <summary>
		/// Build sql text for query function "WindowQueryFunction"
		/// </summary>
		/// <param name="sb">Instance of <see cref="System.Text.StringBuilder"></see>.</param>
		/// <param name="windowQueryFunction">query function "WindowQueryFunction"</param>
		public virtual void BuildWindowQueryFunctionSqlText(StringBuilder sb, WindowQueryFunction windowQueryFunction) {
			windowQueryFunction.InnerFunction.BuildSqlText(sb, this);
			sb.Append(" OVER");
			sb.Append("(");
			
			if (windowQueryFunction.PartitionByExpression != null) {
				sb.Append("PARTITION BY ");
				BuildQueryExpressionSqlText(sb, windowQueryFunction.PartitionByExpression);
			}
			if (windowQueryFunction.OrderByExpression != null) {
				sb.Append(" ORDER BY ");
				BuildQueryExpressionSqlText(sb, windowQueryFunction.OrderByExpression);
				if (windowQueryFunction.OrderDirection != OrderDirection.None) {
					BuildOrderDirectionSqlText(sb, windowQueryFunction.OrderDirection);
				}
			}
			
			sb.Append(")");
		}

		/// <summary>
		/// Building sql expression by type query function "CoalesceQueryFunction".
		/// </summary>
		/// <param name="sb">Instance of <see cref="System.Text.StringBuilder"></see> for expression building process.</param>
		/// <param name="coalesceQueryFunction">The <see cref="CoalesceQueryFunction"></see> argument of expression for building process.</param>
		public void BuildQueryFunctionSqlText(StringBuilder sb, CoalesceQueryFunction coalesceQueryFunction) {
			sb.Append("COALESCE(");
			bool isFirst = true;
			foreach (QueryColumnExpression expression in coalesceQueryFunction.Expressions) {
				if (!isFirst) {
					sb.Append(", ");
				}
				BuildQueryExpressionSqlText(sb, expression);
				isFirst = false;
			}
			sb.Append(")");
		}

		/// <summary>
		/// Building sql expression by type query function "RowNumberQueryFunction".
		/// </summary>
		/// <param name="sb">Instance of <see cref="System.Text.StringBuilder"></see> for expression building process.</param>
		/// <param name="rowNumberQueryFunction">The <see cref="RowNumberQueryFunction"></see> argument of expression for building process.</param>
		public void BuildQueryFunctionSqlText(StringBuilder sb, RowNumberQueryFunction rowNumberQueryFunction) {
			sb.Append("ROW_NUMBER()");
		}

		/// <summary>
		/// Builds SQL text about <see cref="IntegerDataValueType"/>.
		/// </summary>
		/// <param name="sb">Instance of <see cref="StringBuilder" />.</param>
		/// <param name="integerDataValueType">Exemplary database data type.</param>
		public void BuildIntegerDataValueTypeSqlText(StringBuilder sb,
			IntegerDataValueType integerDataValueType) {
			sb.Append("INT");
		}
		
		/// <summary>
		/// Builds SQL text for Force Seek hint.
		/// </summary>
		/// <param name="sb">Instance of <see cref="StringBuilder" />.</param>
		public void BuildForceSeekHintSqlText(StringBuilder sb) {
			sb.Append(_forceSeekHint);
		}

		/// <summary>
		/// Builds SQL text for Row Lock hint.
		/// </summary>
		/// <param name="sb">Instance of <see cref="StringBuilder" />.</param>
		public void BuildRowLockHintSqlText(StringBuilder sb) {
			sb.Append(_rowLockHint);
		}

		/// <summary>
		/// Creates expression "Explicit Cast" and initializes its value type.
		/// </summary>
		/// <param name="queryColumnExpression">Instance of <see cref="QueryColumnExpression"></see>.</param>
		/// <param name="valueType">Instance of <see cref="DataValueType"></see>.</param>
		public QueryColumnExpression CreateExplicitCastExpression(QueryColumnExpression queryColumnExpression,
			DBDataValueType valueType) {
			return new QueryColumnExpression(Func.Cast(queryColumnExpression, valueType)) {
				SourceColumnAlias = queryColumnExpression.SourceColumnAlias,
				Alias = queryColumnExpression.Alias
			};
		}
		
		/// <summary>
		/// Determines whether the database and the schema column value types for data are equals.
		/// </summary>
		/// <param name="dbColumnType">Database column data value type.</param>
		/// <param name="schemaColumnType">Schema column data value type.</param>
		/// <returns>True, if database column data value type is the same schema column data value type, otherwise
		/// false.</returns>
		public virtual bool EqualsDataValueType(DataValueType dbColumnType, DataValueType schemaColumnType) {
			string second = GetDataValueTypeProperty(schemaColumnType);
			string first = GetDataValueTypeProperty(dbColumnType);
			return string.CompareOrdinal(second, first) == 0;
		}

		#endregion

		#region Properties: Protected

		/// <summary>
		/// String representation of the DB bitwise "AND" operator.
		/// </summary>
		protected string _bitwiseAnd = "&";

		/// <summary>
		/// String representation of the DB bitwise "OR" operator.
		/// </summary>
		protected string _bitwiseOr = "|";

		/// <summary>
		/// String representation of the DB bitwise "XOR" operator.
		/// </summary>
		protected string _bitwiseXor = "^";

		/// <summary>
		/// String representation of the DB bitwise "NOT" operator.
		/// </summary>
		protected string _bitwiseNot = "~";

		/// <summary>
		/// The string representation of the DB "concat operation".
		/// </summary>
		[System.Diagnostics.CodeAnalysis.SuppressMessage("Microsoft.Design", "CA1051:DoNotDeclareVisibleInstanceFields", Justification = "Meets the specification: Query performance optimization")]
		protected string _builderConcatOperation = string.Empty;

		/// <summary>
		/// Name of the standard SQL function LENGTH.
		/// </summary>
		protected string _lengthFunctionName = "LENGTH";

		/// <summary>
		/// Name of the standard ANSI SQL function SUBSTR.
		/// </summary>
		protected string _subStrFunctionName = "SUBSTR";

		/// <summary>
		/// String representation of the DB Force Seek index-hint..
		/// </summary>
		protected string _forceSeekHint = string.Empty;

		/// <summary>
		/// String representation of the DB Row Lock index-hint.
		/// </summary>
		protected string _rowLockHint = string.Empty;

		#endregion

		#region Properties: Public

		/// <summary>
		/// Gets query constant address, which defines that column is clustered.
		/// </summary>
		#if (NETCOREAPP)
		public virtual string IsClusteredIndexAlias {
			get;
		} = string.Empty;
		#else
		public virtual string IsClusteredIndexAlias {
			get { return string.Empty;
		}}
		#endif

		/// <summary>
		/// Gets query constant address, which defines that constraing is clustered.
		/// </summary>
		#if (NETCOREAPP)
		public virtual string IsConstraintClusteredAlias {
			get;
		} = string.Empty;
		#else
		public virtual string IsConstraintClusteredAlias {
			get { return string.Empty;
		}}
		#endif

		/// <summary>
		/// Returns string with CHAR LENGTH SEMANTICS alias.
		/// </summary>
		#if (NETCOREAPP)
		public virtual string IsCharLengthSemanticsAlias {
			get;
		} = string.Empty;
		#else
		public virtual string IsCharLengthSemanticsAlias {
			get { return string.Empty;
		}}
		#endif

		/// <summary>
		/// Gets constant address, defining column name of "Index name", obtained at query scope 
		/// "SELECT` getting indexes.
		/// </summary>
		#if (NETCOREAPP)
		public string IndexNameAlias {
			get;
		} = "INDEX_NAME";
		#else
		public string IndexNameAlias {
			get { return "INDEX_NAME";
		}}
		#endif

		/// <summary>
		/// Get constant address, defining column name  "Name of column" in query scope
		/// "SELECT` getting indexes.
		/// </summary>
		#if (NETCOREAPP)
		public string ColumnNameAlias {
			get;
		} = "COLUMN_NAME";
		#else
		public string ColumnNameAlias {
			get { return "COLUMN_NAME";
		}}
		#endif

		/// <summary>
		/// Gets constant address, defining column name of Index unique,, obtained at query scope 
		/// "SELECT` getting indexes.
		/// </summary>
		#if (NETCOREAPP)
		public string IsUniqueIndexAlias {
			get;
		} = "IS_UNIQUE";
		#else
		public string IsUniqueIndexAlias {
			get { return "IS_UNIQUE";
		}}
		#endif

		/// <summary>
		/// Gets constant address, defining column name of "Constraint name", obtained at query scope 
		/// "SELECT` getting indexes. Necessarily for closures.
		/// </summary>
		#if (NETCOREAPP)
		public string ConstraintNameAlias {
			get;
		} = "CONSTRAINT_NAME";
		#else
		public string ConstraintNameAlias {
			get { return "CONSTRAINT_NAME";
		}}
		#endif

		/// <summary>
		/// Gets constant address, defining column name  "Is index descending", obtained at query scope 
		/// "SELECT` getting indexes.
		/// </summary>
		#if (NETCOREAPP)
		public string IsDescendingIndexAlias {
			get;
		} = "IS_DESCENDING_KEY";
		#else
		public string IsDescendingIndexAlias {
			get { return "IS_DESCENDING_KEY";
		}}
		#endif

		/// <summary>
		/// Gets constant address, indicating name of the parent column, nested in query scope
		/// "SELECT" receiving information about foreign key.
		/// </summary>
		#if (NETCOREAPP)
		public string ParentColumnNameAlias {
			get;
		} = "PARENT_COLUMN_NAME";
		#else
		public string ParentColumnNameAlias {
			get { return "PARENT_COLUMN_NAME";
		}}
		#endif

		/// <summary>
		/// Gets constant address, indicating name of the parent table, nested in query scope
		/// "SELECT" receiving information about foreign key.
		/// </summary>
		#if (NETCOREAPP)
		public string ReferencedTableNameAlias {
			get;
		} = "REFERENCED_TABLE_NAME";
		#else
		public string ReferencedTableNameAlias {
			get { return "REFERENCED_TABLE_NAME";
		}}
		#endif

		/// <summary>
		/// Gets constant address, indicating name of the parent column, nested in query scope
		/// "SELECT" receiving information about foreign key, determining whether cascade column deleted.
		/// </summary>
		#if (NETCOREAPP)
		public string IsCascadeKeyAlias {
			get;
		} = "IS_CASCADE";
		#else
		public string IsCascadeKeyAlias {
			get { return "IS_CASCADE";
		}}
		#endif

		/// <summary>
		/// Gets constant address, defining default value of the column, nested in query scope
		/// "SELECT" receives information about column.
		/// </summary>
		#if (NETCOREAPP)
		public string DataDefaultValueAlias {
			get;
		} = "DATA_DEFAULT";
		#else
		public string DataDefaultValueAlias {
			get { return "DATA_DEFAULT";
		}}
		#endif

		/// <summary>
		/// Gets constant address, defining "valid nulls" value of the column, nested in query scope
		/// "SELECT" receives information about column.
		/// </summary>
		#if (NETCOREAPP)
		public string IsNullableColumnAlias {
			get;
		} = "IS_NULLABLE_COLUMN";
		#else
		public string IsNullableColumnAlias {
			get { return "IS_NULLABLE_COLUMN";
		}}
		#endif

		/// <summary>
		/// Gets constant address, defining data type of the column
		/// "SELECT" receives information about column.
		/// </summary>
		#if (NETCOREAPP)
		public string DataTypeAlias {
			get;
		} = "DATA_TYPE";
		#else
		public string DataTypeAlias {
			get { return "DATA_TYPE";
		}}
		#endif

		/// <summary>
		/// Gets constant address, defining maximal length of the column
		/// "SELECT" receives information about column.
		/// </summary>
		#if (NETCOREAPP)
		public string CharactersMaximumLengthAlias {
			get;
		} = "CHARACTER_MAXIMUM_LENGTH";
		#else
		public string CharactersMaximumLengthAlias {
			get { return "CHARACTER_MAXIMUM_LENGTH";
		}}
		#endif

		/// <summary>
		/// Gets constant address, defining numeric precision of the column
		/// "SELECT" receives information about column.
		/// </summary>
		#if (NETCOREAPP)
		public string NumericPrecisionAlias {
			get;
		} = "NUMERIC_PRECISION";
		#else
		public string NumericPrecisionAlias {
			get { return "NUMERIC_PRECISION";
		}}
		#endif

		/// <summary>
		/// Gets constant address, defining numeric scale of the column
		/// "SELECT" receives information about column.
		/// </summary>
		#if (NETCOREAPP)
		public string NumericScaleAlias {
			get;
		} = "NUMERIC_SCALE";
		#else
		public string NumericScaleAlias {
			get { return "NUMERIC_SCALE";
		}}
		#endif

		/// <summary>
		/// Gets constant address, defining type of constraint,
		/// "SELECT" receives information about constraint.
		/// </summary>
		#if (NETCOREAPP)
		public string ConstraintTypeAlias {
			get;
		} = "CONSTRAINT_TYPE";
		#else
		public string ConstraintTypeAlias {
			get { return "CONSTRAINT_TYPE";
		}}
		#endif

		#endregion;
	}

	#endregion
}
