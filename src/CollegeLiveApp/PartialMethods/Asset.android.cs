/*
 * Opens a file bundled in the app's Android assets by name and returns its stream, which the
 * caller must dispose.
 */
namespace CollegeLiveApp.PartialMethods
{
    public class Asset
    {
        public Stream? GetAssetStream(string? Filename)
        {
            return Android.App.Application.Context.Assets.Open(Filename);
        }
    }
}
