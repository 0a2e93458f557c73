/*
 * Links an artifact to another element of a process schema. Each end is stored as a UId and
 * resolved to an element lazily through ProcessSchema, then cached. Setting an end by UId takes
 * the association out of the old element's OutgoingAssociations or IncomingAssociations and puts
 * it into the new element's list. Setting an end by element only updates the cache and the UId.
 * The copy constructor copies UIds, direction and bend points, so the clone resolves its ends
 * again on first access.
 */
namespace DorraVex.Core.Process
{
	using System;
	using System.Collections.ObjectModel;
	using System.Drawing;
	using DorraVex.Common;

	#region Class: ProcessSchemaAssociation

	/// <summary>
	/// Association of the process schema: a link between an artifact and another element of the schema.
	/// </summary>
	[DesignModeClass(DefNamePrefix = "Association", DefCaptionPrefix = "")]
	[DesignModeProperty(Name = "SourceRefUId", UsageType = DesignModeUsageType.NotVisible,
		MetaPropertyName = SourceRefUIdPropertyName)]
	[DesignModeProperty(Name = "TargetRefUId", UsageType = DesignModeUsageType.NotVisible,
		MetaPropertyName = TargetRefUIdPropertyName)]
	[DesignModeProperty(Name = "Direction", UsageType = DesignModeUsageType.None,
		MetaPropertyName = DirectionPropertyName)]
	[DesignModeProperty(Name = "PolylinePointPositions", UsageType = DesignModeUsageType.NotVisible,
		MetaPropertyName = PolylinePointPositionsPropertyName)]
	public class ProcessSchemaAssociation : ProcessSchemaArtifact
	{

		#region Constants: Private

		/// <summary>
		/// These short keys must equal the MetaPropertyName values in the class attributes;
		/// ApplyMetaDataValue and WriteMetaData use them both.
		/// </summary>
		private const string SourceRefUIdPropertyName = "GP1";
		private const string TargetRefUIdPropertyName = "GP2";
		private const string DirectionPropertyName = "GP3";
		private const string PolylinePointPositionsPropertyName = "GP4";

		#endregion

		#region Fields: Private

		private Guid _sourceRefUId;
		private Guid _targetRefUId;
		private ProcessSchemaBaseElement _sourceRef;
		private ProcessSchemaBaseElement _targetRef;
		/// <summary>
		/// These flags tell "not resolved yet" apart from "resolved to null", so an end that the
		/// lookup leaves null is not looked up again on every read.
		/// </summary>
		private bool _isSourceRefInitialized;
		private bool _isTargetRefInitialized;
		/// <summary>
		/// Stays null until something asks for the points; WriteMetaData writes nothing for a null
		/// or empty collection.
		/// </summary>
		private Collection<Point> _polylinePointPositions;

		#endregion

		#region Constructors: Public

		/// <summary>
		/// .Ctor.
		/// </summary>
		public ProcessSchemaAssociation() {
		}

		/// <summary>
		/// .Ctor.
		/// </summary>
		public ProcessSchemaAssociation(ProcessSchema processSchema) : base(processSchema) {
		}

		/// <summary>
		/// .Ctor.
		/// </summary>
		public ProcessSchemaAssociation(ProcessSchemaAssociation source) : base(source) {
			_sourceRefUId = source.SourceRefUId;
			_targetRefUId = source.TargetRefUId;
			Direction = source.Direction;
			// The points go into a new collection, so adding or removing bend points on the clone
			// leaves the source's list unchanged.
			if (source._polylinePointPositions != null) {
				_polylinePointPositions = new Collection<Point>();
				foreach (Point point in source._polylinePointPositions) {
					_polylinePointPositions.Add(point);
				}
			}
		}

		#endregion

		#region Properties: Public

		/// <summary>
		/// Element the association starts from.
		/// </summary>
		public ProcessSchemaBaseElement SourceRef {
			get {
				if (!_isSourceRefInitialized) {
					// An empty UId gives null without a lookup; whatever the lookup returns is
					// cached until the UId changes.
					_sourceRef = Guid.Empty.Equals(_sourceRefUId) ? null : ProcessSchema.FindBaseElementByUId(_sourceRefUId);
					_isSourceRefInitialized = true;
				}
				return _sourceRef;
			}
			set {
				// Unlike the SourceRefUId setter, this one does not touch any element's
				// OutgoingAssociations.
				_sourceRef = value;
				_sourceRefUId = value?.UId ?? Guid.Empty;
				_isSourceRefInitialized = true;
			}
		}

		/// <summary>
		/// Identifier of the element the association starts from.
		/// </summary>
		public Guid SourceRefUId {
			get => _sourceRefUId;
			set {
				// An unchanged value returns early, so the association is not removed from and
				// re-added to the same element.
				if (Equals(_sourceRefUId, value)) {
					return;
				}
				// Reading SourceRef here may resolve the old element first. Changing the source
				// from A to B removes the association from A's outgoing list and adds it to B's,
				// while Empty only removes it.
				SourceRef?.OutgoingAssociations.Remove(this);
				_sourceRefUId = value;
				// Clearing the cache makes the next read resolve the new UId.
				_isSourceRefInitialized = false;
				_sourceRef = null;
				SourceRef?.OutgoingAssociations.Add(this);
			}
		}

		/// <summary>
		/// Element the association leads to.
		/// </summary>
		public ProcessSchemaBaseElement TargetRef {
			get {
				if (!_isTargetRefInitialized) {
					_targetRef = Guid.Empty.Equals(_targetRefUId) ? null : ProcessSchema.FindBaseElementByUId(_targetRefUId);
					_isTargetRefInitialized = true;
				}
				return _targetRef;
			}
			set {
				_targetRef = value;
				_targetRefUId = value?.UId ?? Guid.Empty;
				_isTargetRefInitialized = true;
			}
		}

		/// <summary>
		/// Identifier of the element the association leads to.
		/// </summary>
		public Guid TargetRefUId {
			get => _targetRefUId;
			set {
				if (Equals(_targetRefUId, value)) {
					return;
				}
				// Mirrors SourceRefUId, but for the target element's IncomingAssociations.
				TargetRef?.IncomingAssociations.Remove(this);
				_targetRefUId = value;
				_isTargetRefInitialized = false;
				_targetRef = null;
				TargetRef?.IncomingAssociations.Add(this);
			}
		}

		/// <summary>
		/// Direction of the association arrows.
		/// </summary>
		public ProcessSchemaAssociationDirection Direction { get; set; }

		/// <summary>
		/// Bend points of the association line.
		/// </summary>
		public Collection<Point> PolylinePointPositions => _polylinePointPositions ??= new Collection<Point>();

		#endregion

		#region Methods: Protected

		/// <summary>
		/// Applies value to metadata property.
		/// </summary>
		/// <param name="reader">Data reader.</param>
		protected override void ApplyMetaDataValue(DataReader reader) {
			base.ApplyMetaDataValue(reader);
			switch (reader.CurrentName) {
				case SourceRefUIdPropertyName:
					// Going through the property setter means that reading metadata also links the
					// association into the end elements' lists, when ProcessSchema can already
					// find them.
					SourceRefUId = reader.GetGuidValue();
					break;
				case TargetRefUIdPropertyName:
					TargetRefUId = reader.GetGuidValue();
					break;
				case DirectionPropertyName:
					Direction = reader.GetEnumValue<ProcessSchemaAssociationDirection>();
					break;
				case PolylinePointPositionsPropertyName:
					// The points are stored as a nested object, so the reader steps into it, reads
					// the collection and steps back out.
					reader.ReadInto();
					_polylinePointPositions = reader.GetValue<Collection<Point>>();
					reader.ReadOut();
					break;
			}
		}

		#endregion

		#region Methods: Public

		/// <summary>
		/// Writes metadata to the data record.
		/// </summary>
		/// <param name="writer">Data writer.</param>
		public override void WriteMetaData(DataWriter writer) {
			base.WriteMetaData(writer);
			writer.WriteValue(SourceRefUIdPropertyName, SourceRefUId, Guid.Empty);
			writer.WriteValue(TargetRefUIdPropertyName, TargetRefUId, Guid.Empty);
			writer.WriteValue(DirectionPropertyName, Direction, ProcessSchemaAssociationDirection.None);
			// Because empty collections are skipped, an empty list reads back as no entry, and the
			// getter then creates a new empty collection.
			if (_polylinePointPositions != null && _polylinePointPositions.Count > 0) {
				writer.WriteStartObject(PolylinePointPositionsPropertyName);
				writer.WriteValue("Item", typeof(Collection<Point>), _polylinePointPositions, null);
				writer.WriteFinishObject();
			}
		}

		/// <summary>
		/// Writes the designer data.
		/// </summary>
		/// <param name="writer">Data writer.</param>
		public override void WriteUIData(DataWriter writer) {
			base.WriteUIData(writer);
			// Designer data uses the full property names, not the short metadata keys.
			writer.WriteValue("SourceRefUId", SourceRefUId, Guid.Empty);
			writer.WriteValue("TargetRefUId", TargetRefUId, Guid.Empty);
		}

		/// <inheritdoc />
		public override object Clone() {
			return new ProcessSchemaAssociation(this);
		}

		#endregion

	}

	#endregion

}
