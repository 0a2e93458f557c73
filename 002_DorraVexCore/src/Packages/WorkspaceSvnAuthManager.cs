/*
 * Supplies source control repositories and their credentials. When built from a user connection,
 * it lazily creates one descriptor from the workspace repository address and the current user's
 * login and password. When built from explicit descriptors, it pairs each of them with one shared
 * login and password at once. Lookups by uri and id run over the auth descriptors, with Uris and
 * SourceControlDescriptors kept as cached projections of them.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using DorraVex.Common;

namespace DorraVex.Core.Packages
{
	internal class WorkspaceSvnAuthManager : ISourceControlAuthManager
	{
		#region Constructors: Public

		/// <summary>
		/// Only stores the connection; the descriptor is read from it on the first access of
		/// SourceControlAuthDescriptors.
		/// </summary>
		public WorkspaceSvnAuthManager(UserConnection userConnection)
		{
			ValidateUtilities.CheckArgumentNull(userConnection, nameof(userConnection));
			_userConnection = userConnection;
		}

		/// <summary>
		/// Checks the descriptors first, then the login and password for null or empty.
		/// _userConnection stays null here; the lazy initializer that reads it is not reached,
		/// because the collection is filled at once.
		/// </summary>
		public WorkspaceSvnAuthManager(string login, string password,
			IEnumerable<SourceControlDescriptor> sourceControlDescriptors)
		{
			ValidateUtilities.CheckArgumentNull(sourceControlDescriptors, nameof(sourceControlDescriptors));
			ValidateUtilities.CheckArgumentNullOrEmpty(login, nameof(login));
			ValidateUtilities.CheckArgumentNullOrEmpty(password, nameof(password));
			// Creates one auth descriptor per input, in input order, all sharing the same login
			// and password; duplicate inputs are kept.
			_sourceControlAuthDescriptors = new Collection<SourceControlAuthDescriptor>();
			foreach (var sourceControlDescriptor in sourceControlDescriptors) {
				var sourceControlAuthDescriptor = new SourceControlAuthDescriptor(sourceControlDescriptor,
					login,
					password);
				_sourceControlAuthDescriptors.Add(sourceControlAuthDescriptor);
			}
		}

		#endregion

		#region Fields: Private

		private readonly UserConnection _userConnection;
		private ICollection<SourceControlAuthDescriptor> _sourceControlAuthDescriptors;
		private IEnumerable<Uri> _uris;
		private IEnumerable<SourceControlDescriptor> _sourceControlDescriptors;

		#endregion

		#region Properties: Public

		public IEnumerable<SourceControlAuthDescriptor> SourceControlAuthDescriptors {
			get {
				// The collection is created at most once per instance, so later reads return the
				// same object.
				if(_sourceControlAuthDescriptors == null) {
					InitializeSourceControlAuthDescriptors();
				}
				return _sourceControlAuthDescriptors;
			}
		}

		/// <summary>
		/// These deferred projections are cached on first read. Each enumeration walks the same
		/// collection, so their order follows the auth descriptors.
		/// </summary>
		public IEnumerable<Uri> Uris =>
			_uris ?? (_uris = SourceControlAuthDescriptors.Select(descriptor =>
				descriptor.SourceControlDescriptor.Address));

		public IEnumerable<SourceControlDescriptor> SourceControlDescriptors =>
			_sourceControlDescriptors ?? (_sourceControlDescriptors =
				SourceControlAuthDescriptors.Select(descriptor => descriptor.SourceControlDescriptor));

		public IEnumerable<SourceControlDescriptor> AllSourceControlDescriptors =>
			throw new NotImplementedException();

		#endregion

		#region Property: Public

		/// <summary>
		/// Fixed values: this manager reports no source control authentication and an empty auth
		/// path.
		/// </summary>
		public bool UseSourceControlAuthentication => false;

		public string SourceControlAuthPath => string.Empty;

		#endregion

		#region Methods: Private

		private void InitializeSourceControlAuthDescriptors()
		{
			// The id comes from Guid.NewGuid, so it is stable for this instance only and differs
			// between instances built from the same connection; ids from GetIdByUri must be used
			// with the same instance.
			var sourceControlDescriptor = new SourceControlDescriptor(Guid.NewGuid(), "Default",
				new Uri(_userConnection.Workspace.RepositoryUri), true);
			var login = _userConnection.CurrentUser.SourceControlLogin;
			var password = _userConnection.CurrentUser.SourceControlPassword;
			var sourceControlAuthDescriptor = new SourceControlAuthDescriptor(sourceControlDescriptor, login, password);
			_sourceControlAuthDescriptors = new Collection<SourceControlAuthDescriptor>
			{
				sourceControlAuthDescriptor
			};
		}

		#endregion

		#region Methods: Public

		public SourceControlAuthDescriptor GetAuthDataByUri(Uri sourceUri)
		{
			// Returns the first descriptor whose address sourceUri.StartsWith matches, so with
			// nested addresses the one earlier in the collection wins. No match throws
			// ItemNotFoundException carrying the uri.
			foreach (var sourceControlAuthDescriptor in SourceControlAuthDescriptors) {
				if (sourceUri.StartsWith(sourceControlAuthDescriptor.SourceControlDescriptor.Address)) {
					return sourceControlAuthDescriptor;
				}
			}
			throw new ItemNotFoundException(
					new LocalizableString("DorraVex.Core", "SvnAuthManager.Exception.SourceControlNotRegistered"),
					sourceUri.ToString());
		}

		/// <summary>
		/// Returns repository id by Uri.
		/// </summary>
		/// <param name="sourceUri">Source Uri.</param>
		/// <returns>Repository id.</returns>
		public Guid GetIdByUri(Uri sourceUri)
		{
			// Uses the same first-match rule as GetAuthDataByUri, but walks the plain descriptors
			// and returns the id.
			foreach (var sourceControlDescriptor in SourceControlDescriptors) {
				if (sourceUri.StartsWith(sourceControlDescriptor.Address)) {
					return sourceControlDescriptor.Id;
				}
			}
			throw new ItemNotFoundException(
					new LocalizableString("DorraVex.Core", "SvnAuthManager.Exception.SourceControlNotRegistered"),
					sourceUri.ToString());
		}

		public void UpdateAuthData(Guid repositoryId, string login, string password)
		{
			throw new NotImplementedException();
		}

		public Guid GetIdByName(string name)
		{
			ValidateUtilities.CheckArgumentNullOrEmpty(name, nameof(name));
			var descriptor = FindSourceControlDescriptor(name);
			if (descriptor != null) {
				return descriptor.Id;
			}
			throw new ItemNotFoundException(
					new LocalizableString("DorraVex.Core", "SvnAuthManager.Exception.SourceControlRepositoryByNameNotRegistered"), name);
		}

		public Uri GetUriById(Guid descriptorId, string packageName = null)
		{
			// Only the id decides the match. An inactive repository throws ItemNotFoundException
			// with MessageType.Warning, using the package-specific message when packageName is not
			// empty. An unknown id throws the not-found message with the id.
			foreach (var sourceControlDescriptor in SourceControlDescriptors) {
				if (sourceControlDescriptor.Id == descriptorId) {
					if (!sourceControlDescriptor.IsActive) {
						if (packageName.IsNullOrEmpty()) {
							throw new ItemNotFoundException(
								string.Format(new LocalizableString("DorraVex.Core", "SvnAuthManager.Exception.RepositoryInactive"),
								sourceControlDescriptor.Name), MessageType.Warning);
						}
						throw new ItemNotFoundException(
							string.Format(new LocalizableString("DorraVex.Core", "SvnAuthManager.Exception.PackageRepositoryInactive"),
								sourceControlDescriptor.Name, packageName), MessageType.Warning);
					}
					return sourceControlDescriptor.Address;
				}
			}
			throw new ItemNotFoundException(
					new LocalizableString("DorraVex.Core", "SvnAuthManager.Exception.RepositoryIsNotFound"),
					descriptorId.ToString());
		}

		public Uri GetUriByName(string repositoryName)
		{
			throw new NotImplementedException();
		}

		public Guid SaveRepository(SourceControlDescriptor sourceControlDescriptor)
		{
			throw new NotImplementedException();
		}

		public void DeleteRepository(Guid repositoryId)
		{
			throw new NotImplementedException();
		}

		public bool AnyAvailableRepositories()
		{
			throw new NotImplementedException();
		}

		public void CheckAvailableRepositories()
		{
			throw new NotImplementedException();
		}

		public bool GetIsRepositoryInUse(Guid repositoryId)
		{
			throw new NotImplementedException();
		}

		public void CheckIsRepositoryInUse(string repositoryName)
		{
			throw new NotImplementedException();
		}

		public SourceControlDescriptor FindSourceControlDescriptor(Guid repositoryId)
		{
			throw new NotImplementedException();
		}

		public SourceControlDescriptor FindSourceControlDescriptor(string name)
		{
			throw new NotImplementedException();
		}

		#endregion

	}
}
