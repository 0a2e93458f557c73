/*
 * Defines the Account lookup. The schema class sets its identifier, name and parent schema
 * identifier, and creates Account entities on request. The entity class records its schema name.
 * Both classes clone through copy constructors.
 */
using System;
using DorraVex.Common;

namespace DorraVex.Core.Configuration
{
	#region Class: AccountSchema
	public class AccountSchema : SysBaseLookupSchema
	{
		public AccountSchema(Entities.EntitySchemaManager entitySchemaManager): base(entitySchemaManager) {
		}

		public AccountSchema(AccountSchema source) : base(source) {
		}

		protected override void InitializeProperties() {
			// The base initialization runs first, so the assignments below are applied after it.
			base.InitializeProperties();
			UId = new Guid("25d7c1ab-1de0-4501-b402-02e0e5a72d6e");
			Name = "Account";
			ParentSchemaUId = new Guid("dd293514-679a-43a5-b682-34f087af1178");
		}

		public override Entities.Entity CreateEntity(UserConnection userConnection) {
			// Each entity is bound to the given connection.
			return new Account(userConnection);
		}

		public override object Clone() {
			return new AccountSchema(this);
		}
	}
	#endregion

	#region Class Account
	public class Account : SysBaseLookup
	{
		public Account(UserConnection userConnection) : base(userConnection) {
			SchemaName = "Account";
		}

		public Account(Account source): base(source) {
		}

		public override object Clone() {
			return new Account(this);
		}
	}
	#endregion
}
