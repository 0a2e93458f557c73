namespace DorraVex.Core.Packages
{
    using System;

    /// <summary>
    /// Interface for translate uid id to id using file base storage for data refer
    /// </summary>
    internal interface IPackageIdentifierMapper
    {
        #region Methods: Public

        /// <summary>
        /// Returns real data id
        /// </summary>
        /// <param name="uid"> uid</param>
        /// <returns>id</returns>
        Guid GetIdByUId(Guid uid, Guid workspaceId);

        #endregion Methods: Public
    }
}
