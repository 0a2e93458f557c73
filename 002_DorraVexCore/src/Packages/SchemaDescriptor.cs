namespace DorraVex.Core.Packages
{
	using System;
	using System.Collections.Generic;
	using System.Collections.ObjectModel;
	using System.Diagnostics;
	using DorraVex.Common;

	/// <summary>
	/// Represents schema, stored in the package.
	/// </summary>
	[Serializable]
	[DebuggerDisplay("Name={Name};State={State};ExtendParent={ExtendParent};Package={Package.Name}")]
	public class SchemaDescriptor : Descriptor
	{
		internal IDictionary<string, string> Properties { get; set; } = new Dictionary<string, string>();
		internal bool IsNetStandard { get; set; } = true;

		/// <summary>
		/// Dependencies.
		/// </summary>
		private readonly ICollection<SchemaDependencyItem> _dependsOn = new List<SchemaDependencyItem>();

		/// <summary>
		/// Derived schemas.
		/// </summary>
		private ICollection<SchemaDescriptor> _derivedSchemas;
		/// <summary>
		/// Parent schema.
		/// </summary>
		private SchemaDescriptor _parent;

		/// <summary>  
		/// The source code file modified UTC.  
		/// </summary>  
		private DateTime _sourceCodeModifiedOnUtc;

		#region Constructors: Public

		/// <summary>
		/// Initializes a new instance of the <see cref="SchemaDescriptor"/> class.    
		/// </summary>
		public SchemaDescriptor() {
		}

		/// <summary>
		/// Initializes a new instance of the <see cref="SchemaDescriptor"/> class.    
		/// </summary>
		/// <param name="uid">Unique identifier.</param>
		/// <param name="name">Name.</param>
		public SchemaDescriptor(Guid uid, string name)
			 : base(uid, name) {
			// Kept apart from Name so a later rename does not lose the name the schema was created
			// with.
			OriginalName = name;
		}

		/// <summary>
		/// Initializes a new instance of the <see cref="SchemaDescriptor"/> class.    
		/// </summary>
		/// <param name="name">Name.</param>
		public SchemaDescriptor(string name)
			: this(Guid.NewGuid(), name) {
		}

		#endregion

		#region Properties: Internal

		internal ICollection<SchemaDescriptor> DerivedSchemas {
			// Created on first access, so a serialized descriptor with no derived schemas keeps a
			// null field.
			get { return _derivedSchemas ?? (_derivedSchemas = new Collection<SchemaDescriptor>()); }
		}

		internal bool IsExtended {
			get; set;
		}

		#endregion
		#region Properties: Public

		/// <summary>
		/// Name.
		/// </summary>
		public override string Name {
			get { return base.Name; }
			set {
				base.Name = value;
				// Only the first non-empty name is recorded; later renames leave OriginalName
				// unchanged.
				if (string.IsNullOrEmpty(OriginalName)) {
					OriginalName = base.Name;
				}
			}
		}

		/// <summary>
		/// Object type.
		/// </summary>
		public override PackageStorageObjectType Type {
			get { return PackageStorageObjectType.Schema; }
		}

		/// <summary>
		/// Schema name when parent schema was created.
		/// </summary>
		public string OriginalName {
			get; internal set;
		}

		/// <summary>
		/// Schema manager name.
		/// </summary>
		public string ManagerName {
			get; set;
		}

		/// <summary>
		/// Caption.
		/// </summary>
		public string Caption {
			get; set;
		}

		/// <summary>
		/// Description.
		/// </summary>
		public string Description {
			get; set;
		}

		/// <summary>
		/// Full Name.
		/// </summary>
		public string FullName {
			// Empty when no package is set; otherwise "Package.Schema", for example
			// "Base.Contact".
			get { return Package == null ? string.Empty : Package.Name + "." + Name; }
		}

		/// <summary>
		/// OriginalFullName.
		/// </summary>
		public string OriginalFullName {
			get { return Package == null ? string.Empty : Package.Name + "." + OriginalName; }
		}

		/// <summary>
		/// Whether extend parent schema.
		/// </summary>
		public bool ExtendParent {
			get; set;
		}

		/// <summary>
		/// Whether deny extendings.
		/// </summary>
		public bool DenyExtending {
			get; set;
		}

		/// <summary>
		/// Name of package where schema was created before copying from another package.
		/// </summary>
		public string PreviousPackageName {
			get; set;
		}

		/// <summary>
		/// Parent schema.
		/// </summary>
		public SchemaDescriptor Parent {
			get {
				return _parent;
			}
			set {
				// Assigning the same parent again is a no-op, which stops this schema being added
				// to DerivedSchemas twice.
				if (ReferenceEquals(_parent, value)) {
					return;
				}
				if (_parent != null) {
					// The schema is unlinked from the old parent first, so it is never listed
					// under two parents at once.
					_parent.DerivedSchemas.Remove(this);
					_parent = null;
				}
				if (value != null) {
					_parent = value;
					_parent.DerivedSchemas.Add(this);
				}
			}
		}

		/// <summary>
		/// Dependencies.
		/// </summary>
		public IEnumerable<SchemaDependencyItem> DependsOn {
			get { return _dependsOn; }
		}

		/// <summary>  
		/// Gets or sets the source code file modified UTC.  
		/// </summary>  
		/// <value>  
		/// The source code modified on UTC.  
		/// </value>  
		public DateTime SourceCodeModifiedOnUtc {
			get {
				return _sourceCodeModifiedOnUtc;
			}
			set {
				// Truncated to whole seconds so that comparisons with file timestamps of coarser
				// precision still match.
				_sourceCodeModifiedOnUtc = DateTimeUtilities.GetDateTimeTillSeconds(value);
			}
		}

		#endregion

		#region Methods: Public

		/// <summary>
		/// Gets the name with parent.
		/// </summary>
		/// <param name="getName">The get name.</param>
		/// <returns>Returns name with parent.</returns>
		public string GetNameWithParent(Func<SchemaDescriptor, string> getName) {
			string name = getName(this);
			if (Parent == null) {
				return name;
			}
			// For example "Contact : BaseEntity" when getName returns the name.
			return name + " : " + getName(Parent);
		}

		/// <summary>
		/// Add dependency.
		/// </summary>
		/// <param name="schemaDependency">Schema dependency.</param>
		public void AddDependency(SchemaDependencyItem schemaDependency) {
			// Duplicates are ignored by the equality the dependency type defines.
			if (_dependsOn.Contains(schemaDependency)) {
				return;
			}
			_dependsOn.Add(schemaDependency);
		}

		/// <summary>
		/// Remove dependency
		/// </summary>
		/// <param name="schemaDependency">Dependency schema.</param>
		public void RemoveDependency(SchemaDependencyItem schemaDependency) {
			_dependsOn.Remove(schemaDependency);
		}

		/// <summary>
		/// Remove all dependencies.
		/// </summary>
		public void ClearDependencies() {
			_dependsOn.Clear();
		}
		#endregion
	} 
}
