namespace DorraVex.Core.Packages
{
	using System.IO;
	using System.Text;
	using System.Text.RegularExpressions;
	using DorraVex.Core.CodeGeneration;

	#region Class: SchemaCodeParser

	/// <summary>
	/// Prepares the stored source of a schema for the workspace build.
	/// </summary>
	internal static class SchemaCodeParser
	{

		#region Methods: Public

		/// <summary>
		/// Reads the source <paramref name="source"/> of <paramref name="schema"/>. When the schema is
		/// renamed by the hierarchy of its package (an extended schema), the whole-word names of its
		/// original name become its hierarchy name; the schema-name and parent-schema-name macros of the
		/// generators become the names of the schema and of its parent.
		/// </summary>
		public static string Parse(UserConnection userConnection, SchemaDescriptor schema, Stream source) {
			if (source == null) {
				return string.Empty;
			}
			string code;
			using (var reader = new StreamReader(source, Encoding.UTF8, true, 1024, true)) {
				code = reader.ReadToEnd();
			}
			if (!string.IsNullOrEmpty(schema.OriginalName) && schema.Name != schema.OriginalName) {
				code = Regex.Replace(code, @"\b" + Regex.Escape(schema.OriginalName) + @"\b", schema.Name);
			}
			code = code.Replace(CodeGenerator.SchemaNameMacros, schema.Name);
			return schema.Parent == null ? code : code.Replace(CodeGenerator.ParentSchemaNameMacros, schema.Parent.Name);
		}

		#endregion

	}

	#endregion

}
