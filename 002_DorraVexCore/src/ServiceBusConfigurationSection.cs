namespace DorraVex.Core
{
    using System.Configuration;

    /// <summary>
    /// Конфигурационная секция сервисной шины.
    /// </summary>
    public class ServiceBusConfigurationSection : ConfigurationSection
    {
		/// <summary>
		/// Имя входящей очереди.
		/// </summary>
		[ConfigurationProperty("incomingQueueName")]
        public string IncomingQueueName
        {
            get { return (string)this["incomingQueueName"]; }
            set { this["incomingQueueName"] = value; }
        }

		/// <summary>
		/// Адрес по умолчанию, для отправки запросов.
		/// </summary>
		[ConfigurationProperty("defaultSendAddress")]
        public string DefaultSendAddress
        {
            get { return (string)this["defaultSendAddress"]; }
            set { this["defaultSendAddress"] = value; }
        }

		/// <summary>
		/// Режим работы.
		/// </summary>
		[ConfigurationProperty("operatingMode")]
        public string OperatingMode
        {
            get { return (string)this["operatingMode"]; }
            set { this["operatingMode"] = value; }
        }

		/// <summary>
		/// Количество потоков исходящей шины.
		/// </summary>
		[ConfigurationProperty("messageProcessingThreadsCount")]
        public int MessageProcessingThreadsCount
        {
            get { return (int)this["messageProcessingThreadsCount"]; }
            set { this["messageProcessingThreadsCount"] = value; }
        }

    }
}
