/*
 * Loads the current user's registered source control repositories, with their login and password,
 * from the database and answers lookups by address, id and name. The descriptor list is queried
 * once on first use and then kept; the active-only views are filtered from it, and each cached
 * view is a deferred query over that one collection. Passwords are read from and stored in the
 * database only when the application does not use source control authentication. Writes to
 * repositories check the CanManageSolution operation first, and credential updates go both to the
 * source control manager and to the user's repository row.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using DorraVex.Common;
using DorraVex.Core;
using DorraVex.Core.Configuration;
using DorraVex.Core.DB;

namespace DorraVex.Core.Packages
{
	using System.Linq;
	using IoPath = System.IO.Path;

	internal class SvnAuthManager : ISourceControlAuthManager
	{
		#region Fields: Private
		
		private readonly UserConnection _userConnection;
		/// <summary>
		/// Filled once by InitializeAllSourceControlAuthDescriptors and then reused; it holds
		/// active and inactive repositories alike.
		/// </summary>
		private Collection<SourceControlAuthDescriptor> _allSourceControlAuthDescriptors;
		private ISourceControlManager _sourceControlManager;
		private IEnumerable<SourceControlDescriptor> _allSourceControlDescriptors;
		private IEnumerable<Uri> _uris;
		private IEnumerable<SourceControlDescriptor> _sourceControlDescriptors;
		private string _sourceControlAuthPath;

		#endregion

		#region Constructors: Public

		public SvnAuthManager(UserConnection userConnection) {
			ValidateUtilities.CheckArgumentNull(userConnection, "userConnection");
			_userConnection = userConnection;
		}

		#endregion

		#region Properties: Private

		/// <summary>
		/// Loads on first access and returns the same collection afterwards, so repositories saved
		/// or deleted later are not reflected in this instance.
		/// </summary>
		private IEnumerable<SourceControlAuthDescriptor> AllSourceControlAuthDescriptors {
			get {
				if (_allSourceControlAuthDescriptors == null) {
					InitializeAllSourceControlAuthDescriptors();
				}
				return _allSourceControlAuthDescriptors;
			}
		}

		#endregion
		
		#region Properties: Internal

		internal ISourceControlManager SourceControlManager {
			get {
				// Created from the user connection on first use unless a manager was assigned
				// through the setter before that.
				return _sourceControlManager ?? (_sourceControlManager = SourceControlUtilities.CreateSourceControlManager(_userConnection));
			}
			set {
				_sourceControlManager = value;
			}
		}
		
		#endregion

		#region Properties: Public

		/// <summary>
		/// Filters to active repositories again on every enumeration.
		/// </summary>
		public IEnumerable<SourceControlAuthDescriptor> SourceControlAuthDescriptors => 
			AllSourceControlAuthDescriptors.Where(authDescriptor => authDescriptor.SourceControlDescriptor.IsActive);
		public IEnumerable<SourceControlDescriptor> AllSourceControlDescriptors =>
			_allSourceControlDescriptors ?? (_allSourceControlDescriptors = AllSourceControlAuthDescriptors.Select(
				descriptor => descriptor.SourceControlDescriptor));

		/// <summary>
		/// The cached value is a LINQ query, not a materialized list, so it is evaluated again over
		/// the loaded collection each time it is enumerated.
		/// </summary>
		public IEnumerable<Uri> Uris => 
			_uris ?? (_uris = SourceControlAuthDescriptors.Select(descriptor => descriptor.SourceControlDescriptor.Address));
		
		public IEnumerable<SourceControlDescriptor> SourceControlDescriptors => _sourceControlDescriptors ??
			(_sourceControlDescriptors = SourceControlAuthDescriptors.Select(descriptor => descriptor.SourceControlDescriptor));
		
		public bool UseSourceControlAuthentication => _userConnection.AppConnection.UseSourceControlAuthentication;
		
		/// <summary>
		/// Combines the workspace's auth path with the current user's name, giving each user a
		/// separate folder; the result is cached after the first call.
		/// </summary>
		public string SourceControlAuthPath => _sourceControlAuthPath ??
			(_sourceControlAuthPath = IoPath.Combine(_userConnection.AppConnection.GetSourceControlAuthPath(
			_userConnection.Workspace.Name), _userConnection.CurrentUser.Name));
		
		#endregion

		#region Methods: Private
		
		/// <summary>
		/// The left outer join keeps repositories for which the current user has no credentials
		/// row; for those, Login is null and becomes an empty string.
		/// </summary>
		private void InitializeAllSourceControlAuthDescriptors() {
			DataValueType secureTextDataValueType = _userConnection.DataValueTypeManager.GetInstanceByName("SecureText");
			_allSourceControlAuthDescriptors = new Collection<SourceControlAuthDescriptor>();
			Select select = new Select(_userConnection)
				.Column("SysRepository", "Id").Column("SysRepository", "Name").Column("SysRepository", "Address")
				.Column("SysRepositoryUser", "Login").Column("SysRepository", "IsActive")
				.From("SysRepository").LeftOuterJoin("SysRepositoryUser").On("SysRepositoryUser", "SysRepositoryId")
				.IsEqual("SysRepository", "Id").And("SysRepositoryUser", "SysAdminUnitId")
				.IsEqual(Column.Parameter(_userConnection.CurrentUser.Id)) as Select;
			// The Password column is requested only when source control authentication is off,
			// which matches the read inside the reader callback.
			if (!UseSourceControlAuthentication) {
				select.Column("SysRepositoryUser", "Password");
			}
			select.ExecuteReader(dataReader => {
				Guid id = dataReader.GetColumnValue<Guid>("Id");
				string name = dataReader.GetColumnValue<string>("Name");
				var address = new Uri(dataReader.GetColumnValue<string>("Address"));
				bool isActive = dataReader.GetColumnValue<bool>("IsActive");
				var descriptor = new SourceControlDescriptor(id, name, address, isActive);
				string login = dataReader.GetColumnValue<string>("Login") ?? string.Empty;
				string password = string.Empty;
				if (!UseSourceControlAuthentication) {
					string encryptedPassword = dataReader.GetColumnValue<string>("Password");
					// The stored value is encrypted and is decrypted through the SecureText data
					// value type; the password stays empty when nothing is stored.
					if (encryptedPassword.IsNotNullOrEmpty()) {
						password = secureTextDataValueType.GetValueForLoad(_userConnection, encryptedPassword).ToString();
					}
				}
				var authDescriptor = new SourceControlAuthDescriptor(descriptor, login, password);
				_allSourceControlAuthDescriptors.Add(authDescriptor);
			});
		}

		/// <summary>
		/// Searches all repositories, inactive ones included, and the first descriptor that meets
		/// the condition decides the result. An inactive match therefore throws instead of
		/// searching further, with a message that names the package when one is given. Returns null
		/// when nothing matches.
		/// </summary>
		private Uri FindUri(Func<SourceControlDescriptor, bool> condition, string packageName = null) {
			foreach (SourceControlDescriptor descriptor in AllSourceControlDescriptors) {
				if (condition.Invoke(descriptor)) {
					if (descriptor.IsActive) {
						return descriptor.Address;
					}
					throw new ItemNotFoundException(packageName.IsNullOrEmpty() ?
						string.Format(new LocalizableString("DorraVex.Core", "SvnAuthManager.Exception.RepositoryInactive"), descriptor.Name)
						: string.Format(new LocalizableString("DorraVex.Core", "SvnAuthManager.Exception.PackageRepositoryInactive"), descriptor.Name, packageName)
						, MessageType.Error);
				}
			}
			return null;
		}
		
		#endregion

		#region Methods: Public

		/// <summary>
		/// Checks only active repositories, in load order, and the first whose address is a prefix
		/// of sourceUri wins; a URI with no match throws ItemNotFoundException.
		/// </summary>
		public virtual SourceControlAuthDescriptor GetAuthDataByUri(Uri sourceUri) {
			foreach (SourceControlAuthDescriptor authDescriptor in SourceControlAuthDescriptors) {
				if (sourceUri.StartsWith(authDescriptor.SourceControlDescriptor.Address)) {
					return authDescriptor;
				}
			}
			throw new ItemNotFoundException(new LocalizableString("DorraVex.Core", "SvnAuthManager.Exception.SourceControlNotRegistered")
				, new[] { sourceUri.ToString() });
		}

		/// <summary>
		/// Uses the same prefix match over active repositories as GetAuthDataByUri but returns only
		/// the id.
		/// </summary>
		public Guid GetIdByUri(Uri sourceUri) {
			foreach (SourceControlDescriptor descriptor in SourceControlDescriptors) {
				if (sourceUri.StartsWith(descriptor.Address)) {
					return descriptor.Id;
				}
			}
			throw new ItemNotFoundException(new LocalizableString("DorraVex.Core", "SvnAuthManager.Exception.SourceControlNotRegistered")
				, new[] { sourceUri.ToString() });
		}

		/// <summary>
		/// Looks the name up exactly among all repositories, inactive ones included.
		/// </summary>
		public Guid GetIdByName(string name) {
			ValidateUtilities.CheckArgumentNullOrEmpty(name, "name");
			SourceControlDescriptor descriptor = FindSourceControlDescriptor(name);
			if (descriptor != null) {
				return descriptor.Id;
			}
			throw new ItemNotFoundException(
				new LocalizableString("DorraVex.Core", "SvnAuthManager.Exception.SourceControlRepositoryByNameNotRegistered"), new[] { name});
		}
		
		/// <summary>
		/// Throws when the id is unknown, and FindUri throws when the repository is inactive.
		/// </summary>
		public Uri GetUriById(Guid descriptorId, string packageName = null) {
			Uri uri = FindUri(descriptor => descriptor.Id == descriptorId, packageName);
			if (uri != null) {
				return uri;
			}
			throw new ItemNotFoundException(new LocalizableString("DorraVex.Core", "SvnAuthManager.Exception.RepositoryIsNotFound")
				, new[] {descriptorId.ToString()});
		}
		
		public Uri GetUriByName(string repositoryName) {
			ValidateUtilities.CheckArgumentNullOrEmpty(repositoryName, "repositoryName");
			Uri uri = FindUri(descriptor => descriptor.Name == repositoryName);
			if (uri != null) {
				return uri;
			}
			throw new ItemNotFoundException(new LocalizableString("DorraVex.Core", "SvnAuthManager.Exception.RepositoryNotFoundByName")
				, new[] { repositoryName });
		}
		
		/// <summary>
		/// GetUriById throws for unknown or inactive repositories before anything is written. The
		/// credentials then go to the source control manager first, and the user's repository row
		/// is saved after that.
		/// </summary>
		public void UpdateAuthData(Guid repositoryId, string login, string password) {
			_userConnection.DBSecurityEngine.CheckCanExecuteOperation("CanManageSolution");
			Uri uri = GetUriById(repositoryId);
			SourceControlManager.SaveAuthData(uri, login, password);
			SysUserInfo currentUser = _userConnection.CurrentUser;
			var repositoryUser = new SysRepositoryUser(_userConnection) {UseAdminRights = false};
			var filterValues = new Dictionary<string, object>() {
				{"SysAdminUnit", currentUser.Id},
				{"SysRepository", repositoryId}
			};
			// When no row exists for this user and repository, a new one is initialised with
			// defaults and bound to the current user.
			if (!repositoryUser.FetchFromDB(filterValues, true)) {
				repositoryUser.SetDefColumnValues();
				repositoryUser.SysAdminUnitId = currentUser.Id;
			}
			repositoryUser.SysRepositoryId = repositoryId;
			// With source control authentication on, the password is kept only by the source
			// control manager and never in the database row.
			if (!UseSourceControlAuthentication) {
				repositoryUser.Password = password;
			}
			repositoryUser.ModifiedById = currentUser.ContactId;
			repositoryUser.ModifiedOn = currentUser.GetCurrentDateTime();
			repositoryUser.Login = login;
			repositoryUser.Save(false, true);
		}

		public Guid SaveRepository(SourceControlDescriptor sourceControlDescriptor) {
			ValidateUtilities.CheckArgumentNull(sourceControlDescriptor, "sourceControlDescriptor");
			_userConnection.DBSecurityEngine.CheckCanExecuteOperation("CanManageSolution");
			var repository = new SysRepository(_userConnection) {
				UseAdminRights = false
			};
			Guid id = sourceControlDescriptor.Id;
			// An empty id, or an id not found in the database, produces a new record with default
			// column values; otherwise the existing record is updated.
			if (id.IsEmpty() || !repository.FetchFromDB(id, true)) {
				repository.SetDefColumnValues();
			}
			repository.Name = sourceControlDescriptor.Name;
			repository.Address = sourceControlDescriptor.Address.ToString();
			repository.IsActive = sourceControlDescriptor.IsActive;
			repository.Save(false, true);
			// Returns the saved record's id, which the caller needs when the descriptor came
			// without one.
			return repository.Id;
		}

		public void DeleteRepository(Guid repositoryId) {
			_userConnection.DBSecurityEngine.CheckCanExecuteOperation("CanManageSolution");
			var repository = new SysRepository(_userConnection);
			repository.Delete(repositoryId);
		}

		/// <summary>
		/// Requires CanManageSolution even though it only reads, and counts only active
		/// repositories.
		/// </summary>
		public bool AnyAvailableRepositories() {
			_userConnection.DBSecurityEngine.CheckCanExecuteOperation("CanManageSolution");
			return AllSourceControlDescriptors.Any(source => source.IsActive);
		}

		public void CheckAvailableRepositories() {
			if (!AnyAvailableRepositories()) {
				throw new NoAvailableRepositoryException(
					new LocalizableString("DorraVex.Core", "SvnAuthManager.Exception.AvailableRepository"));
			}
		}

		/// <summary>
		/// Checks SysPackage records through ExistInDB on the SysRepository column with this id.
		/// </summary>
		public bool GetIsRepositoryInUse(Guid repositoryId) {
			var package = new SysPackage(_userConnection);
			return package.ExistInDB("SysRepository", repositoryId);
		}

		/// <summary>
		/// GetIdByName throws first when the name is not registered, so an unknown name never
		/// reaches the in-use check.
		/// </summary>
		public void CheckIsRepositoryInUse(string repositoryName) {
			Guid repositoryId = GetIdByName(repositoryName);
			if (GetIsRepositoryInUse(repositoryId)) {
				throw new RepositoryInUseException(new LocalizableString("DorraVex.Core", "SvnAuthManager.Exception.RepositoryInUse"));
			}
		}

		public SourceControlDescriptor FindSourceControlDescriptor(Guid repositoryId) {
			// An empty id returns null at once. The cached list holds only active repositories, so
			// an inactive repository is fetched from the database directly.
			if (repositoryId.IsEmpty()) {
				return null;
			}
			SourceControlDescriptor descriptor = SourceControlDescriptors.Find(d => d.Id == repositoryId);
			if (descriptor != null) {
				return descriptor;
			}
			var repository = new SysRepository(_userConnection) {
				UseAdminRights = false
			};
			if (repository.FetchFromDB(repositoryId, true)) {
				return new SourceControlDescriptor(repository.Id, repository.Name, new Uri(repository.Address),
					repository.IsActive);
			}
			return null;
		}

		public SourceControlDescriptor FindSourceControlDescriptor(string name) {
			ValidateUtilities.CheckArgumentNullOrEmpty(name, "name");
			// SingleOrDefault throws InvalidOperationException when two repositories share the
			// name and returns null when none has it.
			return AllSourceControlDescriptors.SingleOrDefault(a => a.Name == name);
		}

		#endregion
		
		#region Nested: Classes: Public

		/// <summary>
		/// Thrown by CheckIsRepositoryInUse when packages still reference the repository.
		/// </summary>
		public class RepositoryInUseException : Exception
		{
			public RepositoryInUseException() { }
			public RepositoryInUseException(string message) : base(message) { }
			public RepositoryInUseException(string message, Exception innerException) : base(message, innerException) { }
		}

		/// <summary>
		/// Thrown by CheckAvailableRepositories when no active repository is registered.
		/// </summary>
		public class NoAvailableRepositoryException : Exception
		{
			public NoAvailableRepositoryException() { }
			public NoAvailableRepositoryException(string message) : base(message) { }
			public NoAvailableRepositoryException(string message, Exception innerException) : base(message, innerException) { }
		}
		
		#endregion
	}
}
