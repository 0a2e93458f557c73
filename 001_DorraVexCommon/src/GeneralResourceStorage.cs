namespace DorraVex.Common
{
	using System;
	using System.Collections.Concurrent;
	using System.Collections.Generic;
	using System.Collections.ObjectModel;
	using System.Globalization;
	using System.Linq;
	using System.Threading;

	/// <summary>
	/// Storage of the application's resource managers, which read the resource files of the configured
	/// resource directories, and of the application's cultures.
	/// </summary>
	public static class GeneralResourceStorage
	{

		#region Fields: Private

		private static readonly object _syncRoot = new object();
		private static readonly ConcurrentDictionary<string, IResourceManager> _managers =
			new ConcurrentDictionary<string, IResourceManager>();
		private static string[] _directories = new string[0];
		private static ReadOnlyCollection<CultureInfo> _cultures = new List<CultureInfo>().AsReadOnly();
		private static CultureInfo _defCulture = CultureInfo.InvariantCulture;
		private static Guid _defCultureId;

		#endregion

		#region Properties: Public

		/// <summary>
		/// Cultures of the application.
		/// </summary>
		public static IList<CultureInfo> Cultures {
			get { return _cultures; }
		}

		/// <summary>
		/// Primary culture of the application.
		/// </summary>
		public static CultureInfo DefCulture {
			get { return _defCulture; }
		}

		/// <summary>
		/// Identifier of the primary culture of the application.
		/// </summary>
		public static Guid DefCultureId {
			get { return _defCultureId; }
		}

		/// <summary>
		/// Culture of the resources on the current thread.
		/// </summary>
		public static CultureInfo CurrentCulture {
			get { return Thread.CurrentThread.CurrentUICulture; }
			set { Thread.CurrentThread.CurrentUICulture = value; }
		}

		#endregion

		#region Methods: Public

		/// <summary>
		/// Reads the resource directories from the settings and drops the resource managers already made.
		/// </summary>
		public static void Initialize(ResourceConfigurationSectionGroup resourceConfigurationGroup) {
			ValidateUtilities.CheckArgumentNull(resourceConfigurationGroup, "resourceConfigurationGroup");
			GeneralResourceSettingsSection settings = resourceConfigurationGroup.GeneralSettingsSection;
			_directories = settings == null
				? new string[0]
				: new[] { settings.ResourceDirectory, settings.UIResourceDirectory };
			_managers.Clear();
		}

		/// <summary>
		/// Returns the resource manager with the given name.
		/// </summary>
		public static IResourceManager GetManager(string managerName) {
			ValidateUtilities.CheckArgumentNullOrEmpty(managerName, "managerName");
			return _managers.GetOrAdd(managerName, name => new GeneralResourceManager(name, _directories));
		}

		/// <summary>
		/// Drops the resource manager with the given name, so that its resources are read again.
		/// </summary>
		public static void RemoveManager(string managerName) {
			_managers.TryRemove(managerName, out IResourceManager _);
		}

		/// <summary>
		/// Reads the resource of the manager in the current culture.
		/// </summary>
		public static bool TryGetObject(string managerName, string resourceName, out object resource) {
			resource = GetManager(managerName).GetObject(resourceName, CurrentCulture);
			return resource != null;
		}

		/// <summary>
		/// Adds the cultures to the cultures of the application.
		/// </summary>
		public static void AddCultureInfo(IEnumerable<CultureInfo> cultures) {
			lock (_syncRoot) {
				List<CultureInfo> newCultures = _cultures.ToList();
				newCultures.AddRange(cultures.Where(culture => !newCultures.Contains(culture)));
				_cultures = newCultures.AsReadOnly();
			}
		}

		/// <summary>
		/// Removes all the cultures of the application.
		/// </summary>
		public static void ClearCultureCache() {
			lock (_syncRoot) {
				_cultures = new List<CultureInfo>().AsReadOnly();
			}
		}

		/// <summary>
		/// Returns the culture of the application with the given name, or null.
		/// </summary>
		public static CultureInfo FindCulture(string cultureName) {
			return _cultures.FirstOrDefault(culture =>
				string.Equals(culture.Name, cultureName, StringComparison.OrdinalIgnoreCase));
		}

		/// <summary>
		/// Sets the primary culture of the application.
		/// </summary>
		public static void SetDefCulture(Guid cultureId, CultureInfo culture) {
			ValidateUtilities.CheckArgumentNull(culture, "culture");
			lock (_syncRoot) {
				_defCultureId = cultureId;
				_defCulture = culture;
			}
		}

		/// <summary>
		/// Sets the culture of the resources on the current thread and, with
		/// <paramref name="setThreadCulture"/>, the thread's culture of formatting too.
		/// </summary>
		public static void SetCurentCulture(CultureInfo culture, bool setThreadCulture) {
			ValidateUtilities.CheckArgumentNull(culture, "culture");
			CurrentCulture = culture;
			if (setThreadCulture) {
				Thread.CurrentThread.CurrentCulture = culture;
			}
		}

		/// <summary>
		/// Sets the cultures of the current thread to the given culture until the result is disposed. Does
		/// nothing for null.
		/// </summary>
		public static IDisposable CreateCultureScope(CultureInfo culture) {
			if (culture == null) {
				return Disposable.Empty;
			}
			Thread thread = Thread.CurrentThread;
			CultureInfo previousUICulture = thread.CurrentUICulture;
			CultureInfo previousCulture = thread.CurrentCulture;
			SetCurentCulture(culture, true);
			return new Disposable(() => {
				thread.CurrentUICulture = previousUICulture;
				thread.CurrentCulture = previousCulture;
			});
		}

		#endregion

	}
}
