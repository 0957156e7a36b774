/*
 * Contract to fetch the SATD remediation reply as text and to register scheduler events.
 */
namespace Torritix.SupportAssist.Client.Plugin.SupportAssistRemediation.Interface
{
	public interface ISatdRemediationRestInterface
	{
		string GetSATDRemediationResponse();

		void RegisterSchedularRemediationApiEvents();
	}
}
