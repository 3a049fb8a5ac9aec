/*
 * Three states: not found, unsecure or secure; NotFound is the default value 0.
 */
namespace TalviRio.SupportDocs.Utilities
{
    public enum SecurityStatus
    {
        NotFound,
        Unsecure,
        Secure
    }
}
