/*
 * Runs a web-service process element. It resolves the service schema and method, builds a JSON
 * object from the input parameters, POSTs it, and maps the JSON object in the response back onto
 * the output parameters by name. Call is the only network step. The task's cancellation token is
 * checked before the request is sent and aborts the request while it is in flight.
 */
namespace DorraVex.Core.Process
{
	using System.Collections.Generic;
	using System.IO;
	using System.Net;
	using System.Text;
	using DorraVex.Core.DI;
	using DorraVex.Core.Services;
	using Newtonsoft.Json.Linq;

	#region Class: WebServiceUserTask

	/// <summary>
	/// Calls the method of a service schema for a web-service element: posts the element's input parameter values
	/// as a JSON object to the service address followed by the method name, and writes the values of the JSON object
	/// that it answers into the element's output parameters.
	/// </summary>
	public class WebServiceUserTask : IWebServiceUserTask
	{

		#region Methods: Private

		/// <summary>
		/// Checking the token first means a task that is already cancelled sends nothing.
		/// </summary>
		private static JObject Call(ProcessWebService userTask, string uri, JObject request) {
			userTask.CancellationToken.ThrowIfCancellationRequested();
			HttpWebRequest httpRequest = CoreApiContainer.Resolve<IHttpWebRequestFactory>().Create(uri);
			httpRequest.Method = "POST";
			httpRequest.ContentType = "application/json";
			// Timeout is in seconds and HttpWebRequest expects milliseconds, so 30 becomes 30000.
			// A zero or negative value leaves the request's default timeout in place.
			if (userTask.Timeout > 0) {
				httpRequest.Timeout = userTask.Timeout * 1000;
			}
			// While the registration is alive, cancelling the token aborts the request during the
			// write or while waiting for the response; disposing the registration ends that link.
			using (userTask.CancellationToken.Register(httpRequest.Abort)) {
				byte[] body = Encoding.UTF8.GetBytes(request.ToString());
				using (Stream requestStream = httpRequest.GetRequestStream()) {
					requestStream.Write(body, 0, body.Length);
				}
				using (var response = (HttpWebResponse)httpRequest.GetResponse())
				using (var reader = new StreamReader(response.GetResponseStream(), Encoding.UTF8)) {
					// The response body must be a JSON object, because JObject.Parse throws on any
					// other JSON shape.
					return JObject.Parse(reader.ReadToEnd());
				}
			}
		}

		#endregion

		#region Methods: Public

		/// <inheritdoc />
		public bool Execute(ProcessWebService userTask, ProcessExecutingContext context) {
			var manager = (ServiceSchemaManager)userTask.UserConnection.GetSchemaManager("ServiceSchemaManager");
			ServiceSchema serviceSchema = manager.GetInstanceFromMetaData(userTask.ServiceSchemaUId);
			ServiceSchemaMethod method = serviceSchema.Methods.GetByName(userTask.MethodName);
			Dictionary<ProcessSchemaParameter, object> parameterValues = userTask.GetParameterValues();
			var request = new JObject();
			foreach (KeyValuePair<ProcessSchemaParameter, object> parameterValue in parameterValues) {
				if (parameterValue.Key.Direction == ProcessSchemaParameterDirection.In) {
					// A null value is sent as an explicit JSON null, so its key is still present
					// in the request.
					request[parameterValue.Key.Name] = parameterValue.Value == null
						? JValue.CreateNull()
						: JToken.FromObject(parameterValue.Value);
				}
			}
			// The trailing slash is trimmed so exactly one slash separates address and method:
			// "svc/" with method "Get" gives "svc/Get".
			JObject response = Call(userTask, serviceSchema.Uri.TrimEnd('/') + "/" + method.Name, request);
			foreach (ProcessSchemaParameter parameter in parameterValues.Keys) {
				JToken value = response[parameter.Name];
				// Only output parameters whose name appears in the response are written, each
				// converted to the parameter's value type; output parameters whose key is missing
				// are not touched.
				if (parameter.Direction == ProcessSchemaParameterDirection.Out && value != null) {
					userTask.WriteParameterValue(parameter.UId, value.ToObject(parameter.DataValueType.ValueType));
				}
			}
			// Any failure surfaces as an exception, so a completed call always reports success.
			return true;
		}

		#endregion

	}

	#endregion

}
