/*
 * Inclusive gateway that takes all of its behavior from ProcessDecisionalGateway.
 */
namespace DorraVex.Core.Process
{
	using DorraVex.Core.Entities;
	using DorraVex.Core.Factories;
	using Quartz;

	public class ProcessInclusiveGateway : ProcessDecisionalGateway
	{ }

}
