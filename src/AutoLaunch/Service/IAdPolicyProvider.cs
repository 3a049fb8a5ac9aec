/*
 * Contract returning a true or false ad policy value for a given key.
 */
namespace TalviRio.AutoLaunch.Service
{
    public interface IAdPolicyProvider
    {
        bool GetAdPolicyValue(string adKey);
    }
}
