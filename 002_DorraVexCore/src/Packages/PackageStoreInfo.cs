namespace DorraVex.Core.Packages
{
	using System.Collections.Generic;
	using System.Diagnostics;

	/// <summary>
	/// Enhanced package class.
	/// </summary>
	[DebuggerDisplay("Package={Package};State={State}")]
	public class PackageStoreInfo
	{
		#region Constructors: Public

		public PackageStoreInfo(Package package, PackageState state) {
			Package = package;
			State = state;
			// Starts empty so callers can add dependencies without a null check.
			DependsOn = new List<PackageStoreInfo>();
		}

		#endregion

		#region Properties: Public

		/// <summary>
		/// Gets package instance.
		/// </summary>
		public Package Package {
			get; private set;
		}
		
		/// <summary>
		/// Gets package install state.
		/// </summary>
		public PackageState State {
			get; private set;
		}

		/// <summary>
		/// Gets <code>true</code> if package is in actual state
		/// (installed, virtual, etc.).
		/// </summary>
		public bool IsReady {
			get {
				// Not-installed packages are never ready, whatever their version.
				if (State == PackageState.NotInstalled) {
					return false;
				}
				// A package carrying the empty version is treated as not ready.
				if (Package.Version == Packages.Package.EmptyVersion) {
					return false;
				}
				return true;
			}
		}

		/// <summary>
		/// Gets list of packages that this package depends on.
		/// </summary>
		public ICollection<PackageStoreInfo> DependsOn {
			get; private set;
		}

		#endregion
	}
}
