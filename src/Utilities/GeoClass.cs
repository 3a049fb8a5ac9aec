/*
 * Internal geo class values passed to GetUserGeoID; Nation is used when reading the user's
 * country.
 */
namespace TalviRio.Utilities
{
    internal enum GeoClass
    {
        Nation = 16,
        Region = 14
    }
}
