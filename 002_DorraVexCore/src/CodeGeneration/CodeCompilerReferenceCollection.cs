/*
 * Keeps a list of compiler references whose paths are unique by ordinal comparison. InsertItem
 * drops any item whose path is already present, so the first reference for a path wins and later
 * ones are ignored without error. Each reference is serialized as its own object. Lookups work by
 * path or by name: the Find methods return null and the Get methods throw when nothing matches.
 * Values can also be read and written by name.
 */
namespace DorraVex.Core.CodeGeneration
{
	using System;
	using System.Collections.Generic;
	using System.Collections.ObjectModel;
	using System.Linq;
	using DorraVex.Common;

	public class CodeCompilerReferenceCollection : Collection<CodeCompilerReference>, IMetaDataSerializable
	{
		#region Constructors: Public

		public CodeCompilerReferenceCollection() {
		}

		public CodeCompilerReferenceCollection(IEnumerable<CodeCompilerReference> source){
			if (source == null) {
				return;
			}
			foreach (CodeCompilerReference compilerReference in source) {
				// New references are built from Name and the current Value rather than reusing the
				// source objects, so a reference whose value was changed gets that value as its
				// path.
				Add(compilerReference.Name, (string)compilerReference.Value);
			}
		}

		#endregion

		#region Methods: Protected

		/// <summary>
		/// Every Add and Insert passes through here; because FindByPath rejects an empty path,
		/// adding a reference with a null or empty path throws ArgumentNullOrEmptyException.
		/// </summary>
		protected override void InsertItem(int index, CodeCompilerReference item) {
			CodeCompilerReference reference = FindByPath(item.Path);
			if (reference == null) {
				base.InsertItem(index, item);
			}
		}

		#endregion

		#region Methods: Public

		public virtual void WriteMetaData(DataWriter writer) {
			foreach (CodeCompilerReference item in this) {
				writer.WriteStartObject();
				item.WriteMetaData(writer);
				writer.WriteFinishObject();
			}
		}

		public virtual void ReadMetaData(DataReader reader) {
			// Existing items are cleared first, so reading replaces the contents instead of
			// merging.
			Clear();
			while (reader.ReadNextCollectionItem()) {
				var item = new CodeCompilerReference();
				// ReadInto and ReadOut bracket each item so the item's ReadMetaData sees only its
				// own properties; an item whose path repeats an earlier one is dropped by
				// InsertItem.
				reader.ReadInto();
				item.ReadMetaData(reader);
				Add(item);
				reader.ReadOut();
			}
		}

		public CodeCompilerReference FindByPath(string path) {
			if (string.IsNullOrEmpty(path)) {
				throw new ArgumentNullOrEmptyException("path");
			}
			return this.FirstOrDefault(reference => reference.Path.Equals(path, StringComparison.Ordinal));
		}

		public CodeCompilerReference GetByPath(string path) {
			if (string.IsNullOrEmpty(path)) {
				throw new ArgumentNullOrEmptyException("path");
			}
			foreach (CodeCompilerReference item in this) {
				if (string.CompareOrdinal(item.Path, path) == 0) {
					return item;
				}
			}
			throw new ItemNotFoundException(
				(string)new LocalizableString("DorraVex.Core", "Common.Exception.ItemByPathNotFound"), path);
		}

		public CodeCompilerReference FindByName(string name) {
			if (string.IsNullOrEmpty(name)) {
				throw new ArgumentNullOrEmptyException("name");
			}
			return this.FirstOrDefault(reference => reference.Name.Equals(name, StringComparison.Ordinal));
		}

		public CodeCompilerReference GetByName(string name) {
			if (string.IsNullOrEmpty(name)) {
				throw new ArgumentNullOrEmptyException("name");
			}
			foreach (CodeCompilerReference item in this) {
				if (string.CompareOrdinal(item.Name, name) == 0) {
					return item;
				}
			}
			throw new ItemNotFoundException(
				(string)new LocalizableString("DorraVex.Core", "Common.Exception.ItemByNameNotFound"), name);
		}

		/// <summary>
		/// GetByName throws when the name is missing; the default only covers a reference whose
		/// value is null.
		/// </summary>
		public T GetValueByName<T>(string codeCompilerReferenceName, T defValue) {
			CodeCompilerReference compilerReference = GetByName(codeCompilerReferenceName);
			return compilerReference.GetValue(defValue);
		}

		public T GetValueByName<T>(string codeCompilerReferenceName) {
			CodeCompilerReference compilerReference = GetByName(codeCompilerReferenceName);
			return compilerReference.GetValue<T>();
		}

		public object GetValueByName(string codeCompilerReferenceName) {
			CodeCompilerReference compilerReference = GetByName(codeCompilerReferenceName);
			return compilerReference.Value;
		}

		public void SetValueByName(string name, object value) {
			CodeCompilerReference compilerReference = GetByName(name);
			// Goes through the converting setter, so non-string values are stored as strings.
			compilerReference.Value = value;
		}

		public void ParseObject(object parsingObject) {
			if (parsingObject == null) {
				throw new ArgumentNullException("parsingObject");
			}
			foreach (CodeCompilerReference parameter in this) {
				// Each reference's Name is used as a property name on the object, and the property
				// value is then turned into a string by the Value setter.
				parameter.Value = ReflectionUtilities.GetPropertyValue(parsingObject, parameter.Name);
			}
		}

		public void Add(string name, string path) {
			// If the path is already present, the existing reference keeps its name and the new
			// name is discarded.
			CodeCompilerReference compilerReference = FindByPath(path);
			if (compilerReference == null) {
				Add(new CodeCompilerReference(name, path));
			}
		}

		#endregion
	}
}
