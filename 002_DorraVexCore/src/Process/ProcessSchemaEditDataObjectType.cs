namespace DorraVex.Core.Process
{
	/// <summary>
	/// Data object type.
	/// </summary>
	public enum ProcessSchemaEditDataObjectType
	{
		/// <summary>
		/// Input and Output mark a data object's direction; ObjectCollection marks a collection of
		/// objects.
		/// </summary>
		ObjectType,
		Input,
		Output,
		ObjectCollection
	}
}
