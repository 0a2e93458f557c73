namespace DorraVex.Core.Packages.DependencyActualizer
{
    using System;
    using System.Collections.Generic;

    /// <summary>
    /// Represents package element.
    /// </summary>
    public interface IPackageElementDependency
    {
        /// <summary>
        /// Gets required packages uids.
        /// </summary>
        /// <param name="appConnection">App connection instance.</param>
        /// <returns>Returns set of required packages uids.</returns>
        ISet<Guid> GetRequiredPackageUIds(AppConnection appConnection);
    }
}
