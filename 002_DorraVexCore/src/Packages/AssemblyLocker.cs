namespace DorraVex.Core.Packages
{
	#region Using Directives

	using System.Collections.Generic;
	using System;
	using DorraVex.Common;

	#endregion

	/// <summary>
	/// –ö–ª–∞—Å—Å –¥–ª—è –±–ª–æ–∫–∏—Ä–æ–≤–∫–∏ –∏ —Ä–∞–∑–±–ª–æ–∫–∏—Ä–æ–≤–∫–∏ –∫–ª–∞—Å—Å–æ–≤ –∏ —Å–±–æ—Ä–æ–∫
	/// </summary>
	internal class AssemblyLocker: PackageElementLocker
	{
		#region Constructors: Public

		public AssemblyLocker(UserConnection userConnection, bool useAppSettings, ILockerManager lockerManager,
				IDBLockerManager dbLockerManager)
				: base(userConnection, useAppSettings, lockerManager,
			dbLockerManager) {
			// Sealed, so the names set by this constructor cannot be replaced by a subclass
			// override.
			GenerateUnlockElementsMethodNames();
		}

		/// <summary>
		/// userConnection must not be null, because its AppConnection is read while the arguments
		/// are built.
		/// </summary>
		public AssemblyLocker(UserConnection userConnection, bool useAppSettings)
				: this(userConnection, useAppSettings, SourceControlUtilities.CreateLockerManager(userConnection),
			new WorkspaceUtilities(userConnection.AppConnection)) {
		}

		/// <summary>
		/// useAppSettings defaults to true.
		/// </summary>
		public AssemblyLocker(UserConnection userConnection)
			: this(userConnection, true) {
			
		}

		#endregion

		#region Methods: Protected
		
		/// <summary>
		/// –°–æ–∑–¥–∞–µ—Ç —Å—Å—ã–ª–∫–∏ –Ω–∞ –º–µ—Ç–æ–¥—ã —Ä–∞–∑–±–ª–æ–∫–∏—Ä–æ–≤–∫–∏ —Å–±–æ—Ä–æ–∫.
		/// </summary>
		protected sealed override void GenerateUnlockElementsMethodNames() {
			// The three placeholders are wrapped in literal quotes, so each argument reaches the
			// client call as a string literal.
			ContinueWithUnlockElementMethodName = "DorraVex.AjaxMethods.ContinueWithUnlockAssembly(\"{0}\",\"{1}\",\"{2}\")" ;
			// This client call takes no arguments.
			ContinueWithUnlockElementsMethodName = "DorraVex.AjaxMethods.ContinueWithUnlockAssemblies()";
		}

		/// <summary>
		/// –ë–ª–æ–∫–∏—Ä—É–µ—Ç —Å–±–æ—Ä–∫—É –≤ —Ö—Ä–∞–Ω–∏–ª–∏—â–µ –∏—Å—Ö–æ–¥–Ω—ã—Ö –∫–æ–¥–æ–≤.
		/// </summary>
		/// <param name="packageName">–ò–º—è –ø–∞–∫–µ—Ç–∞, –∫ –∫–æ—Ç–æ—Ä–æ–º—É –ø—Ä–∏–Ω–∞–¥–ª–µ–∂–∏—Ç —Å–±–æ—Ä–∫–∞.</param>
		/// <param name="elementName">–ò–º—è —Å–±–æ—Ä–∫–∏.</param>
		/// <param name="errorMessage">–û–ø–∏—Å–∞–Ω–∏–µ –æ—à–∏–±–∫–∏, –µ—Å–ª–∏ —Å–±–æ—Ä–∫–∞ –Ω–µ –∑–∞–±–ª–æ–∫–∏—Ä–æ–≤–∞–Ω–∞.</param>
		/// <returns>–£—Å–ø–µ—à–Ω–æ—Å—Ç—å –±–ª–æ–∫–∏—Ä–æ–≤–∫–∏.</returns>
		protected bool TryLockAssembly(string packageName, string elementName, out string errorMessage) {
			return LockerManager.TryLockAssembly(packageName, elementName, out errorMessage);
		}

		/// <summary>
		/// –ë–ª–æ–∫–∏—Ä—É–µ—Ç —Å–±–æ—Ä–∫–∏ –≤ —Ö—Ä–∞–Ω–∏–ª–∏—â–µ –∏—Å—Ö–æ–¥–Ω—ã—Ö –∫–æ–¥–æ–≤.
		/// </summary>
		/// <param name="packageElementsInfo">–ò–Ω—Ñ–æ—Ä–º–∞—Ü–∏—è –æ —Å–±–æ—Ä–∫–∞—Ö.</param>
		/// <param name="errorMessage">–û–ø–∏—Å–∞–Ω–∏–µ –æ—à–∏–±–∫–∏ –µ—Å–ª–∏ —Å–±–æ—Ä–∫–∏ –Ω–µ –∑–∞–±–ª–æ–∫–∏—Ä–æ–≤–∞–Ω—ã.</param>
		/// <returns>–£—Å–ø–µ—à–Ω–æ—Å—Ç—å –±–ª–æ–∫–∏—Ä–æ–≤–∫–∏.</returns>
		protected bool TryLockAssemblies(IEnumerable<PackageElementInfo> packageElementsInfo, out string errorMessage) {
			return LockerManager.TryLockAssemblies(packageElementsInfo, out errorMessage);
		}
		/// <summary>
		/// –ë–ª–æ–∫–∏—Ä—É–µ—Ç —Å–±–æ—Ä–∫–∏ –≤ —Ö—Ä–∞–Ω–∏–ª–∏—â–µ –∏—Å—Ö–æ–¥–Ω—ã—Ö –∫–æ–¥–æ–≤ –∏ –≤ –ë–î.
		/// </summary>
		/// <param name="packageElementsInfo">–ò–Ω—Ñ–æ—Ä–º–∞—Ü–∏—è –æ —Å–±–æ—Ä–∫–∞—Ö.</param>
		/// <param name="elementIds">–ò–¥–µ–Ω—Ç–∏—Ñ–∏–∫–∞—Ç–æ—Ä—ã —Å–±–æ—Ä–æ–∫.</param>
		/// <param name="errorMessage">–°–æ–æ–±—â–µ–Ω–∏–µ –æ–± –æ—à–∏–±–∫–µ.</param>
		/// <returns>–§–ª–∞–≥, —É–∫–∞–∑—ã–≤–∞—é—â–∏–π –ø–æ–ª—É—á–∏–ª–∞—Å—å –ª–∏ –ø–æ–ø—ã—Ç–∫–∞ –±–ª–æ–∫–∏—Ä–æ–≤–∫–∏ —Å–±–æ—Ä–æ–∫.</returns>
		protected override bool TryLockElements(IEnumerable<PackageElementInfo> packageElementsInfo,
				IEnumerable<Guid> elementIds, out string errorMessage) {
			// This is needed because when the list is empty, the short-circuit skips the call that
			// would otherwise assign errorMessage.
			errorMessage = string.Empty;
			// An empty or null list returns false with an empty message, and nothing is locked.
			// The database flags are set only after the repository lock succeeds, so a failed
			// repository lock never leaves assemblies flagged as locked.
			if (!CollectionUtilities.IsNullOrEmpty(packageElementsInfo) &&
				TryLockElementsInSvnOnly(packageElementsInfo, out errorMessage)) {
				// elementIds is taken apart from packageElementsInfo, so callers must pass ids for
				// the same assemblies.
				DBLockerManager.SetElementsIsLockedStatus(elementIds, true, PackageStorageObjectType.Sources);
				return true;
			}

			return false;
		}

		/// <summary>
		/// –†–∞–∑–±–ª–æ–∫–∏—Ä—É–µ—Ç —Å–±–æ—Ä–∫–∏ –≤ —Ö—Ä–∞–Ω–∏–ª–∏—â–µ –∏—Å—Ö–æ–¥–Ω—ã—Ö –∫–æ–¥–æ–≤.
		/// </summary>
		/// <param name="packageElementsInfo">–ò–Ω—Ñ–æ—Ä–º–∞—Ü–∏—è –æ —Å–±–æ—Ä–∫–∞—Ö.</param>
		/// <param name="elementIds">–ò–¥–µ–Ω—Ç–∏—Ñ–∏–∫–∞—Ç–æ—Ä—ã —Å–±–æ—Ä–æ–∫.</param>
		protected override void UnlockElements(IEnumerable<PackageElementInfo> packageElementsInfo,
				IEnumerable<Guid> elementIds) {
			// The repository is unlocked first, then the database flags are cleared. Neither
			// call's outcome is checked here.
			LockerManager.UnlockElements(packageElementsInfo, PackageStorageObjectType.Sources);
			DBLockerManager.SetElementsIsLockedStatus(elementIds, false, PackageStorageObjectType.Sources);
		}

		#endregion
		
		#region Methods: Internal
		
		internal override bool TryLockElementsInSvnOnly(IEnumerable<PackageElementInfo> packageElementsInfo, out string errorMessage) {
			// Locks in the repository only and leaves the database flags untouched.
			return TryLockElementsInSvnOnly(packageElementsInfo, TryLockAssemblies, out errorMessage);
		}

		#endregion

		#region Methods: Protected internal

		/// <summary>
		/// –ë–ª–æ–∫–∏—Ä—É–µ—Ç —Å–±–æ—Ä–∫—É –≤ —Ö—Ä–∞–Ω–∏–ª–∏—â–µ –∏—Å—Ö–æ–¥–Ω—ã—Ö –∫–æ–¥–æ–≤ –∏ –ë–î.
		/// </summary>
		/// <param name="packageName">–ò–º—è –ø–∞–∫–µ—Ç–∞, –∫ –∫–æ—Ç–æ—Ä–æ–º—É –ø—Ä–∏–Ω–∞–¥–ª–µ–∂–∏—Ç —Å–±–æ—Ä–∫–∞.</param>
		/// <param name="elementName">–ò–º—è —Å–±–æ—Ä–∫–∏.</param>
		/// <param name="elementId">–ò–¥–µ–Ω—Ç–∏—Ñ–∏–∫–∞—Ç–æ—Ä —Å–±–æ—Ä–∫–∏.</param>
		/// <param name="errorMessage">–°–æ–æ–±—â–µ–Ω–∏–µ –æ–± –æ—à–∏–±–∫–µ.</param>
		/// <returns>–§–ª–∞–≥, —É–∫–∞–∑—ã–≤–∞—é—â–∏–π –ø–æ–ª—É—á–∏–ª–∞—Å—å –ª–∏ –ø–æ–ø—ã—Ç–∫–∞ –±–ª–æ–∫–∏—Ä–æ–≤–∫–∏ —Å–±–æ—Ä–∫–∏.</returns>
		protected internal override bool TryLockElement(string packageName, string elementName, Guid elementId,
				out string errorMessage) {
			// The database update is passed as a lambda, so it runs only when the base method
			// invokes it.
			return TryLockElement(packageName, elementName, elementId, () => DBLockerManager.SetAssemblyIsLockedStatus(elementId, true), TryLockAssembly,
				out errorMessage);
		}
		#endregion

		#region Methods: Public

		/// <summary>
		/// –ü—Ä–æ–≤–µ—Ä—è–µ—Ç –ø—Ä–∏–Ω–∞–¥–ª–µ–∂–Ω–æ—Å—Ç—å —Å–±–æ—Ä–∫–∏ –∫ PackageName.
		/// </summary>
		/// <param name="packageName">–ò–º—è –ø–∞–∫–µ—Ç–∞.</param>
		/// <param name="elementName">–ò–º—è —Å–±–æ—Ä–∫–∏.</param>
		/// <returns>–£–∫–∞–∑—ã–≤–∞–µ—Ç —Å—É—â–µ—Å—Ç–≤—É–µ—Ç –ª–∏ —Å–±–æ—Ä–∫–∞ –≤ —Ö—Ä–∞–Ω–∏–ª–∏—â–µ.</returns>
		public override bool ElementExists(string packageName, string elementName) {
			// Looks in the repository only, not at the database flags.
			return LockerManager.AssemblyExists(packageName, elementName);
		}

		/// <summary>
		/// –†–∞–∑–±–ª–æ–∫–∏—Ä—É–µ—Ç —Å–±–æ—Ä–∫—É –≤ —Ö—Ä–∞–Ω–∏–ª–∏—â–µ –∏—Å—Ö–æ–¥–Ω—ã—Ö –∫–æ–¥–æ–≤ –∏ –≤ –ë–î.
		/// </summary>
		/// <param name="packageName">–ò–º—è –ø–∞–∫–µ—Ç–∞, –∫ –∫–æ—Ç–æ—Ä–æ–º—É –ø—Ä–∏–Ω–∞–¥–ª–µ–∂–∏—Ç —Å–±–æ—Ä–∫–∞.</param>
		/// <param name="elementName">–ò–º—è —Å–±–æ—Ä–∫–∏.</param>
		/// <param name="elementId">–ò–¥–µ–Ω—Ç–∏—Ñ–∏–∫–∞—Ç–æ—Ä —Å–±–æ—Ä–∫–∏.</param>
		public override void UnlockElement(string packageName, string elementName, Guid elementId) {
			LockerManager.UnlockAssembly(packageName, elementName);
			DBLockerManager.SetAssemblyIsLockedStatus(elementId, false);
		}

		#endregion
	}
}
