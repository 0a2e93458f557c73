/*
 * Typed entity for one SysRepositoryUser row. It holds a repository lookup, a user lookup, a login
 * and a password, and each value is read and written through a named column of the base entity.
 * The two lookup properties cache the entity they resolve in a private field. Each Id setter
 * clears its field, so the next read resolves the new row.
 */
namespace DorraVex.Core.Configuration
{
	using System;

	#region Class: SysRepositoryUser

	/// <summary>
	/// Credentials of a user for a repository.
	/// </summary>
	public class SysRepositoryUser : SysBaseEntity
	{

		#region Fields: Private

		/// <summary>
		/// Cache behind the SysRepository property. It is null until the first read and is reset
		/// each time SysRepositoryId is set.
		/// </summary>
		private SysRepository _sysRepository;
		private SysAdminUnit _sysAdminUnit;

		#endregion

		#region Constructors: Public

		public SysRepositoryUser(UserConnection userConnection)
			: base(userConnection) {
			SchemaName = "SysRepositoryUser";
		}

		public SysRepositoryUser(SysRepositoryUser source)
			: base(source) {
		}

		#endregion

		#region Properties: Public

		/// <summary>
		/// Identifier of the repository.
		/// </summary>
		public Guid SysRepositoryId {
			get => GetTypedColumnValue<Guid>("SysRepositoryId");
			set {
				SetColumnValue("SysRepositoryId", value);
				// Clears the cached repository so the next read of SysRepository resolves the new
				// identifier rather than returning the previous row.
				_sysRepository = null;
			}
		}

		/// <summary>
		/// Repository.
		/// </summary>
		public SysRepository SysRepository {
			// If GetEntity returns null or a different type, the cast gives null and nothing is
			// cached, so every later read asks again.
			get => _sysRepository ?? (_sysRepository = LookupColumnEntities.GetEntity("SysRepository") as SysRepository);
		}

		/// <summary>
		/// Identifier of the user.
		/// </summary>
		public Guid SysAdminUnitId {
			get => GetTypedColumnValue<Guid>("SysAdminUnitId");
			set {
				SetColumnValue("SysAdminUnitId", value);
				_sysAdminUnit = null;
			}
		}

		/// <summary>
		/// User.
		/// </summary>
		public SysAdminUnit SysAdminUnit {
			get => _sysAdminUnit ?? (_sysAdminUnit = LookupColumnEntities.GetEntity("SysAdminUnit") as SysAdminUnit);
		}

		/// <summary>
		/// Login.
		/// </summary>
		public string Login {
			get => GetTypedColumnValue<string>("Login");
			set => SetColumnValue("Login", value);
		}

		/// <summary>
		/// Password.
		/// </summary>
		public string Password {
			get => GetTypedColumnValue<string>("Password");
			set => SetColumnValue("Password", value);
		}

		#endregion

		#region Methods: Public

		public override object Clone() {
			return new SysRepositoryUser(this);
		}

		#endregion

	}

	#endregion

}
