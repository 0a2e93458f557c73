namespace DorraVex.Core.Process
{
    using System;
	using Newtonsoft.Json;

    /// <summary>
    /// Specifies process data instance within process instance.
    /// </summary>
    internal class ProcessData : BaseProcessData
    {
        /// <summary>
        /// Gets or sets schema id for process data. Uses to define actual user code atructure.
        /// </summary>
        public Guid SchemaId { get; set; }

        /// <summary>
        /// Gets or sets id of parent dataset to extend it.
        /// </summary>
        public Guid ParentId { get; set; }


        /// <summary>
        /// Gets or sets name of dataset manager to pack and unpack dataset.
        /// </summary>
        public string ManagerName { get; set; }

        /// <summary>
        /// Gets or sets maintained flow process modeles to use flow process visitor.
        /// </summary>
        [JsonIgnore]
        public byte[] FlowVisitor { get; set; }

        /// <summary>
        ///  Gets or sets the storage mode of the process data.
        /// </summary>
        /// <value><see cref="ProcessDataStorageModes"/> instance.</value>
        public ProcessDataStorageModes StorageModes { get; set; }
    }
}
