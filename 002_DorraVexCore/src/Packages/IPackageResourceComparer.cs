/*
 * Declares a three-way comparison of localizable values, returning the new, changed and deleted
 * items between a source and a target sequence.
 */
namespace DorraVex.Core.Packages
{
	using System.Collections.Generic;
	using DorraVex.Core.Configuration;

	internal interface IPackageResourceComparer
    {
        #region Methods: Public

        /// <summary>
        /// Each method takes source first, then target.
        /// </summary>
        IEnumerable<SysLocalizableValue> GetNew(IEnumerable<SysLocalizableValue> source, IEnumerable<SysLocalizableValue> target);

        IEnumerable<SysLocalizableValue> GetChanged(IEnumerable<SysLocalizableValue> source, IEnumerable<SysLocalizableValue> target);

        IEnumerable<SysLocalizableValue> GetDeleted(IEnumerable<SysLocalizableValue> source, IEnumerable<SysLocalizableValue> target);

        #endregion
    }
}
