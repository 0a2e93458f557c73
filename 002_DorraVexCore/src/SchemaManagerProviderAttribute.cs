namespace DorraVex.Core
{
	using System;

	#region Class: SchemaManagerProviderAttribute

	/// <summary>
	/// Marks a property whose value is the manager of the given name, taken from the manager provider.
	/// </summary>
	[AttributeUsage(AttributeTargets.Property)]
	public sealed class SchemaManagerProviderAttribute : Attribute
	{

		#region Constructors: Public

		/// <summary>
		/// Initializes a new instance with the name of the manager.
		/// </summary>
		/// <param name="managerName">Name of the manager.</param>
		public SchemaManagerProviderAttribute(string managerName) {
			ManagerName = managerName;
		}

		#endregion

		#region Properties: Public

		/// <summary>
		/// Gets the name of the manager.
		/// </summary>
		public string ManagerName { get; }

		#endregion

	}

	#endregion

}
