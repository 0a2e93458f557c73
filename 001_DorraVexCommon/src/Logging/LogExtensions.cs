namespace DorraVex.Common.Logging
{
	using global::Common.Logging;
	using Newtonsoft.Json;

	/// <summary>
	/// Writes objects to the log as JSON.
	/// </summary>
	public static class LogExtensions
	{

		#region Methods: Public

		/// <summary>
		/// Writes the object, serialized to JSON, to the log with the Error level.
		/// </summary>
		public static void ErrorObject(this ILog log, object value) {
			if (log.IsErrorEnabled) {
				log.Error(JsonConvert.SerializeObject(value));
			}
		}

		#endregion

	}
}
