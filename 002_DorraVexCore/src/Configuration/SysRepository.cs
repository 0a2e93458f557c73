/*
 * Typed entity for SysRepository rows. Each property reads or writes one column by its string
 * name, so Name, Address and IsActive must match the columns that SysRepositorySchema builds; that
 * schema's CreateEntity returns this class.
 */
namespace DorraVex.Core.Configuration
{
	using System;

	#region Class: SysRepository

	/// <summary>
	/// Source control repository.
	/// </summary>
	public class SysRepository : SysBaseEntity
	{

		#region Constructors: Public

		public SysRepository(UserConnection userConnection)
			: base(userConnection) {
			// Only this constructor sets SchemaName; the copy constructor leaves that to the base
			// copy.
			SchemaName = "SysRepository";
		}

		public SysRepository(SysRepository source)
			: base(source) {
		}

		#endregion

		#region Properties: Public

		/// <summary>
		/// Name.
		/// </summary>
		public string Name {
			get => GetTypedColumnValue<string>("Name");
			set => SetColumnValue("Name", value);
		}

		/// <summary>
		/// Address.
		/// </summary>
		public string Address {
			get => GetTypedColumnValue<string>("Address");
			set => SetColumnValue("Address", value);
		}

		/// <summary>
		/// Whether the repository is in use.
		/// </summary>
		public bool IsActive {
			get => GetTypedColumnValue<bool>("IsActive");
			set => SetColumnValue("IsActive", value);
		}

		#endregion

		#region Methods: Public

		public override object Clone() {
			return new SysRepository(this);
		}

		#endregion

	}

	#endregion

}
