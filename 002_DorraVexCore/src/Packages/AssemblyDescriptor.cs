/*
 * Describes an assembly held in a package: it adds a full name and two load flags to the base
 * descriptor and always reports its storage type as Assembly.
 */
namespace DorraVex.Core.Packages
{
    using System;

    [Serializable]
    public class AssemblyDescriptor : Descriptor
    {
        #region Constructors: Public

        public AssemblyDescriptor()
        {
        }

        public AssemblyDescriptor(Guid uid, string name) : base(uid, name)
        {
        }

        #endregion

        #region Properties: Public

        public override PackageStorageObjectType Type => PackageStorageObjectType.Assembly;

        public string FullName { get; set; }

        public bool LoadOnAppStart { get; set; }

        public bool IsNetStandard { get; set; }

        #endregion

        #region Methods: Internal

        /// <summary>
        /// Returns true for every input, so this descriptor accepts any name, even one that is not
        /// a valid identifier.
        /// </summary>
        internal override bool CheckNameIsValidIdentifier(string name)
        {
            return true;
        }

        #endregion
    }
}
