/*
 * Declares utilities that clear mobile manifests and the cached mobile client unit schema bodies.
 */
namespace DorraVex.Core
{
	public interface IMobileUtilities
	{
		void ClearMobileManifests();
		void ClearMobileClientUnitSchemaBodiesCache();
	}
}
