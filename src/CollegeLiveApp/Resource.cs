/*
 * Exposes the generated Android resource constants under the CollegeLiveApp.Resource name by
 * inheriting them.
 */
using _Microsoft.Android.Resource.Designer;

namespace CollegeLiveApp
{
    public class Resource : _Microsoft.Android.Resource.Designer.ResourceConstant
    {
    }
}
