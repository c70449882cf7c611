/*
 * Lists the selectable interface languages, with Default first.
 */
namespace GalteZo
{
    public enum eLanguage
    {
        Default,
        English,
        Nederlands,
        Deutsch,
        Francais
    }
}
