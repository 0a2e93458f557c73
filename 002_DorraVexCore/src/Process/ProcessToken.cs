/*
 * Represents an activity that does no work, because InternalExecute always succeeds. It is created
 * with SerializeToDB on and logging off, and writes its property data only when its owning process
 * is itself serialized to the database.
 */
namespace DorraVex.Core.Process
{
	#region Class: ProcessToken

	/// <summary>
	/// Класс токена.
	/// </summary>
	public class ProcessToken : ProcessActivity
	{

		#region Constructors: Public

		/// <inheritdoc cref="ProcessToken"/>
		public ProcessToken(UserConnection userConnection) : base(userConnection) {
			SerializeToDB = true;
			IsLogging = false;
		}

		#endregion

		#region Methods: Protected

		/// <inheritdoc />
		protected override bool InternalExecute(ProcessExecutingContext context) {
			return true;
		}

		#endregion

		#region Methods: Public

		/// <inheritdoc />
		public override void WritePropertiesData() {
			// An owner that is not persisted makes the token skip writing its own data.
			if (!Owner.SerializeToDB) {
				return;
			}
			base.WritePropertiesData();
		}

		#endregion

	}

	#endregion

}
