namespace DorraVex.Core.Users
{
	using System;
	using System.Collections.Generic;
	using System.Globalization;

	/// <summary>
	/// Represents admin unit repository interface.
	/// </summary>
	internal interface IAdminUnitRepository
	{
		/// <summary>
		/// Maps a contact to its admin unit id.
		/// </summary>
		Guid GetAdminUnitIdByContactId(Guid contactId);

		/// <summary>
		/// Returns every admin unit id belonging to the given role.
		/// </summary>
		IList<Guid> GetAdminUnitIdsByRoleId(Guid roleId);

		/// <summary>
		/// Finds manager for specified contact in organizational structure.
		/// </summary>
		/// <param name="contactId">
		/// Unique contact identifier which is used to find its supperior in organizational structure.
		/// </param>
		/// <returns>
		/// Returns contact identifier of manager.
		/// In case of any errors returns <see cref="Guid.Empty"/>.
		/// </returns>
		Guid GetManagerContactId(Guid contactId);

		/// <summary>
		/// Culture configured for the contact's user; the Find prefix, like FindCultureByRoleId,
		/// suggests null when none is set.
		/// </summary>
		CultureInfo FindCultureByContactId(Guid contactId);

		/// <summary>
		/// Gets default <see cref="CultureInfo"/> for specified role row id.
		/// </summary>
		/// <param name="roleId">The role row id.</param>
		/// <returns>Default <see cref="CultureInfo"/> for specified role or null.</returns>
		CultureInfo FindCultureByRoleId(Guid roleId);
	}
}
