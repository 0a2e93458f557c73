namespace DorraVex.Core.DB
{
	using System;

	/// <summary>
	/// Source of right to record.
	/// </summary>
	[Serializable]
	public class EntitySchemaRecordRightSource
	{
		/// <summary>
		/// Each property holds one identifier per kind of right source; none of them is validated
		/// here.
		/// </summary>
		public Guid Author {get;set;}

		public Guid Def {get; set;}

		public Guid Manual { get;set; }

		public Guid Owner { get;set; }

	}
}
