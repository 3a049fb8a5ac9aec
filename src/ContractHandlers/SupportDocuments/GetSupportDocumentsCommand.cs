/*
 * Contract handler that parses a JSON payload into a support-documents request, awaits the
 * support-docs agent, and wraps the agent's JSON reply in a final success response. A blank
 * payload or a null agent result throws instead of returning an error code.
 */
using TalviRio.PayloadTypes.SupportDocuments.GetSupportDocuments;
using TalviRio.SupportDocs.Services;
using Evritra.VantageService.Utilities.Contract;
using System;
using System.Threading.Tasks;
namespace TalviRio.ContractHandlers.SupportDocuments
{
	public class GetSupportDocumentsCommand
	{
		public static Response Handle(string payload, Action<Response> progressCallback = null)
		{
			// Blocks on the task through .Result, so exceptions reach the caller wrapped in an
			// AggregateException.
			return GetSupportDocuments(payload, progressCallback).Result;
		}

		public static async Task<Response> GetSupportDocuments(string payload, Action<Response> progressCallback = null)
		{
			if (string.IsNullOrWhiteSpace(payload))
			{
				throw new ArgumentNullException("RequestResponder: InvalidArgs for GetSupportDocuments");
			}
			SupportDocsAgent agent = new SupportDocsAgent();
			SupportDocumentsRequest request = SupportDocumentsRequest.FromJson(payload);
			SupportDocumentsResponse response = await agent.GetSupportDocumentsAsync(request);
			if (response == null)
			{
				throw new InvalidOperationException("RequestResponder: Null response for GetSupportDocuments");
			}
			return new Response
			{
				ErrorCode = 0,
				ErrorDesc = "Succeed",
				Payload = response.ToJson(),
				Type = ResponseType.End
			};
		}
	}
}
