/*
 * Models one using directive of a schema as a meta item. The path is kept in Name and an optional
 * alias in Alias. Alias is read from and written to meta data under the GF1 property. Names are
 * checked with IsValidUsingName, and a failed check raises InvalidNameException. IsInherited tells
 * whether the using was created in a schema other than the parent that now holds it.
 */
namespace DorraVex.Core
{
	using System;
	using DorraVex.Common;

	[DesignModeClass(ResourceManager = "DorraVex.Core")]
	[DesignModeProperty(Name = "Name", IsRequired = true, CaptionResourceItem = "SchemaUsing.Name.Caption")]
	[DesignModeProperty(Name = "Alias",
		UsageType = DesignModeUsageType.General,
		MetaPropertyName = "GF1")]
	public class SchemaUsing : MetaItem
	{
		#region Constants

		private const string AliasPropertyName = "GF1";

		#endregion

		#region Fields

		/// <summary>
		/// Records whether IsInherited has been worked out, so once a parent schema is set the
		/// comparison runs only once per instance.
		/// </summary>
		private bool _isIsInheritedInitialized;
		private bool _isInherited;

		#endregion

		#region Constructors

		public SchemaUsing()
		{
		}

		public SchemaUsing(string path)
		{
			Name = path;
		}

		/// <summary>
		/// Path is stored as the name.
		/// </summary>
		public SchemaUsing(string alias, string path)
		{
			Alias = alias;
			Name = path;
		}

		public SchemaUsing(SchemaUsing source) : base(source)
		{
			// The base copy constructor copies the rest. The IsInherited cache is not copied, so
			// the copy works out its own value.
			Alias = source.Alias;
		}

		#endregion

		#region Properties

		public string Alias { get; set; }

		public bool IsInherited
		{
			get {
				if (_isIsInheritedInitialized) {
					return _isInherited;
				}
				// Without a parent schema the result is false but is not cached, so it is
				// evaluated again after a parent is attached.
				if (ParentMetaSchema == null) {
					return false;
				}

				var parentSchemaUId = CreatedInSchemaUId;
				// An empty CreatedInSchemaUId leaves the value false. Otherwise the using counts
				// as inherited when the schema it was created in differs from the parent; either
				// outcome is cached.
				if (!parentSchemaUId.IsEmpty()) {
					_isInherited = !parentSchemaUId.Equals(ParentMetaSchema.UId);
				}

				_isIsInheritedInitialized = true;
				return _isInherited;
			}
		}

		#endregion

		#region Methods

		protected override void CheckIsNameValidIdentifier(string name)
		{
			if (!name.IsValidUsingName()) {
				throw new InvalidNameException(string.Format(
					new LocalizableString("DorraVex.Core", "SchemaUsing.Exception.UsingNameIsNotValid"), name));
			}
		}

		#endregion

		#region Methods: Protected

		protected override void ApplyMetaDataValue(DataReader reader)
		{
			base.ApplyMetaDataValue(reader);

			if (reader.CurrentName == AliasPropertyName) {
				Alias = reader.GetStringValue();
			}
		}

		#endregion

		#region Methods: Public

		public override void WriteMetaData(DataWriter writer)
		{
			base.WriteMetaData(writer);

			// The alias is written with an empty string as its default value.
			writer.WriteValue(AliasPropertyName, Alias, string.Empty);
		}

		public override object Clone()
		{
			return new SchemaUsing(this);
		}

		#endregion
	}
}
