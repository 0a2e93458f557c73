/*
 * Cached result of one role lookup: the role id, its derived culture and its member unit ids.
 */
namespace DorraVex.Core.Users
{
	using System;
	using System.Collections.Generic;
	using System.Globalization;

	internal class RoleInfo
	{

		#region Properties: Public

		public Guid Id { get; set; }

		public CultureInfo Culture { get; set; }

		public IList<Guid> UsersInRole { get; set; }

		#endregion
		
	}
}
