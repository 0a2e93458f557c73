namespace DorraVex.Core.Process
{
	using System;

	/// <summary>
	/// Represents base event agruments for a process schema.
	/// </summary>
	/// <typeparam name="TBaseProcessSchema">The base process model schema.</typeparam>
	public class BaseProcessSchemaModificationEventArgs<TBaseProcessSchema> : EventArgs
		where TBaseProcessSchema : BaseProcessSchema, ISchemaManagerSchema<TBaseProcessSchema>
	{

		#region Properties: Public

		/// <summary>
		/// Gets the meta data element of a manager element process schema that allows you to perform operations on schemas.
		/// </summary>
		public ISchemaManagerItem ActiveVersionItem { get; set; }

		/// <summary>
		/// Retrieves a process schema.
		/// </summary>
		public TBaseProcessSchema Schema { get; set; }

		#endregion

	}

}
