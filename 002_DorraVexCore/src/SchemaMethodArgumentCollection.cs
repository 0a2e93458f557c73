/*
 * Holds the argument list of a schema method. The copy constructor copies each argument through
 * the argument's own copy constructor and keeps the same parent schema. The internal localization
 * and meta-item methods forward to every argument in collection order. ToString turns the list
 * into C# parameter-list text.
 */
namespace DorraVex.Core
{
	using System.Collections.Generic;
	using DorraVex.Common;

	#region Class: SchemaMethodArgumentCollection

	/// <summary>
	/// Collection of schema method arguments.
	/// </summary>
	public class SchemaMethodArgumentCollection : FactoryMetaItemCollection<SchemaMethodArgument>
	{

		#region Constructors: Public

		public SchemaMethodArgumentCollection() {
		}

		/// <summary>
		/// Deep copy: each argument is copied.
		/// </summary>
		public SchemaMethodArgumentCollection(SchemaMethodArgumentCollection source) {
			ParentMetaSchema = source.ParentMetaSchema;
			// The parent schema is assigned before any argument is added, and each argument is
			// copied rather than shared with the source.
			foreach (SchemaMethodArgument argument in source) {
				Add(new SchemaMethodArgument(argument));
			}
		}

		#endregion

		#region Methods: Private

		/// <summary>
		/// The returned modifier ends with a space so it can be put directly before the type name;
		/// any direction other than Output or InputOutput yields an empty string.
		/// </summary>
		private static string GetDirectionModifier(ParameterDirection direction) {
			switch (direction) {
				case ParameterDirection.Output:
					return "out ";
				case ParameterDirection.InputOutput:
					return "ref ";
				default:
					return string.Empty;
			}
		}

		#endregion

		#region Methods: Internal

		internal void InitializeLocalizableValues(IResourceStorage storage, string resourceManagerName,
				string resourceGroupName) {
			foreach (SchemaMethodArgument argument in this) {
				// Each argument gets its own resource group, e.g. group "M.Args" and argument
				// "name" give "M.Args.name".
				argument.InitializeLocalizableValues(storage, resourceManagerName,
					$"{resourceGroupName}.{argument.Name}");
			}
		}

		internal void GetLocalizableValues(ICollection<LocalizableValue> values) {
			// Values are appended to the caller's collection, which is not cleared first.
			foreach (SchemaMethodArgument argument in this) {
				argument.GetLocalizableValues(values);
			}
		}

		internal void LoadLocalizableValues() {
			foreach (SchemaMethodArgument argument in this) {
				argument.LoadLocalizableValues();
			}
		}

		internal void GetMetaItems(ICollection<IMetaItem> metaItems) {
			foreach (SchemaMethodArgument argument in this) {
				argument.GetMetaItems(metaItems);
			}
		}

		#endregion

		#region Methods: Public

		/// <summary>
		/// Returns the arguments as a C# parameter list, e.g. "string name, params object[] values".
		/// </summary>
		public override string ToString() {
			var parameters = new List<string>();
			foreach (SchemaMethodArgument argument in this) {
				// The params modifier takes precedence, so a params argument never also gets out
				// or ref.
				string modifier = argument.IsParams ? "params " : GetDirectionModifier(argument.Direction);
				parameters.Add(modifier + argument.ValueTypeName + " " + argument.Name);
			}
			// Arguments "string name" and params "object[] values" give "string name, params
			// object[] values"; an empty collection gives an empty string.
			return string.Join(", ", parameters);
		}

		#endregion

	}

	#endregion

}
