namespace DorraVex.Common
{
	using System;
	using System.Collections.Concurrent;
	using System.Text;

	/// <summary>
	/// String builder that starts with the capacity that the last builder of the same name reached, so texts
	/// built again and again under one name are not copied while they grow.
	/// </summary>
	public sealed class AdaptiveStringBuilder : IDisposable
	{

		#region Fields: Private

		private static readonly ConcurrentDictionary<string, int> _capacities = new ConcurrentDictionary<string, int>();
		private readonly string _name;
		private readonly StringBuilder _builder;

		#endregion

		#region Constructors: Public

		public AdaptiveStringBuilder(string name) {
			ValidateUtilities.CheckArgumentNullOrEmpty(name, "name");
			_name = name;
			_builder = _capacities.TryGetValue(name, out int capacity)
				? new StringBuilder(capacity)
				: new StringBuilder();
		}

		#endregion

		#region Methods: Public

		/// <summary>
		/// Appends the texts in order.
		/// </summary>
		public AdaptiveStringBuilder Append(params string[] values) {
			foreach (string value in values) {
				_builder.Append(value);
			}
			return this;
		}

		/// <summary>
		/// Returns the text built.
		/// </summary>
		public override string ToString() {
			return _builder.ToString();
		}

		/// <summary>
		/// Keeps the length reached as the starting capacity for the next builder of the name.
		/// </summary>
		public void Dispose() {
			_capacities[_name] = _builder.Length;
		}

		#endregion

	}
}
