/*
 * Deletes rows from an entity schema's change-tracking table whose ChangeTrackedOn falls within an
 * optional inclusive date window. Clear validates the argument and permission, then resolves the
 * schema and its change-log schema. GetChangeLogRecordIds reads all matching primary keys, and
 * Clear splits them into chunks of ChunkSize and deletes the chunks in parallel, one Delete per
 * chunk. ChunkSize, MaxDegreeOfParallelism and ChunkProcessingDelay are read inside Clear, so set
 * them before calling it.
 */
namespace DorraVex.Core
{
    #region Imports

    using DorraVex.Common;
    using DorraVex.Core.Entities;
    using DorraVex.Core.DB;
    using System;
    using System.Collections.Generic;
    using System.Data;
    using System.Linq;

    #endregion

    #region Class: ChangeLogCleaner

    /// <summary>
    /// Removes ChangeLog for entity schemas.
    /// </summary>
    public class ChangeLogCleaner
    {

        #region Constructor: Public

        public ChangeLogCleaner(UserConnection userConnection)
        {
            UserConnection = userConnection;
        }

        #endregion

        #region Properties: Private
        private UserConnection UserConnection { get; set; }
        #endregion

        #region Properties: Public

        public int ChunkSize { get; set; }

        /// <summary>
        /// Passed straight to ParallelOptions, which accepts -1 or a positive value and throws
        /// ArgumentOutOfRangeException for 0, the unset default.
        /// </summary>
        public int MaxDegreeOfParallelism { get; set; }

        /// <summary>
        /// Milliseconds given to Thread.Sleep before each chunk's delete.
        /// </summary>
        public int ChunkProcessingDelay { get; set; }

        #endregion

        #region Methods: Private

        /// <summary>
        /// Both bounds are inclusive; with both dates null there is no filter and every row of the
        /// change-log table is returned.
        /// </summary>
        private List<Guid> GetChangeLogRecordIds(EntitySchema schema, DateTime? startDate, DateTime? endDate) {
            var recordIds = new List<Guid>();
            Select s = new Select(UserConnection)  .Column(schema.PrimaryColumn.Name)
                                                    .From(schema.Name);
            if (startDate != null)
            {
                s.Where("ChangeTrackedOn").IsGreaterOrEqual(Column.Parameter(TimeZoneUtilities.ConvertToUtc(UserConnection, startDate.Value)));    
                if (endDate != null)
                {
                    s.And();
                }
            }
            if (endDate != null)
            {
                s.Where("ChangeTrackedOn").IsLessOrEqual(Column.Parameter(TimeZoneUtilities.ConvertToUtc(UserConnection, endDate.Value)));    
            }
            // The whole id list is read before any Delete runs, so the reader is closed before
            // rows are removed.
            s.ExecuteReader(dataReader =>
            {
                recordIds.Add(
                    DBUtilities.GetColumnValue<Guid>(dataReader, schema.PrimaryColumn.Name)
                );
            });
            return recordIds;
        }

        #endregion

        #region Methods: Public

        /// <summary>
        /// Clear ChangeLog.
        /// </summary>
        /// <param name="schemaUId">Schema UID.</param>
        /// <param name="startDate">Start date of interval.<br />
        /// If <b>NULL</b> - clear until the end date.</param>
        /// <param name="endDate">End date of interval.<br />
        /// If <b>NULL</b> - clear from start date.</param>
        public void Clear(Guid schemaUId, DateTime? startDate, DateTime? endDate) {
            ValidateUtilities.CheckArgumentEmpty(schemaUId, "schemaUId");
            // Both checks run before any query, so a bad id or a missing permission leaves the
            // table untouched.
            UserConnection.DBSecurityEngine.CheckCanExecuteOperation("CanClearChangeLog");

            EntitySchema schema = UserConnection.EntitySchemaManager.GetInstanceByUId(schemaUId);
            if (!schema.IsTrackChangesInDB)
            {
                throw new Exception("Target schema is not track changes in Db.");
            }
            // Ids are read from and deleted in this change-log schema, never in the source schema
            // itself.
            EntitySchema changeLogSchema = schema.GetTrackChangesInDBSchema();
            var primaryName = changeLogSchema.PrimaryColumn.Name;
            System.Threading.Tasks.Parallel.ForEach(
                GetChangeLogRecordIds(changeLogSchema, startDate, endDate).SplitOnChunks(ChunkSize),
                new System.Threading.Tasks.ParallelOptions { MaxDegreeOfParallelism = this.MaxDegreeOfParallelism },
                (part) => {
                    // Each worker sleeps before its own chunk, so the delay throttles every chunk
                    // rather than the run as a whole.
                    System.Threading.Thread.Sleep(ChunkProcessingDelay);
                    // Each id becomes a query parameter, so a chunk's IN list holds as many
                    // parameters as the chunk has ids.
                    var partParameters = part.Select(guid => new QueryParameter(guid));
                    new Delete(UserConnection)
                    .From(changeLogSchema.Name)
                    .Where(changeLogSchema.PrimaryColumn.Name).In(partParameters)
                    .Execute();
                }
            );
        }

        #endregion
    }

    #endregion
}
