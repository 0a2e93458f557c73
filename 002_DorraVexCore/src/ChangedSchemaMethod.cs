namespace DorraVex.Core
{
	using System;

	#region Class: ChangedSchemaMethod

	/// <summary>
	/// Schema method changed in the designer since the schema was compiled.
	/// </summary>
	public class ChangedSchemaMethod
	{

		#region Properties: Public

		/// <summary>
		/// Gets or sets the unique identifier of the method.
		/// </summary>
		public Guid UId { get; set; }

		/// <summary>
		/// Gets or sets the name of the method.
		/// </summary>
		public string Name { get; set; }

		#endregion

	}

	#endregion

}
