namespace DorraVex.Core.Metadata
{

	/// <summary>
	/// Reads and removes the content parts held in schema metadata.
	/// </summary>
	internal interface IMetadataContentManager
	{

		#region Methods: Public

		/// <summary>
		/// Gets body from metadata.
		/// </summary>
		/// <param name="metadata">Metadata string.</param>
		string GetBody(string metadata);

		/// <summary>
		/// Returns metadata without body.
		/// </summary>
		/// <param name="metadata">Metadata string.</param>
		string GetMetadataWithoutBody(string metadata);

		/// <summary>
		/// Gets less from metadata.
		/// </summary>
		/// <param name="metadata">Metadata string.</param>
		string GetLess(string metadata);

		/// <summary>
		/// Returns metadata without less.
		/// </summary>
		/// <param name="metadata">Metadata string.</param>
		string GetMetadataWithoutLess(string metadata);

		/// <summary>
		/// Returns true if given content are equal.
		/// </summary>
		/// <param name="valueOne">First content.</param>
		/// <param name="valueTwo">Second content.</param>
		bool GetAreContentsEqual(string valueOne, string valueTwo);

		#endregion

	}
}
