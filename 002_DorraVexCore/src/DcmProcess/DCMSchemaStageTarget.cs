/*
 * Metadata item holding the identifiers of target stages, read and written as a "targets"
 * collection of GUID strings. Cloning copies the list, so the copy can be edited without changing
 * the source.
 */
#region Usings

using System;
using System.Collections.Generic;
using System.Linq;

using DorraVex.Common;

#endregion

namespace DorraVex.Core.DcmProcess
{

	#region Class: DcmSchemaStageTarget

	public class DcmSchemaStageTarget : MetaItem
	{
		#region Constants: Private

		private const string TargetsPropertyName = "targets";

		#endregion

		#region Constructor: Private

		private DcmSchemaStageTarget(DcmSchemaStageTarget source) :
			base(source)
		{
			Targets = new List<Guid>(source.Targets);
		}

		#endregion

		#region Constructors: Public

		public DcmSchemaStageTarget()
		{
			Targets = new List<Guid>();
		}

		#endregion

		#region Properties: Public

		/// <summary>
		/// Gets or sets list of identifiers of target stages.
		/// </summary>
		public List<Guid> Targets {
			get;
			set;
		}

		#endregion

		#region Methods: Protected

		protected override void ApplyMetaDataValue(DataReader reader) {
			base.ApplyMetaDataValue(reader);
			// Reading replaces any earlier list; each item must be text the Guid constructor
			// accepts, or reading fails with its FormatException.
			if (reader.CurrentName == TargetsPropertyName) {
				Targets = new List<Guid>();
				while (reader.ReadNextCollectionItem()) {
					Guid stageGuid = new Guid(reader.GetStringValue());
					Targets.Add(stageGuid);
				}
			}
		}

		#endregion

		#region Methods: Public

		public override void WriteMetaData(DataWriter writer) {
			base.WriteMetaData(writer);
			// An empty list writes no collection at all, so on reading the item keeps the empty
			// list its public constructor created.
			if (Targets.IsNotEmpty()) {
				writer.WriteStartCollection(TargetsPropertyName);
				string[] uids = Targets.Select(stageUId => stageUId.ToString()).ToArray();
				writer.WriteValue(uids);
				writer.WriteFinishCollection();
			}
		}

		public override object Clone() {
			return new DcmSchemaStageTarget(this);
		}
		#endregion
	}

	#endregion

}
