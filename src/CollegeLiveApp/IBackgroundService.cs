/*
 * Declares a single method, StartBackGroundService, for starting background work.
 */
namespace CollegeLiveApp
{
    public interface IBackgroundService
    {
        void StartBackGroundService();
    }
}
