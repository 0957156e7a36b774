using Torritix.SupportAssist.Client.DomainModel.Notification;
using Torritix.SupportAssist.Client.Plugin.SupportAssistRemediation.Helper;
using System.Threading.Tasks;
namespace Torritix.SupportAssist.Client.Plugin.SupportAssistRemediation.Interface
{
	public interface IDynamicCodeExecutor
	{
		/// <summary>
		/// Runs the script at scriptPath with globals as its host state and returns its result.
		/// </summary>
		Task<ActionResult> ExecuteCodeAsync(string scriptPath, Globals globals);

		/// <summary>
		/// Works on an already loaded script, returning the updated globals, or null when the
		/// script returns no ActionResult.
		/// </summary>
		Globals TriggerCSXScriptMethodWithoutLoading(Globals globals);
	}
}
