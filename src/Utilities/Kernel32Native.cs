using System.Runtime.InteropServices;
using System.Text;

namespace TalviRio.Utilities
{
    /// <summary>
    /// Declarations of the kernel32 functions that read the user's location and locale.
    /// </summary>
    internal static class Kernel32Native
    {
        [DllImport("kernel32.dll")]
        internal static extern int GetUserGeoID(GeoClass geoClass);

        [DllImport("kernel32.dll")]
        internal static extern int GetUserDefaultLCID();

        [DllImport("kernel32.dll", CharSet = CharSet.Unicode)]
        internal static extern int GetGeoInfo(int location, int geoType, StringBuilder geoData, int geoDataLength, int langId);
    }
}
