/*
 * Package kinds, marked as data contract members so they serialize.
 */
namespace DorraVex.Core.Packages
{
    using System.Runtime.Serialization;

    [DataContract]
    public enum PackageType
    {
        [EnumMember]
        General,

        [EnumMember]
        Assembly,
    }
}
