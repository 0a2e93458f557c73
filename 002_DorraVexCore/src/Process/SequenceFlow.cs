namespace DorraVex.Core.Process
{
	using System;
	using DorraVex.Common;

	/// <summary>
	/// Последовательный поток.
	/// </summary>
	public class SequenceFlow : FlowElement
	{

		#region Constants: Private

		/// <summary>
		/// ID исходного элемента потока для записи.
		/// </summary>
		private const string SourceFlowElementUIdPropertyName = "ID1";

		/// <summary>
		/// ID конечного элемента потока для записи.
		/// </summary>
		private const string TargetFlowElementUIdPropertyName = "ID2";

		/// <summary>
		/// Текст выражения потоку для записи.
		/// </summary>
		private const string ExpressionTextPropertyName = "ID3";

		#endregion

		#region Constructors: Protected

		/// <summary>
		/// .ctor.
		/// </summary>
		/// <param name="flowSchema">Схема процесса.</param>
		/// <param name="bpmnElementName">Имя элемента bpmn.</param>
		protected SequenceFlow(FlowSchema flowSchema, string bpmnElementName) : base(flowSchema,	
			bpmnElementName) { }
		
		/// <summary>
		/// .ctor.
		/// </summary>
		/// <param name="bpmnElementName">Имя элемента bpmn.</param>
		protected SequenceFlow(string bpmnElementName) : base(bpmnElementName) { }

		#endregion
		
		#region Constructors: Public

		/// <summary>
		/// .ctor.
		/// </summary>
		public SequenceFlow() : base("SF") {
		}

		#endregion

		#region Methods: Public

		/// <summary>
		/// Записывает свойства потока.
		/// </summary>
		/// <param name="dataWriter">Запись данных.</param>
		public override void WriteProperties(DataWriter dataWriter) {
			base.WriteProperties(dataWriter);
			// Guid.Empty is passed as the default, so an unset key is stored the same way as a
			// missing one.
			dataWriter.WriteValue(SourceFlowElementUIdPropertyName, SourceFlowElementUId, Guid.Empty);
			dataWriter.WriteValue(TargetFlowElementUIdPropertyName, TargetFlowElementUId, Guid.Empty);
			// An empty expression is never written, so a flow without a condition has no "ID3"
			// entry. On reading, ExpressionText then stays at whatever it held before.
			if (StringUtilities.IsNullOrEmpty(ExpressionText)) {
				return;
			}
			dataWriter.WriteValue(ExpressionTextPropertyName, ExpressionText, string.Empty);
		}

		/// <summary>
		/// Читает свойства потока.
		/// </summary>
		/// <param name="dataReader">Чтение данных.</param>
		public override void ReadProperties(DataReader dataReader) {
			base.ReadProperties(dataReader);
			// This is called once per entry with the reader on one named value. Names that match
			// no case are left to the base class, and the same name read twice keeps the last
			// value.
			switch (dataReader.CurrentName) {
				case SourceFlowElementUIdPropertyName:
					SourceFlowElementUId = dataReader.GetGuidValue();
					return;
				case TargetFlowElementUIdPropertyName:
					TargetFlowElementUId = dataReader.GetGuidValue();
					return;
				case ExpressionTextPropertyName:
					ExpressionText = dataReader.GetStringValue();
					return;

			}
		}
		
		/// <summary>
		/// Возвращает текст выражения выполнения потока.
		/// </summary>
		public string ExpressionText { get; internal set; }

		/// <summary>
		/// Ключ элемента цели.
		/// </summary>
		public Guid TargetFlowElementUId { get; set; }

		/// <summary>
		/// Ключ элемента источника.
		/// </summary>
		public Guid SourceFlowElementUId { get; set; }

		#region Methods: Public

		/// <summary>
		/// Checks the condition of the flow. A flow without a condition can always be passed.
		/// </summary>
		/// <param name="processUId">Process identifier.</param>
		public virtual bool CheckCondition(Guid processUId) {
			return true;
		}

		#endregion

		#region Methods: Public-Override

		/// <summary>
		/// Определяет равенство схемы с указанным <paramref name="obj"/> объектом.
		/// </summary>
		/// <param name="obj">Объект схемы.</param>
		public override bool Equals(object obj) {
			// A null or non-flow object is never equal.
			if (!(obj is SequenceFlow otherFlow)) {
				return false;
			}
			// ExpressionText is compared with string ==, so null and empty count as different here
			// even though writing treats them the same.
			return base.Equals(obj) && SourceFlowElementUId == otherFlow.SourceFlowElementUId
				&& TargetFlowElementUId == otherFlow.TargetFlowElementUId &&
				ExpressionText == otherFlow.ExpressionText;
		}

		/// <summary>
		/// Возвращает хеш код.
		/// </summary>
		/// <returns>Хеш код.</returns>
		public override int GetHashCode() {
			// Hashes only the base fields, so flows that are equal by Equals still hash alike.
			// Source, target and expression are left out, which keeps the hash stable when they
			// change.
			return base.GetHashCode();
		}

		#endregion

		#endregion

	}
}
