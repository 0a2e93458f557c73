/*
 * Builds the parameterised SQL queries that read a stored meta description for a constraint, found
 * either by a UId or by the constraint's name. Public GetQueryByUId and GetQueryByName calls cast
 * the action to ConstraintAction and keep it in the builder before the base class runs. The
 * protected overrides read that stored action: they ask the comment engine for SQL text and set
 * parameters. Both parameter sets resolve the column name with the same rule, which prefers the
 * old name over the current one.
 */
namespace DorraVex.Core.DB
{
    #region Using Directives

    using System.Text;

    #endregion

    #region Class: ConstraintMetaDescriptionQueryBuilder 

    public class ConstraintMetaDescriptionQueryBuilder : MetaDescriptionQueryBuilder
    {

        /// <summary>
        /// Backing store for ConstraintAction; each public call overwrites it, so one instance
        /// works on one action at a time.
        /// </summary>
        private ConstraintAction _constraintAction;

        #region Constructors: Public 

        public ConstraintMetaDescriptionQueryBuilder(IDbCommentEngine dbCommentEngine, UserConnection userConnection)
        : base(dbCommentEngine, userConnection) { }

        #endregion

        #region Properties: Protected 

        protected ConstraintAction ConstraintAction {
            get {
                return _constraintAction;
            }
            // Stores the value and then passes it to CheckIsArgumentNull; a non-constraint action
            // arrives here as null because of the as-cast.
            set {
                _constraintAction = value;
                CheckIsArgumentNull(_constraintAction, "ConstraintMetaDescriptionQueryBuilder.GetQueryByUId");
            }
        }

        #endregion

        #region Methods: Protected 

        /// <summary>
        /// Lets the comment engine write by-UId SQL for the current constraint into a new
        /// StringBuilder and wraps it in a CustomQuery for UserConnection.
        /// </summary>
        protected override CustomQuery CreateByUIdQuery() {
            StringBuilder sqlScriptByIdText = new StringBuilder();
            DbCommentEngine.BuildReadMetaDescriptionByIdSqlText(sqlScriptByIdText, ConstraintAction);
            return new CustomQuery(UserConnection, sqlScriptByIdText.ToString());
        }

        protected override CustomQuery CreateByNameQuery() {
            StringBuilder sqlScriptByNameText = new StringBuilder();
            DbCommentEngine.BuildReadMetaDescriptionByNameSqlText(sqlScriptByNameText, ConstraintAction);
            return new CustomQuery(UserConnection, sqlScriptByNameText.ToString());
        }

        /// <summary>
        /// The UId used for matching comes from the constraint action's EntitySchemaColumn, not
        /// from a constraint object.
        /// </summary>
        protected override void AddParameterToByUIdQuery() {
            var entitySchemaColumn = ConstraintAction.EntitySchemaColumn;
            var uId = entitySchemaColumn.UId;

            QueryParameterCollection parameters = ByUIdQuery.Parameters;
            SetActionTypeNameParameterValue(parameters, ConstraintAction);
            string propertyValue = GuidDbMetaTypeConverter.ConvertToString(uId);
            SetParameterValue(parameters, "PropertyValue", propertyValue);
            string entitySchemaName = GetEntitySchemaNameParameter(ConstraintAction);
            SetParameterValue(parameters, "EntitySchemaName", entitySchemaName);
            // Falls back to the current name only when the old one is null or empty: OldColumnName
            // "Name" with ColumnName "Title" gives "Name", while an empty OldColumnName gives
            // "Title".
            var columnName = !string.IsNullOrEmpty(ConstraintAction.OldColumnName)
                ? ConstraintAction.OldColumnName
                : ConstraintAction.ColumnName;
            SetParameterValue(parameters, "ColumnName", columnName);
        }

        /// <summary>
        /// By-name matching uses ConstraintName as PropertyValue, and the column name follows the
        /// same old-name-first rule as the by-UId query.
        /// </summary>
        protected override void AddParameterToByNameQuery() {
            QueryParameterCollection parameters = ByNameQuery.Parameters;
            SetActionTypeNameParameterValue(parameters, ConstraintAction);
            string propertyValue = ConstraintAction.ConstraintName;
            SetParameterValue(parameters, "PropertyValue", propertyValue);
            string entitySchemaName = GetEntitySchemaNameParameter(ConstraintAction);
            SetParameterValue(parameters, "EntitySchemaName", entitySchemaName);
            var columnName = !string.IsNullOrEmpty(ConstraintAction.OldColumnName)
                ? ConstraintAction.OldColumnName
                : ConstraintAction.ColumnName;
            SetParameterValue(parameters, "ColumnName", columnName);
        }

        #endregion

        #region Methods: Public 

        /// <summary>
        /// The action is stored before the base call so the overrides can read ConstraintAction.
        /// </summary>
        public override CustomQuery GetQueryByUId(DBMetaPropertyAction action) {
            ConstraintAction = action as ConstraintAction;
            return base.GetQueryByUId(action);
        }

        public override CustomQuery GetQueryByName(DBMetaPropertyAction action) {
            ConstraintAction = action as ConstraintAction;
            return base.GetQueryByName(action);
        }

        #endregion

    }

    #endregion

}
