/*
 * Contract exposing read-only machine facts such as brand, locale, OS version and first run date;
 * MachineRelatedInfoAgent implements it, mostly from device info fetched over RPC.
 */
using System;

namespace TalviRio.AutoLaunch.Service
{
    public interface IMachineInfoProvider
    {
        string CountryCode { get; }
        string Locale { get; }
        string UserProfile { get; }
        BrandType Brand { get; }
        string Family { get; }
        bool IsGaming { get; }
        string Mtm { get; }
        DateTimeOffset FirstRunDate { get; }
        string OsVersion { get; }
    }
}
