/*
 * Builds the parameterised SQL queries that read a stored meta description for a whole entity
 * schema, found either by the schema's UId or by its name. Public calls cast the action to
 * EntitySchemaAction and store it before the base class runs, and the protected overrides read
 * that stored value. The by-UId path differs from the other builders: the engine appends an extra
 * entity-schema filter to the SQL, and the parameters carry a property name, a filter property
 * name and a filter value taken from the schema's Kind.
 */
namespace DorraVex.Core.DB
{
    using System.Text;

    #region Class: EntitySchemaMetaDescriptionQueryBuilder 

    public class EntitySchemaMetaDescriptionQueryBuilder: MetaDescriptionQueryBuilder
    {

        /// <summary>
        /// Backing store for EntitySchemaAction; replaced on every public call.
        /// </summary>
        private EntitySchemaAction _entitySchemaAction;

        #region Constructors: Public 

        public EntitySchemaMetaDescriptionQueryBuilder(IDbCommentEngine dbCommentEngine, UserConnection userConnection)
        : base(dbCommentEngine, userConnection) { }

        #endregion

        #region Properties: Protected 

        protected EntitySchemaAction EntitySchemaAction {
            get {
                return _entitySchemaAction;
            }
            set {
                // A null action, or one of another type turned into null by the as-cast, is stored
                // and then passed to CheckIsArgumentNull.
                _entitySchemaAction = value;
                CheckIsArgumentNull(_entitySchemaAction, "EntitySchemaMetaDescriptionQueryBuilder.GetQueryByUId");
            }
        }

        #endregion

        #region Methods: Protected 

        /// <summary>
        /// The base by-UId SQL is written first and the entity-schema filter is then appended to
        /// the same StringBuilder, so the filter text follows the base statement.
        /// </summary>
        protected override CustomQuery CreateByUIdQuery() {
            StringBuilder sqlScriptByIdText = new StringBuilder();
            DbCommentEngine.BuildReadMetaDescriptionByIdSqlText(sqlScriptByIdText, EntitySchemaAction);
            DbCommentEngine.AddEntitySchemaFilterForReadMetaPropertiesSqlText(sqlScriptByIdText);
            return new CustomQuery(UserConnection, sqlScriptByIdText.ToString());
        }

        protected override CustomQuery CreateByNameQuery() {
            StringBuilder sqlScriptByNameText = new StringBuilder();
            DbCommentEngine.BuildReadMetaDescriptionByNameSqlText(sqlScriptByNameText, EntitySchemaAction);
            return new CustomQuery(UserConnection, sqlScriptByNameText.ToString());
        }

        /// <summary>
        /// The schema's own UId, converted by GuidDbMetaTypeConverter, is the PropertyValue; no
        /// EntitySchemaName parameter is set on this path.
        /// </summary>
        protected override void AddParameterToByUIdQuery() {
            QueryParameterCollection parameters = ByUIdQuery.Parameters;
            SetActionTypeNameParameterValue(parameters, EntitySchemaAction);
            string propertyValue = GuidDbMetaTypeConverter.ConvertToString(EntitySchemaAction.EntitySchema.UId);
            SetParameterValue(parameters, "PropertyValue", propertyValue);
            // These three parameters take the extra argument "DBObjectName"; FilterPropertyValue
            // is the Kind enum's name from ToString, so it changes with the schema's Kind.
            SetParameterValue(parameters, "PropertyName", "TS.EntitySchema.UId", "DBObjectName");
            SetParameterValue(parameters, "FilterPropertyName", "Kind", "DBObjectName");
            SetParameterValue(parameters, "FilterPropertyValue",
                EntitySchemaAction.EntitySchema.Kind.ToString(), "DBObjectName");
        }

        /// <summary>
        /// By-name matching sets PropertyValue from EntitySchemaName and also sets EntitySchemaName
        /// through GetEntitySchemaNameParameter.
        /// </summary>
        protected override void AddParameterToByNameQuery() {
            QueryParameterCollection parameters = ByNameQuery.Parameters;
            SetActionTypeNameParameterValue(parameters, EntitySchemaAction);
            string propertyValue = EntitySchemaAction.EntitySchemaName;
            SetParameterValue(parameters, "PropertyValue", propertyValue);
            string entitySchemaName = GetEntitySchemaNameParameter(EntitySchemaAction);
            SetParameterValue(parameters, "EntitySchemaName", entitySchemaName);
        }

        #endregion
        
        #region Methods: Public 

        /// <summary>
        /// The action is stored before the base call so the protected overrides can read
        /// EntitySchemaAction.
        /// </summary>
        public override CustomQuery GetQueryByUId(DBMetaPropertyAction action) {
            EntitySchemaAction = action as EntitySchemaAction;
            return base.GetQueryByUId(action);
        }

        public override CustomQuery GetQueryByName(DBMetaPropertyAction action) {
            EntitySchemaAction = action as EntitySchemaAction;
            return base.GetQueryByName(action);
        }

        #endregion
    }

    #endregion
}
