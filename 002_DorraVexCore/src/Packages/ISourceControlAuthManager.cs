#pragma warning disable CS1591 // Missing XML comment for publicly visible type or member
namespace DorraVex.Core.Packages
{
    using System;
    using System.Collections.Generic;
    using DorraVex.Core.Configuration;

    /// <summary>
    /// Provides methods for update and fetch source control data.
    /// </summary>
    internal interface ISourceControlAuthManager
    {
        #region Properties : Public

        IEnumerable<SourceControlAuthDescriptor> SourceControlAuthDescriptors { get; }

        IEnumerable<Uri> Uris { get; }

        IEnumerable<SourceControlDescriptor> SourceControlDescriptors { get; }

        /// <summary>
        /// A separate property of the same element type as SourceControlDescriptors.
        /// </summary>
        IEnumerable<SourceControlDescriptor> AllSourceControlDescriptors { get; }

        bool UseSourceControlAuthentication { get; }

        string SourceControlAuthPath { get; }

        #endregion Propertise : Public

        #region Methods: Public

        SourceControlAuthDescriptor GetAuthDataByUri(Uri sourceUri);

        Guid GetIdByUri(Uri sourceUri);

        Guid GetIdByName(string name);

        /// <summary>
        /// packageName is optional and defaults to null.
        /// </summary>
        Uri GetUriById(Guid descriptorId, string packageName = null);

        Uri GetUriByName(string repositoryName);

        /// <summary>
        /// Credentials are set per repository id, not per URI.
        /// </summary>
        void UpdateAuthData(Guid repositoryId, string login, string password);

        /// <summary>
        /// Returns a Guid for the saved descriptor.
        /// </summary>
        Guid SaveRepository(SourceControlDescriptor sourceControlDescriptor);

        void DeleteRepository(Guid repositoryId);

        bool AnyAvailableRepositories();

        /// <summary>
        /// AnyAvailableRepositories answers with a bool, while this check returns nothing.
        /// </summary>
        void CheckAvailableRepositories();

        bool GetIsRepositoryInUse(Guid repositoryId);

        /// <summary>
        /// Unlike GetIsRepositoryInUse, this takes a repository name and returns nothing.
        /// </summary>
        void CheckIsRepositoryInUse(string repositoryName);

        SourceControlDescriptor FindSourceControlDescriptor(Guid repositoryId);

	    SourceControlDescriptor FindSourceControlDescriptor(string name);

        #endregion Methods: Public
    }
}
#pragma warning restore CS1591 // Missing XML comment for publicly visible type or member
