// Stand-in for the agent's notification plug-in: keeps what is pushed in the agent state and answers
// the reads, updates and deletes from that store.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Torritix.SupportAssist.Client.AgentContracts;
using Torritix.SupportAssist.Client.DomainModel.Notification;
using Torritix.SupportAssist.Client.Logger;
using Torritix.SupportAssist.Client.Utilities;

namespace Torritix.SupportAssist.Client.Plugin.Notification
{
    public class NotificationManager : INotificationManager
    {
        private readonly ILogger Logger = LogManager.GetLogger(typeof(NotificationManager));

        private static bool IsFor(StoredNotification stored, string notificationTypeId) => stored.Notification?.NotificationTypeId == notificationTypeId;

        private static StoredNotification Find(AgentState state, string notificationTypeId)
            => state.Notifications.FirstOrDefault(n => IsFor(n, notificationTypeId));

        public Task<bool> PushNotificationAsync(NotificationBehavior notification, bool isClickFeedRequired, bool isSilentPush)
        {
            if (notification == null)
                return Task.FromResult(false);
            Logger.Info($"Notification {notification.NotificationTypeId} pushed (click feed {isClickFeedRequired}, silent {isSilentPush})");
            return Task.FromResult(AgentState.Update(state =>
            {
                state.Notifications.RemoveAll(n => IsFor(n, notification.NotificationTypeId));
                state.Notifications.Add(new StoredNotification
                {
                    Notification = notification,
                    Status = ENotificationStatus.New,
                    ModifiedTime = DateTime.Now,
                    IsClickFeedRequired = isClickFeedRequired,
                    IsSilentPush = isSilentPush
                });
                return true;
            }));
        }

        /// <summary>The notifications in the given status that were last changed more than 30 days ago.</summary>
        public Task<IEnumerable<NotificationBehavior>> GetThirtyDaysOldNotificationDetailsBasedOnStatusAsync(ENotificationStatus status)
            => Task.FromResult<IEnumerable<NotificationBehavior>>(AgentState.Load().Notifications
                .Where(n => n.Status == status && n.ModifiedTime < DateTime.Now.AddDays(-30)).Select(n => n.Notification).ToList());

        public Task DeleteNotificationAndTakeOverAsync(string notificationTypeId)
        {
            int removed = AgentState.Update(state => state.Notifications.RemoveAll(n => IsFor(n, notificationTypeId)));
            Logger.Info($"Notification {notificationTypeId} deleted ({removed} removed)");
            return Task.CompletedTask;
        }

        public Task<NotificationBehavior> GetNotificationBehaviorDetailsAsync(string notificationTypeId, bool checkNotificationStatus)
        {
            var stored = Find(AgentState.Load(), notificationTypeId);
            bool active = stored != null && !(checkNotificationStatus && stored.Status is ENotificationStatus.Deleted or ENotificationStatus.Expired);
            return Task.FromResult(active ? stored.Notification : null);
        }

        public Task<TakeOverNotificationDetails> GetTakeOverNotificationDetailsAsync(string notificationTypeId)
            => Task.FromResult(Find(AgentState.Load(), notificationTypeId)?.TakeOver);

        public Task<bool> UpdateWACNotificationStatusAsync(string notificationTypeId, ENotificationStatus status, bool isClicked, bool isShownToUser, bool isRemoveToast)
            => Task.FromResult(AgentState.Update(state =>
            {
                var stored = Find(state, notificationTypeId);
                if (stored == null)
                    return false;
                stored.Status = status;
                stored.ModifiedTime = DateTime.Now;
                if (isClicked)
                    stored.Notification.NoOfClicks++;
                if (isRemoveToast)
                    stored.IsSilentPush = true;
                return true;
            }));

        public Task<bool> RemoveToastNotificationFromWacAsync(string notificationTypeId)
            => Task.FromResult(AgentState.Update(state =>
            {
                var stored = Find(state, notificationTypeId);
                if (stored != null)
                    stored.IsSilentPush = true;
                return stored != null;
            }));
    }
}
