namespace DorraVex.Core.Packages
{
    using System;
    using System.Collections.Generic;
    using DorraVex.Core.Packages;

    /// <summary>
    /// Provides methods for management package elements.
    /// </summary>
    internal interface IPackageElementUtilities
    {
        #region Methods: Public

        /// <summary>
        /// Deletes package element.
        /// </summary>
        /// <param name="uId">Package element unique identifier.</param>
        /// <param name="type">Package element storage object type.</param>
        PackageElementUtilities.DeleteResult Delete(Guid uId, PackageStorageObjectType type);

        /// <summary>
        /// With validate true, the packages are checked before elements are moved.
        /// </summary>
        void MovePackageElements(IEnumerable<Guid> uids, Guid sourcePackageUId, Guid targetPackageUId, bool validate = true);

        /// <summary>
        /// Moves every element of the source package.
        /// </summary>
        void MoveAllPackageElements(Guid sourcePackageUId, Guid targetPackageUId, bool validate = true);

        /// <summary>
        /// Returns false and fills the messages when the workspace is invalid.
        /// </summary>
        bool ValidateWorkspace(out System.Collections.ObjectModel.Collection<ItemValidationMessage> validationMessages);

        #endregion Methods: Public
    }
}
