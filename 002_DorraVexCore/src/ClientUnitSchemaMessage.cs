/*
 * Describes a message of a client unit schema by name, direction and mode, persisted under two
 * short keys and compared by value. ApplyMetaDataValue and WriteMetaData use the same constants
 * that the design-mode attributes name. Equals and GetHashCode both rely on Name, Direction and
 * Mode only, so messages with equal values count as equal whatever their parent schema.
 */
namespace DorraVex.Core
{
	using System;

	using DorraVex.Common;

	///<summary>Представляет метаописание сообщения схемы клиентского юнита.</summary>
	[DesignModeClass(DefNamePrefix = "Event")]
	[DesignModeGroup(Name = "General", Position = 1)]
	[DesignModeProperty(Name = "Name", Group = "General", Position = 1, IsRequired = true,
		AllowEditInherited = false)]
	[DesignModeProperty(Name = "Direction", Group = "General", Position = 2, UsageType = DesignModeUsageType.General,
		IsRequired = true, AllowEditInherited = false, MetaPropertyName = EventDirectionPropertyName)]
	[DesignModeProperty(Name = "Mode", Group = "General", UsageType = DesignModeUsageType.General, IsRequired = true,
		AllowEditInherited = false, MetaPropertyName = EventModePropertyName)]
	[MetaType("{262FC58B-C38B-4466-834A-DBCCFE21777D}")]
	public class ClientUnitSchemaMessage : MetaItem
	{
		#region Constants: Private

		/// <summary>
		/// Key for Direction, shared by the design-mode attribute, the reader and the writer;
		/// changing it changes all three.
		/// </summary>
		private const string EventDirectionPropertyName = "HX1";

		/// <summary>
		/// Key for Mode, used the same way as the direction key.
		/// </summary>
		private const string EventModePropertyName = "HX2";

		#endregion

		#region Constructors: Public

		///<summary>Initializes new instance of <see cref="ClientUnitSchemaMessage"/> class.</summary>
		public ClientUnitSchemaMessage()
		{ }

		///<summary>Initializes new instance of <see cref="ClientUnitSchemaMessage"/> class.</summary>
		public ClientUnitSchemaMessage(ClientUnitSchemaMessage source) : base(source)
		{
			ParentMetaSchema = source.ParentMetaSchema;
			Direction = source.Direction;
			Mode = source.Mode;
		}

		#endregion

		#region Properties: Public

		///<summary>Направление сообщения.</summary>
		public MessageDirection Direction { get; set; }

		///<summary>Режим сообщения.</summary>
		public MessageMode Mode { get; set; }

		#endregion

		#region Methods: Protected

		///<inheritdoc/>
		protected override void ApplyMetaDataValue(DataReader reader)
		{
			// Inherited keys are applied by the base call first; any key other than the two below
			// is ignored here.
			base.ApplyMetaDataValue(reader);
			switch (reader.CurrentName)
			{
				case EventDirectionPropertyName:
					Direction = reader.GetEnumValue<MessageDirection>();
					break;
				case EventModePropertyName:
					Mode = reader.GetEnumValue<MessageMode>();
					break;
			}
		}

		#endregion

		#region Methods: Public

		///<inheritdoc />
		public override void WriteMetaData(DataWriter writer)
		{
			base.WriteMetaData(writer);
			// Subscribe and Broadcast are passed as the defaults for Direction and Mode.
			writer.WriteValue(EventDirectionPropertyName, Direction, MessageDirection.Subscribe);
			writer.WriteValue(EventModePropertyName, Mode, MessageMode.Broadcast);
		}

		///<inheritdoc />
		public override object Clone()
		{
			return new ClientUnitSchemaMessage(this);
		}

		///<inheritdoc />
		public override bool Equals(object obj)
		{
			if (obj == null)
			{
				return false;
			}

			if (ReferenceEquals(this, obj))
			{
				return true;
			}

			ClientUnitSchemaMessage schemaMessage = obj as ClientUnitSchemaMessage;
			// A non-message argument becomes null through the as cast and so compares unequal.
			return Equals(schemaMessage);
		}

		///<inheritdoc />
		public override int GetHashCode()
		{
			// Uses the same three fields as Equals, so equal messages produce equal hashes.
			return Name.GetHashCode() ^ Direction.GetHashCode() ^ Mode.GetHashCode();
		}

		/// <inheritdoc cref="System.IEquatable{T}.Equals(T value)" />
		public bool Equals(ClientUnitSchemaMessage schemaMessage)
		{
			if (schemaMessage == null)
			{
				return false;
			}

			if (ReferenceEquals(this, schemaMessage))
			{
				return true;
			}

			return Name == schemaMessage.Name && Direction == schemaMessage.Direction && Mode == schemaMessage.Mode;
		}

		#endregion
	}
}
