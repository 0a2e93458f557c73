/*
 * Table hints for SQL queries. Each hint reports its kind through HintType and hands its SQL text
 * to a DBEngine builder, so the engine chooses the exact syntax. Hints are cloneable, and
 * HintCollection copies a source by cloning every item, so a copied query does not share hint
 * objects with the original. IndexHint holds an index name and a source alias; the other hints
 * hold no data of their own.
 */
using System.Text;

namespace DorraVex.Core.DB
{
    #region Class: BaseHint

    public abstract class BaseHint : System.ICloneable
    {

        #region Methods: Public

        /// <summary>
        /// Appends this hint's SQL to sb through the matching DBEngine method.
        /// </summary>
        public abstract void BuildSqlText(StringBuilder sb, DBEngine dbEngine);

        public abstract object Clone();

        #endregion

        #region Properties: Public

        /// <summary>
        /// Base value is None; each subclass overrides it so callers can find a hint by kind, as
        /// HintsHelper does for NoLock.
        /// </summary>
        public virtual HintType HintType {
            get { return HintType.None; }
        }

        #endregion
    }

    #endregion

    #region Class: ForceSeekHint

    public class ForceSeekHint : BaseHint
    {

        #region Properties: Public

        public override HintType HintType {
            get {
                return HintType.ForceSeek;
            }
        }

        #endregion

        #region Methods: Public

        public override void BuildSqlText(StringBuilder sb, DBEngine dbEngine) {
            // Only the builder is called, since this hint has no state to pass.
            dbEngine.BuildForceSeekHintSqlText(sb);
        }

        public override object Clone() {
            return new ForceSeekHint();
        }

        #endregion
    }

    #endregion

    #region Class: NoLockHint

    public class NoLockHint : BaseHint
    {

        #region Properties: Public

        public override HintType HintType {
            get {
                return HintType.NoLock;
            }
        }

        #endregion

        #region Methods: Public

        public override void BuildSqlText(StringBuilder sb, DBEngine dbEngine) {
            // Unlike ForceSeek and RowLock, the hint object itself is passed to the engine.
            dbEngine.BuildNoLockHintSqlText(sb, this);
        }

        public override object Clone() {
            return new NoLockHint();
        }

        #endregion
    }

    #endregion

    #region Class: RowLockHint

    public class RowLockHint : BaseHint
    {

        #region Properties: Public

        public override HintType HintType {
            get {
                return HintType.RowLock;
            }
        }

        #endregion

        #region Methods: Public

        public override void BuildSqlText(StringBuilder sb, DBEngine dbEngine) {
            dbEngine.BuildRowLockHintSqlText(sb);
        }

        public override object Clone() {
            return new RowLockHint();
        }

        #endregion
    }

    #endregion

    #region Class: IndexHint

    public class IndexHint : BaseHint
    {

        #region Constructors: Public

        public IndexHint() { }

        /// <summary>
        /// Used by Clone to copy the alias and index name into a new hint.
        /// </summary>
        public IndexHint(IndexHint hint) {
            SourceAlias = hint.SourceAlias;
            IndexName = hint.IndexName;
        }

        public IndexHint(string name) {
            IndexName = name;
        }

        #endregion

        #region Properties: Public

        public override HintType HintType {
            get {
                return HintType.Index;
            }
        }

        /// <summary>
        /// Alias of the query source the index belongs to; stays null when the hint is built from a
        /// name only.
        /// </summary>
        public string SourceAlias { get; set; }

        public string IndexName { get; set; }

        #endregion

        #region Methods: Public

        public override void BuildSqlText(StringBuilder sb, DBEngine dbEngine) {
            dbEngine.BuildIndexHintSqlText(sb, this);
        }

        public override object Clone() {
            return new IndexHint(this);
        }

        #endregion
    }

    #endregion

    #region Class: HintCollection

    public class HintCollection : System.Collections.ObjectModel.Collection<BaseHint>, System.ICloneable
    {
        #region Constructors: Public

        public HintCollection() {
        }

        /// <summary>
        /// Clones each item, so the two collections share no hint instances; a null source or a
        /// null item throws.
        /// </summary>
        public HintCollection(System.Collections.Generic.IEnumerable<BaseHint> source) {
            foreach (var item in source) {
                Add((BaseHint)item.Clone());
            }
        }

        #endregion

        #region Methods: Public

        /// <summary>
        /// Deep copy through the cloning constructor.
        /// </summary>
        public object Clone() {
            return new HintCollection(this);
        }

        #endregion
    }

    #endregion
}
