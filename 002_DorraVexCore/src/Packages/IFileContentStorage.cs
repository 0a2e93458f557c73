namespace DorraVex.Core.Packages
{
    /// <summary>
    /// Moves package file contents between the file system and the database in either direction.
    /// </summary>
    internal interface IFileContentStorage
    {
        #region Methods : Public

        /// <summary>
        /// Loads file contents of specified storage into file system.
        /// </summary>
        /// <param name="package">Package descriptor.</param>
        /// <param name="packageContentProvider">Package content provider.</param>
        void Load(Package package, IFileContentProvider packageContentProvider);

        /// <summary>
        /// Saves file contents of specified storage in database.
        /// </summary>
        /// <param name="package">Package descriptor.</param>
        /// <param name="packageContentProvider">Package content provider.</param>
        /// <returns>true if any file was saved otherwise false.</returns>
        bool Save(Package package, IFileContentProvider packageContentProvider);

        #endregion Methods : Public
    }
}
