/*
 * Declares adding dependency UIds to a package identified by its UId.
 */
namespace DorraVex.Core.Packages
{
	using System;
	using System.Collections.Generic;

	internal interface IPackageDependencyManager
    {
        #region Methods: Public

        void AddPackageDependencies(Guid packageUId, IEnumerable<Guid> dependenciesUIds);

        #endregion
    }
}
