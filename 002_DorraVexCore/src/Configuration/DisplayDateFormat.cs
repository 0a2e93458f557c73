/*
 * Gives typed access to the Format column of the DisplayDateFormat entity, and Clone copies the
 * entity through its copy constructor.
 */
namespace DorraVex.Core.Configuration
{
	using DorraVex.Common;
	using DorraVex.Core;
	using DorraVex.Core.Entities;
	using DorraVex.Core.DB;

	/// <exclude/>
	public class DisplayDateFormat : SysBaseEntity
	{
		#region Constructors: Public
	
		public DisplayDateFormat(UserConnection userConnection) : base(userConnection)
		{
			SchemaName = "DisplayDateFormat";
		}

		public DisplayDateFormat(DisplayDateFormat source)
			: base(source)
		{
		}
		#endregion

		#region Properties: Public

		public string Format
		{
			get
			{
				return GetTypedColumnValue<string>("Format");
			}
			set
			{
				SetColumnValue("Format", value);
			}
		}
		
		#endregion


		#region Methods: Public

		public override object Clone() {
			return new DisplayDateFormat(this);
		}

		#endregion

	}
}
