/*
 * Declares writing localizable values for one culture to a stream and reading them back from a
 * stream.
 */
namespace DorraVex.Core.Packages
{
    using System.Collections.Generic;
    using System.IO;
    using DorraVex.Core.Configuration;

    internal interface IPackageResourceSerializer
    {
        #region Methods: Public

        /// <summary>
        /// Both directions take a culture name.
        /// </summary>
        void Serialize(Stream stream, IEnumerable<SysLocalizableValue> entityCollection, string cultureName);

        IEnumerable<SysLocalizableValue> Deserialize(Stream resourceStream, string cultureName);

        #endregion
    }
}
