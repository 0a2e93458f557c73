namespace DorraVex.Core
{

    using System;

    /// <summary>
    /// Options for <see cref="IDcmInstanceManager.ChangeToAppropriateDcmInstance(ChangeToAppropriateDcmInstanceOptions)"/>.
    /// </summary>
    internal class ChangeToAppropriateDcmInstanceOptions
    {

        /// <summary>
        /// Schema name of entity where to change process.
        /// </summary>
        public string EntitySchemaName { get; set; }
        /// <summary>
        /// Record identifier where to change process.
        /// </summary>
        public Guid RecordId { get; set; }
        /// <summary>
        /// Identifier of new current stage.
        /// </summary>
        public Guid CurrentStageId { get; set; }

    }

}
