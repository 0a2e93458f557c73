/*
 * Kinds of assignment target, with None as the default zero value.
 */
namespace DorraVex.Core.Process
{
    public enum AssignmentType
    {
        None,
        User,
        Manager,
        Role,
    }
}
