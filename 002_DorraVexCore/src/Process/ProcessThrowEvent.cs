using DorraVex.Common;

namespace DorraVex.Core.Process
{
	#region Class: ProcessThrowEvent

	/// <summary>
	/// Класс метающего события.
	/// </summary>
	public class ProcessThrowEvent : ProcessFlowElement
	{

		#region Constants: Private

		/// <summary>
		/// Имя свойства Message.
		/// </summary>
		private const string MessagePropertyName = "HO1";

		#endregion

		#region Constructors: Public

		/// <summary>
		/// Инициализирует новый экземпляр класса <see cref="ProcessThrowEvent"/>.
		/// </summary>
		public ProcessThrowEvent() {
			IsInteractive = false;
		}

		#endregion

		#region Properties: Public
		/// <summary>
		/// Имя сигнала и ошибки.
		/// </summary>
		public string Message { get; set; }

		#endregion

		#region Methods: Protected

		/// <inheritdoc />
		protected override void ApplyPropertiesDataValues(DataReader reader) {
			base.ApplyPropertiesDataValues(reader);
			// Only the "HO1" key is read here; every other key is left to the base class.
			if (reader.CurrentName == MessagePropertyName) {
				Message = reader.GetStringValue();
			}
		}

		#endregion

		#region Methods: Internal

		/// <inheritdoc />
		internal override bool GetCanRegisterElementData() {
			// Element data is registered only when the interactive element behaviour feature is
			// turned off.
			return !GlobalAppSettings.FeatureUseIsInteractiveProcessElementsBehaviour;
		}

		#endregion

		#region Methods: Public

		/// <inheritdoc />
		public override void WritePropertiesData(DataWriter writer) {
			base.WritePropertiesData(writer);
			// Written only when Message differs from the empty string.
			writer.WriteValue(MessagePropertyName, Message, string.Empty);
		}

		#endregion

	}

	#endregion

}
