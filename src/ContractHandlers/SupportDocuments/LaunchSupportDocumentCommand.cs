using TalviRio.PayloadTypes.SupportDocuments.LaunchSupportDocument;
using TalviRio.SupportDocs.Services;
using Evritra.VantageService.Utilities.Contract;
using System;
using System.Threading.Tasks;
namespace TalviRio.ContractHandlers.SupportDocuments
{
	public class LaunchSupportDocumentCommand
	{
		public static Response Handle(string payload, Action<Response> progressCallback = null)
		{
			// Blocks on the task through .Result, so exceptions thrown inside reach the caller
			// wrapped in an AggregateException.
			return LaunchSupportDocument(payload, progressCallback).Result;
		}

		/// <summary>
		/// Handles launch requests the same way as the get-documents command: a blank payload
		/// throws, the JSON is parsed, the support-docs agent is awaited, and a null result throws.
		/// Any other reply is serialized into a final success response with error code 0.
		/// </summary>
		public static async Task<Response> LaunchSupportDocument(string payload, Action<Response> progressCallback = null)
		{
			if (string.IsNullOrWhiteSpace(payload))
			{
				throw new ArgumentNullException("RequestResponder: InvalidArgs for LaunchSupportDocument");
			}
			SupportDocsAgent agent = new SupportDocsAgent();
			SupportDocumentLaunchRequest request = SupportDocumentLaunchRequest.FromJson(payload);
			SupportDocumentLaunchResponse response = await agent.LaunchSupportDocumentAsync(request);
			if (response == null)
			{
				throw new InvalidOperationException("RequestResponder: Null response for LaunchSupportDocument");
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
