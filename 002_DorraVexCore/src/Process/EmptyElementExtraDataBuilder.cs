/*
 * A no-op IElementExtraDataBuilder: Build ignores both arguments, and the shared static Instance
 * can be used wherever a builder is required.
 */
using DorraVex.Core.Factories;

namespace DorraVex.Core.Process
{
	internal class EmptyElementExtraDataBuilder : IElementExtraDataBuilder
	{
		public static readonly IElementExtraDataBuilder Instance = new EmptyElementExtraDataBuilder();

		public void Build(ProcessElementNotification notification, ProcessActivity element) {}
	}
}
