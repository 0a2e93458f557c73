/*
 * Holds the list of stage connections and reads and writes it as a collection of nested objects,
 * one per connection; a copy clones each connection.
 */
namespace DorraVex.Core.DcmProcess
{
	using System.Collections.Generic;
	using System.Linq;
	using DorraVex.Common;

	/// <summary>
	/// Represents connections of dcm schema stages.
	/// </summary>
	[DesignModeProperty(Name = "Connections",
		MetaPropertyName = "Connections",
		UsageType = DesignModeUsageType.General)]
	public class DcmSchemaStageConnections : MetaItem
	{
		#region Constants: Private

		private const string ConnectionsPropertyName = "Connections";

		#endregion

		#region Fields: Private

		private List<DcmSchemaStageConnection> _connections;

		#endregion

		#region Constructors: Private

		private DcmSchemaStageConnections(DcmSchemaStageConnections source) : base(source) {
			// Reads through Connections, whose getter never returns null, and clones every
			// connection so the copy owns its own list.
			_connections = source.Connections
				.Select(connection => (DcmSchemaStageConnection)connection.Clone())
				.ToList();
		}

		#endregion

		#region Constructors: Public

		/// <summary>
		/// Initializes a new instance of the DcmSchemaStageConnections class.
		/// </summary>
		public DcmSchemaStageConnections() {
			Connections = new List<DcmSchemaStageConnection>();
		}

		#endregion

		#region Properties: Public

		/// <summary>
		/// Gets or sets connections.
		/// </summary>
		public List<DcmSchemaStageConnection> Connections {
			get { return _connections ?? (_connections = new List<DcmSchemaStageConnection>()); }
			set { _connections = value; }
		}
		
		#endregion

		#region Methods: Protected

		protected override void ApplyMetaDataValue(DataReader reader) {
			base.ApplyMetaDataValue(reader);
			if (reader.CurrentName == ConnectionsPropertyName) {
				reader.ReadInto();
				// Each item is an object of its own: the reader enters it, the connection reads
				// its values, and the reader leaves before the next item. Items are appended to
				// the existing list, which is not cleared first.
				while (reader.ReadNextCollectionItem()) {
					var connection = new DcmSchemaStageConnection();
					reader.ReadInto();
					connection.ReadMetaData(reader);
					Connections.Add(connection);
					reader.ReadOut();
				}
				reader.ReadOut();
			}
		}

		#endregion

		#region Methods: Public

		public override void WriteMetaData(DataWriter writer) {
			base.WriteMetaData(writer);
			// An empty list writes nothing, and reading such data leaves the list empty, as the
			// constructor made it.
			if (Connections.IsNotEmpty()) {
				writer.WriteStartCollection(ConnectionsPropertyName);
				foreach (DcmSchemaStageConnection connection in Connections) {
					writer.WriteStartObject();
					connection.WriteMetaData(writer);
					writer.WriteFinishObject();
				}
				writer.WriteFinishCollection();
			}
		}

		public override object Clone() {
			return new DcmSchemaStageConnections(this);
		}

		#endregion
	}
}
