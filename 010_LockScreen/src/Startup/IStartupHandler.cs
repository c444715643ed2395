/*
 * Declares a parameterless action contract for work run at startup.
 */
namespace LockScreen.Startup
{
    public interface IStartupHandler
    {
        void Execute();
    }
}
