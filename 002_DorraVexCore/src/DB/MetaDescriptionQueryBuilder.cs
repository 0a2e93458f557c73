namespace DorraVex.Core.DB
{
	using System;

	#region Class: MetaDescriptionQueryBuilder

	/// <summary>
	/// The base class of the builders of the queries that read the stored meta description of a database
	/// object by its unique identifier or by its name. Each query is built once and reused; its parameter values
	/// are set again for every action.
	/// </summary>
	public abstract class MetaDescriptionQueryBuilder
	{

		#region Constants: Private

		private const string ActionTypeNameParameterName = "ActionTypeName";

		#endregion

		#region Fields: Private

		private GuidDBMetaTypeConverter _guidDbMetaTypeConverter;

		#endregion

		#region Constructors: Protected

		protected MetaDescriptionQueryBuilder(IDbCommentEngine dbCommentEngine, UserConnection userConnection) {
			DbCommentEngine = dbCommentEngine;
			UserConnection = userConnection;
		}

		#endregion

		#region Properties: Protected

		/// <summary>
		/// Engine that builds the SQL text of the queries.
		/// </summary>
		protected IDbCommentEngine DbCommentEngine {
			get;
			private set;
		}

		/// <summary>
		/// User connection.
		/// </summary>
		protected UserConnection UserConnection {
			get;
			private set;
		}

		/// <summary>
		/// Converter of the unique identifiers to their stored form.
		/// </summary>
		protected GuidDBMetaTypeConverter GuidDbMetaTypeConverter {
			get {
				return _guidDbMetaTypeConverter ?? (_guidDbMetaTypeConverter = new GuidDBMetaTypeConverter());
			}
		}

		/// <summary>
		/// Query by the unique identifier.
		/// </summary>
		protected CustomQuery ByUIdQuery {
			get;
			private set;
		}

		/// <summary>
		/// Query by the name.
		/// </summary>
		protected CustomQuery ByNameQuery {
			get;
			private set;
		}

		#endregion

		#region Methods: Protected

		protected abstract CustomQuery CreateByUIdQuery();

		protected abstract CustomQuery CreateByNameQuery();

		protected abstract void AddParameterToByUIdQuery();

		protected abstract void AddParameterToByNameQuery();

		protected static void CheckIsArgumentNull(object value, string name) {
			if (value == null) {
				throw new ArgumentNullException(name);
			}
		}

		/// <summary>
		/// Sets the value of the parameter, adding the parameter when the collection has none with this name.
		/// </summary>
		protected static void SetParameterValue(QueryParameterCollection parameters, string name, object value) {
			QueryParameter parameter = parameters.FindByName(name);
			if (parameter == null) {
				parameters.Add(name, value);
			} else {
				parameter.Value = value;
			}
		}

		/// <summary>
		/// Sets the value of the parameter, adding the parameter of the given value type when the collection has
		/// none with this name.
		/// </summary>
		protected static void SetParameterValue(QueryParameterCollection parameters, string name, object value,
				string valueTypeName) {
			QueryParameter parameter = parameters.FindByName(name);
			if (parameter == null) {
				parameters.Add(name, value, valueTypeName);
			} else {
				parameter.Value = value;
			}
		}

		/// <summary>
		/// Sets the action type name parameter.
		/// </summary>
		protected static void SetActionTypeNameParameterValue(QueryParameterCollection parameters,
				DBMetaAction action) {
			SetParameterValue(parameters, ActionTypeNameParameterName, action.ActionType.ToString());
		}

		/// <summary>
		/// Returns the table name of the action: the name before the rename when it is set.
		/// </summary>
		protected static string GetEntitySchemaNameParameter(DBMetaAction action) {
			return string.IsNullOrEmpty(action.OldEntitySchemaName) ? action.EntitySchemaName
				: action.OldEntitySchemaName;
		}

		/// <summary>
		/// Returns the column name of the action: the name before the rename when it is set.
		/// </summary>
		protected static string GetColumnNameParameter(BaseColumnDBMetaPropertyAction action) {
			return string.IsNullOrEmpty(action.OldColumnName) ? action.ColumnName : action.OldColumnName;
		}

		#endregion

		#region Methods: Public

		/// <summary>
		/// Returns the query that reads the meta description of the action object by its unique identifier.
		/// </summary>
		public virtual CustomQuery GetQueryByUId(DBMetaPropertyAction action) {
			CheckIsArgumentNull(action, "action");
			if (ByUIdQuery == null) {
				ByUIdQuery = CreateByUIdQuery();
			}
			AddParameterToByUIdQuery();
			return ByUIdQuery;
		}

		/// <summary>
		/// Returns the query that reads the meta description of the action object by its name.
		/// </summary>
		public virtual CustomQuery GetQueryByName(DBMetaPropertyAction action) {
			CheckIsArgumentNull(action, "action");
			if (ByNameQuery == null) {
				ByNameQuery = CreateByNameQuery();
			}
			AddParameterToByNameQuery();
			return ByNameQuery;
		}

		#endregion

	}

	#endregion

}
