/*
 * Answers whether the machine is in its OOBE quiet period, either by reading counters from the
 * 32-bit HKLM registry or by asking the VantageService OOBE contract over RPC. Both methods catch
 * every exception, log it and return null, so null means no answer rather than false.
 */
using Evritra.Vantage;
using Evritra.VantageService.Utilities.LogUtil;
using Evritra.VantageService.Utilities.Contract;
using Evritra.VantageService.Utilities.SerializeUtil;
using System;
using TalviRio.Model;
using Microsoft.Win32;

namespace TalviRio.AutoLaunch.Service
{
    public class OobeAgent : IOobeAgent
    {
        public bool? ReadIsQuietTimeRegistry()
        {
            bool? isQuietTime = null;

            try
            {
                // Reads the 32-bit registry view; both keys are disposed after the read.
                using (RegistryKey baseKey = RegistryKey.OpenBaseKey(RegistryHive.LocalMachine, RegistryView.Registry32))
                using (RegistryKey key = baseKey.OpenSubKey(@"SOFTWARE\Evritra\OOBE", false))
                {
                    // Only checks that the key holds at least three values of any name; if one of
                    // the three named values is missing, GetValue returns null and ToString
                    // throws, which the catch turns into null.
                    if (key != null && key.GetValueNames().Length >= 3)
                    {
                        // short.Parse throws on non-numeric text or values outside -32768 to
                        // 32767; such failures also end in null.
                        var oobeTimeCount = short.Parse(key.GetValue(@"OobeTimeCount").ToString());
                        var oobeTimeCountInterval = short.Parse(key.GetValue(@"OobeTimeCountInterval").ToString());
                        var quietPeriodMinutes = short.Parse(key.GetValue(@"QuietPeriodMinutes").ToString());

                        // The short operands are promoted to int, so the product cannot overflow.
                        // Example: count 4, interval 15 and quiet period 60 give 60 <= 60, true;
                        // count 5 gives 75, false.
                        isQuietTime = oobeTimeCount * oobeTimeCountInterval <= quietPeriodMinutes;

                        Logger.Log(Logger.Level.Info, $"OobeAgent.ReadIsQuietTimeRegistry values: count:{oobeTimeCount}, interval:{oobeTimeCountInterval}, quietPeriod:{quietPeriodMinutes}.");
                    }
                    else
                    {
                        Logger.Log(Logger.Level.Info, $"OobeAgent.ReadIsQuietTimeRegistry oobeKey not valid.");
                    }
                }

            }
            catch (Exception ex)
            {
                Logger.Log(Logger.Level.Error, $"OobeAgent.ReadIsQuietTimeFromRegistry error: {ex.Message}");
            }

            return isQuietTime;
        }

        public bool? RequestIsQuietTime()
        {
            bool? isQuietTime = null;

            try
            {
                var client = new RpcClient("8EEFA2E8-D033-4A08-A484-139C0B09371D");

                var request = new Request
                {
                    Contract = "VantageService.OOBE",
                    Command = "Calc-QuietPeriod",
                    Payload = null
                };

                // The raw reply is logged before parsing, so a malformed response still appears in
                // the log ahead of the exception.
                var response = client.MakeRequest(request.ToJson());
                Logger.Log(Logger.Level.Info, $"OobeAgent.RequestIsQuietTime response: {response}");

                var result = Response.FromJson(response);
                isQuietTime = QuietPeriodResponse.FromJson(result.Payload).IsQuietPeriod;
            }
            catch (Exception ex)
            {
                Logger.Log(Logger.Level.Error, $"OobeAgent.RequestIsQuietTime error: {ex.Message}");
            }

            return isQuietTime;
        }
    }
}
