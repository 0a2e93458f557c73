/*
 * Wraps the Reminding entity so its columns can be read and written as typed properties. Every
 * property goes straight to GetTypedColumnValue or SetColumnValue with the column name, so no
 * value is cached here.
 */
namespace DorraVex.Core.Configuration
{
	using System;
	using DorraVex.Core.Entities;

	internal class Reminding : SysBaseEntity
	{
		#region Constructors: Public

		public Reminding(UserConnection userConnection) : base(userConnection)
		{
			SchemaName = "Reminding";
			// The manager name is fixed here alongside the schema name, and the copy constructor
			// does not repeat it.
			EntitySchemaManagerName = "EntitySchemaManager";
		}

		/// <summary>
		/// Accepts any SysBaseEntity, not only a Reminding, so Clone can pass itself in.
		/// </summary>
		public Reminding(SysBaseEntity source): base(source)
		{
		}

		#endregion

		#region Properties: Public

		public Guid AuthorId
		{
			get
			{
				return GetTypedColumnValue<Guid>("AuthorId");
			}
			set
			{
				SetColumnValue("AuthorId", value);
			}
		}

		public Guid ContactId
		{
			get
			{
				return GetTypedColumnValue<Guid>("ContactId");
			}
			set
			{
				SetColumnValue("ContactId", value);
			}
		}

		public Guid SourceId
		{
			get
			{
				return GetTypedColumnValue<Guid>("SourceId");
			}
			set
			{
				SetColumnValue("SourceId", value);
			}
		}

		public Guid SysEntitySchemaId
		{
			get
			{
				return GetTypedColumnValue<Guid>("SysEntitySchemaId");
			}
			set
			{
				SetColumnValue("SysEntitySchemaId", value);
			}
		}

		public Guid SubjectId
		{
			get
			{
				return GetTypedColumnValue<Guid>("SubjectId");
			}
			set
			{
				SetColumnValue("SubjectId", value);
			}
		}

		public Guid NotificationTypeId
		{
			get
			{
				return GetTypedColumnValue<Guid>("NotificationTypeId");
			}
			set
			{
				SetColumnValue("NotificationTypeId", value);
			}
		}

		/// <summary>
		/// Values go through the base entity's column store unchanged; this class does no time-zone
		/// conversion.
		/// </summary>
		public DateTime RemindTime
		{
			get
			{
				return GetTypedColumnValue<DateTime>("RemindTime");
			}
			set
			{
				SetColumnValue("RemindTime", value);
			}
		}

		public string Description
		{
			get
			{
				return GetTypedColumnValue<string>("Description");
			}
			set
			{
				SetColumnValue("Description", value);
			}
		}

		public string SubjectCaption
		{
			get
			{
				return GetTypedColumnValue<string>("SubjectCaption");
			}
			set
			{
				SetColumnValue("SubjectCaption", value);
			}
		}

		public string Hash
		{
			get
			{
				return GetTypedColumnValue<string>("Hash");
			}
			set
			{
				SetColumnValue("Hash", value);
			}
		}

		#endregion

		#region Methods: Public

		/// <summary>
		/// Returns a copy built by the copy constructor.
		/// </summary>
		public override object Clone()
		{
			return new Reminding(this);
		}

		#endregion
	}
}
