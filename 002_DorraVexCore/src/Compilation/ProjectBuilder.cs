/*
 * Builds a project by running the dotnet CLI as a child process and turning its console output
 * into a build result. Build checks that the project file exists. BuildInternal then assembles the
 * command line and environment, starts the process under a ProcessReaper, and reads standard
 * output and error on two tasks into a shared error dictionary and message bag. Each line is tried
 * against the file-and-position pattern, then the bare pattern; lines that match neither become
 * plain messages. A nonzero exit code marks the result as failed.
 */
namespace DorraVex.Core.Compilation
{
	using System;
	using System.CodeDom.Compiler;
	using System.Collections.Concurrent;
	using System.Collections.Generic;
	using System.Diagnostics;
	using System.Globalization;
	using System.IO;
	using System.Linq;
	using System.Runtime.InteropServices;
	using System.Text;
	using System.Text.RegularExpressions;
	using System.Threading.Tasks;
	using DorraVex.Common;
	using DorraVex.IO;
	using global::Common.Logging;

	internal class ProjectBuilder : IProjectBuilder
	{
		/// <summary>
		/// Matches lines such as "Foo.cs(12,5): error CS0103: The name 'x' does not exist
		/// [a.csproj]". Group 2 is Foo.cs, groups 4 and 5 are 12 and 5, group 6 is error and group
		/// 7 is CS0103. Group 8 takes the text up to the last space, which drops the project suffix
		/// here.
		/// </summary>
		private static readonly Regex _outputRegWithFileAndLine = new Regex(
			 @"(^(.*)(\(([0-9]+),([0-9]+)\)): )(error|warning) ([A-Z]+[0-9]+){1} ?: (.*) ",
			 RegexOptions.Compiled);

		/// <summary>
		/// Fallback for lines that have no file and position; groups 1, 2 and 3 hold the kind, code
		/// and text.
		/// </summary>
		private static readonly Regex _outputRegSimple = new Regex(
			 @"(error|warning) ([A-Z]+[0-9]+){1} ?: (.*)",
			 RegexOptions.Compiled);

		private static readonly ILog _log = LogManager.GetLogger("Build");

		private readonly IFile _fileWrapper;

		public ProjectBuilder(IFile fileWrapper)
		{
			ValidateUtilities.CheckArgumentNull(fileWrapper, nameof(fileWrapper));
			_fileWrapper = fileWrapper;
		}

		/// <summary>
		/// Runs once for each redirected stream, on its own task, until that stream ends; both
		/// calls share the same collections, which is why they are concurrent types.
		/// </summary>
		private static void CaptureOutput(StreamReader reader,
			ConcurrentDictionary<int, CompilerError> errors, ConcurrentBag<string> messages)
		{
			string outputLine;
			while ((outputLine = reader.ReadLine()) != null)
			{
				if (string.IsNullOrWhiteSpace(outputLine))
				{
					continue;
				}

				//Buffer and send all messages at once, since we need to wait until
				//all messages are retrieved from the build to ensure we can get programmatically-usable errors
				int lineHash = outputLine.GetHashCode();
				if (errors.ContainsKey(lineHash))
				{
					continue;
				}

				_log.Info(outputLine);

				CompilerError error;

				if (ProcessCompilerOutputLine(outputLine, out error))
				{
					errors.TryAdd(lineHash, error);
				} else
				{
					//If this build task didn't give us a message we can use,
					//send the entire thing verbatim.
					messages.Add(outputLine);
				}
			}
		}

		private static ProcessStartInfo GetDotNetProcessStartInfo(string projectFilePath,
			string tempPath, BuildCommandParameters parameters)
		{
			string arguments = GetProcessArguments(projectFilePath, parameters);

			var psi = new ProcessStartInfo
			{
				CreateNoWindow = true,
				FileName = "dotnet",
				Arguments = arguments,
				UseShellExecute = false,
				RedirectStandardOutput = true,
				RedirectStandardError = true
			};
			// On Windows, the output encoding and CLI language follow the ru-RU culture, and the
			// temp and profile folders move under tempPath when one is given; other platforms keep
			// the inherited environment.
			if (RuntimeInformation.IsOSPlatform(OSPlatform.Windows))
			{
				CultureInfo cultureInfo = CultureInfo.GetCultureInfo("ru-RU");
				SetDotnetProcessLanguage(psi, cultureInfo);
				if (tempPath.IsNotNullOrWhiteSpace()) {
					SetDotnetProcessTempPath(psi, tempPath);
				}
			}

			return psi;
		}

		/// <summary>
		/// With tempPath C:\t, TMP and TEMP become C:\t, DOTNET_CLI_HOME and USERPROFILE become
		/// C:\t\dotnet, and APPDATA becomes C:\t\dotnet\AppData\Roaming.
		/// </summary>
		private static void SetDotnetProcessTempPath(ProcessStartInfo processStartInfo, string tempPath) {
			processStartInfo.EnvironmentVariables["TMP"] = tempPath;
			processStartInfo.EnvironmentVariables["TEMP"] = tempPath;
			string dotnetCliHome = Path.Combine(tempPath, "dotnet");
			processStartInfo.EnvironmentVariables["DOTNET_CLI_HOME"] = dotnetCliHome;
			processStartInfo.EnvironmentVariables["USERPROFILE"] = dotnetCliHome;
			processStartInfo.EnvironmentVariables["APPDATA"] = Path.Combine(dotnetCliHome, "AppData", "Roaming");
			processStartInfo.EnvironmentVariables["LOCALAPPDATA"] = Path.Combine(dotnetCliHome, "AppData", "Local");
		}

		private static void SetDotnetProcessLanguage(ProcessStartInfo processStartInfo, CultureInfo cultureInfo)
		{
			try
			{
				// Output is decoded with the culture's OEM code page; if the runtime cannot supply
				// that encoding, a warning is logged and only the language variable is set.
				Encoding cultureOemEncoding = Encoding.GetEncoding(cultureInfo.TextInfo.OEMCodePage);
				processStartInfo.StandardOutputEncoding = cultureOemEncoding;
				processStartInfo.StandardErrorEncoding = cultureOemEncoding;
			} catch (NotSupportedException exception)
			{
				_log.Warn(exception);
			}
			processStartInfo.EnvironmentVariables["DOTNET_CLI_UI_LANGUAGE"] = cultureInfo.TwoLetterISOLanguageName;
		}

		/// <summary>
		/// With debug information on and warning level 4, this yields "build &lt;escaped path&gt;
		/// -c Release -p:UseSharedCompilation=false -p:DebugSymbols=True -p:WarningLevel=4",
		/// followed by the optional framework, version, force and custom property switches. Only
		/// the property values are escaped.
		/// </summary>
		private static string GetProcessArguments(string projectFilePath, BuildCommandParameters parameters)
		{
			var arguments = new List<string>
			{
				"build",
				ArgumentEscaper.EscapeSingleArg(projectFilePath),
				"-c Release",
				"-p:UseSharedCompilation=false",
				$"-p:DebugSymbols={parameters.IncludeDebugInformation}",
				$"-p:WarningLevel={parameters.WarningLevel}"
			};

			if (!string.IsNullOrEmpty(parameters.TargetFrameworkMoniker))
			{
				arguments.Add("-f " + ArgumentEscaper.EscapeSingleArg(parameters.TargetFrameworkMoniker));
			}

			if (parameters.Version != null)
			{
				arguments.Add($"-p:Version={parameters.Version}");
			}

			if (parameters.Force)
			{
				arguments.Add("--no-incremental");
				arguments.Add("--force");
			}

			foreach (System.Collections.Generic.KeyValuePair<string, string> customProperty in parameters.CustomProperties)
			{
				arguments.Add("-p:" + customProperty.Key + "="
					 + ArgumentEscaper.EscapeSingleArg(customProperty.Value));
			}

			return string.Join(" ", arguments);
		}

		private static bool ProcessCompilerOutputLine(string line, out CompilerError compilerError)
		{
			compilerError = null;
			Match match = _outputRegWithFileAndLine.Match(line);
			bool hasFile;

			if (!match.Success)
			{
				match = _outputRegSimple.Match(line);
				hasFile = false;
			} else
			{
				hasFile = true;
			}

			if (match.Success)
			{
				string file = hasFile ? match.Groups[2].Value : string.Empty;
				int lineNumber = hasFile ? int.Parse(match.Groups[4].Value, CultureInfo.InvariantCulture) : 0;
				int column = hasFile ? int.Parse(match.Groups[5].Value, CultureInfo.InvariantCulture) : 0;
				bool warning = string.Compare(match.Groups[hasFile ? 6 : 1].Value, "warning",
					 StringComparison.OrdinalIgnoreCase) == 0;
				string errorCode = match.Groups[hasFile ? 7 : 2].Value;
				string errorText = match.Groups[hasFile ? 8 : 3].Value;

				compilerError = new CompilerError(file, lineNumber, column, errorCode, errorText)
				{
					IsWarning = warning,
				};

				return true;
			}

			return false;
		}

		private BuildResult BuildInternal(string projectFilePath,
			string tempPath, BuildCommandParameters parameters)
		{
			ProcessStartInfo psi = GetDotNetProcessStartInfo(projectFilePath, tempPath, parameters);

			var process = new Process
			{
				StartInfo = psi,
				EnableRaisingEvents = true
			};

			// Stays -1 if starting or waiting on the process throws, which makes the result count
			// as failed.
			int exitCode = -1;
			var errors = new ConcurrentDictionary<int, CompilerError>();
			var messages = new ConcurrentBag<string>();
			// Create a disposer that reaps the dotnet process in the case that
			// it outlives the cli
			using (var processReaper = new ProcessReaper(process))
			{
				try
				{
					process.Start();
					// Called after Start because the Windows job assignment needs the process
					// handle.
					processReaper.NotifyProcessStarted();

					Task readStandardOutput = Task.Run(() => CaptureOutput(process.StandardOutput, errors, messages));
					Task readStandardError = Task.Run(() => CaptureOutput(process.StandardError, errors, messages));
					process.WaitForExit();
					// Both readers are awaited after the exit so that output still buffered in the
					// pipes is parsed before the collections are read.
					Task.WaitAll(readStandardOutput, readStandardError);
					exitCode = process.ExitCode;
				} catch (Exception exception)
				{
					_log.Error("An error occured while running dotnet cli", exception);
				}
			}

			var result = new BuildResult
			{
				HasErrors = exitCode != 0,
				Errors = errors.Values.ToList(),
				Messages = messages.Reverse().ToList()
			};

			// A failed build with no parsed error gets one generic localized error, so callers
			// always see at least one entry when HasErrors is set.
			if (result.HasErrors && result.Errors.IsEmpty())
			{
				var unhandledCompilerError = new CompilerError
				{
					ErrorText = new LocalizableString("DorraVex.Core", "ProjectBuilder.Exception.UnhandledCompilerError")
				};
				result.Errors.Add(unhandledCompilerError);
			}

			return result;
		}

		public BuildResult Build(string projectFilePath, string tempPath, BuildCommandParameters parameters)
		{
			ValidateUtilities.CheckArgumentNullOrEmpty(projectFilePath, nameof(projectFilePath));
			ValidateUtilities.CheckArgumentNull(parameters, nameof(parameters));

			// Existence is checked through the injected file wrapper before any process is
			// started.
			if (!_fileWrapper.Exists(projectFilePath))
			{
				throw new FileNotFoundException(projectFilePath);
			}

			return BuildInternal(projectFilePath, tempPath, parameters);
		}
	}
}
