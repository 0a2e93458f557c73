/*
 * Defines the Contact schema and the entity it creates. The schema first lets its
 * SysBaseLookupSchema base set up properties and columns, then overrides identity and adds an
 * Account lookup and an Email column. CreateEntity hands out Contact instances bound to this
 * schema. Contact reads and writes typed column values and caches the resolved Account entity.
 */
namespace DorraVex.Core.Configuration
{
	#region
	using System;
	using DorraVex.Common;
	using DorraVex.Core;
	using DorraVex.Core.DB;
	using DorraVex.Core.Entities;
	#endregion
	
	/// <exclude/>
	public class ContactSchema: SysBaseLookupSchema
	{
	
		public ContactSchema(EntitySchemaManager entitySchemaManager)
			: base(entitySchemaManager) { }
		
		public ContactSchema(ContactSchema source) 
			: base(source) { }
	
		/// <summary>
		/// The base runs first so that the UId, Name and ParentSchemaUId assigned afterwards
		/// replace whatever it set.
		/// </summary>
		protected override void InitializeProperties()
		{
			base.InitializeProperties();
			UId = new Guid("{16BE3651-8FE2-4159-8DD0-A803D4683DD3}");
			Name = @"Contact";
			ParentSchemaUId = new Guid("{DD293514-679A-43a5-B682-34F087AF1178}");
		}
		
		/// <summary>
		/// Columns are appended after the inherited ones, so base columns keep their order.
		/// </summary>
		protected override void InitializeColumns()
		{
			base.InitializeColumns();
			Columns.Add(CreateAccountColumn());
			Columns.Add(CreateEmailColumn());
		}
		
		/// <summary>
		/// Builds an indexed weak-reference lookup to another schema. CreatedInSchemaUId and
		/// ModifiedInSchemaUId equal this schema's own UId.
		/// </summary>
		protected virtual EntitySchemaColumn CreateAccountColumn()
		{
			EntitySchemaColumn column = new EntitySchemaColumn(this, this.DataValueTypeManager.GetInstanceByName("Lookup"))
			{
				ReferenceSchemaUId = new Guid("{25D7C1AB-1DE0-4501-B402-02E0E5A72D6E}"),
				EntitySchemaManagerName = @"SystemEntitySchemaManager",
				UId = new Guid("{5C6CA10E-1180-4C1E-8A50-55A72FF9BDD4}"),
				Name = @"Account",
				IsWeakReference = true,
				CreatedInSchemaUId = new Guid("16BE3651-8FE2-4159-8DD0-A803D4683DD3"),
				ModifiedInSchemaUId = new Guid("16BE3651-8FE2-4159-8DD0-A803D4683DD3"),
				CreatedInPackageId = new Guid("66e9e705-64b4-4dda-925e-d1e05a389eb6"),
				IsIndexed = true
			};
			return column;
		}
		
		protected virtual EntitySchemaColumn CreateEmailColumn()
		{
			EntitySchemaColumn column = new EntitySchemaColumn(this, this.DataValueTypeManager.GetInstanceByName("MediumText"))
			{
				UId = new Guid("dbf202ec-c444-479b-bcf4-d8e5b1863201"),
				Name = @"Email",
				IsIndexed = true,
				CreatedInSchemaUId = new Guid("16BE3651-8FE2-4159-8DD0-A803D4683DD3"),
				ModifiedInSchemaUId = new Guid("16BE3651-8FE2-4159-8DD0-A803D4683DD3"),
				CreatedInPackageId = new Guid("66e9e705-64b4-4dda-925e-d1e05a389eb6")
			};
			return column;
		}	

		/// <summary>
		/// Setting Schema ties each new entity to this instance rather than to a schema looked up
		/// by name.
		/// </summary>
		public override Entity CreateEntity(UserConnection userConnection)
		{
			return new Contact(userConnection) { Schema = this }; 
		}
		
		public override object Clone()
		{
			return new ContactSchema(this);
		}
	}
	/// <exclude/>
	public class Contact : SysBaseLookup
	{
		/// <summary>
		/// Cache for the Account getter; it stays null until the first lookup succeeds.
		/// </summary>
		private Account _account;

		public Contact(UserConnection userConnection) : base(userConnection)
		{
			SchemaName = "Contact";
		}

		public Contact(Contact source): base(source)
		{ }

		/// <summary>
		/// Account identifier (look up).
		/// </summary>
		public Guid AccountId
		{
			get
			{
				return this.GetTypedColumnValue<Guid>("AccountId");
			}
			set
			{
				SetColumnValue("AccountId", value);
				// A new id makes any cached entity stale, so the cache is dropped and the next
				// Account read resolves the entity again.
				this._account = null;
			}
		}

		/// <summary>
		/// Account (look up).
		/// </summary>
		public string AccountName
		{
			get
			{
				return this.GetTypedColumnValue<string>("AccountName");
			}
			set
			{
				SetColumnValue("AccountName", value);
				// The name is copied into the cached entity instead of clearing it, so the cache
				// and the column agree without a fresh lookup.
				if(_account != null)
				{
					_account.Name = value;
				}
			}
		}

		/// <summary>
		/// Account lookup.
		/// </summary>
		public Account Account
		{
			get
			{
				// If GetEntity returns something other than an Account, the cast gives null,
				// nothing is cached, and the lookup runs again on the next read.
				return this._account ?? (_account = this.LookupColumnEntities.GetEntity("Account") as Account);
			}
		}

		/// <summary>
		/// Email.
		/// </summary>
		public string Email
		{
			get
			{
				return this.GetTypedColumnValue<string>("Email");
			}
			set
			{
				SetColumnValue("Email", value);
			}
		}

		public override object Clone()
		{
			return new Contact(this);
		}
	}

}
