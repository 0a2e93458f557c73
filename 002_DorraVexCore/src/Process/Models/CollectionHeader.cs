namespace DorraVex.Core.Process.Models
{
	using System;
	using System.Collections.Generic;
	using System.ComponentModel;
	using DorraVex.Common;

	/// <summary>
	/// Collections metric header.
	/// </summary>
	internal class CollectionHeader : ISerializableObject, IChangeTracking
	{
		#region Constants: Private

		/// <summary>
		/// Short keys keep the serialized header compact; renaming them breaks reading existing
		/// data.
		/// </summary>
		private const string ContextIdPropertyName = "i";
		private const string CountsPropertyName = "c";

		#endregion
		
		#region Constructors: Internal

		/// <summary>
		/// Initializes a new instance of the <see cref="CollectionHeader"/> class.
		/// </summary>
		/// <param name="contextId">Context identifier.</param>
		internal CollectionHeader(Guid contextId): this() {
			ContextId = contextId;
			// A freshly built header is not counted as changed.
			AcceptChanges();
		}

		#endregion
		
		#region Constructors: Public

		/// <summary>
		/// Initializes a new instance of the <see cref="CollectionHeader"/> class.
		/// </summary>
		public CollectionHeader() {
			_counts = new Dictionary<Guid, int>();
			AcceptChanges();
		}

		#endregion

		#region Fields: Private

		/// <summary>
		/// Context identifier.
		/// </summary>
		private Guid _contextId;

		private readonly Dictionary<Guid, int> _counts;

		#endregion

		#region Properties: Public

		/// <summary>
		/// Gets or sets the context identifier.
		/// </summary>
		public Guid ContextId {
			get => _contextId;
			set {
				// Setting the same id does not mark the header as changed.
				if (Equals(_contextId, value)) {
					return;
				}
				_contextId = value;
				IsChanged = true;
			}
		}

		/// <summary>
		/// Gets the count.
		/// </summary>
		public IReadOnlyDictionary<Guid, int> Counts => _counts;

		/// <summary>
		/// Gets or sets a value indicating whether the header has been changed.
		/// </summary>
		public bool IsChanged { get; set; }

		#endregion

		#region Methods: Private

		private void ReadCountsObject(DataReader dataReader) {
			dataReader.ReadInto();
			for (var name = dataReader.CurrentName; name.IsNotNullOrEmpty(); name = dataReader.Read()) {
				// Keys are written as Guid strings in Serialize; a non-Guid key throws here.
				var contextId = Guid.Parse(name);
				var count = dataReader.GetIntValue();
				// Add throws on a duplicate key; counts read into an existing dictionary must not
				// repeat ids.
				_counts.Add(contextId, count);
			}
			dataReader.ReadOut();
		}

		#endregion

		#region Methods: Protected

		/// <summary>
		/// Deserializes the property value.
		/// </summary>
		/// <param name="dataReader">Data reader.</param>
		/// <param name="propertyName">Property name.</param>
		protected virtual void Deserialize(DataReader dataReader, string propertyName) {
			switch (propertyName) {
				case ContextIdPropertyName:
					ContextId = dataReader.GetGuidValue();
					break;
				case CountsPropertyName:
					ReadCountsObject(dataReader);
					break;
			}
		}

		#endregion

		#region Methods: Public

		/// <summary>
		/// Serializes object data using the dataWriter.
		/// </summary>
		/// <param name="dataWriter">Data writer.</param>
		public virtual void Serialize(DataWriter dataWriter) {
			dataWriter.WriteValue(ContextIdPropertyName, ContextId);
			dataWriter.WriteStartObject(CountsPropertyName);
			foreach (KeyValuePair<Guid, int> value in Counts) {
				dataWriter.WriteValue(value.Key.ToString(), value.Value);
			}
			dataWriter.WriteFinishObject();
		}

		/// <summary>
		/// Deserializes object data using the dataReader.
		/// </summary>
		/// <param name="dataReader">Data reader.</param>
		public void Deserialize(DataReader dataReader) {
			for (var name = dataReader.CurrentName; name.IsNotNullOrEmpty(); name = dataReader.Read()) {
				Deserialize(dataReader, name);
			}
			// A just-deserialized header matches its source, so it is marked unchanged.
			AcceptChanges();
		}

		/// <summary>
		/// Increments value of the specified context identifier.
		/// </summary>
		/// <param name="contextId">Context identifier.</param>
		/// <param name="incrementValue">Increment value.</param>
		public void IncrementCount(Guid contextId, int incrementValue = 1) {
			// A missing id starts from 0, so the first increment by 1 gives 1.
			_counts[contextId] = GetCount(contextId) + incrementValue;
			IsChanged = true;
		}

		/// <summary>
		/// Returns the count by the context identifier.
		/// </summary>
		/// <param name="contextId">Context identifier.</param>
		/// <returns>Count.</returns>
		public int GetCount(Guid contextId) {
			// Missing ids return 0 instead of throwing.
			_counts.TryGetValue(contextId, out var result);
			return result;
		}
		
		#endregion
		
		#region Methods: Public

		/// <summary>
		/// Sets the tracking state to unchanged.
		/// </summary>
		public void AcceptChanges() {
			IsChanged = false;
		}
		
		#endregion
	}
}
