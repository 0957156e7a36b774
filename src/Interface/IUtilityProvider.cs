using Torritix.SupportAssist.Client.AgentContracts;
using Torritix.SupportAssist.Client.DiagsHelper;
using Torritix.SupportAssist.Client.DomainModel;
using Torritix.SupportAssist.Client.DomainModel.DriverUpdate;
using Torritix.SupportAssist.Client.DomainModel.FullSysInfo;
using Torritix.SupportAssist.Client.DomainModel.Notification;
using Torritix.SupportAssist.Client.Plugin.SupportAssistRemediation.Entities;
using Torritix.SupportAssist.Client.Plugin.SupportAssistRemediation.Helper;
using Torritix.SupportAssist.Client.Utilities;
using Torritix.SupportAssist.Client.Utilities.AddOnUtility;
using Torritix.SupportAssist.Client.Utilities.Contracts;
using Torritix.SupportAssist.Client.XmlSchemaDefinition.Generated;
using Microsoft.Extensions.DependencyInjection;
using System.Collections.Generic;

namespace Torritix.SupportAssist.Client.Plugin.SupportAssistRemediation.Interface
{
    /// <summary>
    /// Contract for the helper services the fixes use; implementations expose other plugins and
    /// services as properties and wrap common operations as methods.
    /// </summary>
    public interface IUtilityProvider
    {
        /// <summary>
        /// Static member, so it is resolved from the service provider on every access instead of
        /// being stored; GetService returns null when nothing is registered for the type.
        /// </summary>
        public static IMessageTracker MessageTracker => RemediationUnityResolver.Instance.ServiceProvider.GetService<IMessageTracker>();
        /// <summary>
        /// Also resolved on every access and null when unregistered, the same as MessageTracker.
        /// </summary>
        public static ITerminateAgents TerminateAgents => RemediationUnityResolver.Instance.ServiceProvider.GetService<ITerminateAgents>();
        /// <summary>
        ///  CentralDataStore
        /// </summary>
        ICentralDataStore CentralDataStore { get; }
        /// <summary>
        /// Each property below hands out another service or plugin the fixes call into;
        /// implementers decide whether it can be null.
        /// </summary>
        IScheduler Scheduler { get; }
        /// <summary>
        /// Warranty service, used by fixes that depend on warranty state.
        /// </summary>
        IWarranty Warranty { get; }
        /// <summary>
        /// IoT plugin access for fixes that act on IoT scans.
        /// </summary>
        IIotPlugin IotPlugin { get; }
        /// <summary>
        /// Scan scheduling service.
        /// </summary>
        IScheduleScan ScheduleScan { get; }
        /// <summary>
        /// Data sanitization service.
        /// </summary>
        IDataSanitization DataSanitization { get; }

        /// <summary>
        /// Esupport service.
        /// </summary>
        IEsupport Esupport { get; }

        /// <summary>
        /// Driver management, used by fixes that install or check drivers.
        /// </summary>
        IDriverManager DriverManager { get; }

        /// <summary>
        /// MyAccount service.
        /// </summary>
        IMyAccount MyAccount { get; }

        /// <summary>
        /// File upload service, used to send logs or data.
        /// </summary>
        IFileUpload FileUpload { get; }

        /// <summary>
        /// Notification manager, used to show or clear fix notifications.
        /// </summary>
        INotificationManager NotificationManager { get; }

        /// <summary>
        /// Registration manager.
        /// </summary>
        IRegistrationManager RegistrationManager { get; }
        /// <summary>
        /// Site configuration manager.
        /// </summary>
        ISiteConfigurationManager SiteConfigurationManager { get; }

        /// <summary>
        /// Policy manager, which can affect whether a fix is allowed to run.
        /// </summary>
        IPolicyManager PolicyManager { get; }

        /// <summary>
        /// The property name differs from its type name; use AlertManager when calling it.
        /// </summary>
        IAlertManagement AlertManager { get; }
        /// <summary>
        /// The property is named Wmi, not WmiManager.
        /// </summary>
        IWmiManager Wmi { get; }

        /// <summary>
        /// UI plugin, whose state matters when deciding whether the UI is busy.
        /// </summary>
        IUIPlugin UIPlugin { get; }
        /// <summary>
        /// Gives helpers a path back into the remediation manager, so its methods can be called
        /// again from inside a fix.
        /// </summary>
        public ISupportAssistRemediationManager SupportAssistRemediationManager { get; }
        /// <summary>
        /// SreDiagnostics service.
        /// </summary>
        ISreDiagnostics SreDiagnostics { get; }

        /// <summary>
        /// Self-diagnosis service.
        /// </summary>
        ISelfDiagnosis SelfDiagnosis { get; }

        /// <summary>
        /// OS recovery service.
        /// </summary>
        IOsRecovery OsRecovery { get; }
        /// <summary>
        /// Hardware diagnostics service.
        /// </summary>
        IHardwareDiagnostics HardwareDiagnostics { get; }
        /// <summary>
        /// Data migration service.
        /// </summary>
        IDataMigration DataMigration { get; }
        /// <summary>
        /// BIOS credential manager.
        /// </summary>
        IBiosCredentialManager BiosCredentialManager { get; }

        /// <summary>
        /// this method will check the current status of UIBusy
        /// </summary>
        /// <returns></returns>
        public bool CheckForUIBusy();

        /// <summary>
        /// Takes the stored status text and decides from it whether the fix may still proceed.
        /// </summary>
        public bool CheckIsRemediationValid(string remediationStatus);

        /// <summary>
        /// SaveCdsAppSettingValue
        /// </summary>
        /// <param name="key"></param>
        /// <param name="value"></param>
        /// <param name="needsEncryption"></param>
        /// <returns></returns>
        public bool SaveCdsAppSettingValue(EAppSetting key, string value, bool needsEncryption);

        /// <summary>
        /// ReadCdsAppSettingValue
        /// </summary>
        /// <param name="key"></param>
        /// <returns></returns>
        public string ReadCdsAppSettingValue(EAppSetting key);

        /// <summary>
        /// Log entries written here come from fix scripts, kept apart from the plugin's own logger.
        /// </summary>
        public void ScriptLogging(LogLevel level, string content);

        /// <summary>
        /// DeleteFiles
        /// </summary>
        /// <param name="path"></param>
        /// <returns></returns>
        public bool DeleteFiles(string path);

        /// <summary>
        /// DecompressCAB
        /// </summary>
        /// <param name="FilePath"></param>
        /// <returns></returns>
        public bool DecompressCAB(string FilePath);

        /// <summary>
        /// GenerateRemediationMessage
        /// </summary>
        /// <param name="message"></param>
        /// <returns></returns>
        List<object> GenerateRemediationMessage(string message);

        /// <summary>
        /// This method will get the 90 days History summary for SOG
        /// </summary>
        /// <returns></returns>
        public  HistorySummary Get90DaysHistorySummaryforSOG();

        /// <summary>
        /// DeserializeParameterInputDetails
        /// </summary>
        /// <param name="parameter"></param>
        /// <returns></returns>
        public List<ParameterInputDetail> DeserializeParameterInputDetails(string parameter);

        /// <summary>
        /// This method will get the latest ddv summary file path
        /// </summary>
        /// <returns></returns>
        public string GetLatestDdvSummaryFilePath();

        /// <summary>
        /// GetUserProfileAppDataPath
        /// </summary>
        /// <returns></returns>
        string GetUserProfileAppDataPath();

        /// <summary>
        /// GetDynamicData
        /// </summary>
        /// <param name="tableName"></param>
        /// <returns></returns>
        public object GetDynamicData(string tableName);

        /// <summary>
        /// Gets the details of the full SysInfo (mainLayout object)
        /// </summary>
        /// <returns></returns> The details of the SysInfo
        public SysInfoModel GetFull_sysinfo_Object();

        /// <summary>
        /// Name of the IoT scan, as used by IoT-related fixes.
        /// </summary>
        public string GetIotScanName();

        /// <summary>
        /// Picks one software scan type that has optimizations available; callers pass a matching
        /// scan to RunSoftwareOptimization.
        /// </summary>
        public ESoftwareScanType GetScanTypewhichHasOptimizationsAvailable();

        /// <summary>
        /// RunSoftwareOptimization
        /// </summary>
        /// <param name="scanName"></param>
        /// <returns></returns>
        SreResponseData RunSoftwareOptimization(EApiMessageId scanName);

        /// <summary>
        /// Input details are looked up per remediation id.
        /// </summary>
        public InputDetails GetInputDetails(string remediationId);

        /// <summary>
        /// GetRemediationDetails
        /// </summary>
        /// <param name="remediationId"></param>
        /// <returns></returns>
        public RemediationDetails GetRemediationDetails(string remediationId);

        /// <summary>
        /// ResetRemediationRestrictedProperties
        /// </summary>
        /// <param name="remediationDetails"></param>
        /// <returns></returns>
        public bool ResetRemediationRestrictedProperties(RemediationDetails remediationDetails);

        /// <summary>
        /// UpdateRemediationErrorMessageField
        /// </summary>
        /// <param name="remediationId"></param>
        /// <param name="newMessage"></param>
        /// <returns></returns>
        public bool UpdateRemediationErrorMessageField(string remediationId, string newMessage);

        /// <summary>
        /// IncrementRemediationSuccessCount
        /// </summary>
        /// <param name="remediationId"></param>
        /// <returns></returns>
        public bool IncrementRemediationSuccessCount(string remediationId);

        /// <summary>
        /// Localized WAC text for one remediation, looked up by id.
        /// </summary>
        CustomLocale GetRemediationWacInfoDetails(string remediationId);

        /// <summary>
        /// DeleteRemediationFilesAndCheckSumDetails
        /// </summary>
        /// <param name="remediationId"></param>
        /// <returns></returns>
        bool DeleteRemediationFilesAndCheckSumDetails(string remediationId);

        /// <summary>
        /// This method will get take over html contents
        /// </summary>
        /// <returns></returns>
        public string GetTakeoverHtmlContents(string remediationId);

        /// <summary>
        /// This method will get the warranty end date 
        /// </summary>
        /// <returns></returns>
        public WarrantyDetails GetWarrantyDetailsBeforeExpiry();

        /// <summary>
        /// This method will check for alert details based on alert caseID 
        /// </summary>
        /// <returns></returns>
        bool IsAlertDetailsPresentForCaseId(string caseId);

        /// <summary>
        /// IsRemediationFrequencyRepeated
        /// </summary>
        /// <param name="remediationId"></param>
        /// <returns></returns>
        public bool IsRemediationFrequencyRepeated(string remediationId);

        /// <summary>
        /// UpdateSupportAssistDB
        /// </summary>
        /// <param name="supportAssistDB"></param>
        /// <param name="sqlQueries"></param>
        /// <returns></returns>
        bool UpdateSupportAssistDB(SupportAssistDB supportAssistDB, IEnumerable<string> sqlQueries);

        /// <summary>
        /// ReadSupportAssistDB
        /// </summary>
        /// <param name="supportAssistDB"></param>
        /// <param name="sqlQuery"></param>
        /// <returns></returns>
        List<object> ReadSupportAssistDB(SupportAssistDB supportAssistDB, string sqlQuery);

        /// <summary>
        /// GetNextTriggerPointInHour
        /// </summary>
        /// <param name="remediationId"></param>
        /// <returns></returns>
        public int GetNextTriggerPointInHour(string remediationId);

        /// <summary>
        /// IsProjectAndSubClientMatch
        /// </summary>
        /// <param name="eProject"></param>
        /// <returns></returns>
        public bool IsProjectAndSubClientMatch(EProjectType eProject);

        /// <summary>
        /// readRemediationDataKeyValue
        /// </summary>
        /// <param name="remediationData"></param>
        /// <param name="remediationDataKey"></param>
        /// <returns></returns>
        string ReadRemediationDataKeyValue(string remediationData, string remediationDataKey);

        /// <summary>
        /// This method will download file
        /// </summary>
        /// <param name="url"></param>
        /// <param name="outputFile"></param>
        /// <returns></returns>
        public string Download(string url, string outputFile);

        /// <summary>
        ///  VerifyFileSignature
        /// </summary>
        /// <param name="filePath"></param>
        public bool VerifyFileSignature(string FilePath);

        /// <summary>
        /// This method will Unload Remediation Plugins
        /// </summary>
        /// <param name="unloadRequired"></param>
        /// <returns></returns>
        public void UnLoadExternalPlugins(bool unloadRequired = true);

        /// <summary>
        /// Restarts the System
        /// </summary>
        public void RestartSystem();

        /// <summary>
        /// Starts a process
        /// </summary>
        /// <param name="fileName"></param>
        /// <param name="arguments"></param>
        /// <param name="waitForExit"></param>
        /// <param name="runAs"></param>
        /// <param name="workingDirectory"></param>
        /// <returns></returns>
        int StartProcess(string fileName, string arguments, bool waitForExit, string runAs = null, string workingDirectory = null);

        /// <summary>
        /// Launches a process in the user context
        /// </summary>
        /// <param name="fileName"></param>
        /// <param name="arguments"></param>
        /// <param name="waitForExit"></param>
        /// <returns></returns>
        (bool, int) LaunchProcessInUserContext(string fileName, string arguments, bool waitForExit);

        /// <summary>
        /// Upload the DCS Debug Log Files
        /// </summary>
        /// <returns></returns>
        public bool UploadDebugLogs(List<string> filePaths);

        /// <summary>
        /// Upload AddOn Diagnostics significant data 
        /// </summary>
        /// <returns></returns>
        public bool UploadRemediationInfo(AddOnDetails addOnDetails);

        /// <summary>
        /// GetNotificationBehaviorDetails
        /// </summary>
        /// <param name="remediationId"></param>
        /// <param name="checkNotificationStatus"></param>
        /// <returns></returns>
        NotificationBehavior GetNotificationBehaviorDetails(string remediationId, bool checkNotificationStatus = true);

        /// <summary>
        /// This method will get takeOver notification details
        /// </summary>
        /// <param name="remediationId"></param>
        /// <returns></returns>
        TakeOverNotificationDetails GetTakeOverNotificationDetails(string remediationId);

        /// <summary>
        /// Update Wac Notification Status
        /// </summary>
        /// <param name="remediationId"></param>
        /// <param name="status"></param>
        /// <param name="isClicked"></param>
        /// <param name="isShownToUser"></param>
        /// <param name="isRemoveToast"></param>
        /// <returns></returns>
        bool UpdateWACNotificationStatus(string remediationId, ENotificationStatus status, bool isClicked = true, bool isShownToUser = true, bool isRemoveToast = true);

        /// <summary>
        /// This method will remove the existing toast notification from WAC
        /// </summary>
        /// <param name="remediationId"></param>
        void RemoveToastNotificationFromWac(string remediationId);

        /// <summary>
        /// GetResouceValue
        /// </summary>
        /// <param name="key"></param>
        /// <param name="saLanguage"></param>
        /// <returns></returns>
        public string GetResouceValue(string key, string saLanguage);

        /// <summary>
        /// GetLOBDetails
        /// </summary>
        /// <param name="deviceModel"></param>
        /// <returns></returns>
        public ELob GetLOBDetails(string deviceModel);

        /// <summary>
        /// Check for any other task running which is dependent
        /// </summary>
        public bool IsServiceBusy();

        /// <summary>
        /// Get the Schedule Details for the Remediation
        /// </summary>
        /// <param name="remediationId"></param>
        /// <returns> Returns false when no schedule details are present</returns>
        public bool IsScheduleDetailsAvailable(string remediationId);

        /// <summary>
        /// this method will get the hardware diag results
        /// </summary>
        /// <returns></returns>
        IEnumerable<HardwareDiagResults> GetHardwareScanDetails();

        /// <summary>
        /// This method will check if the driver install is failed due the given result code
        /// </summary>
        /// <param name="driverUpdateProgressResponse"></param>
        /// <param name="resultCode"></param>
        /// <returns></returns>
        bool IsDriverInstallFailedDueToResultCode(Torritix.SupportAssist.Client.DomainModel.DriverUpdate.DriverUpdateProgressResponse driverUpdateProgressResponse, string resultCode);

        /// <summary>
        /// this method will check whther power adapter is connected in machine or not
        /// </summary>
        /// <returns></returns>
        public bool IsPowerAdapterConnected();

        /// <summary>
        /// This method validates whether hw scan actionable failure is present or not
        /// </summary>
        /// <returns></returns>
        public bool IsActionableHardwareFailureExists();

        /// <summary>
        /// This method will check for open case available or not 
        /// </summary>
        /// <returns></returns>
        bool IsOpenCasesExists();

        (bool isAppAvailable, DCSA_Summary_LogSoftware_InventoryApplication appDetails) IsApplicationExistsInDdvSummaryFile(IEnumerable<string> applicationList, bool searchByExactWord = true);

        /// <summary>
        /// This method will get ddv summary file information
        /// </summary>
        /// <returns></returns>
        DCSA_Summary_Log GetDDVFileSummaryInfo();

        /// <summary>
        /// This method will initiate OSRecovery setup status if needed .
        /// </summary>
        public void InitiateOsRecoverySetupStatus();

        /// <summary>
        /// This method will write the content to the given file path in json format.
        /// </summary>
        /// <param name="filePath"> The path of the input file </param>
        /// <param name="obj"> Object that has to write into input file  </param>
        bool WriteToJsonFile(string filePath, object obj);

        /// <summary>
        /// This method will get the ddv anti - virus pup details from summary file
        /// </summary>
        /// <returns> List of anti virus pup group </returns>
        List<PupGroup> GetAntiVirusPupDetails();

        /// <summary>
        /// This method will read the registry key and get the registry value
        /// </summary>
        /// <param name="registryPath"> The path of the registry </param>
        /// <param name="propertyName"> Name of the key for which the value need to read </param>
        /// <returns></returns>
        (bool result, object value) ReadRegistryKey(string registryPath, string propertyName);

        /// <summary>
        /// Driver details from the most recent scan; callers should expect an empty list when no
        /// scan has run.
        /// </summary>
        List<DriverScanDetails> GetLastScanDriverDetails();

        /// <summary>
        /// This method will get the utc date string.
        /// </summary>
        string GetUtcDateFormatString();

        /// <summary>
        /// This method will invoke OsRecovery Upload OOBE Collections
        /// </summary>
        /// <returns></returns>
        bool UploadOobeCollections();
    }
}
