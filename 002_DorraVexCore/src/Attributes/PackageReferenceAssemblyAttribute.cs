namespace DorraVex.Core.Attributes
{
	using System;

	/// <summary>
	/// Атрибут указывает какую сборку нужно обработать при генерации ссылок в процессе пересборки пакетов.
    /// </summary>
    [AttributeUsage(AttributeTargets.Assembly)]
    public class PackageReferenceAssemblyAttribute : Attribute
    {

        /// <summary>
        /// The markers value is kept as it is passed in.
        /// </summary>
        public PackageReferenceAssemblyAttribute(RefAssemblyMarker markers) {
            RefAssemblyMarkers = markers;
        }

        /// <summary>
        /// Enum.Parse throws on a name it does not recognize. A comma-separated list of names is
        /// parsed into the combined value.
        /// </summary>
        public PackageReferenceAssemblyAttribute(string markers) {
            RefAssemblyMarkers = (RefAssemblyMarker)Enum.Parse(typeof(RefAssemblyMarker), markers);
        }

        public RefAssemblyMarker RefAssemblyMarkers { get; }

    }

}
