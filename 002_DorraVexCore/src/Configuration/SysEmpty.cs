/*
 * Maps the SysEmpty table to an entity whose one typed property, Id, reads and writes the Id
 * column through the base Entity's column storage, and Clone copies through the copy constructor.
 */
namespace DorraVex.Core.Configuration
{
	#region Class: SysEmpty

	using System;
	
	using DorraVex.Core;
	using DorraVex.Core.DB;
	using DorraVex.Core.Entities;


	/// <summary>
	/// Класс SysEmpty реализует сущности БД Пустые значения (таблица SysEmpty).
	/// </summary>
	public class SysEmpty : Entity
	{
		
		#region Constructors: Public
	
		public SysEmpty(UserConnection userConnection) : base(userConnection)
		{
			// Binds the instance to the SysEmpty schema.
			SchemaName = "SysEmpty";
		}

		public SysEmpty(SysEmpty source) : base(source)
		{
		}

		#endregion
		
		#region Properties: Public
		
			
		/// <exclude/>
		public System.Guid Id
		{
			get
			{
				return GetTypedColumnValue<System.Guid>("Id");
			}
			set
			{ SetColumnValue("Id", value); }
		}

		#endregion

		#region Methods: Public

		public override object Clone() {
			return new SysEmpty(this);
		}
	
		#endregion
	}

	#endregion

}
