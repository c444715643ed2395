namespace QuaveTro.PopupBlocker.Domain.Enums
{
    /// <summary>What a rule does with its window; stored as this number in PopupBlockerRule.Action.</summary>
    public enum RuleAction
    {
        None = 0,
        Blacklist = 1,
        Whitelist = 2
    }
}
