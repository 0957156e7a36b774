// Stand-in for the agent's domain model: the models and enums the plug-in and its scripts use.
using System;
using System.Collections.Generic;

namespace Torritix.SupportAssist.Client.DomainModel
{
    public class InstallDetails
    {
        public string Version { get; set; }
        public string Build { get; set; }
        public string ProgramDataDir { get; set; }
    }

    public class DeviceDetails
    {
        public string ServiceTag { get; set; }
        public DateTime? EndOfLifeDate { get; set; }
        public int SystemEndOfLife { get; set; }
    }

    public class WarrantyDetails
    {
        public DateTime EndDate { get; set; }
    }

    public class AssetDetails
    {
    }

    /// <summary>ThreatDefence is 0: a source that cannot be parsed counts as threat defence.</summary>
    public enum RemoteActionTriggerdSource
    {
        ThreatDefence = 0,
        VulAlert,
        SATD_API,
        Assistant
    }

    public enum EAppSetting
    {
        ApplicationLanguage,
        Privacy,
        RandomSecureKey,
        RandomInitialVectorWasRegenerated,
        BackgroundMonitoringModeEnabled,
        SARemediationNetworkCheckJobState,
        SARemediationNetworkCheckJobRetryCount,
        SARemediationNetworkCheckJobRemediationIds,
        SARemediationMissingCabJobState,
        SARemediationMissingCabJobRetryCount,
        SARemedationMissingCabJobMissingScriptIDs,
        ProcessNotificationFreshRetryJob,
        ProcessNotificationFreshRetryJobRemediationIds
    }

    public enum EProjectType
    {
        Consumer,
        Commercial
    }

    /// <summary>PROD and Prod are one environment.</summary>
    public enum EEnvironmentType
    {
        SIT,
        UAT,
        PROD,
        Prod = PROD
    }

    public enum EScheulerJobEventName
    {
        HalfHourlyRemediationResponseJob,
        CheckRemediationInNetwork,
        SARemediationMissingCabExtract,
        ThirtyMinsRemediation,
        ThirtyDaysRemediation,
        OneHourFreshRemediationRetryJob
    }

    /// <summary>Time and OnTime are one trigger: once, TimeIntervalInMinutes after registration.</summary>
    public enum PrimaryTriggerCondition
    {
        OnTime,
        Time = OnTime,
        OnTimeInterval,
        OnNetworkAvailable
    }

    public class SchedulerConfiguration
    {
        public PrimaryTriggerCondition PrimaryTriggerCondition { get; set; }
        public int TimeIntervalInMinutes { get; set; }
    }

    public enum ELaunchContext { Agent, Remediation }

    public enum EScanSource { Remediation }

    public enum EOperationType { Remediation_SystemOptimization }

    public enum EFeatureName { SupportAssistRemediation }

    public enum EMessageTrackerkey { RemediationSREScan }

    public enum EClientInfoUploadReason { ReadyForDiagnosis, ReadForResolve }

    public enum EApiMessageId
    {
        RemediationSreCleanFileScan,
        RemediationSrePerformanceScan,
        RemediationSreNetworkOptimizationScan,
        RemediationSreSecurityScan
    }

    public enum SupportAssistDB { Agent, Scheduler, UI, FileUpload, Policy, Notification, IoT, SupportAssistRemediation }

    public enum ESoftwareScanType { None, CleanFile, TunePerformance, NetworkOptimization, Security }

    public enum ELob { Unknown, Consumer, Commercial }

    public enum LogLevel { Debug, Info, Warning, Error }

    public class StateInfo
    {
        public ELaunchContext Context { get; set; }
        public EScanSource CurrentOwner { get; set; }
        public bool IsServiceBusy { get; set; }
        public bool IsUIBusy { get; set; }
        public EOperationType OperationType { get; set; }
    }

    public class RequestDetails
    {
        public string RequestId { get; set; }
        public EScanSource ScanSource { get; set; }
        public ELaunchContext LaunchContext { get; set; }
    }

    public class SoftwareScanRequest
    {
        public RequestDetails RequestDetails { get; set; }
        public string ScanID { get; set; }
        public bool Chatbot { get; set; }
        public string TriggerSourceSessionId { get; set; }
    }

    public class SreResponseData
    {
        public bool IsRedirectRequired { get; set; }
        public bool IsScanCancelled { get; set; }
        public long DeletedFiles { get; set; }
        public long ScannedFiles { get; set; }
        public double ScannedSpace { get; set; }
        public double SpaceRecovered { get; set; }
    }

    public class HistorySummary
    {
        public List<string> Entries { get; set; } = new();
    }

    public class HardwareDiagResults
    {
        public string Component { get; set; }
        public string Result { get; set; }
    }

    public class PupGroup
    {
        public string Name { get; set; }
        public List<string> Items { get; set; } = new();
    }

    public class CustomLocale
    {
        public string Language { get; set; }
        public Dictionary<string, string> Texts { get; set; } = new();
    }
}

namespace Torritix.SupportAssist.Client.DomainModel.DriverUpdate
{
    public class DriverUpdateProgressResponse
    {
        public string ResultCode { get; set; }
    }

    public class DriverScanDetails
    {
        public string Name { get; set; }
        public string Version { get; set; }
    }
}

namespace Torritix.SupportAssist.Client.DomainModel.FullSysInfo
{
    public class SysInfoModel
    {
        public Dictionary<string, string> Values { get; set; } = new();
    }
}

namespace Torritix.SupportAssist.Client.XmlSchemaDefinition.Generated
{
    public class DCSA_Summary_Log
    {
        public List<DCSA_Summary_LogSoftware_InventoryApplication> Applications { get; set; } = new();
    }

    public class DCSA_Summary_LogSoftware_InventoryApplication
    {
        public string Name { get; set; }
        public string Version { get; set; }
    }
}
