// Stand-in for the agent's plug-in contracts, as the remediation plug-in calls them.
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Torritix.Client.Framework.Common;
using Torritix.SupportAssist.Client.DomainModel;
using Torritix.SupportAssist.Client.DomainModel.Notification;

namespace Torritix.SupportAssist.Client.AgentContracts
{
    public enum EServiceType
    {
        InvalidService,
        SoftwareDiags,
        SupportAssistRemediation
    }

    public class BaseCommand
    {
        public string CommandName { get; set; }
    }

    public class MessageResponse
    {
        public object ResponseData { get; set; }
        public string ErrorDetails { get; set; }
    }

    public class ProxyDetails
    {
        public string Address { get; set; }
    }

    public class CleanFileDetails
    {
        public long Id { get; set; }
        public long DeletedFiles { get; set; }
        public long ScannedFiles { get; set; }
        public double PotentialRecoveryInMB { get; set; }
        public double RecoveredStorageInMB { get; set; }
    }

    public interface ISupportAssistRemediationManager
    {
        AgentPluginInfo GetAgentPluginInfo();
        void OnStartPlugin();
        void OnStopPlugin();
        Task<EServiceType> GetServiceTypeAsync();
        Task NotifyAsync(BaseCommand eventMessage);
        Task NotifyAsync(MessageResponse eventMessage);
        Task ProcessRemediationAsync(List<string> remediationIds);
        Task ProcessRemediationAsync(List<RemoteActionTriggerdSource> triggerdSources, string msgId = null);
        Task<ActionResult> ProcessIntermediateStepAsync(string remediationId);
        Task PushRemediationOnceAgainAsync(string remediationId, bool isClickFeedRequired = true, bool isSilentPush = false);
        void HandleRemediationExpiredPersistenceDuration(NotificationBehavior notificationBehaviourObj);
        Task<TakeOverNotificationDetails> GetRemediationTakeOverDetailsAsync(string remediationId);
        Task<bool> DeleteAllRemediationNotificationsAsync();
        Task<object> ProcessRemediationSecondaryBtnRequestAsync(string remediationId);
        Task<object> ProcessRemediationPrimaryBtnWithoutUIRequestAsync(string remediationId);
    }

    public interface ICentralDataStore
    {
        Task<InstallDetails> GetInstallDetailsAsync();
        Task<DeviceDetails> GetDeviceDetailsAsync();
        Task<EProjectType> GetSubClientTypeAsync();
        Task<bool> CheckIfFirstServiceStartAsync();
        Task<WarrantyDetails> GetWarrantyAsync();
        Task<List<WarrantyDetails>> GetWarrantyListAsync();
        Task<string> GetAppSettingsValueAsync(EAppSetting key);
        Task<AssetDetails> GetAssetDetailsAsync();
        Task<ProxyDetails> GetProxyAsync();
        Task SaveCurrentAppStateAsync(StateInfo stateInfo);
        Task RemoveCurrentAppStateAsync(EOperationType operationType, EScanSource scanSource);
        Task<IEnumerable<CleanFileDetails>> GetCleanFilesAsync();
        Task<bool> IsUIConnectedAsync();
    }

    public interface IScheduler
    {
        Task<bool> RegisterOrUpdateAsync(SchedulerConfiguration configuration, string jobName, int delayInMinutes = 0, bool runNow = false);
        Task<bool> UnRegisterAsync(string jobName);
    }

    public interface INotificationManager
    {
        Task<bool> PushNotificationAsync(NotificationBehavior notification, bool isClickFeedRequired, bool isSilentPush);
        Task<IEnumerable<NotificationBehavior>> GetThirtyDaysOldNotificationDetailsBasedOnStatusAsync(ENotificationStatus status);
        Task DeleteNotificationAndTakeOverAsync(string notificationTypeId);
        Task<NotificationBehavior> GetNotificationBehaviorDetailsAsync(string notificationTypeId, bool checkNotificationStatus);
        Task<TakeOverNotificationDetails> GetTakeOverNotificationDetailsAsync(string notificationTypeId);
        Task<bool> UpdateWACNotificationStatusAsync(string notificationTypeId, ENotificationStatus status, bool isClicked, bool isShownToUser, bool isRemoveToast);
        Task<bool> RemoveToastNotificationFromWacAsync(string notificationTypeId);
    }

    public interface IMyAccount
    {
        Task<string> GetAccessTokenAsync();
    }

    public interface IPolicyManager
    {
        Task<bool> GetFeatureStateAsync(EFeatureName feature, ELaunchContext context);
    }

    public interface ISreDiagnostics
    {
        event EventHandler<MessageResponse> ProgressEvent;
        Task RunCleanFileScanAsync(SoftwareScanRequest request);
        Task RunTunePerformanceScanAsync(SoftwareScanRequest request);
        Task RunNetworkOptimizationScanAsync(SoftwareScanRequest request);
        Task RunSecurityScanAsync(SoftwareScanRequest request);
    }

    /// <summary>File uploads to the back end.</summary>
    public interface IFileUpload
    {
        Task<bool> UploadAsync(string fileName, string content);
    }

    public interface IUIPlugin { }
    public interface IIotPlugin { }
    public interface IWarranty { }
    public interface IDriverManager { }
    public interface IAlertManagement { }
    public interface IWmiManager { }
    public interface IScheduleScan { }
    public interface IEsupport { }
    public interface IRegistrationManager { }
    public interface ISiteConfigurationManager { }
    public interface ISelfDiagnosis { }
    public interface IBiosCredentialManager { }
    public interface IDataSanitization { }
    public interface IOsRecovery { }
    public interface IHardwareDiagnostics { }
    public interface IDataMigration { }
}
