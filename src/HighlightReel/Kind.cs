/*
 * Kinds of highlight moment; only Boss, Melee and Revive get their own colour.
 */
namespace HighlightReel
{
    internal enum Kind
    {
        Boss = 0,
        Melee = 1,
        MultiKill = 2,
        CloseCall = 3,
        Revive = 4,
    }
}
