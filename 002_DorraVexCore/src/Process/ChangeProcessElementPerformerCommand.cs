namespace DorraVex.Core.Process
{
    using System;

    /// <summary>
    /// Command for changing executor of the process element.
    /// </summary>
    internal class ChangeProcessElementPerformerCommand
    {
        #region Properties: Public

        /// <summary>
        /// Contact identifier.
        /// </summary>
        public Guid? ContactId { get; set; }

        /// <summary>
        /// Admin role identifier.
        /// </summary>
        public Guid? AdminRoleId { get; set; }
        #endregion
    }

}
