namespace DorraVex.Core.Packages
{
    using System.Collections.Generic;

    /// <summary>
    /// Provides methods for getting binary content of specified package. 
    /// </summary>
    public interface IFileContentProvider
    {
        #region Methods : Public

        /// <summary>
        /// Returns collection of package file content structure.
        /// </summary>
        /// <param name="packageName">Package name.</param>
        /// <returns>Package file content structure.</returns>
        IEnumerable<string> GetFileContentStructure(string packageName);

        #endregion Methods : Public
    }
}
