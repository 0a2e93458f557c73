namespace DorraVex.Core.Process
{
	using System;
	using System.Collections;
	using System.Collections.Generic;
	using System.Linq;
	using Common.Json;
	using DorraVex.Common;

	/// <summary>
	/// Предоставляет доступ к коллекции параметров схемы бизнес-процесса.
	/// Например, к списку входных и выходных параметров.
	/// </summary>
	/// <seealso cref="DorraVex.Core.Process.ProcessSchemaFactoryMetaItemCollection" />
	public class ProcessSchemaParameterCollection : ProcessSchemaFactoryMetaItemCollection<ProcessSchemaParameter>
	{
		/// <summary>
		/// Инициализирует новый экземпляр для класса <see cref="ProcessSchemaParameterCollection"/>.
		/// </summary>
		public ProcessSchemaParameterCollection()
		{
		}
		
		/// <summary>
		/// Инициализирует новый экземпляр класса <see cref="ProcessSchemaParameterCollection"/>.
		/// </summary>
		/// <param name="source">Исходный объект класса <see cref="ProcessSchemaParameterCollection"/>.</param>
		public ProcessSchemaParameterCollection(ProcessSchemaParameterCollection source)
		{
			// The copy shares the parent meta schema but gets its own copy of every parameter, so
			// edits to the clone never reach the source parameters.
			ParentMetaSchema = source.ParentMetaSchema;
			foreach (ProcessSchemaParameter item in source) {
				// Add goes through InsertItem, so each copied parameter is rebound to this
				// collection's process schema when the parent is a ProcessSchema.
				Add(new ProcessSchemaParameter(item));
			}
		}

		/// <summary>
		/// Walks the tree depth-first with a stack: a parameter is yielded before its
		/// ItemProperties, and siblings come out in reverse of their stored order because the stack
		/// pops the last pushed item first.
		/// </summary>
		private IEnumerable<ProcessSchemaParameter> InternalGetParametersWithNested(
				IList<ProcessSchemaParameter> inputParameters) {
			// The Stack constructor pushes the input in order, so the last input parameter is
			// returned first.
			var parameters = new Stack<ProcessSchemaParameter>(inputParameters);
			while (parameters.Any()) {
				ProcessSchemaParameter parameter = parameters.Pop();
				yield return parameter;
				// A parameter that appears in its own ItemProperties chain would make this loop
				// run forever.
				foreach (ProcessSchemaParameter itemProperty in parameter.ItemProperties) {
					parameters.Push(itemProperty);
				}
			}
		}

		/// <summary>
		/// Yields only the nested parameters, never the top-level ones: the walk starts from the
		/// children of each top-level parameter.
		/// </summary>
		private IEnumerable<ProcessSchemaParameter> InternalGetNestedParameters() {
			// Count is only a capacity hint; the list may end up longer because one parameter can
			// contribute several children.
			var inputParameters = new List<ProcessSchemaParameter>(Count);
			foreach (ProcessSchemaParameter parameter in this) {
				if (parameter.ItemProperties.Any()) {
					inputParameters.AddRange(parameter.ItemProperties);
				}
			}
			// The iterator is lazy, so changes to the collection or to ItemProperties made before
			// enumeration shows up in the result.
			return InternalGetParametersWithNested(inputParameters);
		}

		private void ThrowIncorrectPerformerParameterNumberException() {
			throw new InvalidObjectStateException(new LocalizableString("DorraVex.Core",
				"ProcessSchemaParameterCollection.Exception.IncorrectPerformerParameterNumber"),
				ParentMetaSchema.Name);
		}

		/// <summary>
		/// Выполняет добавление параметра в коллекцию.
		/// </summary>
		/// <param name="index">Индекс, по которому вставляется параметр.</param>
		/// <param name="item">Параметр схемы <see cref="ProcessSchemaParameter"/>.</param>
		protected override void InsertItem(int index, ProcessSchemaParameter item) {
			// Only a ProcessSchema parent binds the parameter; with any other parent, or none, the
			// item is inserted as it is, without a virtual schema.
			var processSchema = ParentMetaSchema as ProcessSchema;
			if (processSchema != null) {
				item.ProcessSchema = processSchema;
				// CreateVirtualSchema runs after ProcessSchema is set, so the virtual schema is
				// built against the owning process.
				item.CreateVirtualSchema();
			}
			base.InsertItem(index, item);
		}

		/// <summary>
		/// Удаляет параметр из коллекции по индексу.
		/// </summary>
		/// <param name="index">Индекс параметра.</param>
		protected override void RemoveItem(int index) {
			// The item is read before removal, because after base.RemoveItem the index points to a
			// different parameter.
			ProcessSchemaParameter removedItem = this[index];
			base.RemoveItem(index);
			// Detaches the removed parameter from the schema so it no longer counts as owned by
			// it.
			removedItem.ParentMetaSchema = null;
		}

		
		/// <summary>
		/// An empty collection returns Enumerable.Empty rather than starting an iterator.
		/// </summary>
		internal IEnumerable<ProcessSchemaParameter> GetParametersWithNested() {
			if (Count != 0) {
				return InternalGetParametersWithNested(this);
			}
			return Enumerable.Empty<ProcessSchemaParameter>();
		}

		internal IEnumerable<ProcessSchemaParameter> GetNestedParameters() {
			if (Count != 0) {
				return InternalGetNestedParameters();
			}
			return Enumerable.Empty<ProcessSchemaParameter>();
		}

		/// <summary>
		/// Клонирует коллекцию.
		/// </summary>
		/// <returns>Возвращает сколнированную коллекцию.</returns>
		public object Clone() {
			// Returns a deep copy of the parameters through the copy constructor.
			return new ProcessSchemaParameterCollection(this);
		}

		/// <summary>
		/// Проверяет, существует ли параметр с указанным именем.
		/// </summary>
		/// <param name="name">Имя параметра.</param>
		/// <returns><c>true</c>, если параметр с указанным именем существует, иначе — <c>false</c>.</returns>
		public bool ExistsByName(string name) {
			foreach (ProcessSchemaParameter item in this) {
				// Ordinal comparison, so names that differ only in case count as different.
				if (String.Equals(item.Name, name, StringComparison.Ordinal)) {
					return true;
				}
			}
			return false;
		}

		/// <summary>
		/// Получает уникальное имя.
		/// </summary>
		/// <param name="name">Имя параметра.</param>
		/// <returns>Уникальное имя.</returns>
		public string GetUniqueName(string name) {
			string result = name;
			int counter = 0;
			// The counter grows by one each round and is appended to the current candidate, not to
			// the original name. For example, if "Param" and "Param1" exist, the next try is
			// "Param12", not "Param2".
			while (ExistsByName(result)) {
				result = result + (counter += 1);
			}
			return result;
		}

		/// <summary>
		/// Находит параметр по указанному заголовку.
		/// </summary>
		/// <param name="caption">Заголовок параметра.</param>
		/// <returns>Параметр с указанным заголовком.</returns>
		public ProcessSchemaParameter FindByCaption(string caption) {
			foreach (ProcessSchemaParameter item in this) {
				// Ordinal match: comparison is case-sensitive and does not depend on culture. When
				// several parameters share a caption, the first one in collection order wins.
				if (string.CompareOrdinal(item.Caption, caption) == 0) {
					return item;
				}
			}
			return null;
		}

		/// <summary>
		/// Получает параметр процесса, который является результатом его выполнения.
		/// </summary>
		/// <returns>
		/// Возвращает параметр процесса, который является результатом его выполнения.
		/// </returns>
		/// <exception cref="InvalidObjectStateException">
		/// В процессе указано больше одного параметра-результата.
		/// </exception>
		public ProcessSchemaParameter GetResultParameter() {
			// Collects every result parameter first and only then checks the count, so an error is
			// raised only when there are two or more.
			var result = new LinkedList<ProcessSchemaParameter>();
			foreach (ProcessSchemaParameter item in this) {
				if (item.IsResult) {
					result.AddLast(item);
				}
			}
			if (result.Count > 1) {
				throw new InvalidObjectStateException(new LocalizableString("DorraVex.Core",
					"ProcessSchemaParameterCollection.Exception.IncorrectResultParameterNumber"), ParentMetaSchema.Name);
			}
			// Returns null when no parameter is marked as the result.
			return result.Count == 0 ? null : result.First.Value;
		}

		/// <summary>
		/// Получает параметр с типом значения <see cref="DorraVex.Core.DataValueType.EmployeeDataValueType"/>,
		/// выбираемый как исполнитель процесса.
		/// </summary>
		/// <returns>Параметр с типом значения <see cref="DorraVex.Core.DataValueType.EmployeeDataValueType"/>,
		/// выбираемый как исполнитель процесса.</returns>
		/// <exception cref="InvalidObjectStateException">
		/// В процессе указано больше одного параметра-исполнителя.
		/// </exception>
		public ProcessSchemaParameter GetPerformerParameter() {
			ProcessSchemaParameter performerParameter = null;
			foreach (ProcessSchemaParameter item in this) {
				if (item.IsPerformer) {
					// A second performer throws as soon as it is found, so the rest of the
					// collection is not scanned.
					if (performerParameter != null) {
						ThrowIncorrectPerformerParameterNumberException();
					}
					performerParameter = item;
				}
			}
			// Null when no parameter is marked as performer.
			return performerParameter;
		}

		/// <summary>
		/// Возвращает параметры динамического типа.
		/// </summary>
		/// <returns>Параметры динамического типа.</returns>
		public IEnumerable<ProcessSchemaParameter> GetDynamicParameters() {
			// Deferred query: IsDynamic is evaluated each time the result is enumerated.
			return (from parameter in this
				where parameter.IsDynamic
				select parameter);
		}
	}
}
