/*
 * Declares a single step that applies itself to a given package descriptor.
 */
namespace DorraVex.Core.Packages
{
    internal interface IStandalonePackage
    {
        void Apply(Package package);
    }
}
