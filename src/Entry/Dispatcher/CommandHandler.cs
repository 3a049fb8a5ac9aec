/*
 * Signature of a command handler: payload string in, Response out, with an optional progress
 * callback.
 */
using Evritra.VantageService.Utilities.Contract;
using System;

namespace TalviRio.Entry.Dispatcher
{
    public delegate Response CommandHandler(string payload, Action<Response> progressCallback = null);
}
