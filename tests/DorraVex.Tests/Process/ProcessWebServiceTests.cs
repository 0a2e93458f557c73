/*
 * Builds, per test, a package with a service schema whose Uri points at an HttpListener on the
 * loopback interface. It then builds a process schema whose only flow element is a web-service
 * element calling that schema's Double method, and runs the process through the process executor.
 * The calls are chained: StartService gives the URI to SaveServiceSchema, whose returned UId goes
 * to CreateProcessSchema. The element's parameters are synchronized from the service method before
 * they are mapped and before the process schema is saved. Dispose closes the listener and deletes
 * both packages through the test helpers.
 */
namespace DorraVex.Tests.Process
{
	using System;
	using System.Collections.Generic;
	using System.IO;
	using System.Net;
	using System.Net.Sockets;
	using System.Text;
	using System.Threading.Tasks;
	using DorraVex.Common;
	using DorraVex.Core;
	using DorraVex.Core.Process;
	using DorraVex.Core.Services;
	using DorraVex.Tests.Core;
	using DorraVex.Tests.PostgreSql;
	using Newtonsoft.Json.Linq;
	using Xunit;

	/// <summary>
	/// A process of its own calls the method of a service schema of its own through a web-service element: the
	/// element gets the method's parameters, posts the process's input to a local HTTP endpoint and gives the
	/// answer to the process.
	/// </summary>
	[Collection("AppConnection")]
	public class ProcessWebServiceTests : IDisposable
	{

		private readonly UserConnection _userConnection;
		/// <summary>
		/// xUnit creates a new instance for each test, so each test gets its own listener.
		/// StartService adds one prefix to it and Dispose closes it.
		/// </summary>
		private readonly HttpListener _listener = new HttpListener();
		/// <summary>
		/// Set by SaveServiceSchema and passed to SchemaDesignTests.DeletePackage in Dispose.
		/// </summary>
		private Guid _packageUId;

		public ProcessWebServiceTests(PostgreSqlApp app) {
			_userConnection = app.UserConnection;
		}

		public void Dispose() {
			_listener.Close();
			ProcessJobSchemas.DeletePackage(_userConnection);
			SchemaDesignTests.DeletePackage(_userConnection, _packageUId);
		}

		/// <summary>
		/// Listens on a free port of 127.0.0.1 and answers one call of "/Double" with twice its number, or leaves the
		/// call unanswered.
		/// </summary>
		private string StartService(bool answers = true) {
			// Binding port 0 lets the operating system pick a free port. The TcpListener is
			// stopped right away so that the HttpListener can take that port under its prefix.
			var portListener = new TcpListener(IPAddress.Loopback, 0);
			portListener.Start();
			string uri = "http://127.0.0.1:" + ((IPEndPoint)portListener.LocalEndpoint).Port + "/";
			portListener.Stop();
			_listener.Prefixes.Add(uri);
			_listener.Start();
			// Serves one request on a pool thread and then ends, so only the first call to the URI
			// is handled.
			Task.Run(() => {
				HttpListenerContext context = _listener.GetContext();
				// When answers is false the context is never closed, so the caller's request stays
				// open until its own timeout ends it; the timeout test relies on this.
				if (!answers) {
					return;
				}
				using var reader = new StreamReader(context.Request.InputStream);
				// Reads the posted JSON and answers twice its Number, e.g. {"Number": 21} gives
				// {"Doubled": 42}.
				var answer = new JObject { ["Doubled"] = (int)JObject.Parse(reader.ReadToEnd())["Number"] * 2 };
				byte[] body = Encoding.UTF8.GetBytes(answer.ToString());
				// Any path other than /Double gets 404, though the same body is still written.
				context.Response.StatusCode = context.Request.Url.AbsolutePath == "/Double" ? 200 : 404;
				context.Response.OutputStream.Write(body, 0, body.Length);
				context.Response.Close();
			});
			return uri;
		}

		private Guid SaveServiceSchema(string uri) {
			_packageUId = SchemaDesignTests.CreatePackage(_userConnection, "UsrWebService");
			var manager = (ServiceSchemaManager)_userConnection.GetSchemaManager("ServiceSchemaManager");
			ISchemaManagerItem<ServiceSchema> item = manager.CreateDesignSchema(_userConnection, Guid.Empty,
				_packageUId, false);
			// The first eight hex digits of the item's UId keep the name distinct between runs;
			// the item and its instance get the same name.
			item.Name = item.Instance.Name = "UsrService" + item.UId.ToString("N").Substring(0, 8);
			item.Instance.Uri = uri;
			// Both method parameters use the Integer data value type, looked up by name, matching
			// the int the listener reads and writes.
			Guid integerUId = _userConnection.DataValueTypeManager.GetInstanceByName("Integer").UId;
			item.Instance.Methods.Add(new ServiceSchemaMethod {
				UId = Guid.NewGuid(), Name = "Double",
				Request = { new ServiceSchemaParameter { UId = Guid.NewGuid(), Name = "Number", DataValueTypeUId = integerUId } },
				Response = { new ServiceSchemaParameter { UId = Guid.NewGuid(), Name = "Doubled", DataValueTypeUId = integerUId } }
			});
			// SaveSchema runs inside a resource culture scope set to the current user's culture,
			// and the assert fails the test if the save reports failure.
			using (GeneralResourceStorage.CreateCultureScope(_userConnection.CurrentUser.Culture)) {
				Assert.True(manager.SaveSchema(item, _userConnection));
			}
			return item.UId;
		}

		/// <summary>
		/// Points a parameter at another value by a script meta path, e.g. "[Parameter:{id}]"
		/// becomes "[#[IsOwnerSchema:false].[IsSchema:false].[Parameter:{id}]#]".
		/// </summary>
		private static void Map(ProcessSchemaParameter parameter, string elementMetaPath) {
			parameter.SourceValue.Source = ProcessSchemaParameterValueSource.Script;
			parameter.SourceValue.Value = "[#[IsOwnerSchema:false].[IsSchema:false]." + elementMetaPath + "#]";
		}

		private ISchemaManagerItem<ProcessSchema> CreateProcessSchema(Guid serviceSchemaUId,
				out ProcessSchemaWebService webService) {
			// Captured inside the lambda that builds the flow elements, so the caller gets the
			// same element instance that went into the schema.
			ProcessSchemaWebService element = null;
			ISchemaManagerItem<ProcessSchema> item = ProcessJobSchemas.Create(_userConnection,
				"UsrProcessWebServiceTest" + Guid.NewGuid().ToString("N").Substring(0, 8), null,
				schema => new ProcessSchemaFlowElement[] {
					element = new ProcessSchemaWebService { ServiceSchemaUId = serviceSchemaUId, MethodName = "Double" }
				});
			webService = element;
			return item;
		}

		[Fact]
		public void Execute_WebServiceElement_CallsServiceMethodAndGivesAnswerToProcess() {
			ISchemaManagerItem<ProcessSchema> item = CreateProcessSchema(SaveServiceSchema(StartService()),
				out ProcessSchemaWebService webService);
			ProcessSchemaParameter number = ProcessJobSchemas.AddParameter(_userConnection, item.Instance, "Number");
			ProcessSchemaParameter result = ProcessJobSchemas.AddParameter(_userConnection, item.Instance, "Result");
			// Builds the element's parameters from the method's Request and Response. The next
			// assert checks that the response parameter Doubled came out as Out.
			webService.SynchronizeParameters();
			ProcessSchemaParameter doubled = webService.Parameters.GetByName("Doubled");
			Assert.Equal(ProcessSchemaParameterDirection.Out, doubled.Direction);
			// Input mapping: the element's Number takes the process parameter Number.
			Map(webService.Parameters.GetByName("Number"), "[Parameter:{" + number.UId + "}]");
			// Output mapping: the process parameter Result reads Doubled from this element.
			Map(result, "[Element:{" + webService.UId + "}].[Parameter:{" + doubled.UId + "}]");
			_userConnection.ProcessSchemaManager.Save(_userConnection, item, true);
			// With Number = "21" the element posts 21, the listener answers 42 as Doubled, and
			// Execute<int> returns the process parameter Result mapped from it.
			Assert.Equal(42, _userConnection.ProcessEngine.ProcessExecutor.Execute<int>(item.Instance.Name, "Result",
				new Dictionary<string, string> { ["Number"] = "21" }));
		}


		[Fact]
		public void Execute_ServiceDoesNotAnswerWithinTimeout_CallFails() {
			ISchemaManagerItem<ProcessSchema> item = CreateProcessSchema(SaveServiceSchema(StartService(false)),
				out ProcessSchemaWebService webService);
			// The element gets a timeout of 1; the test only requires the unanswered call to end
			// within 30 seconds with the process in Error.
			webService.Timeout = 1;
			webService.SynchronizeParameters();
			_userConnection.ProcessSchemaManager.Save(_userConnection, item, true);
			var watch = System.Diagnostics.Stopwatch.StartNew();
			ProcessDescriptor descriptor = _userConnection.ProcessEngine.ProcessExecutor.Execute(item.Instance.Name);
			Assert.True(watch.Elapsed < TimeSpan.FromSeconds(30));
			Assert.Equal(ProcessStatus.Error, descriptor.ProcessStatus);
		}

	}
}
