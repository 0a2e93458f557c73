/*
 * Abstract base for database engines that read and save schema metadata descriptions as database
 * object comments by writing SQL text into builders or returning it as strings. Each derived
 * dialect supplies the SQL for columns, constraints, schemas and indexes. The base adds some
 * shared behaviour: reading an entity schema by id goes through the protected three-argument
 * builder with usePropertyName set to true. Reading an index by id reuses the by-name builder, and
 * the bulk table and column comment readers return an empty string unless overridden.
 */
namespace DorraVex.Core.DB
{
    using System;
    using System.Collections.Generic;
    using System.Text;
    using DorraVex.Common;
    using DorraVex.Core.Entities;

    public abstract class DbCommentEngine : DBEngine, IDbCommentEngine
    {

        #region Methods: Protected abstract

        /// <summary>
        /// The protected two-argument overload calls this with usePropertyName false, while the
        /// by-id entity schema read passes true.
        /// </summary>
        protected abstract void BuildReadMetaPropertyDescriptionSqlText(StringBuilder sb,
            DBMetaInfoItemDestinationType destinationType, bool usePropertyName);

        #endregion


        #region Methods: Protected

        protected void BuildReadMetaPropertyDescriptionSqlText(StringBuilder sb,
            DBMetaInfoItemDestinationType destinationType) {
            BuildReadMetaPropertyDescriptionSqlText(sb, destinationType, false);
        }

        #endregion


        #region Methods: Public

        /// <see cref="IDbCommentEngine.AddEntitySchemaFilterForReadMetaPropertiesSqlText"/>
        public virtual void AddEntitySchemaFilterForReadMetaPropertiesSqlText(StringBuilder sb) {
            // Matches descriptions that contain name=value; as a substring, so FilterPropertyName
            // 'Kind' with FilterPropertyValue 'X' matches a description containing 'Kind=X;'; the
            // caller must supply both parameters and a COMMENT alias.
            sb.Append(@"AND COMMENT.DESCRIPTION LIKE '%' || @FilterPropertyName || '=' || @FilterPropertyValue || ';%'");
        }


        /// <see cref="IDbCommentEngine.BuildReadMetaDescriptionByIdSqlText(StringBuilder, EntitySchemaAction)"/>
        public virtual void BuildReadMetaDescriptionByIdSqlText(StringBuilder sb, EntitySchemaAction action) {
            // The destination type comes from the action, so one builder serves every destination
            // kind.
            BuildReadMetaPropertyDescriptionSqlText(sb, action.DestinationType, true);
        }


        /// <see cref="IDbCommentEngine.BuildReadMetaDescriptionByIdSqlText(StringBuilder, IndexAction)"/>
        public virtual void BuildReadMetaDescriptionByIdSqlText(StringBuilder sb, IndexAction action) {
            // Index reads by id and by name produce the same text, so overriding the by-name
            // method changes both.
            BuildReadMetaDescriptionByNameSqlText(sb, action);
        }

        /// <summary>
        /// Returns an empty string and ignores tableNames unless a dialect overrides it.
        /// </summary>
        public virtual string GetReadTableCommentsByNamesSqlText(IEnumerable<string> tableNames) {
            return string.Empty;
        }

        public virtual string GetReadColumnCommentsByNamesSqlText(IEnumerable<string> tableNames) {
            return string.Empty;
        }

        /// <summary>
        /// Returns an empty string and ignores tableUIds unless a dialect overrides it.
        /// </summary>
        public virtual string GetReadTableCommentsByUIdsSqlText(IEnumerable<Guid> tableUIds) {
            return string.Empty;
        }

        #endregion


        #region Methods: Public Abstract

        /// <see cref="IDbCommentEngine.BuildReadMetaDescriptionByIdSqlText(StringBuilder, ColumnAction)"/>
        public abstract void BuildReadMetaDescriptionByIdSqlText(StringBuilder sb, ColumnAction action);

        /// <see cref="IDbCommentEngine.BuildReadMetaDescriptionByIdSqlText(StringBuilder, ConstraintAction)"/>
        public abstract void BuildReadMetaDescriptionByIdSqlText(StringBuilder sb, ConstraintAction action);

        /// <see cref="IDbCommentEngine.BuildReadMetaDescriptionByNameSqlText(StringBuilder, EntitySchemaAction)"/>
        public abstract void BuildReadMetaDescriptionByNameSqlText(StringBuilder sb, EntitySchemaAction action);

        /// <see cref="IDbCommentEngine.BuildReadMetaDescriptionByNameSqlText(StringBuilder, ColumnAction)"/>
        public abstract void BuildReadMetaDescriptionByNameSqlText(StringBuilder sb, ColumnAction action);

        /// <see cref="IDbCommentEngine.BuildReadMetaDescriptionByNameSqlText(StringBuilder, IndexAction)"/>
        public abstract void BuildReadMetaDescriptionByNameSqlText(StringBuilder sb, IndexAction action);

        /// <see cref="IDbCommentEngine.BuildReadMetaDescriptionByNameSqlText(StringBuilder, ConstraintAction)"/>
        public abstract void BuildReadMetaDescriptionByNameSqlText(StringBuilder sb, ConstraintAction action);

        /// <see cref="IDbCommentEngine.GetSaveColumnMetaPropertiesSqlText"/>
        public abstract string GetSaveColumnMetaPropertiesSqlText(string entitySchemaName, string columnName,
            string description);

        /// <see cref="IDbCommentEngine.GetSaveTableMetaPropertiesSqlText"/>
        public abstract string GetSaveTableMetaPropertiesSqlText(string entitySchemaName, string description);

        #endregion

    }
}
