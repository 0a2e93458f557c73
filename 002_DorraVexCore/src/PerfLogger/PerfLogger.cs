/*
 * Serializes each log entry to JSON and appends it as one line to a file under the perf SQL logs
 * directory, in a subfolder per machine name and UTC date. Log only enqueues the entry, and starts
 * a background writer task when none is running. That task drains the shared queue and pauses one
 * second whenever the queue is empty. It exits once a pause ends with nothing queued, and then
 * clears the running flag.
 */
namespace DorraVex.Core.PerfLogger
{
	using Newtonsoft.Json;
	using System;
    using System.Collections.Concurrent;
    using System.IO;
	using System.Threading.Tasks;

	public class PerfLogger : IPerfLogger
	{
		private string _filePath;
		private bool _isRunning;
		private readonly ConcurrentQueue<string> _logQueue = new ConcurrentQueue<string>();
		private readonly object _lockObject = new object();

		public PerfLogger(string fileName) {
			// The date folder is resolved once here, so an instance keeps writing to the file for
			// the date on which it was constructed.
			_filePath = Path.Combine(LogsDirectory, fileName);
			Directory.CreateDirectory(LogsDirectory);
		}

		private static string LogsDirectory =>
            Path.Combine(GlobalAppSettings.PerfSqlLogsDirectory, Environment.MachineName, DateTime.UtcNow.Date.ToString("yyyy-MM-dd"));

        private void StartWriting() {
			_isRunning = true;
			Task.Run(() => {
				try {
					using (var fileStream = new FileStream(_filePath, FileMode.Append))
					using (var writer = new StreamWriter(fileStream))
					{
						while (_logQueue.Count > 0)
						{
							if (_logQueue.TryDequeue(out string message))
							{
								writer.WriteLine(message);
							}
							if (_logQueue.Count == 0) 
							{
								Task.Delay(1000).Wait();
							}
						}
					}
				} 
				catch 
				{
					throw;
				}
				finally
				{
					_isRunning = false;
				}  
			});
		}

		/// <summary>
		/// Добавляет сообщение в очередь для записи в файл. Если поток записи не запущен, запускает его.
		/// </summary>
		/// <param name="parameters">Данные для логирования, сериализуемые в JSON.</param>
		public void Log(object parameters)
		{
			var jsonMessage = JsonConvert.SerializeObject(parameters);
			_logQueue.Enqueue(jsonMessage);
			if(!_isRunning)
			{
				lock (_lockObject)
				{
					if (!_isRunning)
					{
						StartWriting();
					}
				}
			}
		}
	}
}
