namespace DorraVex.Core.Configuration
{
	using System;

	#region Class: SysHierarchicalLookup

	/// <summary>
	/// Reference list record that can nest under another record of the same list through Parent.
	/// </summary>
	public class SysHierarchicalLookup : SysBaseLookup
	{

		#region Fields: Private

		private SysHierarchicalLookup _parent;

		#endregion

		#region Constructors: Public

		public SysHierarchicalLookup(UserConnection userConnection)
			: base(userConnection) {
			SchemaName = "SysHierarchicalLookup";
		}

		public SysHierarchicalLookup(SysHierarchicalLookup source)
			: base(source) {
		}

		#endregion

		#region Properties: Public

		/// <summary>
		/// Identifier of the parent record.
		/// </summary>
		public Guid ParentId {
			get => GetTypedColumnValue<Guid>("ParentId");
			set {
				SetColumnValue("ParentId", value);
				_parent = null;
			}
		}

		/// <summary>
		/// Name of the parent record.
		/// </summary>
		public string ParentName {
			get => GetTypedColumnValue<string>("ParentName");
			set {
				SetColumnValue("ParentName", value);
				if (_parent != null) {
					_parent.Name = value;
				}
			}
		}

		/// <summary>
		/// Parent record.
		/// </summary>
		public SysHierarchicalLookup Parent {
			get => _parent ?? (_parent = LookupColumnEntities.GetEntity("Parent") as SysHierarchicalLookup);
		}

		#endregion

		#region Methods: Public

		public override object Clone() {
			return new SysHierarchicalLookup(this);
		}

		#endregion

	}

	#endregion

}
