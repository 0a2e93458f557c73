namespace DorraVex.Core.DesignMode
{
	using DorraVex.Common;
	using DorraVex.Core.Configuration;
	using DorraVex.IO;
	using System;
	using System.Collections.Generic;
	using System.Collections.ObjectModel;
	using System.IO;

	/// <summary>
	/// Provides main members for composite controls.
	/// </summary>
	internal abstract class BaseComposite<T>
	{

		/// <summary>
		/// Collection of child items.
		/// </summary>
		private readonly Collection<T> _providers;

		/// <summary>
		/// Initializes a new instance of the <see cref="BaseComposite{T}" /> class.
		/// </summary>
		/// <param name="item">Child composite item.</param>
		protected BaseComposite(T item) {
			// The composite always holds at least the item given to the constructor, which is
			// first in order.
			_providers = new Collection<T> {item
			};
		}

		/// <summary>
		/// Gets collection of child items.
		/// </summary>
		/// <value>Collection of child items.</value>
		internal IEnumerable<T> Providers {
			get {
				return _providers;
			}
		}

		/// <summary>
		/// Adds new child items.
		/// </summary>
		/// <param name="item">Child composite item.</param>
		public virtual void AddNext(T item) {
			// Items run in the order they were added.
			_providers.Add(item);
		}
	}
}

namespace DorraVex.Core.DesignMode
{
	using DorraVex.Common;
	using DorraVex.Core.Configuration;
	using DorraVex.IO;
	using System;
	using System.IO;

	/// <summary>
	/// Provides composite control over the <see cref="ISchemaChanger" /> object.
	/// </summary>
	/// <remarks>
	/// Composite template is used in design mode for correct serialization or deserialization of objects.
	/// Use the composite design template to redefine objects behavior in design and runtime modes.
	/// </remarks>
	/// <seealso cref="BaseComposite{T}" />
	internal class CompositeSchemaChanger: BaseComposite<ISchemaChanger>, ISchemaChanger
	{

		/// <summary>
		/// Initializes a new instance of the <see cref="CompositeSchemaChanger" /> class.
		/// </summary>
		/// <param name="item">Child composite item.</param>
		public CompositeSchemaChanger(ISchemaChanger item) : base(item) {
		}

		/// <summary>
		/// Creates new transaction.
		/// </summary>
		public void StartTransaction() {
			// Each action is applied to every changer in order. If one throws, the later changers
			// are skipped, so transactions may be left started on some changers and not on others.
			foreach (ISchemaChanger changer in Providers) {
				changer.StartTransaction();
			}
		}

		/// <summary>
		/// Commits transaction.
		/// </summary>
		public void CommitTransaction() {
			foreach (ISchemaChanger changer in Providers) {
				changer.CommitTransaction();
			}
		}

		/// <summary>
		/// Rolls back transaction.
		/// </summary>
		public void RollbackTransaction() {
			foreach (ISchemaChanger changer in Providers) {
				changer.RollbackTransaction();
			}
		}

		/// <summary>
		/// Releases all resources that are used.
		/// </summary>
		public void Dispose() {
			// If one Dispose throws, the changers after it are not disposed.
			foreach (ISchemaChanger changer in Providers) {
				changer.Dispose();
			}
		}

		/// <summary>
		/// Saves schema.
		/// </summary>
		/// <param name="schema">Schema.</param>
		public void SaveItem(SysSchema schema) {
			foreach (ISchemaChanger changer in Providers) {
				changer.SaveItem(schema);
			}
		}

		/// <summary>Saves the meta information to the cache.</summary>
		/// <param name="metaData">Meta-information.</param>
		/// <param name="sysSchema">Schema.</param>
		public void SaveMetaData(Stream metaData, SysSchema sysSchema) {
			// Every changer gets the same stream. A changer that reads it to the end, or closes
			// it, leaves the later changers without data unless they reset it.
			foreach (ISchemaChanger changer in Providers) {
				changer.SaveMetaData(metaData, sysSchema);
			}
		}

		/// <summary>
		/// Saves schema data to the SysSchemaExtraProperties table.
		/// </summary>
		/// <param name="item">Schema manager item.</param>
		public void SaveExtraProperties(ISchemaManagerItem item) {
			foreach (ISchemaChanger changer in Providers) {
				changer.SaveExtraProperties(item);
			}
		}
	}

	/// <summary>
	/// Provides composite control over the <see cref="ISchemaContentReader" /> object.
	/// </summary>
	/// <remarks>
	/// Composite template is used in design mode for correct serialization or deserialization of objects.
	/// Use the composite design template to redefine objects behavior in design and runtime modes.
	/// </remarks>
	/// <seealso cref="BaseComposite{T}" />
	internal class CompositeSchemaContentReader: BaseComposite<ISchemaContentReader>, ISchemaContentReader
	{

		/// <summary>
		/// Initializes a new instance of the <see cref="CompositeSchemaContentReader" /> class.
		/// </summary>
		/// <param name="item">Child composite item.</param>
		public CompositeSchemaContentReader(ISchemaContentReader item) : base(item) {
		}

		/// <summary>Gets a stream.</summary>
		/// <param name="readContent">Method to read contents.</param>
		/// <returns>Stream.</returns>
		private Stream GetStream(Func<ISchemaContentReader, Stream> readContent) {
			// The first reader that returns a non-null stream wins. Later readers are not called,
			// and null means that none of them had the content.
			foreach (ISchemaContentReader schemaContentReader in Providers) {
				Stream stream = readContent(schemaContentReader);
				if (stream != null) {
					return stream;
				}
			}
			return null;
		}

		/// <summary>
		/// Reads item's dependencies.
		/// </summary>
		/// <param name="item">Schema managed item.</param>
		/// <param name="dependencies">Collection of dependencies.</param>
		public bool ReadDependencies(MetaItem item, ClientUnitSchemaDependencyCollection dependencies) {
			// Stops at the first reader that reports success. The dependencies may already hold
			// entries added by readers that failed before it.
			foreach (ISchemaContentReader schemaContentReader in Providers) {
				if (schemaContentReader.ReadDependencies(item, dependencies)) {
					return true;
				}
			}
			return false;
		}

		/// <summary>Reads the .js file.</summary>
		/// <param name="schema">Schema.</param>
		/// <returns>Stream.</returns>
		public Stream ReadJs(ItemDescriptor schema) {
			return GetStream(schemaContentReader => schemaContentReader.ReadJs(schema));
		}

		/// <summary>Reads the .less file.</summary>
		/// <param name="schema">Schema.</param>
		/// <returns>Stream.</returns>
		public Stream ReadLess(ItemDescriptor schema) {
			return GetStream(schemaContentReader => schemaContentReader.ReadLess(schema));
		}

		/// <summary>Reads the .cs file.</summary>
		/// <param name="schema">Schema.</param>
		/// <returns>Stream.</returns>
		public Stream ReadCs(ItemDescriptor schema) {
			return GetStream(schemaContentReader => schemaContentReader.ReadCs(schema));
		}
	}

	/// <summary>
	/// Provides composite control over the <see cref="ISchemaContentSaver" /> object.
	/// </summary>
	/// <remarks>
	/// Composite template is used in design mode for correct serialization or deserialization of objects.
	/// Use the composite design template to redefine objects behavior in design and runtime modes.
	/// </remarks>
	/// <seealso cref="BaseComposite{T}" />
	internal class CompositeSchemaContentSaver: BaseComposite<ISchemaContentSaver>, ISchemaContentSaver
	{

		/// <summary>
		/// Initializes a new instance of the <see cref="CompositeSchemaContentSaver" /> class.
		/// </summary>
		/// <param name="item">Child composite item.</param>
		public CompositeSchemaContentSaver(ISchemaContentSaver item) : base(item) {
		}

		/// <summary>
		/// Saves item's dependencies.
		/// </summary>
		/// <param name="descriptor">The output manager item.</param>
		/// <param name="dependencyCollection">Collection of dependencies.</param>
		public void SaveDependencies(IManagerItem descriptor, ClientUnitSchemaDependencyCollection dependencyCollection) {
			Providers.ForEach(item => {
				item.SaveDependencies(descriptor, dependencyCollection);
			});
		}

		/// <summary>Saves a content of the .js file.</summary>
		/// <param name="schema">Schema.</param>
		/// <param name="content">Content of the .js file.</param>
		public void SaveJs(ItemDescriptor schema, Stream content) {
			// All savers share the same content stream, so its position after one saver affects
			// the next.
			Providers.ForEach(item => {
				item.SaveJs(schema, content);
			});
		}

		/// <summary>Saves a content of the .less file.</summary>
		/// <param name="schema">Schema.</param>
		/// <param name="content">Content of the .less file.</param>
		public void SaveLess(ItemDescriptor schema, Stream content) {
			Providers.ForEach(item => {
				item.SaveLess(schema, content);
			});
		}

		/// <summary>Saves a content of the .cs file.</summary>
		/// <param name="schema">Schema.</param>
		/// <param name="content">Content of the .cs file.</param>
		public void SaveCs(ItemDescriptor schema, Stream content) {
			Providers.ForEach(item => {
				item.SaveCs(schema, content);
			});
		}
	}
}
