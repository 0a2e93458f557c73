/*
 * Stores process-element notifications as rows of the entity schema named by SchemaName, using the
 * UserConnection it is given. Create, Update and Delete each get a fresh entity from
 * _entityFactory, which is either a caller-supplied factory or CreateEntity. Create and Update
 * copy every key/value pair of the notification into schema columns through FillColumnValues.
 * Update and Delete first load the row by Id and return false when it is not found. The schema is
 * looked up by name on first use and reused for the life of the instance.
 */
namespace DorraVex.Core.Process
{
	#region Using Directives

	using System;
	using DorraVex.Common;
	using DorraVex.Core.Entities;
	using System.Collections.Generic;

    #endregion

    /// <summary>
    /// Gives IProcessNotificationManager its behaviour; Create, Update and Delete share the lazily
    /// resolved EntitySchema and the entity factory.
    /// </summary>
    internal class ProcessNotificationManager : IProcessNotificationManager
    {
        #region Fields: Private

        private const string SchemaName = "SysProcessElementToDo";

        private readonly UserConnection _userConnection;
        /// <summary>
        /// Produces a new, unsaved entity for each operation, so no entity state is carried between
        /// calls.
        /// </summary>
        private readonly Func<IEntity> _entityFactory;

        private EntitySchema _entitySchema;

        #endregion

        #region Constructors: Internal

        /// <summary>
        /// Lets a caller supply its own entity factory. The chained constructor runs first and sets
        /// CreateEntity, and the assignment below then replaces it.
        /// </summary>
        internal ProcessNotificationManager(UserConnection userConnection, Func<IEntity> entityFactory) : this(userConnection)
        {
            _entityFactory = entityFactory;
        }

        #endregion

        #region Constructors: Public

        public ProcessNotificationManager(UserConnection userConnection)
        {
            ValidateUtilities.CheckArgumentNull(userConnection, "userConnection");
            _userConnection = userConnection;
            // The default factory builds entities from EntitySchema and applies
            // InitializeEntityProperties to them.
            _entityFactory = CreateEntity;
        }

        #endregion

        #region Properties: Private

        private EntitySchema EntitySchema
        {
            get
            {
                // The schema is resolved only when first needed and then cached in _entitySchema.
                if (_entitySchema == null)
                {
                    EntitySchemaManager manager = _userConnection.EntitySchemaManager;
                    _entitySchema = manager.GetInstanceByName(SchemaName);
                }
                return _entitySchema;
            }
        }

        #endregion

        #region Methods: Private

        /// <summary>
        /// Turns off UseAdminRights and UseDefRights. Only entities made by CreateEntity get this;
        /// entities from an injected factory are used as that factory returns them.
        /// </summary>
        private static void InitializeEntityProperties(Entity entity)
        {
            entity.UseAdminRights = false;
            entity.UseDefRights = false;
        }

        private Entity CreateEntity()
        {
            Entity entity = EntitySchema.CreateEntity(_userConnection);
            InitializeEntityProperties(entity);
            return entity;
        }

        private void FillColumnValues(IEntity entity, ProcessElementNotification notification)
        {
            EntitySchemaColumnCollection columnCollection = EntitySchema.Columns;
            // Each notification key is taken as a column name, and the value is written under that
            // column's ColumnValueName.
            foreach (KeyValuePair<string, object> kvp in notification)
            {
                EntitySchemaColumn column = columnCollection.GetByName(kvp.Key);
                object value = kvp.Value;
                if (value is Guid)
                {
                    Guid guidValue = (Guid)value;
                    // An empty Guid is written as null rather than as the all-zero value.
                    if (GuidUtilities.IsEmpty(guidValue))
                    {
                        value = null;
                    }
                }
                entity.SetColumnValue(column.ColumnValueName, value);
            }
        }

        #endregion

        #region Methods: Public

        public void Create(ProcessElementNotification notification)
        {
            ValidateUtilities.CheckArgumentNull(notification, "notification");
            ValidateUtilities.CheckArgumentEmpty(notification.Id, "notification.Id");
            IEntity entity = _entityFactory();
            FillColumnValues(entity, notification);
            // Create saves without checking whether a row with this Id already exists, and it
            // ignores the result of Save.
            entity.Save(true, true);
        }

        public bool Update(ProcessElementNotification notification)
        {
            ValidateUtilities.CheckArgumentNull(notification, "notification");
            ValidateUtilities.CheckArgumentEmpty(notification.Id, "notification.Id");
            IEntity entity = _entityFactory();
            // When no row has the notification's Id, nothing is written and the method returns
            // false.
            bool isExists = entity.FetchFromDB(notification.Id, false);
            if (!isExists)
            {
                return false;
            }
            FillColumnValues(entity, notification);
            return entity.Save(true, true);
        }

        public bool Delete(Guid entityId)
        {
            IEntity entity = _entityFactory();
            // The primary column is set to the id before the fetch. The method returns false if
            // the row is missing and otherwise returns the result of entity.Delete.
            entity.SetColumnValue(EntitySchema.PrimaryColumn.Name, entityId);
            bool isExists = entity.FetchFromDB(entityId, false);
            return isExists && entity.Delete(entityId);
        }

        #endregion

    }

}
