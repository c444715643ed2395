namespace QuaveTro.PopupBlocker.Domain.Interfaces
{
    /// <summary>The background blocker: closes the windows that blacklist rules name.</summary>
    public interface IInterceptEngine
    {
        void Start();

        /// <summary>Reads the rules again after they changed.</summary>
        void ReloadPolicies();
    }
}
