namespace DorraVex.Core
{
	#region Imports

	using System;
	using System.Collections.Generic;
	using System.IO;
	using DorraVex.Common;
	using DorraVex.Core.DB;
	using DorraVex.Core.Entities;

	#endregion

	#region Class: MetaDataSerializer

	/// <summary>
	/// Представляет сериализатор метаданных. Сериализатор предназначен для загрузки мета-схем из заданного источника и экспорта
	/// загруженных мета-схем. Сериализатор связан с пользовательским сеансом, который определяет контекст работы сериализатора.
	/// </summary>
	public abstract class MetaDataSerializer : IMetaDataSerializer, IDisposable
	{

		#region Constructors: Protected

		/// <summary>
		/// Инициализирует новый экземпляр сериализатора.
		/// </summary>
		/// <param name="userConnection">Пользовательский сеанс.</param>
		/// <param name="settings">Настройки сериализации.</param>
		protected MetaDataSerializer(UserConnection userConnection, DataWriterSettings settings) {
			_userConnection = userConnection;
			_settings = settings;
		}

		#endregion

		#region Properties: Protected

		/// <summary>
		/// Пользовательский сеанс.
		/// </summary>
		protected UserConnection UserConnection {
			get { return _userConnection; }
		}

		/// <summary>
		/// Настройки сериализации.
		/// </summary>
		protected DataWriterSettings Settings {
			get { return _settings; }
		}

		#endregion

		#region Methods: Private

		/// <summary>
		/// Производит десериализацию входящего потока метаданных в потенциальные мета-схемы.
		/// </summary>
		/// <param name="getReader">Возвращает сериализтор.</param>
		/// <returns>Десериализованные мета-схемы.</returns>
		private IEnumerable<ISchemaManagerItem> Deserialize(Func<DataReader> getReader, bool useRuntimeSchema = false) {
			// This method is an iterator. The reader is created only when enumeration starts, and
			// it is disposed when enumeration ends or the enumerator is disposed. The input must
			// stay open until then.
			using (DataReader reader = getReader.Invoke()) {
				string name = reader.Read();
				if (string.CompareOrdinal("MetaData", name) != 0) {
					yield break;
				}
				name = reader.ReadInto();
				while (!string.IsNullOrEmpty(name)) {
					if (string.Equals(reader.CurrentName, "Schema")) {
						name = reader.ReadInto();
						while (!string.IsNullOrEmpty(name)) {
							if (string.Equals(reader.CurrentName, "ManagerName")) {
								string managerName = reader.GetStringValue();
								// ManagerName must come before the schema body, because the
								// manager creates the empty schema that ReadMetaData then fills.
								// Serialize writes it first.
								ISchemaManager manager = _userConnection.GetSchemaManager(managerName);
								ISchemaManagerItem item = manager.CreateSchema(string.Empty, null, _userConnection, true);
								var schema = (MetaSchema)item.Instance;
								// Runtime marking applies only to entity schemas. It is set before
								// reading, so it is already in place while the metadata is read.
								if (useRuntimeSchema) {
									var entitySchema = schema as EntitySchema;
									if(entitySchema != null) {
										entitySchema.IsRuntimeSchema = true;
									}
								}
								reader.Read();
								schema.ReadMetaData(reader);
								// The item was created with an empty name, so its name and UId are
								// copied from the schema once it has been read.
								item.Name = schema.Name;
								item.UId = schema.UId;
								yield return item;
							} else {
								name = reader.Read();
							}
						}
						reader.ReadOut();
						name = reader.Read();
					}
				}
			}
		}

		/// <summary>
		/// Производит сериализацию мета-схем в исходящий поток метаданных .
		/// </summary>
		/// <param name="schemaList">Список мета-схем.</param>
		/// <param name="getWriter">Сериализатор метсхем.</param>
		private void Serialize(IEnumerable<MetaSchema> schemaList, Func<DataWriter> getWriter) {
			// The writer is created here and disposed after the closing MetaData object is
			// written. An empty list still produces an empty MetaData object.
			using (DataWriter writer = getWriter.Invoke()) {
				writer.WriteStartObject("MetaData");
				foreach (MetaSchema schema in schemaList) {
					writer.WriteStartObject("Schema");
					// ManagerName goes first inside each Schema object, because Deserialize needs
					// it to pick the manager before reading the body.
					writer.WriteValue("ManagerName", schema.Manager.Name, string.Empty);
					schema.WriteMetaData(writer);
					writer.WriteFinishObject();
				}
				writer.WriteFinishObject();
			}
		}

		#endregion

		#region Methods: Protected

		/// <summary>
		/// Выполняет определяемые приложением задачи, связанные с удалением, высвобождением или сбросом неуправляемых ресурсов.
		/// </summary>
		/// <param name="disposing">Признак обработки системного события 
		/// <see cref="Dispose()">Dispose()</see>.</param>
		protected virtual void Dispose(bool disposing) {
		}

		/// <summary>
		/// Derived classes choose the concrete format. The returned writer or reader is disposed by
		/// Serialize or Deserialize.
		/// </summary>
		protected abstract DataWriter GetDataWriter(TextWriter textWriter);

		protected abstract DataWriter GetDataWriter(Stream stream);

		protected abstract DataReader GetDataReader(TextReader textReader);

		protected abstract DataReader GetDataReader(Stream stream);

		#endregion

		#region Methods: Internal

		/// <summary>
		/// Производит десериализацию входящего потока метаданных в потенциальные мета-схемы.
		/// </summary>
		/// <param name="input">Входящий поток метаданных.</param>
		/// <returns>Десериализованные мета-схемы.</returns>
		internal IEnumerable<ISchemaManagerItem> DeserializeRuntimeManagerItems(Stream input) {
			// Reading is lazy, as in Deserialize, but entity schemas read here are marked as
			// runtime schemas.
			return  Deserialize(() => GetDataReader(input), true);
		}

		#endregion

		#region Methods: Public

		/// <summary>
		/// Производит сериализацию мета-схемы в исходящий <see cref="TextWriter">поток метаданных</see>.
		/// </summary>
		/// <param name="schema">Мета-схема.</param>
		/// <param name="textWriter">Исходящий поток метаданных.</param>
		public void Serialize(MetaSchema schema, TextWriter textWriter) {
			Serialize(new MetaSchema[] { schema }, textWriter);
		}

		/// <summary>
		/// Производит сериализацию мета-схемы в исходящий <see cref="Stream">поток метаданных</see>.
		/// </summary>
		/// <param name="schema">Мета-схема.</param> 
		/// <param name="stream">Исходящий поток метаданных.</param>
		public void Serialize(MetaSchema schema, Stream stream) {
			Serialize(new MetaSchema[] { schema }, stream);
		}

		/// <summary>
		/// Производит сериализацию списка мета-схем в исходящий <see cref="TextWriter">поток метаданных</see>.
		/// </summary>
		/// <param name="schemaList">Список мета-схем.</param>
		/// <param name="textWriter">Исходящий поток метаданных.</param>
		public void Serialize(IEnumerable<MetaSchema> schemaList, TextWriter textWriter) {
			Serialize(schemaList, () => GetDataWriter(textWriter));
		}

		/// <summary>
		/// Производит сериализацию списка мета-схем в исходящий <see cref="Stream">поток метаданных</see>.
		/// </summary>
		/// <param name="schemaList">Список мета-схем.</param>
		/// <param name="stream">Исходящий поток метаданных.</param>
		public void Serialize(IEnumerable<MetaSchema> schemaList, Stream stream) {
			Serialize(schemaList, ()=> GetDataWriter(stream));
		}

		/// <summary>
		/// Производит десериализацию входящего <see cref="TextReader">потока метаданных</see> в потенциальные мета-схемы.
		/// </summary>
		/// <param name="input">Входящий поток метаданных.</param>
		/// <returns>Десериализованные мета-схемы.</returns>
		public IEnumerable<ISchemaManagerItem> Deserialize(TextReader input) {
			return Deserialize(()=> GetDataReader(input));
		}

		/// <summary>
		/// Производит десериализацию входящего <see cref="Stream">потока метаданных</see> в потенциальные мета-схемы.
		/// </summary>
		/// <param name="input">Входящий поток метаданных.</param>
		/// <returns>Десериализованные мета-схемы.</returns>
		public IEnumerable<ISchemaManagerItem> Deserialize(Stream input) {
			return Deserialize(()=> GetDataReader(input));
		}

		/// <summary>
		/// Выполняет определяемые приложением задачи, связанные с удалением, высвобождением или сбросом неуправляемых ресурсов.
		/// </summary>
		public void Dispose() {
			// Derived classes release their resources in Dispose(bool). The base version does
			// nothing.
			Dispose(true);
			GC.SuppressFinalize(this);
		}

		#endregion

		#region Fields: Private

		private readonly UserConnection _userConnection;
		private readonly DataWriterSettings _settings;

		#endregion

	}

	#endregion
}
