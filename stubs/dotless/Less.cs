// Stand-in of dotless (not served by the package source here): Less.Parse hands the LESS text to the npm
// package "less" run with the machine's node, then lets the configured plugins rework the CSS.
namespace dotless.Core
{
	using System;
	using System.Diagnostics;
	using System.IO;
	using System.Reflection;
	using System.Text;
	using dotless.Core.configuration;
	using dotless.Core.Plugins;

	/// <summary>
	/// Compiles LESS into CSS.
	/// </summary>
	public static class Less
	{

		#region Constants: Private

		/// <summary>
		/// Environment variable that may name the node_modules folder that holds the "less" package.
		/// </summary>
		private const string NodeModulesVariableName = "DOTLESS_NODE_MODULES";

		/// <summary>
		/// Key of the assembly metadata that names the node_modules folder of the stand-in's project.
		/// </summary>
		private const string NodeModulesMetadataKey = "NodeModulesDirectory";

		/// <summary>
		/// Environment variable that may name the node executable; "node" from the PATH otherwise.
		/// </summary>
		private const string NodeVariableName = "DOTLESS_NODE";

		/// <summary>
		/// Reads the LESS text from the standard input and writes the CSS to the standard output; math is always
		/// evaluated (@a / 2 divides), as dotless does.
		/// </summary>
		private const string CompileScript =
			"const less = require('less');" +
			"let input = '';" +
			"process.stdin.setEncoding('utf8');" +
			"process.stdin.on('data', chunk => input += chunk);" +
			"process.stdin.on('end', () => less.render(input, { math: 'always' }).then(" +
			"output => process.stdout.write(output.css)," +
			"error => { process.stderr.write(String(error && error.message || error)); process.exit(1); }));";

		#endregion

		#region Methods: Private

		private static string FindNodeModules() {
			string configured = Environment.GetEnvironmentVariable(NodeModulesVariableName);
			if (!string.IsNullOrEmpty(configured)) {
				return configured;
			}
			foreach (AssemblyMetadataAttribute metadata in
					typeof(Less).Assembly.GetCustomAttributes<AssemblyMetadataAttribute>()) {
				if (metadata.Key == NodeModulesMetadataKey && Directory.Exists(Path.Combine(metadata.Value, "less"))) {
					return metadata.Value;
				}
			}
			string[] startDirectories = {
				AppContext.BaseDirectory,
				Path.GetDirectoryName(typeof(Less).Assembly.Location),
				Directory.GetCurrentDirectory()
			};
			foreach (string startDirectory in startDirectories) {
				for (var directory = string.IsNullOrEmpty(startDirectory) ? null : new DirectoryInfo(startDirectory);
						directory != null; directory = directory.Parent) {
					foreach (string candidate in new[] {
							Path.Combine(directory.FullName, "node_modules"),
							Path.Combine(directory.FullName, "stubs", "dotless", "node_modules") }) {
						if (Directory.Exists(Path.Combine(candidate, "less"))) {
							return candidate;
						}
					}
				}
			}
			throw new InvalidOperationException(
				"The npm package \"less\" is not installed: run \"npm install\" in stubs/dotless or set " +
				NodeModulesVariableName + ".");
		}

		private static string Compile(string less) {
			if (less.Trim().Length == 0) {
				return string.Empty;
			}
			var startInfo = new ProcessStartInfo {
				FileName = Environment.GetEnvironmentVariable(NodeVariableName) ?? "node",
				RedirectStandardInput = true,
				RedirectStandardOutput = true,
				RedirectStandardError = true,
				UseShellExecute = false,
				StandardInputEncoding = new UTF8Encoding(false),
				StandardOutputEncoding = Encoding.UTF8,
				StandardErrorEncoding = Encoding.UTF8
			};
			startInfo.ArgumentList.Add("-e");
			startInfo.ArgumentList.Add(CompileScript);
			startInfo.Environment["NODE_PATH"] = FindNodeModules();
			using (Process process = Process.Start(startInfo)) {
				var errorTask = process.StandardError.ReadToEndAsync();
				var outputTask = process.StandardOutput.ReadToEndAsync();
				process.StandardInput.Write(less);
				process.StandardInput.Close();
				process.WaitForExit();
				string output = outputTask.Result;
				if (process.ExitCode != 0) {
					// As dotless does, a LESS error is logged and gives empty CSS.
					Console.Error.WriteLine("LESS compilation failed: " + errorTask.Result);
					return string.Empty;
				}
				return output;
			}
		}

		#endregion

		#region Methods: Public

		/// <summary>
		/// Compiles the LESS text into CSS and passes the CSS through the plugins of the configuration in
		/// their order.
		/// </summary>
		public static string Parse(string less, DotlessConfiguration config) {
			string css = Compile(less ?? string.Empty);
			if (config != null) {
				foreach (IPluginConfigurator configurator in config.Plugins) {
					css = configurator.CreatePlugin().Apply(css);
				}
			}
			return css;
		}

		#endregion

	}
}
