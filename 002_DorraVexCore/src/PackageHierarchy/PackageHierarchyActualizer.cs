/*
 * Rebuilds the stored package hierarchy by listing, for every package, each package it depends on
 * directly or transitively. Each listed dependency gets a level equal to the longest dependency
 * chain that reaches it. ActualizePackageHierarchy drives the run through the db provider: it
 * loads packages and dependency rows and keeps the rows in AllPackageDependencies for the
 * recursive calculation. It then compares the result with the stored rows using
 * PackageHierarchyComparer and passes only the changed rows to be saved. A per-run cache shared by
 * the recursive calls computes each package once, and a visited list turns a dependency cycle into
 * an InvalidPackageDependencyException.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using DorraVex.Common;
using DorraVex.Core.Entities;
using DorraVex.Core.Packages.Exceptions;
using DorraVex.Core.PackageHierarchy.Dtos;
using Common.Logging;

namespace DorraVex.Core.PackageHierarchy
{
    internal class PackageHierarchyActualizedEventArgs : EventArgs
    {
        #region Constructors: Public

        public PackageHierarchyActualizedEventArgs(int affectedRecordsCount)
        {
            AffectedRecordsCount = affectedRecordsCount;
        }
        #endregion
        #region Properties: Public

        public int AffectedRecordsCount { get; }

        #endregion
    }

    internal class PackageHierarchyActualizer : IPackageHierarchyActualizer
    {
        #region Fields:Private

        private static readonly ILog _log = LogManager.GetLogger(typeof(PackageHierarchyActualizer));
        /// <summary>
        /// Maps a package id to its finished rows: its level-0 self row plus every direct and
        /// transitive dependency. An entry is added only once a package is fully computed, and
        /// CalculatePackageHierarchies replaces the whole dictionary so results from earlier
        /// dependency data are not reused.
        /// </summary>
        private Dictionary<Guid, HashSet<SysPackageHierarchyDto>> _packageHierarchyByPackageIdCache;

        #endregion

        #region Constructors: Public

        public PackageHierarchyActualizer(IPackageHierarchyDbProvider packageHierarchyDbProvider)
        {
            packageHierarchyDbProvider.EnsureDependencyNotNull(nameof(packageHierarchyDbProvider));
            PackageHierarchyDbProvider = packageHierarchyDbProvider;
            _packageHierarchyByPackageIdCache = new Dictionary<Guid, HashSet<SysPackageHierarchyDto>>();
        }

        #endregion

        #region Events:Public

        /// <summary>
        /// Raised at the start of ActualizePackageHierarchy, before the provider deletes or reads
        /// anything.
        /// </summary>
        public event EventHandler<EventArgs> PackageHierarchyActualizing;

        protected void OnPackageHierarchyActualizing()
        {
            PackageHierarchyActualizing?.Invoke(this, new EventArgs());
        }

        /// <summary>
        /// Raised only after the diff is saved; a run that throws ends in the catch block without
        /// raising it.
        /// </summary>
        public event EventHandler<PackageHierarchyActualizedEventArgs> PackageHierarchyActualized;

        protected void OnPackageHierarchyActualized(int affectedRecordsCount)
        {
            var eventArgs = new PackageHierarchyActualizedEventArgs(affectedRecordsCount);
            PackageHierarchyActualized?.Invoke(this, eventArgs);
        }

        #endregion

        #region Properties:Internal

        /// <summary>
        /// Must be set before CalculatePackageHierarchies runs, because the recursive calculation
        /// scans every row of it, matching on SysPackageId, for each package it computes.
        /// </summary>
        internal EntityCollection AllPackageDependencies { get; set; }

        internal IPackageHierarchyDbProvider PackageHierarchyDbProvider { get; }

        #endregion

        #region Methods:Private

        /// <summary>
        /// The message is a resource key wrapped in a LocalizableString; WarnFormat is used only
        /// when format arguments are given.
        /// </summary>
        private void LogWarn(string message, params object[] args)
        {
            if (args.Length != 0)
            {
                _log.WarnFormat(new LocalizableString("DorraVex.Core", message), args);
                return;
            }

            _log.Warn(new LocalizableString("DorraVex.Core", message));
        }

        /// <summary>
        /// Rows are matched on DependOnPackageId alone, because every row in the target set has
        /// basePackageId as its base. A new target gets Level + 1, and an existing one is raised
        /// only when that is larger, so the longest path wins. Example: A depends on C and B, and B
        /// depends on C. Merging C first gives A→C level 1, and B's row B→C level 1 then raises it
        /// to 2. New DTOs are created, so the dependency's cached rows stay unchanged.
        /// </summary>
        private void AddDependentPackageToPackageHierarchies(Guid basePackageId,
            SysPackageHierarchyDto dependentPackageHierarchy, HashSet<SysPackageHierarchyDto> packageHierarchies)
        {
            var existedElement = packageHierarchies.FirstOrDefault(packageHierarchy =>
                packageHierarchy.DependOnPackageId == dependentPackageHierarchy.DependOnPackageId);
            if (existedElement == null) {
                packageHierarchies.Add(new SysPackageHierarchyDto {
                    BaseSysPackageId = basePackageId,
                    DependOnPackageId = dependentPackageHierarchy.DependOnPackageId,
                    Level = dependentPackageHierarchy.Level + 1
                });
                return;
            }
            if (existedElement.Level <= dependentPackageHierarchy.Level)
            {
                existedElement.Level = dependentPackageHierarchy.Level + 1;
            }
        }

        /// <summary>
        /// Any value that is not a Guid, such as null, becomes Guid.Empty so the caller can skip
        /// the row with a warning.
        /// </summary>
        private Guid GetDependentPackageId(Entity packageDependency)
        {
            object dependentPackageId = packageDependency.GetColumnValue("DependOnPackageId");
            if (dependentPackageId is Guid)
            {
                return (Guid)dependentPackageId;
            }
            return Guid.Empty;
        }

        /// <summary>
        /// Finished packages are answered from the cache before this check. A hit therefore means
        /// the package is still being computed higher up the recursion, as in A→B→A.
        /// </summary>
        private void CheckCircularDependecy(Guid currentPackageId, List<Guid> handledPackages)
        {
            if (handledPackages.Contains(currentPackageId))
            {
                throw new InvalidPackageDependencyException(string.Format(new LocalizableString("DorraVex.Core",
                    "PackageHierarchyActualizer.Exception.CircularDependenciesError"), currentPackageId));
            }
        }

        private HashSet<SysPackageHierarchyDto> CalculatePackageDependencies(Guid currentPackageId)
        {
            var handledPackages = new List<Guid>();
            return CalculatePackageDependencies(currentPackageId, handledPackages);
        }

        private HashSet<SysPackageHierarchyDto> CalculatePackageDependencies(Guid currentPackageId, List<Guid> handledPackages)
        {
            HashSet<SysPackageHierarchyDto> currentPackageHierarchies;
            _packageHierarchyByPackageIdCache.TryGetValue(currentPackageId, out currentPackageHierarchies);
            if (currentPackageHierarchies != null)
            {
                return currentPackageHierarchies;
            }

            // The cache is checked first so that a package reached through two paths (A→B→C and
            // A→C) is not mistaken for a cycle.
            CheckCircularDependecy(currentPackageId, handledPackages);
            currentPackageHierarchies = new HashSet<SysPackageHierarchyDto>
            {
                new SysPackageHierarchyDto
                {
                    BaseSysPackageId = currentPackageId,
                    DependOnPackageId = currentPackageId,
                    Level = 0
                }
            };
            // The package is marked visited before its dependencies are processed, so a chain
            // leading back to it reaches CheckCircularDependecy.
            handledPackages.Add(currentPackageId);
            (from packageDependency in AllPackageDependencies
             where (Guid)packageDependency.GetColumnValue("SysPackageId") == currentPackageId
                select packageDependency).
                ForEach(packageDependency =>
                {
                    Guid dependentPackageId = GetDependentPackageId(packageDependency);
                    // An empty target skips only this row; the package's other dependencies are
                    // still processed.
                    if (dependentPackageId.IsEmpty())
                    {
                        _log.Warn(string.Format(new LocalizableString("DorraVex.Core",
                            "PackageHierarchyActualizer.DependOnPackageIdIsNull"), currentPackageId));
                        return;
                    }

                    // Each row of the dependency's complete hierarchy is merged one level deeper.
                    // The dependency's own level-0 self row is what puts the direct dependency at
                    // level 1.
                    CalculatePackageDependencies(dependentPackageId, handledPackages).ForEach(
                        dependentPackageHierarchy =>
                        {
                            AddDependentPackageToPackageHierarchies(currentPackageId, dependentPackageHierarchy,
                                currentPackageHierarchies);
                        });
                });
            _packageHierarchyByPackageIdCache.Add(currentPackageId, currentPackageHierarchies);
            return currentPackageHierarchies;
        }

        #endregion

        #region Methods:Internal

        /// <summary>
        /// Clears the cache and then unions every package's hierarchy into one set. A package whose
        /// Id is not a Guid makes the cast throw, and ActualizePackageHierarchy logs that
        /// exception.
        /// </summary>
        internal HashSet<SysPackageHierarchyDto> CalculatePackageHierarchies(EntityCollection packages)
        {
            var packageHierarchies = new HashSet<SysPackageHierarchyDto>();
            _packageHierarchyByPackageIdCache = new Dictionary<Guid, HashSet<SysPackageHierarchyDto>>();
            packages.ForEach(package =>
            {
                var sysPackageId = (Guid)package.GetColumnValue("Id");
                _log.InfoFormat(new LocalizableString("DorraVex.Core",
                    "PackageHierarchyActualizer.PackageHandlingStart"), sysPackageId);
                packageHierarchies.AddRange(CalculatePackageDependencies(sysPackageId));
            });
            return packageHierarchies;
        }

        /// <summary>
        /// Yields the rows of the second argument that have no match in the first on base id,
        /// dependency id and level. Example: a stored A→C at level 1 and a computed A→C at level 2
        /// produce an add of level 2 and, with the arguments swapped, a delete of level 1.
        /// </summary>
        internal IEnumerable<SysPackageHierarchyDto> GetDiffPackageHierarchies(
            HashSet<SysPackageHierarchyDto> oldPackageHierarchies, HashSet<SysPackageHierarchyDto> newPackageHierarchies)
        {
            var packageHierarchyComparer = new PackageHierarchyComparer();
            return newPackageHierarchies.Except(oldPackageHierarchies, packageHierarchyComparer);
        }

        #endregion

        #region Methods:Public

        /// <summary>
        /// Returns the count reported by the provider, or 0 if the run throws before saving;
        /// exceptions are logged and not rethrown.
        /// </summary>
        public int ActualizePackageHierarchy()
        {
            var affectedRecordsCount = 0;
            try
            {
                OnPackageHierarchyActualizing();
                LogWarn("PackageHierarchyActualizer.ActualizationStart");
                PackageHierarchyDbProvider.DeleteOldSysPackageHierarchies();
                EntityCollection allPackages = PackageHierarchyDbProvider.GetSysPackages();
                AllPackageDependencies = PackageHierarchyDbProvider.GetSysPackageDependencies();
                LogWarn("PackageHierarchyActualizer.InitializationCompleted");
                var newPackageHierarchies = CalculatePackageHierarchies(allPackages);
                LogWarn("PackageHierarchyActualizer.HierarchyCalculated");
                var oldPackageHierarchies = PackageHierarchyDbProvider.GetSysPackageHierarchies();
                LogWarn("PackageHierarchyActualizer.SysPackageHierarchiesInitializationCompleted");
                // Except is deferred, so both diffs are evaluated when the provider saves them and
                // again by Count() for the log message.
                var diffToAdd = GetDiffPackageHierarchies(oldPackageHierarchies, newPackageHierarchies);
                var diffToDelete = GetDiffPackageHierarchies(newPackageHierarchies, oldPackageHierarchies);
                affectedRecordsCount = PackageHierarchyDbProvider.SaveDiffSysPackageHierarchiesInDb(diffToDelete, diffToAdd);
                LogWarn("PackageHierarchyActualizer.HierarchyUpdatedInDb", diffToAdd.Count(), diffToDelete.Count(), affectedRecordsCount);
                LogWarn("PackageHierarchyActualizer.ActualizationCompleted");
                OnPackageHierarchyActualized(affectedRecordsCount);
            }
            catch (Exception ex)
            {
                _log.ErrorFormat(new LocalizableString("DorraVex.Core",
                    "PackageHierarchyActualizer.Exception.ActualizationError"), ex.ToString());
            }
            return affectedRecordsCount;
        }
        #endregion
    }
}
