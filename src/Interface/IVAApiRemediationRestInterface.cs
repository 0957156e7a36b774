/*
 * Contract for fetching the VA remediation reply for a message id; VAApiRemediationInterace
 * implements it.
 */
using Torritix.SupportAssist.Client.Plugin.SupportAssistRemediation.Helper;
namespace Torritix.SupportAssist.Client.Plugin.SupportAssistRemediation.Interface
{
	public interface IVAApiRemediationRestInterface
	{
		VAApiResponse GetVARemediationResponse(string msgId);
	}
}
