/*
 * Lists user kinds with explicit values; General is 0 and therefore the default.
 */
namespace DorraVex.Core
{
	public enum UserType
	{

		General = 0,


		SSP = 1,


		Virtual = 2
	}
}
