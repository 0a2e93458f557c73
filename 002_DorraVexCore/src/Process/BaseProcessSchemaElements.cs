/*
 * Looks up elements of a process schema by UId or by name. Every lookup walks the enumerator taken
 * from the schema's DependencyFactory and returns the first match. Find methods return null when
 * nothing matches, while Get methods throw ItemNotFoundException with a localized message.
 */
namespace DorraVex.Core.Process {

	using System;
	using System.Collections.Generic;
	using DorraVex.Common;

	#region Class: BaseProcessSchemaElements<T>

	internal class BaseProcessSchemaElements<T> : IBaseProcessSchemaElements where T : BaseProcessSchema {

		#region Constructors: Public

		public BaseProcessSchemaElements(T schema) {
			Schema = schema;
		}

		#endregion

		#region Properties: Protected

		protected T Schema { get; private set; }

		#endregion

		#region Methods: Protected

		protected BaseProcessSchemaElement Find(Func<BaseProcessSchemaElement, bool> condition) {
			// The using block disposes the enumerator whether a match returns early or the loop
			// runs to the end.
			using (var enumerator = GetEnumerator()) {
				while (enumerator.MoveNext()) {
					var element = enumerator.Current;
					if (condition(element)) {
						return element;
					}
				}

			}
			return null;
		}

		#endregion

		#region IEnumerator<BaseProcessSchemaElement>

		public IEnumerator<BaseProcessSchemaElement> GetEnumerator() {
			return Schema.DependencyFactory.ElementsEnumerator;
		}
		#endregion

		#region IEnumerator

		System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator() {
			return GetEnumerator();
		}

		#endregion

		#region Methods: Public

		public virtual BaseProcessSchemaElement FindByUId(Guid uid) {
			return Find(element => element.UId == uid);
		}

		public BaseProcessSchemaElement GetByUId(Guid uid) {
			var item = FindByUId(uid);
			if (item == null) {
				// The UId is formatted with "B" and upper-cased, so it appears in braces, e.g.
				// {3F2504E0-4F89-11D3-9A0C-0305E82C3301}.
				throw new ItemNotFoundException(string.Format(
					new LocalizableString("DorraVex.Core", "MetaItemCollection.Exception.ItemNotFoundBy.UId"),
					uid.ToString("B").ToUpper()));
			}
			return item;
		}

		public virtual BaseProcessSchemaElement FindByName(string name) {
			// String == compares ordinally, so the name must match exactly, including case.
			return Find(element => element.Name == name);
		}

		public BaseProcessSchemaElement GetByName(string name) {
			var item = FindByName(name);
			if (item != null) {
				return item;
			}
			throw new ItemNotFoundException(string.Format(
				new LocalizableString("DorraVex.Core", "MetaItemCollection.Exception.ItemNotFoundBy.Name"), name));
		}

		#endregion
	}

	#endregion
}
