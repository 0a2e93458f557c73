/*
 * Holds the persisted facts about one client unit schema item: hashes of its body and localizable
 * strings, its type, whether it has CSS, and its message and dependency collections.
 * ClientUnitSchemaManager.ActualizeItemDescriptor fills these through the internal setters.
 * ReadMetaData and WriteMetaData round-trip them under the property-name constants. Both
 * collections are created lazily, so their getters never return null.
 */
namespace DorraVex.Core
{
	using System.Diagnostics.CodeAnalysis;

	using DorraVex.Common;

	///<summary>
	///Дескриптор схемы клиентского юнита.
	///</summary>
	public class ClientUnitSchemaManagerItemDescriptor : SchemaManagerItemDescriptor
	{
		#region Constants: Private

		/// <summary>Имя свойства хеш-сумма содержимого схемы.</summary>
		private const string BodyHashPropertyName = "BodyHash";
		
		/// <summary>Имя свойства типа схемы.</summary>
		private const string SchemaTypePropertyName = "SchemaType";
		
		/// <summary>Имя свойства признака наличия css в схеме.</summary>
		private const string HasCssPropertyName = "HasCss";

		/// <summary>Имя свойства коллекции сообщений схемы.</summary>
		private const string MessagesPropertyName = "Messages";

		/// <summary>Имя свойства коллекции зависимостей схемы. </summary>
		private const string DependenciesPropertyName = "Dependencies";

		/// <summary>Имя свойства хеш-сумма локализуемых строк схемы.</summary>
		private const string LocalizableStringsHashPropertyName = "LocalizableStringsHash";

		#endregion

		#region Fields: Private

		/// <summary>Коллекция сообщений схемы.</summary>
		private ClientUnitSchemaMessageCollection _messages;

		/// <summary>Коллекция зависимостей схемы. </summary>
		private ClientUnitSchemaDependencyCollection _dependencies;

		#endregion

		#region Constructors: Public

		///<summary>Инициализирует новый экземпляр класса <see cref="ClientUnitSchemaManagerItemDescriptor"/>.</summary>
		[SuppressMessage("Microsoft.Usage", "CA2214:DoNotCallOverridableMethodsInConstructors")]
		public ClientUnitSchemaManagerItemDescriptor()
		{ }

		#endregion

		#region Properties: Public

		/// <summary>Хеш-сумма содержимого схемы.</summary>
		public string BodyHash { get; internal set; }

		/// <summary>Тип схемы.</summary>
		public ClientUnitSchemaType SchemaType { get; internal set; }

		/// <summary>Есть ли css в схеме.</summary>
		public bool HasCss { get; internal set; }

		/// <summary>Коллекция сообщений схемы.</summary>
		public ClientUnitSchemaMessageCollection Messages
		{
			// Reading Messages creates an empty collection when none exists, so even
			// WriteMetaData's emptiness check creates one.
			get => _messages ?? (_messages = new ClientUnitSchemaMessageCollection());
			internal set => _messages = value;
		}

		/// <summary>Коллекция зависимостей схемы. </summary>
		public ClientUnitSchemaDependencyCollection Dependencies
		{
			get => _dependencies ?? (_dependencies = new ClientUnitSchemaDependencyCollection());
			internal set => _dependencies = value;
		}

		/// <summary>Хеш-сумма локализуемых строк схемы.</summary>
		public string LocalizableStringsHash { get; internal set; }

		#endregion

		#region Methods: Public

		///<inheritdoc/>
		public override void ReadMetaData(DataReader reader)
		{
			// After the base part, each Read moves to the next property, and the loop ends when
			// the reader reports an empty name. Unknown names are skipped by the switch but still
			// read past.
			base.ReadMetaData(reader);
			reader.Read();
			while (!string.IsNullOrEmpty(reader.CurrentName))
			{
				switch (reader.CurrentName)
				{
					case BodyHashPropertyName:
						BodyHash = reader.GetStringValue();
						break;
					case SchemaTypePropertyName:
						SchemaType = reader.GetEnumValue<ClientUnitSchemaType>();
						break;
					case HasCssPropertyName:
						HasCss = reader.GetBoolValue();
						break;
					case MessagesPropertyName:
						// The collection is entered with ReadInto, and each item is entered, read
						// and left with ReadInto, ReadMetaData and ReadOut. A final ReadOut leaves
						// the collection. Dropping any step leaves the reader at the wrong depth
						// for the properties that follow.
						reader.ReadInto();
						while (reader.ReadNextCollectionItem())
						{
							reader.ReadInto();
							var schemaMessage = new ClientUnitSchemaMessage();
							schemaMessage.ReadMetaData(reader);
							reader.ReadOut();
							// Items are appended to the existing collection, so reading into a
							// descriptor that already has messages adds to them.
							Messages.Add(schemaMessage);
						}

						reader.ReadOut();
						break;
					case DependenciesPropertyName:
						reader.ReadInto();
						while (reader.ReadNextCollectionItem())
						{
							reader.ReadInto();
							var schemaDependency = new ClientUnitSchemaDependency();
							schemaDependency.ReadMetaData(reader);
							reader.ReadOut();
							Dependencies.Add(schemaDependency);
						}

						reader.ReadOut();
						break;
					case LocalizableStringsHashPropertyName:
						LocalizableStringsHash = reader.GetStringValue();
						break;
				}

				reader.Read();
			}
		}

		///<inheritdoc/>
		public override void WriteMetaData(DataWriter writer)
		{
			// Properties are written in a fixed order, but ReadMetaData dispatches by name and
			// does not rely on it.
			base.WriteMetaData(writer);
			writer.WriteValue(BodyHashPropertyName, BodyHash, string.Empty);
			writer.WriteValue(SchemaTypePropertyName, SchemaType, ClientUnitSchemaType.None);
			writer.WriteValue(HasCssPropertyName, HasCss, false);
			// Empty collections are not written. On reading, their absence leaves the lazily
			// created empty collection, so empty and missing collections load alike.
			if (Messages.IsNotEmpty())
			{
				writer.WriteStartCollection(MessagesPropertyName);
				foreach (ClientUnitSchemaMessage message in Messages)
				{
					// Each item is wrapped in its own object to match the per-item ReadInto and
					// ReadOut pair in ReadMetaData.
					writer.WriteStartObject();
					message.WriteMetaData(writer);
					writer.WriteFinishObject();
				}

				writer.WriteFinishCollection();
			}

			if (Dependencies.IsNotEmpty())
			{
				writer.WriteStartCollection(DependenciesPropertyName);
				foreach (ClientUnitSchemaDependency dependency in Dependencies)
				{
					writer.WriteStartObject();
					dependency.WriteMetaData(writer);
					writer.WriteFinishObject();
				}

				writer.WriteFinishCollection();
			}

			writer.WriteValue(LocalizableStringsHashPropertyName, LocalizableStringsHash, string.Empty);
		}

		#endregion
	}
}
