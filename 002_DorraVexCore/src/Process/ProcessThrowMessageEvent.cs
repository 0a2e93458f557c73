/*
 * Extends the throw event with a ThrowToBase flag, read from key HP1 and written with false as the
 * default. When executed, the event first raises its Message on the owning process, unless the
 * flag is set. It always records its own name as the sender and then continues with the base
 * execution.
 */
using DorraVex.Common;

namespace DorraVex.Core.Process
{
	#region Class: ProcessThrowMessageEvent

	/// <inheritdoc />
	public class ProcessThrowMessageEvent : ProcessThrowEvent
	{

		#region Constants: Private

		/// <summary>
		/// Имя свойства ThrowToBase.
		/// </summary>
		private const string ThrowToBasePropertyName = "HP1";

		#endregion

		#region Properties: Public

		/// <summary>
		/// Флаг существует ли сообщение в базе.
		/// </summary>
		public bool ThrowToBase { get; set; }

		#endregion

		#region Methods: Protected

		/// <inheritdoc />
		protected override void ApplyPropertiesDataValues(DataReader reader) {
			base.ApplyPropertiesDataValues(reader);
			if (reader.CurrentName == ThrowToBasePropertyName) {
				ThrowToBase = reader.GetBoolValue();
			}
		}

		#endregion

		#region Methods: Public

		/// <inheritdoc />
		public override bool Execute(ProcessExecutingContext context) {
			// With ThrowToBase set, the owning process does not get the event here; only the
			// sender name and the base execution follow.
			if (!ThrowToBase) {
				Owner.ThrowEvent(context, Message);
			}
			context.SenderName = Name;
			return base.Execute(context);
		}

		/// <inheritdoc />
		public override void WritePropertiesData(DataWriter writer) {
			base.WritePropertiesData(writer);
			writer.WriteValue(ThrowToBasePropertyName, ThrowToBase, false);
		}

		#endregion

	}

	#endregion

}
