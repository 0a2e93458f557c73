/*
 * Modes for selecting either one or several gateway decisions.
 */
namespace DorraVex.Core.Process
{
    using System;

    public enum GetewayDecisionSelectionMode
    {
        Single,
        Multiple
    }
}
