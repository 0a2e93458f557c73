namespace DorraVex.Core.Process
{

	#region ProcessSchemaAssociationDirection

	/// <summary>
	/// Associationdirection types.
	/// </summary>
	public enum ProcessSchemaAssociationDirection
	{

		/// <summary>
		/// No direction. It is a single direction association.
		/// </summary>
		None,

		/// <summary>
		/// Marks the association direction as one. 
		/// </summary>
		One,

		/// <summary>
		/// Marks the association direction as both.
		/// </summary>
		Both
	}

	#endregion
}
