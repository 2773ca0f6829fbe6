/*
 * Enumerates menu identifiers; eClose is its only member.
 */
#region Usings
#endregion //Usings

namespace EntryPoint
{
    enum EMenuId
    {
        eClose
    }
}
