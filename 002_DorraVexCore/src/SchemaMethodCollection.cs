/*
 * Holds the methods of a schema together with one compiler reference collection shared by all of
 * them. The copy constructor copies each method and the references. The references collection is
 * created lazily on first read. The internal localization and meta-item methods forward each call
 * to every method in collection order.
 */
namespace DorraVex.Core
{
	using System.Collections.Generic;
	using System.Globalization;
	using DorraVex.Common;
	using DorraVex.Core.CodeGeneration;

	#region Class: SchemaMethodCollection

	/// <summary>
	/// Collection of schema methods with the references common to them.
	/// </summary>
	public class SchemaMethodCollection : FactoryMetaItemCollection<SchemaMethod>
	{

		#region Fields: Private

		private CodeCompilerReferenceCollection _references;

		#endregion

		#region Constructors: Public

		public SchemaMethodCollection() {
		}

		/// <summary>
		/// Deep copy: each method is copied, references too.
		/// </summary>
		public SchemaMethodCollection(SchemaMethodCollection source) {
			ParentMetaSchema = source.ParentMetaSchema;
			foreach (SchemaMethod method in source) {
				Add(new SchemaMethod(method));
			}
			// The source's references are read through its property, so the source gets an empty
			// collection if it had none; the copy then receives a new collection of its own.
			_references = new CodeCompilerReferenceCollection(source.References);
		}

		#endregion

		#region Properties: Public

		/// <summary>
		/// Gets the assembly references of the methods.
		/// </summary>
		public CodeCompilerReferenceCollection References =>
			_references ?? (_references = new CodeCompilerReferenceCollection());

		#endregion

		#region Methods: Internal

		/// <summary>
		/// Each method's group is "{group}.{Name}".
		/// </summary>
		internal void InitializeLocalizableValues(IResourceStorage storage, string resourceManagerName,
				string resourceGroupName, bool resetCachedValues = false) {
			foreach (SchemaMethod method in this) {
				// resetCachedValues is passed unchanged to every method.
				method.InitializeLocalizableValues(storage, resourceManagerName, $"{resourceGroupName}.{method.Name}",
					resetCachedValues);
			}
		}

		internal void GetMetaItems(ICollection<IMetaItem> metaItems) {
			// Items are appended to the caller's collection, which is not cleared first.
			foreach (SchemaMethod method in this) {
				method.GetMetaItems(metaItems);
			}
		}

		internal void GetLocalizableValues(ICollection<LocalizableValue> values) {
			foreach (SchemaMethod method in this) {
				method.GetLocalizableValues(values);
			}
		}

		internal void LoadLocalizableValues(IEnumerable<CultureInfo> culturesInfo) {
			foreach (SchemaMethod method in this) {
				// The same culture sequence is passed to every method.
				method.LoadLocalizableValues(culturesInfo);
			}
		}

		#endregion

	}

	#endregion

}
