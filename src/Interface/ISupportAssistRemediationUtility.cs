/*
 * Contract that drives remediations. It processes them from a list of ids or from triggered
 * sources with a message id, runs intermediate steps, pushes again, handles expiry, returns
 * take-over details and serves button requests. It also registers scheduler events and clears
 * notifications.
 */
using Torritix.SupportAssist.Client.DomainModel;
using Torritix.SupportAssist.Client.DomainModel.Notification;
using System.Collections.Generic;
using System.Threading.Tasks;
namespace Torritix.SupportAssist.Client.Plugin.SupportAssistRemediation.Interface
{
	public interface ISupportAssistRemediationUtility
	{
		Task ProcessRemediationAsync(List<string> remediationIds);

		Task ProcessRemediationAsync(List<RemoteActionTriggerdSource> triggerdSources, string msgId);

		Task<ActionResult> ProcessIntermediateStepAsync(string remediationId);

		/// <summary>
		/// When the optional flags are omitted, a click feed is required and the push is not
		/// silent.
		/// </summary>
		Task PushRemediationOnceAgainAsync(string remediationId, bool isClickFeedRequired = true, bool isSilentPush = false);

		void HandleRemediationExpiredPersistenceDuration(NotificationBehavior notificationBehaviourObj);

		void RegisterSchedularRemediationEvents();

		Task<TakeOverNotificationDetails> GetRemediationTakeOverDetailsAsync(string remediationId);

		void SqlQueryToUpdateTable();

		bool DeleteAllRemediationNotifications();

		Task<object> ProcessRemediationSecondaryBtnRequestAsync(string remediationId);

		Task<object> ProcessRemediationPrimaryBtnWithoutUIRequestAsync(string remediationId);
	}
}
