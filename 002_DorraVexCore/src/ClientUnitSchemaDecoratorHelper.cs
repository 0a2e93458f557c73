/*
 * Extension method that adds a line to a string collection, ending it with the platform newline.
 */
using System.Collections.Generic;

namespace DorraVex.Core
{
    internal static class ClientUnitSchemaDecoratorHelper
    {
        public static void AddLine(this ICollection<string> source, string line)
        {
            source.Add(line + System.Environment.NewLine);
        }
    }
}
