/*
 * Looks the command name up in a fixed table and passes the request's payload and the optional
 * progress callback to that handler, returning its Response; an unknown name throws
 * ArgumentException.
 */
using TalviRio.ContractHandlers.SupportDocuments;
using Evritra.VantageService.Utilities.Contract;
using System;
using System.Collections.Generic;

namespace TalviRio.Entry.Dispatcher
{
    /// <summary>
    /// Routes the host's command requests to their handlers.
    /// </summary>
    public static class CommandDispatcher
    {
        private static readonly Dictionary<string, CommandHandler> Handlers = new Dictionary<string, CommandHandler>
        {
            {"Get-SupportDocuments", GetSupportDocumentsCommand.Handle},
            {"Launch-SupportDocument", LaunchSupportDocumentCommand.Handle}
        };

        public static Response Dispatch(Request request, Action<Response> progressCallback = null)
        {
            // A null command becomes an empty key, since Dictionary throws on a null key; the
            // lookup is case-sensitive, so "get-supportdocuments" counts as unknown.
            if (!Handlers.TryGetValue(request.Command ?? string.Empty, out CommandHandler handler))
            {
                throw new ArgumentException($"RequestResponder: Unknown command {request.Command}");
            }

            return handler(request.Payload, progressCallback);
        }
    }
}
