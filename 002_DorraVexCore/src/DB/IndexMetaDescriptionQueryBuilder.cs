/*
 * Builds the parameterised SQL queries that read a stored meta description for an index, found
 * either by the index UId or by its name. Public GetQueryByUId and GetQueryByName calls cast the
 * action to IndexAction and store it, then hand control to the base class. The protected overrides
 * read that stored action, take SQL text from the comment engine and set parameters.
 * ColumnIndexMetaDescriptionQueryBuilder reuses the same SQL creation and stored action, but
 * overrides both parameter methods so that each also sets a ColumnName parameter.
 */
namespace DorraVex.Core.DB
{
    #region Using Directives

    using System.Text;

    #endregion

    #region Class: IndexMetaDescriptionQueryBuilder 

    public class IndexMetaDescriptionQueryBuilder: MetaDescriptionQueryBuilder
    {

        /// <summary>
        /// Backing store for IndexAction; each public call overwrites it, and the subclass reads it
        /// through the same property.
        /// </summary>
        private IndexAction _indexAction;

        #region Constructors: Public 

        public IndexMetaDescriptionQueryBuilder(IDbCommentEngine dbCommentEngine, UserConnection userConnection)
        : base(dbCommentEngine, userConnection) { }

        #endregion

        #region Properties: Protected 

        protected IndexAction IndexAction {
            get {
                return _indexAction;
            }
            // The value is stored before CheckIsArgumentNull runs; an action that is not an
            // IndexAction reaches the check as null because of the as-cast.
            set {
                _indexAction = value;
                CheckIsArgumentNull(_indexAction, "IndexMetaDescriptionQueryBuilder.GetQueryByUId");
            }
        }

        #endregion

        #region Methods: Protected 

        /// <summary>
        /// Writes the engine's by-UId SQL for the current index into a new StringBuilder and wraps
        /// it in a CustomQuery on UserConnection; the subclass inherits this unchanged.
        /// </summary>
        protected override CustomQuery CreateByUIdQuery() {
            StringBuilder sqlScriptByIdText = new StringBuilder();
            DbCommentEngine.BuildReadMetaDescriptionByIdSqlText(sqlScriptByIdText, IndexAction);
            return new CustomQuery(UserConnection, sqlScriptByIdText.ToString());
        }

        /// <summary>
        /// Same pattern for the by-name SQL, also inherited by the column-index subclass.
        /// </summary>
        protected override CustomQuery CreateByNameQuery() {
            StringBuilder sqlScriptByNameText = new StringBuilder();
            DbCommentEngine.BuildReadMetaDescriptionByNameSqlText(sqlScriptByNameText, IndexAction);
            return new CustomQuery(UserConnection, sqlScriptByNameText.ToString());
        }

        /// <summary>
        /// The index's UId, converted to text by GuidDbMetaTypeConverter, is the PropertyValue,
        /// alongside the action type name and the schema name.
        /// </summary>
        protected override void AddParameterToByUIdQuery() {
            var entitySchemaIndex = IndexAction.EntitySchemaIndex;
            var uId = entitySchemaIndex.UId;

            QueryParameterCollection parameters = ByUIdQuery.Parameters;
            SetActionTypeNameParameterValue(parameters, IndexAction);
            string propertyValue = GuidDbMetaTypeConverter.ConvertToString(uId);
            SetParameterValue(parameters, "PropertyValue", propertyValue);
            string entitySchemaName = GetEntitySchemaNameParameter(IndexAction);
            SetParameterValue(parameters, "EntitySchemaName", entitySchemaName);
        }

        /// <summary>
        /// By-name matching uses IndexName as PropertyValue; this base version sets no ColumnName
        /// parameter.
        /// </summary>
        protected override void AddParameterToByNameQuery() {
            QueryParameterCollection parameters = ByNameQuery.Parameters;
            SetActionTypeNameParameterValue(parameters, IndexAction);
            string propertyValue = IndexAction.IndexName;
            SetParameterValue(parameters, "PropertyValue", propertyValue);
            string entitySchemaName = GetEntitySchemaNameParameter(IndexAction);
            SetParameterValue(parameters, "EntitySchemaName", entitySchemaName);
        }

        #endregion

        #region Methods: Public 

        /// <summary>
        /// The action is stored before delegating, because the overrides, including the subclass's,
        /// read IndexAction rather than the argument.
        /// </summary>
        public override CustomQuery GetQueryByUId(DBMetaPropertyAction action) {
            IndexAction = action as IndexAction;
            return base.GetQueryByUId(action);
        }

        public override CustomQuery GetQueryByName(DBMetaPropertyAction action) {
            IndexAction = action as IndexAction;
            return base.GetQueryByName(action);
        }

        #endregion

    }

    #endregion

    #region Class: ColumnIndexMetaDescriptionQueryBuilder 

    /// <summary>
    /// Keeps the index SQL and the public entry points of its parent, which also store the action;
    /// only the parameter sets change.
    /// </summary>
    public class ColumnIndexMetaDescriptionQueryBuilder: IndexMetaDescriptionQueryBuilder
    {

        #region Constructors: Public 

        public ColumnIndexMetaDescriptionQueryBuilder(IDbCommentEngine dbCommentEngine, UserConnection userConnection)
        : base(dbCommentEngine, userConnection) { }

        #endregion

        #region Methods: Protected 

        /// <summary>
        /// Sets the same parameters as the parent's by-UId method, then adds ColumnName from
        /// GetColumnNameParameter; the parent method is not called, so changes there are not picked
        /// up here.
        /// </summary>
        protected override void AddParameterToByUIdQuery() {
            var entitySchemaIndex = IndexAction.EntitySchemaIndex;
            var uId = entitySchemaIndex.UId;

            QueryParameterCollection parameters = ByUIdQuery.Parameters;
            SetActionTypeNameParameterValue(parameters, IndexAction);
            string propertyValue = GuidDbMetaTypeConverter.ConvertToString(uId);
            SetParameterValue(parameters, "PropertyValue", propertyValue);
            string entitySchemaName = GetEntitySchemaNameParameter(IndexAction);
            SetParameterValue(parameters, "EntitySchemaName", entitySchemaName);
            string columnName = GetColumnNameParameter(IndexAction);
            SetParameterValue(parameters, "ColumnName", columnName);
        }

        /// <summary>
        /// Mirrors the parent's by-name parameters (IndexName as PropertyValue, plus the schema
        /// name) and adds a ColumnName parameter taken from the index action.
        /// </summary>
        protected override void AddParameterToByNameQuery() {
            QueryParameterCollection parameters = ByNameQuery.Parameters;
            SetActionTypeNameParameterValue(parameters, IndexAction);
            string propertyValue = IndexAction.IndexName;
            SetParameterValue(parameters, "PropertyValue", propertyValue);
            string entitySchemaName = GetEntitySchemaNameParameter(IndexAction);
            SetParameterValue(parameters, "EntitySchemaName", entitySchemaName);
            string columnName = GetColumnNameParameter(IndexAction);
            SetParameterValue(parameters, "ColumnName", columnName);
        }

        #endregion
    }

    #endregion
}
