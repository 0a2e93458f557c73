/*
 * Callback that writes into a StringBuilder using a user connection.
 */
namespace DorraVex.Core.Process
{
    using DorraVex.Core;
    using System.Text;

    public delegate void ExpressionConverter(UserConnection userConnection, StringBuilder sb);
}
