/*
 * Builds the parameterised SQL queries that read a stored meta description for a table column,
 * found either by the column's UId or by its name. A public GetQueryByUId or GetQueryByName call
 * casts the incoming action to ColumnAction and keeps it in the builder, then hands control to the
 * base class. The protected overrides read that stored action: they get SQL text from the comment
 * engine and fill the query parameters. Because the action is kept as instance state, each call
 * replaces the previous one.
 */
namespace DorraVex.Core.DB
{
    using System.Text;

    #region Class: ColumnMetaDescriptionQueryBuilder 

    public class ColumnMetaDescriptionQueryBuilder: MetaDescriptionQueryBuilder
    {

        /// <summary>
        /// Backing store for ColumnAction; holds the action from the latest public call until the
        /// next one overwrites it.
        /// </summary>
        private ColumnAction _columnAction;

        #region Constructors: Public 

        public ColumnMetaDescriptionQueryBuilder(IDbCommentEngine dbCommentEngine, UserConnection userConnection)
        : base(dbCommentEngine, userConnection) { }

        #endregion

        #region Properties: Protected 

        protected ColumnAction ColumnAction {
            get {
                return _columnAction;
            }
            // The value is stored first and then passed to CheckIsArgumentNull, so a null
            // argument, or an action that is not a ColumnAction (the cast yields null), reaches
            // that check.
            set {
                _columnAction = value;
                CheckIsArgumentNull(_columnAction, "ColumnMetaDescriptionQueryBuilder.GetQueryByUId");
            }
        }

        #endregion

        #region Methods: Protected 

        /// <summary>
        /// Fills a fresh StringBuilder with the engine's by-UId SQL for the current column action
        /// and wraps the text in a CustomQuery on the same user connection.
        /// </summary>
        protected override CustomQuery CreateByUIdQuery() {
            StringBuilder sqlScriptByIdText = new StringBuilder();
            DbCommentEngine.BuildReadMetaDescriptionByIdSqlText(sqlScriptByIdText, ColumnAction);
            return new CustomQuery(UserConnection, sqlScriptByIdText.ToString());
        }

        protected override CustomQuery CreateByNameQuery() {
            StringBuilder sqlScriptByNameText = new StringBuilder();
            DbCommentEngine.BuildReadMetaDescriptionByNameSqlText(sqlScriptByNameText, ColumnAction);
            return new CustomQuery(UserConnection, sqlScriptByNameText.ToString());
        }

        /// <summary>
        /// By-UId matching uses the column's UId, turned to text by GuidDbMetaTypeConverter, as
        /// PropertyValue; unlike the by-name query, no ColumnName parameter is set.
        /// </summary>
        protected override void AddParameterToByUIdQuery() {
            var entitySchemaColumn = ColumnAction.EntitySchemaColumn;
            var uId = entitySchemaColumn.UId;

            QueryParameterCollection parameters = ByUIdQuery.Parameters;
            SetActionTypeNameParameterValue(parameters, ColumnAction);
            string propertyValue = GuidDbMetaTypeConverter.ConvertToString(uId);
            SetParameterValue(parameters, "PropertyValue", propertyValue);
            string entitySchemaName = GetEntitySchemaNameParameter(ColumnAction);
            SetParameterValue(parameters, "EntitySchemaName", entitySchemaName);
        }

        /// <summary>
        /// By-name matching uses the action's ColumnName as PropertyValue and also sets a separate
        /// ColumnName parameter from GetColumnNameParameter.
        /// </summary>
        protected override void AddParameterToByNameQuery() {
            QueryParameterCollection parameters = ByNameQuery.Parameters;
            SetActionTypeNameParameterValue(parameters, ColumnAction);
            string propertyValue = ColumnAction.ColumnName;
            SetParameterValue(parameters, "PropertyValue", propertyValue);
            string entitySchemaName = GetEntitySchemaNameParameter(ColumnAction);
            SetParameterValue(parameters, "EntitySchemaName", entitySchemaName);
            string columnName = GetColumnNameParameter(ColumnAction);
            SetParameterValue(parameters, "ColumnName", columnName);
        }

        #endregion

        #region Methods: Public 

        /// <summary>
        /// The cast action is stored before delegating, because the overrides above read
        /// ColumnAction rather than the argument.
        /// </summary>
        public override CustomQuery GetQueryByUId(DBMetaPropertyAction action) {
            ColumnAction = action as ColumnAction;
            return base.GetQueryByUId(action);
        }

        public override CustomQuery GetQueryByName(DBMetaPropertyAction action) {
            ColumnAction = action as ColumnAction;
            return base.GetQueryByName(action);
        }

        #endregion
    }

    #endregion
}
