using System.Collections.Generic;
using QuaveTro.PopupBlocker.Domain.Enums;
using QuaveTro.PopupBlocker.Domain.Models;

namespace QuaveTro.PopupBlocker.Domain.Interfaces
{
    /// <summary>The popup rules and their counters; a rule is keyed by program path and window title.</summary>
    public interface IPolicyRepository
    {
        IEnumerable<InterceptRule> GetAllRules();

        /// <summary>Adds the rule, or sets the action (and name, class, kind) of the one with this path and title.</summary>
        void SetRule(RuleAction action, string processName, string processPath, string wmClass, string windowTitle, bool isChildWindow);

        void ClearRuleByTarget(string processPath, string windowTitle);

        /// <summary>Counts one intercept for the rule today and in total.</summary>
        void RecordIntercept(int ruleId);
    }
}
