namespace DorraVex.Core.Packages
{
    using System;
    using System.Collections.Generic;
    using System.Collections.ObjectModel;
    using DorraVex.Common;
    using DorraVex.Common.IO;
    using DorraVex.IO;

    /// <summary>
    /// Свойства и методы для работы с репозиторием версионирования.
    /// </summary>
    internal sealed class SourceControlManager : ISourceControlManager
    {
        #region Fields: Private

        /// <summary>
        /// Локализуемый менеджер ресурсов.
        /// </summary>
        private const string ResourceManagerName = "DorraVex.Core";

        /// <summary>
        /// Экземпляр враппера директорий.
        /// </summary>
        private IDirectory _directoryWrapper;

        /// <summary>
        /// Список путей конфликтных файлов.
        /// </summary>
        private ICollection<string> _conflictPaths;
        private readonly ISourceControlClient _client;

        #endregion

        #region Constructors: Public

        /// <summary>
        /// Инициализирует экземпляр класса <see cref="SourceControlManager"/>.
        /// </summary>
        /// <param name="sourceControlClient">Реализация клиента репозитория версионирвоания <see cref="ISourceControlClient"/>.</param>
        public SourceControlManager(ISourceControlClient sourceControlClient)
        {
            // The client is required; every operation in this class delegates to it.
            ValidateUtilities.CheckArgumentNull(sourceControlClient, "sourceControlClient");
            _client = sourceControlClient;
        }

        #endregion

        #region Properties: Private

        /// <summary>
        /// Враппер для выполнения директорий.
        /// </summary>
        private IDirectory DirectoryWrapper => _directoryWrapper ??
                    (_directoryWrapper = IOFactory.Instance.GetDirectoryWrapper());

        #endregion

        #region Properties: Public

        /// <summary>
        /// Коллекция файлов, которые не удалось обработать в результате конфликта.
        /// </summary>
        /// <value>
        /// Список путей конфликтных файлов.
        /// </value>
        public ICollection<string> ConflictPaths
        {
            // Created on first access and kept for the manager's lifetime; nothing in this class
            // adds to or clears it.
            get { return _conflictPaths ?? (_conflictPaths = new Collection<string>()); }
        }

        public ISourceControlClient Client => _client;

        #endregion

        #region Methods: Private

        /// <summary>
        /// Записывает сообщение относящееся к операциям репозитория в лог.
        /// </summary>
        /// <param name="message">Сообщение.</param>
        private static void Warn(string message)
        {
            PackagesLog.Logger.Warn(message);
        }

        /// <summary>
        /// Получить ссылку под сонтролем версионирования на заданный репозиторий.
        /// </summary>
        /// <param name="sourceUri">Ссылка на репоиторий в системе контроля версий.</param>
        /// <param name="targetWorkingCopyPath">Путь к папке с рабочей копией.</param>
        /// <returns>Возвращает <c>true</c>, если рабочая копия под соурс контролом, иначе <c>false</c>.</returns>
        private bool GetIsWorkingCopyPathUnderSourceControl(Uri sourceUri, string targetWorkingCopyPath)
        {
            // Если путь не под контролом версинрования то проверка не требуется.
            if (!_client.GetIsUnderSourceControl(targetWorkingCopyPath))
            {
                // A folder that is not a working copy gets no cleanup here; InternalCheckOut
                // prepares it afterwards anyway.
                return false;
            }

            // The working copy's repository URI is compared ignoring case; only an exact match
            // apart from case counts as the same source.
            Uri uri = _client.GetUriFromWorkingCopy(targetWorkingCopyPath);
            if (!UriUtilities.EqualsIgnoreCase(sourceUri, uri))
            {
                // The folder holds a working copy of a different repository, so it is wiped here
                // and the caller falls back to a fresh checkout instead of updating the wrong
                // tree.
                PrepareWorkingCopyPath(targetWorkingCopyPath);
                return false;
            }

            return true;
        }

        /// <summary>
        /// Deletes any existing folder at the path, with its contents, and recreates it empty, so
        /// checkout always starts from an empty directory. Attributes are reset first so read-only
        /// files do not stop the recursive delete.
        /// </summary>
        private void PrepareWorkingCopyPath(string targetWorkingCopyPath)
        {
            // Удаление будущей рабочей копии
            if (DirectoryWrapper.Exists(targetWorkingCopyPath))
            {
                FileUtilities.ResetAllAttributes(targetWorkingCopyPath);
                DirectoryWrapper.Delete(targetWorkingCopyPath, true);
            }

            DirectoryWrapper.CreateDirectory(targetWorkingCopyPath);
        }

        /// <summary>
        /// Выгрузить файлы из репозитория в указанную рабочую директорию.
        /// </summary>
        /// <param name="sourceUri">Ссылка на репоиторий в системе контроля версий.</param>
        /// <param name="targetWorkingCopyPath">Путь к папке с рабочей копией.</param>
        /// <param name="revisionNumber">Ревизия для загрузки (по умолчанию 0 (для SVN - последняя ревизия)).</param>
        /// <param name="useInfinityDepth">Использовать бесконечную глубину поиска изменений.</param>
        /// <returns>Ревизия обновленного репозитория.</returns>
        private int InternalCheckOut(Uri sourceUri, string targetWorkingCopyPath, int revisionNumber, bool useInfinityDepth)
        {
            PrepareWorkingCopyPath(targetWorkingCopyPath);
            return _client.CheckOut(sourceUri, targetWorkingCopyPath, revisionNumber, useInfinityDepth);
        }

        /// <summary>
        /// Обновить репозиторий до заданной ревизии в указанную рабочую директорию.
        /// </summary>
        /// <param name="targetWorkingCopyPath">Путь к папке с рабочей копией.Равен null - обновление до последней ревизии.</param>
        /// <param name="revisionNumber">Ревизия для загрузки (по умолчанию 0 (для SVN - последняя ревизия)).</param>
        /// <returns>Ревизия обновленного репозитория.</returns>
        private int InternalUpdate(string targetWorkingCopyPath, int revisionNumber)
        {
            // Conflicts are processed before updating, so the update does not stop on files left
            // in a conflicted state.
            _client.ProcessWorkingCopyConflicts(targetWorkingCopyPath);
            return _client.Update(targetWorkingCopyPath, revisionNumber, true);
        }

        /// <summary>
        /// Возвращает <c>true</c>, если указанная ревизия в рабочей копии меньше головной, иначе <c>false</c>.
        /// </summary>
        /// <param name="sourceControlUri">Ссылка на репоиторий в системе контроля версий.</param>
        /// <param name="workingCopyRevision">Ревизия в рабочей копии.</param>
        /// <returns>Результат речледению.</returns>
        private bool GetIsHeadRevisionGreater(Uri sourceControlUri, int workingCopyRevision)
        {
            long headRevision = _client.GetHeadRevisionNumber(sourceControlUri);
            // Logged on every check, with both numbers, so a refused commit or an unexpected
            // update can be traced.
            Warn(string.Format("[{0}] HeadRevision = [{1}] WorkingCopyRevision = [{2}]",
                    sourceControlUri, headRevision, workingCopyRevision));
            // Strictly greater: a working copy at head revision, e.g. head 120 and copy 120, needs
            // no update and is allowed to commit.
            return headRevision > workingCopyRevision;
        }

        /// <summary>
        /// Проверить, что путь существует.
        /// </summary>
        /// <param name="sourceUri">Ссылка на репозитоорий в системе контроля версий.</param>
        /// <returns>Результат проверки.</returns>
        private bool ExistsPath(Uri sourceUri)
        {
            try
            {
                // Only an illegal-URL failure means the path is absent; any other failure from the
                // client propagates to the caller.
                _client.ValidateAccessibility(sourceUri);
                return true;
            } catch (SourceControlOperationIllegalUrlException)
            {
                return false;
            }
        }

        #endregion

        #region Methods: Public

        /// <summary>
        /// Проверить информацию для аутентификации сохраненную в системе.
        /// </summary>
        /// <param name="sourceUri">Путь к хранилищу исходников.</param>
        /// <returns>Результат проверки.</returns>
        public bool CheckAuthentication(Uri sourceUri)
        {
            ValidateUtilities.CheckArgumentNull(sourceUri, "sourceUri");
            return _client.CheckAuthentication(sourceUri);
        }

        /// <summary>
        /// Проверить необходимость обновления рабочей копии до последней ревизии.
        /// </summary>
        /// <param name="workingCopyPath">Путь к папке с рабочей копией.</param>
        /// <param name="workingRevisionNumber">Номер ревизии рабочей копии.</param>
        /// <returns>Результат проверки.</returns>
        public bool GetIsUpdateNeed(string workingCopyPath, int workingRevisionNumber)
        {
            ValidateUtilities.CheckArgumentNullOrEmpty(workingCopyPath, "workingCopyPath");
            if (!FileUtilities.GetIsPathValid(workingCopyPath))
            {
                throw new InvalidObjectStateException(string.Format(
                    new LocalizableString(ResourceManagerName, "SourceControlManager.Exception.WorkingCopyPathIsNotValid"),
                    workingCopyPath));
            }
            // Unlike Commit, this method rejects a negative working revision before contacting the
            // server.
            if (workingRevisionNumber < 0)
            {
                throw new InvalidObjectStateException(new LocalizableString(
                    ResourceManagerName, "SourceControlManager.Exception.RevisionNumberCannotBeNegative"));
            }
            Uri sourceUri = _client.GetUriFromWorkingCopy(workingCopyPath);
            return GetIsHeadRevisionGreater(sourceUri, workingRevisionNumber);
        }

        /// <summary>
        /// Выгрузить файлы из репозитория в указанную рабочую директорию.
        /// </summary>
        /// <param name="sourceUri">Ссылка на репоиторий в системе контроля версий.</param>
        /// <param name="targetWorkingCopyPath">Путь к папке с рабочей копией.</param>
        /// <param name="revisionNumber">Ревизия для загрузки (0 - последняя ревизия).</param>
        /// <param name="useInfinityDepth">Флаг использования бесконечной глубины поиска изменений.</param>
        /// <returns>Ревизия обновленного репозитория.</returns>
        public int Update(Uri sourceUri, string targetWorkingCopyPath, int revisionNumber = 0, bool useInfinityDepth = true)
        {
            ValidateUtilities.CheckArgumentNull(sourceUri, "sourceUri");
            ValidateUtilities.CheckArgumentNullOrEmpty(targetWorkingCopyPath, "targetWorkingCopyPath");
            // Zero is allowed and is passed on as the request for the latest revision; only
            // negatives are rejected.
            if (revisionNumber < 0)
            {
                throw new InvalidObjectStateException(new LocalizableString(
                    ResourceManagerName, "SourceControlManager.Exception.RevisionNumberCannotBeNegative"));
            }
            if (!FileUtilities.GetIsPathValid(targetWorkingCopyPath))
            {
                throw new InvalidObjectStateException(string.Format(
                    new LocalizableString(ResourceManagerName, "SourceControlManager.Exception.WorkingCopyPathIsNotValid"),
                    targetWorkingCopyPath));
            }
            // Accessibility is checked before the working copy is inspected, because the
            // inspection may delete a local folder; an unreachable repository fails here first,
            // leaving local files untouched.
            _client.ValidateAccessibility(sourceUri);
            // Если путь под контролом версинрования то выполнить обновление.
            if (GetIsWorkingCopyPathUnderSourceControl(sourceUri, targetWorkingCopyPath))
            {
                // Same repository: update in place, keeping local changes. Otherwise the folder is
                // recreated and checked out, and any local changes in it are lost.
                return InternalUpdate(targetWorkingCopyPath, revisionNumber);
            }
            return InternalCheckOut(sourceUri, targetWorkingCopyPath, revisionNumber, useInfinityDepth);
        }

        /// <summary>
        /// Отменить внесение изменений для лок пакета.
        /// </summary>
        /// <param name="workingCopyPath">Путь к папке с рабочей копией.</param>
        /// <returns>Признак, успешно ли отменены изменения.</returns>
        public bool Revert(string workingCopyPath)
        {
            ValidateUtilities.CheckArgumentNullOrEmpty(workingCopyPath, "workingCopyPath");
            return _client.Revert(workingCopyPath);
        }

        /// <summary>
        /// Получить имена воркспейсов в текущем хранилище исходников.
        /// </summary>
        /// <param name="sourceUri">Ссылка на хранилище исходников.</param>
        /// <returns>Имена воркспейсов.</returns>
        public IEnumerable<string> GetRootDirectories(Uri sourceUri)
        {
            ValidateUtilities.CheckArgumentNull(sourceUri, "sourceUri");
            return _client.GetRootDirectories(sourceUri);
        }

        /// <summary>
        /// Проверить доступность репозитория.
        /// </summary>
        /// <param name="sourceUri">Ссылка на репозитоорий в системе контроля версий.</param>
        public void ValidateAccessibility(Uri sourceUri)
        {
            ValidateUtilities.CheckArgumentNull(sourceUri, "sourceUri");
            _client.ValidateAccessibility(sourceUri);
        }

        /// <summary>
        /// Проверить, что рабочая копия не удалена на сервере.
        /// </summary>
        /// <param name="workingCopyPath">Путь к рабочей копии.</param>
        public void ValidateAccessibility(string workingCopyPath)
        {
            ValidateUtilities.CheckArgumentNullOrEmpty(workingCopyPath, "workingCopyPath");
            _client.ValidateAccessibility(workingCopyPath);
        }

        /// <summary>
        /// Сохранить информацию для автоматической аутентификации к хранилищу исходников.
        /// </summary>
        /// <param name="sourceUri">Путь к хранилищу исходников.</param>
        /// <param name="login">Логин.</param>
        /// <param name="password">Пароль.</param>
        public void SaveAuthData(Uri sourceUri, string login, string password)
        {
            ValidateUtilities.CheckArgumentNull(sourceUri, "sourceUri");
            ValidateUtilities.CheckArgumentNullOrEmpty(login, "login");
            ValidateUtilities.CheckArgumentNullOrEmpty(password, "password");
            _client.SaveAuthData(sourceUri, login, password);
        }

        /// <summary>
        /// Выгрузить изменения рабочей копии в репозиторий.
        /// </summary>
        /// <param name="workingCopyPath">Путь к папке с рабочей копией.</param>
        /// <param name="workingRevisionNumber">Номер ревизии рабочей копии.</param>
        /// <param name="logMessage">Сообщение в лог.</param>
        /// <returns>Ревизия обновленного репозитория.</returns>
        public int Commit(string workingCopyPath, int workingRevisionNumber, string logMessage = null)
        {
            ValidateUtilities.CheckArgumentNullOrEmpty(workingCopyPath, "workingCopyPath");
            if (!FileUtilities.GetIsPathValid(workingCopyPath))
            {
                throw new InvalidObjectStateException(string.Format(
                    new LocalizableString(ResourceManagerName, "SourceControlManager.Exception.WorkingCopyPathIsNotValid"),
                    workingCopyPath));
            }
            Uri sourceUri = _client.GetUriFromWorkingCopy(workingCopyPath);
            _client.ValidateAccessibility(sourceUri);
            // Commits are refused while the server has newer revisions than the working copy, so
            // the caller must update first. The head revision is read after the accessibility
            // check, so a missing repository fails before the comparison.
            if (GetIsHeadRevisionGreater(sourceUri, workingRevisionNumber))
            {
                throw new SourceControlOutOfDateException(new LocalizableString(
                    ResourceManagerName, "SvnException.UpdateToHeadRevision"));
            }
            return _client.Commit(workingCopyPath, logMessage);
        }

        /// <summary>
        /// Выгрузить изменения рабочей копии в репозиторий.
        /// </summary>
        /// <param name="workingCopyPath">Путь к папке с рабочей копией.</param>
        /// <param name="paths">Пути к объектам в рабочей, которые должны быть добавлены.</param>
        /// <param name="workingRevisionNumber">Номер ревизии рабочей копии.</param>
        /// <param name="logMessage">Сообщение в лог.</param>
        /// <returns>Ревизия обновленного репозитория.</returns>
        public int Commit(string workingCopyPath, IEnumerable<string> paths, int workingRevisionNumber, string logMessage = null)
        {
            ValidateUtilities.CheckArgumentNullOrEmpty(workingCopyPath, "workingCopyPath");
            ValidateUtilities.CheckArgumentNullOrEmpty(paths, "paths");
            if (!FileUtilities.GetIsPathValid(workingCopyPath))
            {
                throw new InvalidObjectStateException(string.Format(
                    new LocalizableString(ResourceManagerName, "SourceControlManager.Exception.WorkingCopyPathIsNotValid"),
                    workingCopyPath));
            }
            // All extra paths are validated before any server call, so one bad path stops the
            // whole commit with nothing sent.
            foreach (string path in paths)
            {
                if (!FileUtilities.GetIsPathValid(path))
                {
                    throw new InvalidObjectStateException(string.Format(
                        new LocalizableString(ResourceManagerName, "SourceControlManager.Exception.WorkingCopyPathIsNotValid"),
                        path));
                }
            }
            Uri sourceUri = _client.GetUriFromWorkingCopy(workingCopyPath);
            _client.ValidateAccessibility(sourceUri);
            if (GetIsHeadRevisionGreater(sourceUri, workingRevisionNumber))
            {
                throw new SourceControlOutOfDateException(new LocalizableString(
                    ResourceManagerName, "SvnException.UpdateToHeadRevision"));
            }
            return _client.Commit(workingCopyPath, paths, logMessage);
        }

        /// <summary>
        /// Выгрузить файлы по указанному локальному пути в заданную директорию в репозитории.
        /// </summary>
        /// <param name="localPath">Локальный путь к импортируемой директории.</param>
        /// <param name="sourceUri">Виртуальный путь к директории в репозитории, куда необходимо импортировать.</param>
        /// <param name="logMessage">Сообщение, оставляемое пользователем.</param>
        /// <returns>Ревизия обновленного репозитория.</returns>
        public int Import(string localPath, Uri sourceUri, string logMessage = null)
        {
            ValidateUtilities.CheckArgumentNull(sourceUri, "sourceUri");
            ValidateUtilities.CheckArgumentNullOrEmpty(localPath, "localPath");
            if (!FileUtilities.GetIsPathValid(localPath))
            {
                throw new InvalidObjectStateException(string.Format(
                    new LocalizableString(ResourceManagerName, "SourceControlManager.Exception.WorkingCopyPathIsNotValid"),
                    localPath));
            }
            // Import only goes to a repository location that does not exist yet; an existing
            // target is reported with the same exception type the existence check catches.
            if (ExistsPath(sourceUri))
            {
                throw new SourceControlOperationIllegalUrlException(string.Format(
                    new LocalizableString(ResourceManagerName, "SourceControlManager.Exception.SourceControlPathExists"),
                    sourceUri), sourceUri.ToString());
            }
            return _client.Import(localPath, sourceUri, logMessage);
        }

        /// <summary>
        /// Разлочить удаленные на сервере файлы в рабочей копии.
        /// </summary>
        /// <param name="sourceUri">Ссылка на репоиторий в системе контроля версий.</param>
        /// <param name="revisionNumber">Номер ревизии</param>
        public void UnlockDeletedItems(Uri sourceUri, int revisionNumber)
        {
            ValidateUtilities.CheckArgumentNull(sourceUri, "sourceUri");
            if (revisionNumber < 0)
            {
                throw new InvalidObjectStateException(new LocalizableString(
                    ResourceManagerName, "SourceControlManager.Exception.RevisionNumberCannotBeNegative"));
            }
            _client.ValidateAccessibility(sourceUri);
            _client.UnlockDeletedItems(sourceUri, revisionNumber);
        }

        /// <summary>
        /// Возвращает признак, что рабочая копия под контролем версинрования.
        /// </summary>
        /// <param name="workingCopyPath">Путь к объекту в рабочей копии.</param>
        /// <returns>Признак, что рабочая копия под контролем версинрования.</returns>
        public bool GetIsUnderSourceControl(string workingCopyPath)
        {
            // No argument check here; null or empty paths reach the client as they are.
            return _client.GetIsUnderSourceControl(workingCopyPath);
        }

        /// <summary>
        /// Разлочить файл на сервере.
        /// </summary>
        /// <param name="workingCopyPath">Путь к файлу в рабочей копии для детекта.</param>
        /// <returns>Результат разлочки.</returns>
        public bool UnlockContent(string workingCopyPath)
        {
            // Only null is rejected here; an empty path is passed on to the client, unlike the
            // collection overload.
            ValidateUtilities.CheckArgumentNull(workingCopyPath, "workingCopyPath");
            return _client.UnlockContent(workingCopyPath);
        }

        /// <summary>
        /// Разлочить пачку файлов на сервере.
        /// </summary>
        /// <param name="workingCopyPaths">Пути к файлам в рабочей копии для разлочки.</param>
        /// <returns>Результат разлочки.</returns>
        public bool UnlockContent(ICollection<string> workingCopyPaths)
        {
            ValidateUtilities.CheckArgumentNullOrEmpty(workingCopyPaths, "workingCopyPaths");
            return _client.UnlockContent(workingCopyPaths);
        }

        /// <summary>
        /// Разлочить файлы в репозитории по локальным путям к файлам в рабочей копии.
        /// </summary>
        /// <param name="localFilePaths">Локальные пути файлов для анлока.</param>
        /// <returns>Результат разлочки.</returns>
        public bool Unlock(IEnumerable<string> localFilePaths)
        {
            ValidateUtilities.CheckArgumentNullOrEmpty(localFilePaths, "localFilePaths");
            return _client.Unlock(localFilePaths);
        }

        /// <summary>
        /// Лочит файлы на сервере.
        /// </summary>
        /// <param name="localFilePaths">Локальные пути файлов для локинга.</param>
        /// <returns>Возвращает <c>true</c>, если локинг успешен, иначе <c>false</c>.</returns>
        public bool Lock(ICollection<string> localFilePaths)
        {
            ValidateUtilities.CheckArgumentNullOrEmpty(localFilePaths, "localFilePaths");
            // Always asks the client to lock with the flag set to true; callers cannot pass
            // another value.
            return _client.Lock(localFilePaths, true);
        }

        /// <summary>
        /// Возвращает локальные пути всех модифицированных и удаленных файлов по пути объекта в репозитории.
        /// </summary>
        /// <param name="workingCopyPath">Путь к рабочей копии.</param>
        /// <param name="itemLocalPath">Локальный путь к объекту.</param>
        /// <param name="itemName">Имя объекта.</param>
        /// <returns>Список путей.</returns>
        public ICollection<string> GetLocalFilePathsForLock(string workingCopyPath, string itemLocalPath, string itemName)
        {
            ValidateUtilities.CheckArgumentNullOrEmpty(workingCopyPath, "workingCopyPath");
            if (!FileUtilities.GetIsPathValid(workingCopyPath))
            {
                throw new InvalidObjectStateException(string.Format(
                    new LocalizableString(ResourceManagerName, "SourceControlManager.Exception.WorkingCopyPathIsNotValid"),
                    workingCopyPath));
            }
            ValidateUtilities.CheckArgumentNullOrEmpty(itemLocalPath, "itemLocalPath");
            // The item name may be empty but not null, while the two paths must be non-empty.
            ValidateUtilities.CheckArgumentNull(itemName, "itemName");
            return _client.GetLocalFilePathsForLock(workingCopyPath, itemLocalPath, itemName);
        }

        /// <summary>
        /// Возвращает список путей к файлам по пути рабочей копии, которые был залочены текущим пользователем.
        /// </summary>
        /// <param name="workingCopyPath">Путь к рабочей копии.</param>
        /// <returns> Список путей.</returns>
        public IEnumerable<string> GetLocalFilePathsLockedByCurrentUser(string workingCopyPath)
        {
            ValidateUtilities.CheckArgumentNullOrEmpty(workingCopyPath, "workingCopyPath");
            if (!FileUtilities.GetIsPathValid(workingCopyPath))
            {
                throw new InvalidObjectStateException(string.Format(
                    new LocalizableString(ResourceManagerName, "SourceControlManager.Exception.WorkingCopyPathIsNotValid"),
                    workingCopyPath));
            }
            // Runs the same path-validity check as the other working-copy methods, then delegates
            // to the unvalidated public variant.
            return GetLockedInWorkingCopyFilesByCurrentUser(workingCopyPath);
        }

        /// <summary>
        /// Возвращает список путей к файлам на сервере, которые был залочены текущим пользователем.
        /// </summary>
        /// <param name="workingCopyPath">Путь к рабочей копии.</param>
        /// <returns> Список путей.</returns>
        public IEnumerable<string> GetLockedFilesByCurrentUser(string workingCopyPath)
        {
            ValidateUtilities.CheckArgumentNullOrEmpty(workingCopyPath, "workingCopyPath");
            return _client.GetLockedFilesByCurrentUser(workingCopyPath);
        }

        /// <summary>
        /// Возвращает список путей к файлам в рабочей копии, которые был залочены текущим пользователем.
        /// </summary>
        /// <param name="workingCopyPath">Путь к рабочей копии.</param>
        /// <returns> Список путей.</returns>
        public IEnumerable<string> GetLockedInWorkingCopyFilesByCurrentUser(string workingCopyPath)
        {
            ValidateUtilities.CheckArgumentNullOrEmpty(workingCopyPath, "workingCopyPath");
            return _client.GetLocalFilePathsLockedByCurrentUser(workingCopyPath);
        }

        /// <summary>
        /// Возвращает признак, что элемент пакета содержит "чужую" блокировку.
        /// Чужая блокировка - блокировка архива, вложенного файла дирректории пакета или же блокировка самой папки пакета (на уровне проекта без отдельной раздачи доступов).
        /// </summary>
        /// <param name="workingCopyPath"> Путь к элементу пакета в рабочей копии.</param>
        /// <returns> Возвращает <c>true</c>, если элемент пакета содержит "чужую" блокировку.</returns>
        public bool GetIsPackageElementHasForeignLock(string workingCopyPath)
        {
            // Paths outside version control are reported as having no foreign lock, and no lock
            // query is made for them.
            return _client.GetIsUnderSourceControl(workingCopyPath) && _client.GetIsFilesHaveForeignLock(workingCopyPath);
        }

        /// <summary>
        /// Проверить, что путь существует.
        /// </summary>
        /// <param name="sourceControlFileUri">Путь к элементу в схранилище исходников.</param>
        /// <returns>Результат проверки.</returns>
        public bool Exists(Uri sourceControlFileUri)
        {
            ValidateUtilities.CheckArgumentNull(sourceControlFileUri, "sourceControlFileUri");
            return _client.Exists(sourceControlFileUri);
        }

        /// <summary>
        /// Проверяет была ли изменена пачка файлов в репозитории другим пользователем. Проверка по содержимому файла.
        /// </summary>
        /// <param name="localFilePath">Локальный путь к файлу в рабочей копии.</param>
        /// <returns>Результат проверки.</returns>
        public bool GetIsLockedByOtherUser(string localFilePath)
        {
            ValidateUtilities.CheckArgumentNullOrEmpty(localFilePath, "localFilePath");
            // Returns false, without asking the server, for files not under version control.
            return _client.GetIsUnderSourceControl(localFilePath) && _client.GetIsLockedByOtherUser(localFilePath);
        }

        /// <summary>
        /// Выполняет до коммита все изменения найденные в результате установки пакетов из кабинета.
        /// <remarks>Выполняет операции enumerateItems, таких как:
        /// - примерживание lock файлов к lock файлам,
        /// - переопределение удаленных репозиторием lock файлов файлами с локальными lock файлами,
        /// - бэкап конфликтных файлов,
        /// - удаление архивов и т.п.
        /// Операции применяются только для включенных в репозиторий черновиков.
        /// </remarks>
        /// </summary>
        /// <param name="workingCopyPath">Путь загрузки пакета.</param>
        public void ApplySourceControlChanges(string workingCopyPath)
        {
            ValidateUtilities.CheckArgumentNullOrEmpty(workingCopyPath, "workingCopyPath");
            _client.ApplySourceControlChanges(workingCopyPath);
        }

        /// <summary>
        /// Возвращает актуальный номер ревизии
        /// </summary>
        /// <param name="sourceControlUri">Ссылка на репоиторий в системе контроля версий.</param>
        /// <returns>Номер актуальной ревизии</returns>
        public int GetHeadRevisionNumber(Uri sourceControlUri)
        {
            ValidateUtilities.CheckArgumentNull(sourceControlUri, "sourceControlUri");
            return _client.GetHeadRevisionNumber(sourceControlUri);
        }

        /// <summary>
        /// Создает директорию по заданному пути при ее отсутствии.
        /// </summary>
        /// <param name="directoryUri">Ссылка на директорию в системе контроля версий.</param>
        /// <param name="logMessage">Сообщение для записи в репозиторий.</param>
        public void CreateDirectoryIfNotExist(Uri directoryUri, string logMessage = null)
        {
            ValidateUtilities.CheckArgumentNull(directoryUri, nameof(directoryUri));
            _client.CreateDirectoryIfNotExist(directoryUri, logMessage);
        }

        /// <summary>
        /// Создает директории по заданным путям при их отсутствии.
        /// </summary>
        /// <param name="directoryUries">Ссылки на директории в системе контроля версий.</param>
        /// <param name="logMessage">Сообщение для записи в репозиторий.</param>
        public void CreateDirectoriesIfNotExist(ISet<Uri> directoryUries, string logMessage = null)
        {
            ValidateUtilities.CheckArgumentNull(directoryUries, nameof(directoryUries));
            _client.CreateDirectoriesIfNotExist(directoryUries, logMessage);
        }

        #endregion
    }
}
