/*
 * Manager item for DCM schemas whose enabled state is read from the owning DcmSchemaManager by
 * UId; Clone passes isShallowClone false and CloneShallow true to the base copy constructor.
 */
namespace DorraVex.Core.DcmProcess
{
	using DorraVex.Core.Process;

	#region Class: DcmSchemaManagerItem

	/// <summary>
	/// Represents dcm schema manager item.
	/// </summary>
	internal class DcmSchemaManagerItem : BaseProcessSchemaManagerItem<DcmSchema>
	{
		#region Constructors: Public

		public DcmSchemaManagerItem(DcmSchemaManager manager) : base(manager) {
		}

		public DcmSchemaManagerItem(ISchemaManagerItem<DcmSchema> source, bool isShallowClone = false) : base(source, isShallowClone) {
		}

		#endregion

		#region Methods: Public

		public override object Clone() {
			return new DcmSchemaManagerItem(this);
		}

		public override object CloneShallow() {
			return new DcmSchemaManagerItem(this, true);
		}

		public override bool GetIsEnabled() {
			// Manager must be a DcmSchemaManager, which reads Enabled from the root item.
			return ((DcmSchemaManager)Manager).GetIsEnabled(UId);
		}

		#endregion
	}

	#endregion
}
