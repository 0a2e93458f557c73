/*
 * Declares applying a set of element dependencies to one package given by UId; each dependency can
 * report the package UIds it requires.
 */
namespace DorraVex.Core.Packages.DependencyActualizer
{
	using System;
	using System.Collections.Generic;

	internal interface IPackageElementDependencyApplier
    {
        #region Methods : Public

        void ApplyDependencies(Guid packageUId, IEnumerable<IPackageElementDependency> dependencies);

        #endregion Methods : Public
    }
}
