/*
 * Declares UIJobs, an empty class with only a parameterless constructor.
 */
namespace QuaveTro.Infrastructure.Services
{
    public class UIJobs
    {
        public UIJobs()
        {
        }
    }
}
