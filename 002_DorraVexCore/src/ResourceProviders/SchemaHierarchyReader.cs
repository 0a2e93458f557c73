/*
 * Returns the Ids of a schema and its parent schemas within the current workspace, found by schema
 * UId or by name. The SQL text for each lookup is built once through a hierarchical parents select
 * and cached in a field; the parameter objects are also cached, and each call overwrites their
 * values before running the query. The Ids read from the result rows are reversed before they are
 * returned.
 */
namespace DorraVex.Core.ResourceProviders {
	using System;
	using System.Collections.Generic;
	using System.Data;
	using System.Linq;
	using DorraVex.Common;
	using DorraVex.Core.DB;
	using DorraVex.Core.Entities;

	internal class SchemaHierarchyReader : ISchemaHierarchyReader
	{
		#region Constants: Private

		private const string WorkspaceIdParameterName = "WorkspaceId";
		private const string ExtendParentParameterName = "ExtendParent";
		private const string SchemaUIdParameterName = "SchemaUId";
		private const string SchemaNameParameterName = "SchemaName";

		#endregion

		private readonly IQueryExecutor _queryExecutor;
		private readonly IQuerySqlTextBuilder _querySqlTextBuilder;
		private readonly IAppInfo _appInfo;
		/// <summary>
		/// Parameters are created lazily with null values and reused by every call, which assigns
		/// Value before executing; the cached SQL refers to them by name.
		/// </summary>
		private QueryParameter _workspaceIdParameter;
		private QueryParameter _extendParentParameter;
		private QueryParameter _schemaUIdParameter;
		private string _readSchemaHierarhyBySchemaUIdSqlText;
		private QueryParameter _schemaNameParameter;
		private string _readSchemaHierarhyBySchemaNameSqlText;
		internal SchemaHierarchyReader(IQueryExecutor queryExecutor, IQuerySqlTextBuilder querySqlTextBuilder,
				IAppInfo appInfo) {
			ValidateUtilities.CheckArgumentNull(queryExecutor, "queryExecutor");
			ValidateUtilities.CheckArgumentNull(querySqlTextBuilder, "querySqlTextBuilder");
			ValidateUtilities.CheckArgumentNull(appInfo, "appInfo");
			_queryExecutor = queryExecutor;
			_querySqlTextBuilder = querySqlTextBuilder;
			_appInfo = appInfo;
		}

		private QueryParameter WorkspaceIdParameter {
			get {
				return _workspaceIdParameter ??
					(_workspaceIdParameter = new QueryParameter(WorkspaceIdParameterName, null, "Guid"));
			}
		}

		private QueryParameter ExtendParentParameter {
			get {
				return _extendParentParameter ??
					(_extendParentParameter = new QueryParameter(ExtendParentParameterName, null, "Boolean"));
			}
		}

		private QueryParameter SchemaUIdParameter {
			get {
				return _schemaUIdParameter ??
					(_schemaUIdParameter = new QueryParameter(SchemaUIdParameterName, null, "Guid"));
			}
		}

		/// <summary>
		/// The SQL text is generated on first access and reused afterwards; a null or empty result
		/// would be regenerated on the next access.
		/// </summary>
		private string ReadSchemaHierarhyBySchemaUIdSqlText {
			get {
				if (!_readSchemaHierarhyBySchemaUIdSqlText.IsNullOrEmpty()) {
					return _readSchemaHierarhyBySchemaUIdSqlText;
				}
				_readSchemaHierarhyBySchemaUIdSqlText = GetSchemaHierarhyBySchemaUIdSelectSqlText();
				return _readSchemaHierarhyBySchemaUIdSqlText;
			}
		}

		private QueryParameter SchemaNameParameter {
			get {
				return _schemaNameParameter ??
					(_schemaNameParameter = new QueryParameter(SchemaNameParameterName, null, "MediumText"));
			}
		}

		private string ReadSchemaHierarhyBySchemaNameSqlText {
			get {
				if (!_readSchemaHierarhyBySchemaNameSqlText.IsNullOrEmpty()) {
					return _readSchemaHierarhyBySchemaNameSqlText;
				}
				_readSchemaHierarhyBySchemaNameSqlText = GetSchemaHierarhyBySchemaNameSelectSqlText();
				return _readSchemaHierarhyBySchemaNameSqlText;
			}
		}

		private string GetSchemaHierarhyBySchemaUIdSelectSqlText() {
			// Looks up the schema name from the UId in a top-1 scalar subquery, so both lookups
			// share the same name-based hierarchy query.
			Query schemaIdQuery = new Select().Top(1).Column("SearchSchema", "Name").From("SysSchema")
					.As("SearchSchema").WithHints(new NoLockHint())
					.Where("SearchSchema", "UId").IsEqual(SchemaUIdParameter);
			schemaIdQuery.InitializeParameters();
			var schemaName = new QueryColumnExpression(schemaIdQuery);
			return GetSchemaHierachySelectSqlText(schemaName);
		}

		private string GetSchemaHierarhyBySchemaNameSelectSqlText() {
			var schemaName = new QueryColumnExpression(SchemaNameParameter);
			return GetSchemaHierachySelectSqlText(schemaName);
		}

		/// <summary>
		/// Builds a parents-direction hierarchical select over SysSchema rows whose package belongs
		/// to the workspace and whose ExtendParent equals the parameter, following ParentId from
		/// each starting schema. Starting schemas are those with the given name in the same
		/// workspace and ExtendParent value, so several same-named schemas all act as starting
		/// points.
		/// </summary>
		private string GetSchemaHierachySelectSqlText(QueryColumnExpression schemaName) {
			Select hierarchySelectQuery = new Select().Column("ParentSchema", "Id").As("Id")
					.Column("ParentSchema", "Name").As("Name")
					.Column("ParentSchema", "ParentId").As("ParentId")
					.From("SysSchema").As("ParentSchema").WithHints(new NoLockHint())
					.InnerJoin("SysPackage").As("WorkspacePackage").WithHints(new NoLockHint())
					.On("WorkspacePackage", "Id").IsEqual("ParentSchema", "SysPackageId")
					.And("WorkspacePackage", "SysWorkspaceId").IsEqual(WorkspaceIdParameter)
					.Where("ParentSchema", ExtendParentParameterName).IsEqual(ExtendParentParameter) as Select;
			var hierarchicalSelectOptions = new HierarchicalSelectOptions {
				RootSourceAlias = "ParentSchema",
				PrimaryColumnName = "Id",
				ParentColumnName = "ParentId",
				SelectType = HierarchicalSelectType.Parents
			};
			var startingSchemasSelect = new Select().Column("StartingSchema", "Id")
					.From("SysSchema").As("StartingSchema").WithHints(new NoLockHint())
					.InnerJoin("SysPackage").As("StartingPackage").WithHints(new NoLockHint())
					.On("StartingPackage", "Id").IsEqual("StartingSchema", "SysPackageId")
					.And("StartingPackage", "SysWorkspaceId").IsEqual(WorkspaceIdParameter)
					.Where("StartingSchema", "Name").IsEqual(schemaName)
					.And("StartingSchema", ExtendParentParameterName).IsEqual(ExtendParentParameter) as Select;
			// The options' starting condition is edited in place before the SQL text is generated,
			// turning it into Id IN the starting-schema subquery.
			QueryCondition hierarchyConditionToStartingSchema = hierarchicalSelectOptions.StartingPrimaryColumnCondition;
			hierarchyConditionToStartingSchema.LeftExpression = new QueryColumnExpression("Id");
			hierarchyConditionToStartingSchema.ConditionType = QueryConditionType.In;
			hierarchyConditionToStartingSchema.RightExpressions.Add(startingSchemasSelect);
			string selectSqlText = _querySqlTextBuilder.GetQuerySqlText(hierarchySelectQuery,
				hierarchicalSelectOptions);
			return selectSqlText;
		}

		/// <summary>
		/// Collects the Id column of every row into one list and reverses it, e.g. rows A, B, C are
		/// returned as C, B, A.
		/// </summary>
		private List<Guid> ReadSchemaHierarchy(string sqlText, QueryParameterCollection parameters) {
			var parentSchemaIds = new List<Guid>();
			_queryExecutor.ExecuteReader(sqlText, parameters, dr => {
				IEnumerable<Guid> schemaIds = DBUtilities.GetAllColumnValues<Guid>(dr, "Id");
				parentSchemaIds.AddRange(schemaIds);
			});
			parentSchemaIds.Reverse();
			return parentSchemaIds;
		}

		public IEnumerable<Guid> ReadSchemaHierarchy(Guid schemaUId) {
			// An empty Guid is rejected before any shared parameter value is changed.
			ValidateUtilities.CheckArgumentEmpty(schemaUId, "schemaUId");
			WorkspaceIdParameter.Value = _appInfo.WorkspaceId;
			SchemaUIdParameter.Value = schemaUId;
			// ExtendParent is always false here, so only schemas with ExtendParent false are
			// started from or walked through.
			ExtendParentParameter.Value = false;
			var parameters = new QueryParameterCollection {
				WorkspaceIdParameter,
				SchemaUIdParameter,
				ExtendParentParameter
			};
			return ReadSchemaHierarchy(ReadSchemaHierarhyBySchemaUIdSqlText, parameters);
		}

		public IEnumerable<Guid> ReadSchemaHierarchy(string schemaName) {
			// A null or empty name is rejected before any shared parameter value is changed.
			ValidateUtilities.CheckArgumentNullOrEmpty(schemaName, "schemaName");
			WorkspaceIdParameter.Value = _appInfo.WorkspaceId;
			SchemaNameParameter.Value = schemaName;
			ExtendParentParameter.Value = false;
			var parameters = new QueryParameterCollection {
				WorkspaceIdParameter,
				SchemaNameParameter,
				ExtendParentParameter
			};
			return ReadSchemaHierarchy(ReadSchemaHierarhyBySchemaNameSqlText, parameters);
		}
	}
}
