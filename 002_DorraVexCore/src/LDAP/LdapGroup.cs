namespace DorraVex.Core.LDAP
{

	#region Class: LdapGroup

	/// <summary>
	/// Represent identity information of LDAP group.
	/// </summary>
	[System.Serializable]
	[System.Obsolete("7.12.4 | Class is not in use and will be removed in upcoming releases")]
	public struct LdapGroup
	{

		#region Fields: Public

		/// <summary>
		/// Group Id in LDAP domain.
		/// </summary>
		public string Id;

		/// <summary>
		/// Group Name.
		/// </summary>
		public string Name;

		/// <summary>
		/// Group distinguished name in LDAP domain.
		/// </summary>
		public string Dn;

		#endregion

		#region Constructors: public

		/// <summary>
		/// Initializes a new instance of <see cref="LdapGroup"/> structure.
		/// </summary>
		public LdapGroup(string id, string name, string dn) {
			// Plain field copy; none of the values is checked, so any may be null.
			Id = id;
			Name = name;
			Dn = dn;
		}

		#endregion

	}

	#endregion

}
