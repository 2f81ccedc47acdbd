/*
 * RuleSet levels; Minimal, value 0, is what an unset LinkRequest.RuleSet holds.
 */
namespace Unity.Linker.Api
{
    public enum RuleSet
    {
        Minimal,
        Conservative,
        Aggressive,
        Experimental,
        Copy
    }
}
