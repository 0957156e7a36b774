/*
 * Gives remediation scripts one facade over agent plugins, the remediation data store and several
 * helpers. Most members resolve a plugin through the plugin resolver on each access and pass it,
 * or the data access service, to a static ScriptUtilityProvider helper. The database read and
 * update methods choose a plugin by enum value and pass its runtime type and a data-access type
 * name to a shared helper. GetNextTriggerPointInHour turns the stored occurrence and frequency
 * into hours until the next run. Download and RunSoftwareOptimization turn event-driven work into
 * blocking calls, each waiting on its own AutoResetEvent and returning a result kept in an
 * instance field.
 */
using Torritix.SupportAssist.Client.AgentContracts;
using Torritix.SupportAssist.Client.DiagsHelper;
using Torritix.SupportAssist.Client.DomainModel;
using Torritix.SupportAssist.Client.DomainModel.DriverUpdate;
using Torritix.SupportAssist.Client.DomainModel.FullSysInfo;
using Torritix.SupportAssist.Client.DomainModel.Notification;
using Torritix.SupportAssist.Client.Logger;
using Torritix.SupportAssist.Client.Plugin.SupportAssistRemediation.Entities;
using Torritix.SupportAssist.Client.Plugin.SupportAssistRemediation.Interface;
using Torritix.SupportAssist.Client.ServiceRegistry;
using Torritix.SupportAssist.Client.SecurityHelper;
using Torritix.SupportAssist.Client.Utilities.AddOnUtility;
using Torritix.SupportAssist.Client.AutoUpdateUtilities;
using Torritix.SupportAssist.Client.AutoUpdateUtilities.Contracts;
using Torritix.SupportAssist.Client.DownloadManager;
using Torritix.SupportAssist.Client.XmlSchemaDefinition.Generated;
using Torritix.SupportAssist.Client.Utilities;
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.IO;
using System.Linq;
using System.Runtime.Versioning;
using System.Text.Json;
using System.Threading;
using Torritix.SupportAssist.Client.Utilities.Contracts;
using Microsoft.Extensions.DependencyInjection;

namespace Torritix.SupportAssist.Client.Plugin.SupportAssistRemediation.Helper
{
    /// <summary>
    /// The class is marked Windows-only, so platform analyzers flag calls made from code not
    /// guarded for Windows. The constructor only stores dependencies; the plugins behind the
    /// properties are looked up each time they are read.
    /// </summary>
    [SupportedOSPlatform("windows")]
    public class UtilityProvider : IUtilityProvider
    {
        #region fields/constructor
        /// <summary>
        /// Each instance gets its own logger from LogManager, keyed by this type.
        /// </summary>
        private readonly ILogger Logger = LogManager.GetLogger(typeof(UtilityProvider));
        private readonly IPluginResolver _pluginResolver;
        private readonly IDataAccessService _dataAccessService;
        private readonly IAutoUpdate _iAutoUpdate;
        private readonly IServiceWindowLauncher _serviceWindowLauncher;
        private readonly IProcessUtility _processUtility;
        /// <summary>
        /// Starts unsignaled, so Download blocks until the download-completed handler calls Set.
        /// Being an AutoResetEvent, it releases one waiter and then resets itself.
        /// </summary>
        private readonly AutoResetEvent autoResetEvent = new AutoResetEvent(false);
        /// <summary>
        /// Starts unsignaled and is set only in ResetState. RunSoftwareOptimization blocks on it
        /// until the scan ends, errors, is cancelled or times out.
        /// </summary>
        private readonly AutoResetEvent waitForSreScanComplete = new AutoResetEvent(false);
        /// <summary>
        /// Written by the download-completed handler just before it signals, and read by Download
        /// after the wait returns. Null means the download succeeded.
        /// </summary>
        private string downloadErrorMsg;
        private readonly IDownloadManager _downloadManagerProvider;
        private readonly ICertificateUtility _certificateUtility;
        /// <summary>
        /// Holds the latest payload from the SRE progress event. RunSoftwareOptimization clears it
        /// before each scan and returns it, possibly enriched, once the wait ends.
        /// </summary>
        private SreResponseData sreResponseData;

        /// <summary>
        /// The arguments are stored as given, with no null checks. A null dependency fails only
        /// when a method that uses it runs.
        /// </summary>
        public UtilityProvider(IPluginResolver pluginResolver, IDataAccessService dataAccessService,
            IAutoUpdate autoUpdate, IServiceWindowLauncher serviceWindowLauncher, IProcessUtility processUtility, IDownloadManager downloadManager, ICertificateUtility certificateUtility)
        {
            _pluginResolver = pluginResolver;
            _dataAccessService = dataAccessService;
            _iAutoUpdate = autoUpdate;
            _serviceWindowLauncher = serviceWindowLauncher;
            _processUtility = processUtility;
            _downloadManagerProvider = downloadManager;
            _certificateUtility = certificateUtility;
        }
        #endregion

        #region Properties
        /// <inheritdoc/>
        public ICentralDataStore CentralDataStore
        {
            get
            {
                // The plugin is resolved again on every read and never cached. The "as" cast
                // yields null if the resolver returns nothing or an object that does not implement
                // the interface. Callers then fail with NullReferenceException when they use it,
                // and the catch blocks of the calling methods turn that into their failure value.
                return _pluginResolver.GetInternalPlugin(PluginConstant.Agent, typeof(ICentralDataStore)) as ICentralDataStore;
            }
        }
        /// <inheritdoc/>
        public IScheduler Scheduler
        {
            get
            {
                return _pluginResolver.GetInternalPlugin(PluginConstant.Agent, typeof(IScheduler)) as IScheduler;
            }
        }
        /// <inheritdoc/>
        public IWarranty Warranty
        {
            get
            {
                return _pluginResolver.GetInternalPlugin(PluginConstant.Agent, typeof(IWarranty)) as IWarranty;
            }
        }
        /// <inheritdoc/>
        public IIotPlugin IotPlugin
        {
            get
            {
                return _pluginResolver.GetInternalPlugin(PluginConstant.Agent, typeof(IIotPlugin)) as IIotPlugin;
            }
        }
        /// <inheritdoc/>  
        public IScheduleScan ScheduleScan
        {
            get
            {
                return _pluginResolver.GetInternalPlugin(PluginConstant.Agent, typeof(IScheduleScan)) as IScheduleScan;
            }
        }
        /// <inheritdoc/> 
        public IDataSanitization DataSanitization
        {
            get
            {
                // Unlike the other external plugin lookups here, this one passes
                // EServiceType.InvalidService as a third argument to GetExternalPlugin.
                return _pluginResolver.GetExternalPlugin(PluginConstant.Agent, typeof(IDataSanitization), EServiceType.InvalidService) as IDataSanitization;
            }
        }
        /// <inheritdoc/>
        public IEsupport Esupport
        {
            get
            {
                return _pluginResolver.GetInternalPlugin(PluginConstant.Agent, typeof(IEsupport)) as IEsupport;
            }
        }
        /// <inheritdoc/>
        public IDriverManager DriverManager
        {
            get
            {
                return _pluginResolver.GetInternalPlugin(PluginConstant.Agent, typeof(IDriverManager)) as IDriverManager;
            }
        }
        /// <inheritdoc/>
        public IMyAccount MyAccount
        {
            get
            {
                return _pluginResolver.GetInternalPlugin(PluginConstant.Agent, typeof(IMyAccount)) as IMyAccount;
            }
        }
        /// <inheritdoc/>
        public IFileUpload FileUpload
        {
            get
            {
                return _pluginResolver.GetInternalPlugin(PluginConstant.Agent, typeof(IFileUpload)) as IFileUpload;
            }
        }
        /// <inheritdoc/>
        public INotificationManager NotificationManager
        {
            get
            {
                return _pluginResolver.GetInternalPlugin(PluginConstant.Agent, typeof(INotificationManager)) as INotificationManager;
            }
        }
        /// <inheritdoc/>
        public IRegistrationManager RegistrationManager
        {
            get
            {
                return _pluginResolver.GetInternalPlugin(PluginConstant.Agent, typeof(IRegistrationManager)) as IRegistrationManager;
            }
        }
        /// <inheritdoc/>
        public ISiteConfigurationManager SiteConfigurationManager
        {
            get
            {
                return _pluginResolver.GetInternalPlugin(PluginConstant.Agent, typeof(ISiteConfigurationManager)) as ISiteConfigurationManager;
            }
        }

        ///<inherit/>
        public IPolicyManager PolicyManager
        {
            get
            {
                return _pluginResolver.GetInternalPlugin(PluginConstant.Agent, typeof(IPolicyManager)) as IPolicyManager;
            }
        }
        ///<inherit/>
        public IAlertManagement AlertManager
        {
            get
            {
                return _pluginResolver.GetInternalPlugin(PluginConstant.Agent, typeof(IAlertManagement)) as IAlertManagement;
            }
        }

        ///<inherit/>
        public IWmiManager Wmi
        {
            get
            {
                return _pluginResolver.GetInternalPlugin(PluginConstant.Agent, typeof(IWmiManager)) as IWmiManager;
            }
        }
        ///<inherit/>
        public IUIPlugin UIPlugin
        {
            get
            {
                return _pluginResolver.GetInternalPlugin(PluginConstant.Agent, typeof(IUIPlugin)) as IUIPlugin;
            }
        }

        /// <inheritdoc/>
        public ISupportAssistRemediationManager SupportAssistRemediationManager
        {
            get
            {
                return _pluginResolver.GetInternalPlugin(PluginConstant.Agent, typeof(ISupportAssistRemediationManager)) as ISupportAssistRemediationManager;
            }
        }

        /// <inheritdoc/>
        public ISreDiagnostics SreDiagnostics
        {
            get
            {
                // An external plugin, resolved on each read. RunSoftwareOptimization and
                // ResetState read this property several times, so each event subscribe or
                // unsubscribe acts on whatever instance the resolver returns at that moment.
                return _pluginResolver.GetExternalPlugin(PluginConstant.Agent, typeof(ISreDiagnostics)) as ISreDiagnostics;
            }
        }

        /// <inheritdoc/>
        public ISelfDiagnosis SelfDiagnosis
        {
            get
            {
                return _pluginResolver.GetInternalPlugin(PluginConstant.Agent, typeof(ISelfDiagnosis)) as ISelfDiagnosis;
            }
        }

        /// <inheritdoc/>
        public IOsRecovery OsRecovery
        {
            get
            {
                return _pluginResolver.GetExternalPlugin(PluginConstant.Agent, typeof(IOsRecovery)) as IOsRecovery;
            }
        }

        /// <inheritdoc/>
        public IHardwareDiagnostics HardwareDiagnostics
        {
            get
            {
                return _pluginResolver.GetExternalPlugin(PluginConstant.Agent, typeof(IHardwareDiagnostics)) as IHardwareDiagnostics;
            }
        }

        ///<inherit/>
        public IDataMigration DataMigration
        {
            get
            {
                return _pluginResolver.GetExternalPlugin(PluginConstant.Agent, typeof(IDataMigration)) as IDataMigration;
            }
        }

        ///<inherit/>
        public IBiosCredentialManager BiosCredentialManager
        {
            get
            {
                return _pluginResolver.GetInternalPlugin(PluginConstant.Agent, typeof(IBiosCredentialManager)) as IBiosCredentialManager;
            }
        }

        /// <summary>
        /// Gets Message Tracker provider
        /// </summary>
        public static IMessageTracker MessageTracker
        {
            get
            {
                // Static, resolved from the RemediationUnityResolver service provider rather than
                // the plugin resolver. GetService returns null when the service is not registered.
                return RemediationUnityResolver.Instance.ServiceProvider.GetService<IMessageTracker>();
            }
        }

        /// <summary>
        /// Gets Terminate agent.
        /// </summary>
        public static ITerminateAgents TerminateAgents
        {
            get
            {
                // Also static and resolved per read from the same service provider. Both
                // ResetState and UnLoadExternalPlugins use it to unload the software diagnostics
                // sub-agents.
                return RemediationUnityResolver.Instance.ServiceProvider.GetService<ITerminateAgents>();
            }
        }
        #endregion

        #region methods
        /// <summary>
        /// Monitoring the UI status.
        /// </summary>
        /// <returns></returns>
        public bool CheckForUIBusy()
        {
            // Passes the freshly resolved central data store to the helper. IsServiceBusy below
            // does the same for the service-busy check.
            return ScriptUtilityProvider.CheckForUIBusy(CentralDataStore);
        }


        /// <summary>
        /// Get 90 Days History Summary for SOG scan 
        /// </summary>
        /// <returns></returns>
        public HistorySummary Get90DaysHistorySummaryforSOG()
        {
            // Only the UI plugin is handed to the helper here, not the central data store.
            return ScriptUtilityProvider.Get90DaysHistorySummaryforSOG(UIPlugin);
        }
        /// <inheritdoc/>
        public dynamic GetDynamicData(string tableName)
        {
            // tableName goes to the helper unchanged. The shape of the dynamic result is decided
            // there.
            return ScriptUtilityProvider.GetDynamicData(tableName, CentralDataStore);
        }
        /// <summary>
        /// Gets full sysinfo object.
        /// </summary>
        /// <returns></returns>
        public SysInfoModel GetFull_sysinfo_Object()
        {
            // Builds the system information model from the central data store through the helper.
            return ScriptUtilityProvider.GetFull_sysinfo_Object(CentralDataStore);
        }

        /// <summary>
        /// Gets the name of the currently running IOT scan.
        /// </summary>
        /// <returns></returns>
        public string GetIotScanName()
        {
            return ScriptUtilityProvider.GetIotScanName(IotPlugin);
        }

        ///<inherit/>
        public ESoftwareScanType GetScanTypewhichHasOptimizationsAvailable()
        {
            return ScriptUtilityProvider.GetScanTypewhichHasOptimizationsAvailable(CentralDataStore);
        }

        /// <inheritdoc/>
        public string GetTakeoverHtmlContents(string remediationId)
        {
            // Uses the remediation feature path. GetRemediationWacInfoDetails passes the same path
            // to its helper.
            return ScriptUtilityProvider.GetTakeoverHtmlContents(remediationId, CentralDataStore, EFeaurePath.SAWinRemediation);
        }

        /// <inheritdoc/>
        public WarrantyDetails GetWarrantyDetailsBeforeExpiry()
        {
            return ScriptUtilityProvider.GetWarrantyDetailsBeforeExpiry(Warranty);
        }
        /// <inheritdoc/>
        public bool IsAlertDetailsPresentForCaseId(string caseId)
        {
            return ScriptUtilityProvider.IsAlertDetailsPresentForCaseId(caseId, CentralDataStore);
        }
        /// <summary>
        /// Launches the process in user context.
        /// </summary>
        /// <param name="fileName">Name of the file.</param>
        /// <param name="arguments">The arguments.</param>
        /// <param name="waitForExit">if set to <c>true</c> [wait for exit].</param>
        /// <returns></returns>
        public (bool, int) LaunchProcessInUserContext(string fileName, string arguments, bool waitForExit)
        {
            // Returns the helper's tuple as it is. Launching goes through the service window
            // launcher injected in the constructor.
            return ScriptUtilityProvider.LaunchProcessInUserContext(fileName, arguments, waitForExit, _serviceWindowLauncher);
        }
        /// <inheritdoc/>
        public void RestartSystem()
        {
            ScriptUtilityProvider.RestartSystem(_processUtility, 10);
        }
        /// <inheritdoc/>
        public int StartProcess(string fileName, string arguments, bool waitForExit, string runAs = null, string workingDirectory = null)
        {
            // runAs and workingDirectory default to null and are passed on unchanged, along with
            // the injected service window launcher.
            return ScriptUtilityProvider.StartProcess(fileName, arguments, waitForExit, _serviceWindowLauncher, runAs, workingDirectory);
        }
        /// <inheritdoc/>
        public bool UploadDebugLogs(List<string> filePaths)
        {
            // The file-upload plugin is resolved at call time and given the list of paths.
            return ScriptUtilityProvider.UploadDebugLogs(filePaths, FileUpload);
        }

        /// <summary>
        /// Get remediation details which has remediation id
        /// </summary>
        /// <returns> RemediationDetails class or null </returns>
        public RemediationDetails GetRemediationDetails(string remediationId)
        {
            // The data access service returns null when no row matches remediationId. The branch
            // below only adds a warning log; the null still reaches the caller.
            var remediationDetails = _dataAccessService.GetRemediationDetails(remediationId);

            if (remediationDetails == null)
            {
                Logger.Warning("GetRemediationDetails method says 'Not able to fetch remediationDetails for remediationId : " + remediationId + "'");
                return null;
            }
            return remediationDetails;
        }

        /// <summary>
        /// Reset restricted properties of remediation to run again
        /// </summary>
        public bool ResetRemediationRestrictedProperties(RemediationDetails remediationDetails)
        {
            Logger.Info("Resetting Remediation Restricted Properties in order to be called again by IOT next time.");
            // The given details are written back through the data access service, and its bool
            // result is returned.
            return _dataAccessService.UpdateRemediationRestrictedProperties(remediationDetails);
        }

        /// <summary>
        /// check the remediation occurances in input details and return bool based on it 
        /// </summary>
        public bool IsRemediationFrequencyRepeated(string remediationId)
        {
            // Compares only against Repeated. Every other value, and a missing or unparsable one,
            // returns false.
            if (Enum.TryParse(_dataAccessService.GetInputDetails(remediationId)?.Occurance, out RemediationOccurance remediationOccurance)
                && remediationOccurance == RemediationOccurance.Repeated)
                return true;
            else
                return false;
        }

        /// <summary>
        /// Helper method to update the Database of SupportAssist
        /// </summary>
        /// <param name="valueForDatabase">Database instance</param>
        /// <param name="sqlQueries">Commands to update the Database</param>
        /// <returns>Returns success status</returns>
        public bool UpdateSupportAssistDB(SupportAssistDB supportAssistDB, IEnumerable<string> sqlQueries)
        {
            // Starts false and stays false for the empty-input and unknown-database paths. Only a
            // helper call can set it to true.
            bool retValue = false;
            try
            {
                // A null or empty query list returns false before any plugin is resolved. Any()
                // reads the first element, so a lazy sequence is enumerated again when the helper
                // walks it.
                if (sqlQueries == null || !sqlQueries.Any())
                {
                    Logger.Error($"UpdateSupportAssistDB() method says : sqlQueries is null");
                    return retValue;
                }
                // Each case resolves one plugin and takes its runtime type. It then passes the
                // helper that type, a full data-access type name written as a string, and the open
                // generic UnitOfWork<> type. If the plugin resolves to null, GetType throws, and
                // the catch below turns that into false.
                Type classType = null;
                switch (supportAssistDB)
                {
                    case SupportAssistDB.Agent:
                        classType = CentralDataStore.GetType();
                        retValue = ScriptUtilityProvider.ProcessSupportAssistDbUpdate(supportAssistDB, sqlQueries, classType, "Torritix.SupportAssist.Client.Plugin.CentralDataStore.CentralDataStore", typeof(Client.DataStore.UnitOfWork<>));
                        break;
                    case SupportAssistDB.Scheduler:
                        classType = Scheduler.GetType();
                        retValue = ScriptUtilityProvider.ProcessSupportAssistDbUpdate(supportAssistDB, sqlQueries, classType, "Torritix.SupportAssist.Client.Plugin.Scheduler.DataStore.SchedulerDataAccess", typeof(Client.DataStore.UnitOfWork<>));
                        break;
                    case SupportAssistDB.UI:
                        classType = UIPlugin.GetType();
                        retValue = ScriptUtilityProvider.ProcessSupportAssistDbUpdate(supportAssistDB, sqlQueries, classType, "Torritix.SupportAssist.Client.Plugin.UICore.DataStore.UIDataAccess", typeof(Client.DataStore.UnitOfWork<>));
                        break;
                    case SupportAssistDB.FileUpload:
                        classType = FileUpload.GetType();
                        retValue = ScriptUtilityProvider.ProcessSupportAssistDbUpdate(supportAssistDB, sqlQueries, classType, "Torritix.SupportAssist.Client.Plugin.FileUploads.DataStore.FileUploadDataAccess", typeof(Client.DataStore.UnitOfWork<>));
                        break;
                    case SupportAssistDB.Policy:
                        classType = PolicyManager.GetType();
                        retValue = ScriptUtilityProvider.ProcessSupportAssistDbUpdate(supportAssistDB, sqlQueries, classType, "Torritix.SupportAssist.Client.Plugin.Policy.DataAccess", typeof(Client.DataStore.UnitOfWork<>));
                        break;
                    case SupportAssistDB.Notification:
                        classType = NotificationManager.GetType();
                        retValue = ScriptUtilityProvider.ProcessSupportAssistDbUpdate(supportAssistDB, sqlQueries, classType, "Torritix.SupportAssist.Client.Plugin.Notification.Helper.DataAccessService", typeof(Client.DataStore.UnitOfWork<>));
                        break;
                    case SupportAssistDB.IoT:
                        classType = IotPlugin.GetType();
                        retValue = ScriptUtilityProvider.ProcessSupportAssistDbUpdate(supportAssistDB, sqlQueries, classType, "Torritix.SupportAssist.Client.Plugin.Iot.DataStore.IotDataAccess", typeof(Client.DataStore.UnitOfWork<>));
                        break;
                    case SupportAssistDB.SupportAssistRemediation:
                        classType = SupportAssistRemediationManager.GetType();
                        retValue = ScriptUtilityProvider.ProcessSupportAssistDbUpdate(supportAssistDB, sqlQueries, classType, "Torritix.SupportAssist.Client.Plugin.SupportAssistRemediation.Helper.DataAccessService", typeof(Client.DataStore.UnitOfWork<>));
                        break;
                    // An enum value with no case is only logged, and the method returns false.
                    default:
                        Logger.Error("Unrecognize Database name inputed to run sql command.");
                        break;
                }
            }
            catch (Exception ex)
            {
                // Any exception from plugin resolution or from the helper is reduced to its
                // message in the log, and the caller gets false.
                Logger.Error("Exception occurred in updating SupportAssist DB :" + ex.Message);
                retValue = false;
            }
            return retValue;
        }

        /// <summary>
        /// Helper method to Read the Database of SupportAssist
        /// </summary>
        /// <param name="supportAssistDB">Database enum instance</param>
        /// <param name="sqlQuery">Query to read the Database</param>
        /// <returns>Returns List of Table Data</returns>
        public List<object> ReadSupportAssistDB(SupportAssistDB supportAssistDB, string sqlQuery)
        {
            try
            {
                // A null, empty or whitespace query returns a new empty list, not null, and
                // nothing is resolved.
                if (string.IsNullOrWhiteSpace(sqlQuery))
                {
                    Logger.Error("No sql query passed to read Database");
                    return Enumerable.Empty<object>().ToList();
                }

                Type classType = null;
                // Stays null when no case matches. So an unrecognised database value returns null,
                // while a blank query or an exception returns an empty list; callers need to
                // handle both.
                List<object> tableData = null;
                switch (supportAssistDB)
                {
                    case SupportAssistDB.Agent:
                        classType = CentralDataStore.GetType();
                        // Same pattern as the update path: resolve the plugin, then pass its
                        // runtime type, the data-access type name and UnitOfWork<> to the read
                        // helper.
                        tableData = ScriptUtilityProvider.ProcessSupportAssistDbRead(supportAssistDB, sqlQuery, classType, "Torritix.SupportAssist.Client.Plugin.CentralDataStore.CentralDataStore", typeof(Client.DataStore.UnitOfWork<>));
                        break;
                    case SupportAssistDB.Scheduler:
                        classType = Scheduler.GetType();
                        tableData = ScriptUtilityProvider.ProcessSupportAssistDbRead(supportAssistDB, sqlQuery, classType, "Torritix.SupportAssist.Client.Plugin.Scheduler.DataStore.SchedulerDataAccess", typeof(Client.DataStore.UnitOfWork<>));
                        break;
                    case SupportAssistDB.UI:
                        classType = UIPlugin.GetType();
                        tableData = ScriptUtilityProvider.ProcessSupportAssistDbRead(supportAssistDB, sqlQuery, classType, "Torritix.SupportAssist.Client.Plugin.UICore.DataStore.UIDataAccess", typeof(Client.DataStore.UnitOfWork<>));
                        break;
                    case SupportAssistDB.FileUpload:
                        classType = FileUpload.GetType();
                        tableData = ScriptUtilityProvider.ProcessSupportAssistDbRead(supportAssistDB, sqlQuery, classType, "Torritix.SupportAssist.Client.Plugin.FileUploads.DataStore.FileUploadDataAccess", typeof(Client.DataStore.UnitOfWork<>));
                        break;
                    case SupportAssistDB.Policy:
                        classType = PolicyManager.GetType();
                        tableData = ScriptUtilityProvider.ProcessSupportAssistDbRead(supportAssistDB, sqlQuery, classType, "Torritix.SupportAssist.Client.Plugin.Policy.DataAccess", typeof(Client.DataStore.UnitOfWork<>));
                        break;
                    case SupportAssistDB.Notification:
                        classType = NotificationManager.GetType();
                        tableData = ScriptUtilityProvider.ProcessSupportAssistDbRead(supportAssistDB, sqlQuery, classType, "Torritix.SupportAssist.Client.Plugin.Notification.Helper.DataAccessService", typeof(Client.DataStore.UnitOfWork<>));
                        break;
                    case SupportAssistDB.IoT:
                        classType = IotPlugin.GetType();
                        tableData = ScriptUtilityProvider.ProcessSupportAssistDbRead(supportAssistDB, sqlQuery, classType, "Torritix.SupportAssist.Client.Plugin.Iot.DataStore.IotDataAccess", typeof(Client.DataStore.UnitOfWork<>));
                        break;
                    case SupportAssistDB.SupportAssistRemediation:
                        classType = SupportAssistRemediationManager.GetType();
                        tableData = ScriptUtilityProvider.ProcessSupportAssistDbRead(supportAssistDB, sqlQuery, classType, "Torritix.SupportAssist.Client.Plugin.SupportAssistRemediation.Helper.DataAccessService", typeof(Client.DataStore.UnitOfWork<>));
                        break;
                    default:
                        Logger.Error("Unrecognize Database name inputed to run select command.");
                        break;
                }
                // Whatever the read helper returns is passed straight back.
                return tableData;
            }
            catch (Exception ex)
            {
                Logger.Error($"Exception occured at ReadSupportAssistDB method with message : {ex.Message}");
                return Enumerable.Empty<object>().ToList();
            }
        }

        /// <summary>
        /// return hour by using resonse occurance and frequency time(i.e daily,weekly,once,repeat,end of every month )
        /// </summary>
        /// <param name="remediationId">remediationId to get next trigger point</param>
        /// <returns>hour by using occurance and frequency time</returns>
        public int GetNextTriggerPointInHour(string remediationId)
        {
            try
            {
                // The result is the number of whole hours until the next run, rounded up.
                // int.MaxValue stands for "no computable next run" and is returned both when input
                // details are missing and when anything throws.
                int hour = 0;
                InputDetails inputDetails = _dataAccessService.GetInputDetails(remediationId);
                if (inputDetails == null)
                {
                    Logger.Error("No Api response presents in DB.");
                    return int.MaxValue;
                }
                // Enum.Parse throws on a null, empty or unknown Occurance. The catch below turns
                // that into int.MaxValue.
                RemediationOccurance remediationOccurance = Enum.Parse<RemediationOccurance>(inputDetails.Occurance);
                DateTime processDate;
                if (remediationOccurance == RemediationOccurance.Once)
                {
                    // A non-zero Date is read as a Unix timestamp, converted, and shifted by
                    // FrequencyTime hours. For example, if the converted date is 00:00 of a day
                    // and FrequencyTime is 14, the run is at 14:00 that day. A zero Date means
                    // today at FrequencyTime.
                    if (inputDetails.Date != 0)
                    {
                        processDate = inputDetails.Date.ConvertToSystemDateTimeFromUnixTimeStamp().AddHours(inputDetails.FrequencyTime);
                    }
                    else
                    {
                        processDate = DateTime.Now.Date.AddHours(inputDetails.FrequencyTime);
                    }
                }
                else
                {
                    // Any other occurrence uses the frequency type: Daily gives tomorrow, and
                    // Weekly gives the next matching weekday.
                    processDate = GetNextCycleDate(inputDetails);
                }

                hour = CalculateHourDifferenceFromCurrentTime(processDate);
                // A negative value means the computed moment has passed. The fallback then ignores
                // date and weekday and uses only the FrequencyTime hour, today or tomorrow. At
                // 15:40 with FrequencyTime 9, the difference is -6, so the target is 09:00
                // tomorrow, 17.33 h away, and the method returns 18. With FrequencyTime 17 the
                // target is 17:00 today, giving 2. With FrequencyTime 15 the target is 15:00
                // today, and Ceiling(-0.67) gives 0.
                if (hour < 0)
                {
                    int frequencyHour = inputDetails.FrequencyTime;
                    int currentHour = DateTime.Now.Hour;
                    int difference = frequencyHour - currentHour;
                    DateTime futureDateTime;

                    if (difference < 0)
                    {
                        futureDateTime = DateTime.Now.Date.AddDays(1).AddHours(inputDetails.FrequencyTime);
                    }
                    else
                    {
                        DateTime now = DateTime.Now;
                        // Truncating to the start of the current hour before adding difference
                        // lands exactly on FrequencyTime:00 today.
                        futureDateTime = new DateTime(now.Year, now.Month, now.Day, now.Hour, 0, 0).AddHours(difference);
                    }
                    hour = CalculateHourDifferenceFromCurrentTime(futureDateTime);
                }
                return hour;
            }
            catch (Exception ex)
            {
                Logger.Error($"Exception occured at GetNextTriggerPointInHour method with message : {ex.Message}");
                return int.MaxValue;
            }
        }

        /// <summary>
        /// Enum.Parse throws for an unknown FrequencyType. Any parsed value other than Daily or
        /// Weekly throws ArgumentException. GetNextTriggerPointInHour catches both and returns
        /// int.MaxValue.
        /// </summary>
        private static DateTime GetNextCycleDate(InputDetails inputDetails)
        {
            switch (Enum.Parse<RemediationFrequency>(inputDetails.FrequencyType))
            {
                case RemediationFrequency.Daily:
                    // Always the next calendar day, even if today's hour is still ahead. At 08:00
                    // with FrequencyTime 10, this gives 10:00 tomorrow, 26 hours away.
                    return DateTime.Now.AddDays(1).Date.AddHours(inputDetails.FrequencyTime);
                case RemediationFrequency.Weekly:
                    string day = inputDetails.FrequencyPeriod;
                    return GetNextTriggerTimeWeekly(day, inputDetails.FrequencyTime);
                default:
                    throw new ArgumentException("Invalid Remediation frequency passed");
            }
        }

        /// <summary>
        /// Rounds the remaining time up to whole hours, so 1.2 h becomes 2 and -0.5 h becomes 0.
        /// Future moments inside the current hour therefore count as 1, and moments up to an hour
        /// past count as 0 rather than negative.
        /// </summary>
        private static int CalculateHourDifferenceFromCurrentTime(DateTime inputDate)
        {
            DateTime currentDate = DateTime.Now;
            int hourDifference = Convert.ToInt32(Math.Ceiling(inputDate.Subtract(currentDate).TotalHours));
            return hourDifference;
        }

        private static DateTime GetNextTriggerTimeWeekly(string day, int hour)
        {
            DateTime now;
            // day must parse as a DayOfWeek name, compared case-sensitively, such as "Monday". The
            // result lies between -6 and 6. On a Wednesday (3), "Monday" (1) gives -2, which
            // becomes 5 days ahead; "Friday" (5) gives 2 days ahead.
            int daysToAdd = ((int)Enum.Parse<DayOfWeek>(day) - (int)DateTime.Now.DayOfWeek);
            if (daysToAdd >= 0)
            {
                now = DateTime.Now.AddDays(daysToAdd);
            }
            else
            {
                now = DateTime.Now.AddDays(7 + daysToAdd);
            }
            // hour is used as the hour component, so a value outside 0 to 23 makes the DateTime
            // constructor throw. The calling method then returns int.MaxValue.
            var futureDateTime = new DateTime(now.Year, now.Month, now.Day, hour, 0, 0);

            // Only when the weekday is today and the hour has already passed is the run moved a
            // full week ahead. On a Monday at 15:00 with "Monday" and hour 9, this gives next
            // Monday at 09:00.
            if (DateTime.Now > futureDateTime && daysToAdd == 0)
            {
                now = DateTime.Now.AddDays(7);
                futureDateTime = new DateTime(now.Year, now.Month, now.Day, hour, 0, 0);
            }
            return futureDateTime;
        }

        /// <summary>
        /// Upload the data to SupportAssist back-end
        /// </summary>
        /// <param name="addOnDetails">AddOnDetails</param>
        /// <returns>boolean if upload was success or failure</returns>
        public bool UploadRemediationInfo(AddOnDetails addOnDetails)
        {
            // addOnDetails must not be null, since its ID is read here and nothing in this method
            // catches. A missing input row is allowed and leads to the ReadForResolve reason.
            InputDetails inputDetails = _dataAccessService.GetInputDetails(addOnDetails.ID);
            // The reason passed to the upload depends only on the Source text, and the comparison
            // is case-sensitive. With no input row the reason is ReadForResolve.
            var uploadResult = ScriptUtilityProvider.UploadAddOnInfo(addOnDetails, FileUpload, inputDetails?.Source == RemoteActionTriggerdSource.ThreatDefence.ToString() ? EClientInfoUploadReason.ReadyForDiagnosis : EClientInfoUploadReason.ReadForResolve);
            // On success the retry count is left alone. It is only increased on the failure branch
            // below.
            if (uploadResult == true)
            {
                Logger.Info($"Data Uploaded successfully for remediationId {addOnDetails.ID}");
                return true;
            }
            else
            {
                // Each failed upload increases the stored retry count for this remediation before
                // false is returned.
                _dataAccessService.UpdateTorritixBackendUploadRetryCount(addOnDetails.ID);
                Logger.Error($"Data did not Upload for remediationId {addOnDetails.ID}");
                return false;
            }
        }

        /// <summary>
        /// To Decompress the CAB File 
        /// </summary>
        /// <param name="FilePath"></param>
        /// <returns> True if decompression succeeded </returns>
        public bool DecompressCAB(string FilePath)
        {
            Logger.Info($"Decompressing CAB file for CAB located at {FilePath}");
            // The cab is extracted into the directory that contains it, as given by
            // Path.GetDirectoryName of the path.
            return _iAutoUpdate.DeCompressCabFile(FilePath, Path.GetDirectoryName(FilePath));
        }

        /// <summary>
        /// To Download Remediation File from URL to OutputFile Path
        /// </summary>
        /// <param name="url"></param>
        /// <param name="outputFile"></param>
        /// <returns>Returns the download error message, or null if successfully downloaded remediation file</returns>
        public string Download(string url, string outputFile)
        {
            try
            {
                // The policy check comes first. When the feature is off, a non-null message is
                // returned, so callers treat it the same as a failed download.
                var isDownloadEnabled = PolicyManager.GetFeatureStateAsync(EFeatureName.SupportAssistRemediation, ELaunchContext.Agent).GetAsyncResult(false);
                if (!isDownloadEnabled)
                {
                    Logger.Info($"Remediation : Download of SupportAssist remediation cab file is not enabled in configuration file");
                    return "Download is not enabled for remediation";
                }
                Logger.Info($">> Remediation : Begining download of remediation File {outputFile}");
                // The handler is attached before the download starts, so a completion raised
                // during DownLoad is not missed. The handler detaches itself when it runs.
                _downloadManagerProvider.DownloadCompleted += _downloadManager_DownloadCompletedEvent;
                _downloadManagerProvider.DownLoad(url, EBaseLocation.Relative, outputFile, null, false);
                // Waits with no timeout. This thread stays blocked until the completion handler
                // calls Set.
                autoResetEvent.WaitOne();
                Logger.Info($">> Remediation : Ending download of remediation File {outputFile}");
                // Null on success. Otherwise it is the download manager's error text or the fixed
                // cancellation text set by the handler.
                return downloadErrorMsg;
            }
            catch (Exception ex)
            {
                Logger.Error($"Exception occurred while downloading file {outputFile} for remediation : {ex.Message}");
                // No completion will come for this call, so its handler is detached here.
                _downloadManagerProvider.DownloadCompleted -= _downloadManager_DownloadCompletedEvent;
                // The exception message is returned as the error string, which keeps the
                // null-means-success convention.
                return ex.Message;
            }

        }
        /// <summary>
        /// Event invokes when completion of packages
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void _downloadManager_DownloadCompletedEvent(object sender, ProgressEventArgs e)
        {
            // Cleared first so that an error from an earlier download cannot leak into this
            // result. Any status other than ErrorOccured or Cancelled counts as success.
            downloadErrorMsg = null;
            if (e.Status == EDownloadStatus.ErrorOccured)
            {
                downloadErrorMsg = e.Message;
            }
            else if (e.Status == EDownloadStatus.Cancelled)
            {
                downloadErrorMsg = "Download Canceled for remediation";
            }
            // Detaching happens before Set, so the next Download call attaches the handler once
            // rather than twice.
            _downloadManagerProvider.DownloadCompleted -= _downloadManager_DownloadCompletedEvent;
            autoResetEvent.Set();
        }

        /// <summary>
        /// Unsets every other parameter of remediation apart from passed parameters
        /// </summary>
        public bool UpdateRemediationErrorMessageField(string remediationId, string newMessage)
        {
            // The data access service does the update, and its result is returned unchanged.
            return _dataAccessService.UpdateRemediationErrorMessageField(remediationId, newMessage);
        }

        /// <summary>
        /// Method to update the remediation success count in remediation DB.
        /// </summary>
        /// <param name="remediationId">Id of remediation which needs to be updated</param>
        /// <returns></returns>
        public bool IncrementRemediationSuccessCount(string remediationId)
        {
            // The increment is done by the data access service, and its bool result is passed
            // back.
            return _dataAccessService.IncrementRemediationSuccessCount(remediationId);
        }

        /// <summary>
        ///  / Gets the Addon locale from API Response
        /// </summary>
        /// <param name="remediationId"></param>
        /// <returns><CustomLocale>Contains Addon locale informations</returns>
        public CustomLocale GetRemediationWacInfoDetails(string remediationId)
        {
            // Calls the add-on helper with the remediation feature path and the current central
            // data store.
            return ScriptUtilityProvider.GetAddOnWacInfoDetails(remediationId, CentralDataStore, EFeaurePath.SAWinRemediation);
        }

        /// <summary>
        /// Verify File Signer
        /// </summary>
        /// <param name="FilePath"></param>
        /// <returns></returns>
        public bool VerifyFileSignature(string FilePath)
        {
            // The check uses the certificate utility injected in the constructor.
            return ScriptUtilityProvider.VerifyFileSignature(FilePath, _certificateUtility);
        }

        /// <summary>
        /// To delete the required directories 
        /// </summary>
        public bool DeleteFiles(string path)
        {
            return ScriptUtilityProvider.DeleteFiles(path);
        }

        /// <summary>
        /// To check whether the remediation is valid based on remediation status from api response
        /// </summary>
        public bool CheckIsRemediationValid(string remediationStatus)
        {
            // Only the status text is given to the add-on validity helper.
            return ScriptUtilityProvider.CheckIsAddOnValid(remediationStatus);
        }
        /// <summary>
        /// Logs the success or failure based on the level of logging passed.
        /// </summary>
        public void ScriptLogging(LogLevel level, string content)
        {
            ScriptUtilityProvider.ScriptLogging(level, content);
        }

        /// <summary>
        ///  Gets the notification design details for the remediation
        /// </summary>
        /// <returns><NotificationBehavior>Contains info about notification details</returns>
        public NotificationBehavior GetNotificationBehaviorDetails(string remediationId, bool checkNotificationStatus = true)
        {
            // The async notification call is resolved to a plain value through GetAsyncResult. The
            // other notification methods below follow the same pattern.
            return NotificationManager.GetNotificationBehaviorDetailsAsync(remediationId, checkNotificationStatus).GetAsyncResult();
        }

        /// <summary>
        /// Gets the Takeover notification design details for the remediation
        /// </summary>
        /// <param name="remediationId"></param>
        /// <returns>TakeOverNotificationDetails Contains info about notifications</returns>
        public TakeOverNotificationDetails GetTakeOverNotificationDetails(string remediationId)
        {
            return NotificationManager.GetTakeOverNotificationDetailsAsync(remediationId).GetAsyncResult();
        }

        /// <summary>
        /// Updates the action status to WAC
        /// </summary>
        /// <param name="remediationId"></param>
        /// <param name="notificationStatus"></param>
        public bool UpdateWACNotificationStatus(string remediationId, ENotificationStatus status, bool isClicked = true, bool isShownToUser = true, bool isRemoveToast = true)
        {
            // All three flags default to true and are passed through unchanged.
            return NotificationManager.UpdateWACNotificationStatusAsync(remediationId, status, isClicked, isShownToUser, isRemoveToast).GetAsyncResult();
        }

        /// <summary>
        /// Removes the toast nofication from wac
        /// </summary>
        /// <param name="remediationId"></param>
        public void RemoveToastNotificationFromWac(string remediationId)
        {
            NotificationManager.RemoveToastNotificationFromWacAsync(remediationId).GetAsyncResult();
        }

        /// <summary>
        ///  Gets the Language resource value
        /// </summary>
        /// <returns></returns>
        public string GetResouceValue(string key, string saLanguage)
        {
            return ScriptUtilityProvider.GetResouceValue(key, saLanguage);
        }

        /// <summary>
        /// Gets the Lob for the device
        /// </summary>
        /// <param name="deviceModel"></param>
        /// <returns></returns>
        public ELob GetLOBDetails(string deviceModel)
        {
            return ScriptUtilityProvider.GetLOBDetails(deviceModel);
        }

        /// <summary>
        /// Generate formattedmessage to Remediation Script
        /// </summary>
        /// <param name="message"></param>
        /// <returns></returns>
        public List<object> GenerateRemediationMessage(string message)
        {
            return ScriptUtilityProvider.GenerateAddOnMessage(message);
        }
        /// <summary>
        /// Read the remediationData properties to Remediation script
        /// </summary>
        /// <param name="remediationData"></param>
        /// <param name="remediationDataKey"></param>
        public string ReadRemediationDataKeyValue(string remediationData, string remediationDataKey)
        {
            return ScriptUtilityProvider.ReadAddOnDataKeyValue(remediationData, remediationDataKey);
        }

        /// <summary>
        /// Get login details of remediation 
        /// </summary>
        public InputDetails GetInputDetails(string remediationId)
        {
            // Returns the stored row as is, which may be null. The methods above that read input
            // details each handle null in their own way.
            return _dataAccessService.GetInputDetails(remediationId);
        }

        /// <summary>
        /// checks for implicit remediation
        /// </summary>
        /// <returns>Retruns False if input details are not available</returns>
        public bool IsScheduleDetailsAvailable(string remediationId)
        {
            var inputDetails = _dataAccessService.GetInputDetails(remediationId);

            // A missing row is logged as an error and reported as no schedule.
            if (inputDetails == null)
            {
                Logger.Error($"No inputDetails available for remediationId : " + remediationId);
                return false;
            }
            else
            {
                // This returns false when there is no schedule.
                return !string.IsNullOrWhiteSpace(inputDetails.Occurance);
            }
        }

        /// <summary>
        /// Deserialize JSON to policy
        /// </summary>
        /// <param name="parameter">Parameter details</param>
        /// <returns>Serialized object</returns>
        public List<ParameterInputDetail> DeserializeParameterInputDetails(string parameter)
        {
            try
            {
                // A null, empty or whitespace parameter returns an empty list without calling the
                // serializer.
                if (string.IsNullOrWhiteSpace(parameter))
                {
                    return Enumerable.Empty<ParameterInputDetail>().ToList();
                }
                // Malformed JSON throws and ends in the catch with an empty list. The JSON literal
                // null deserializes to a null list, which is returned as null.
                return JsonSerializer.Deserialize<List<ParameterInputDetail>>(parameter, JsonSerializerOptionsUtility.JsonSerializeEncoderOptions());
            }
            catch (Exception ex)
            {
                Logger.Error($"Exception occured at DeserializeParameterInputDetails with message : {ex.Message}");
                return Enumerable.Empty<ParameterInputDetail>().ToList();
            }
        }
        /// <summary>
        /// Check for UI busy and telemetry upload status.
        /// </summary>
        /// <returns>boolean</returns>
        public bool IsServiceBusy()
        {
            return ScriptUtilityProvider.IsServiceBusy(CentralDataStore);
        }

        /// <summary>
        /// Run clean files scan from remediation script
        /// </summary>
        /// <returns>object of CleanFileResponseData</returns>
        public SreResponseData RunSoftwareOptimization(EApiMessageId scanName)
        {
            try
            {
                Logger.Info($"scan process started by remediation script for the message id: {scanName}");
                // Cleared so that a payload left by an earlier scan is not returned if this run
                // gets no progress event.
                sreResponseData = null;
                // Removing first keeps the handler attached once, even if an earlier run left it
                // subscribed. Removing a handler that is not attached does nothing.
                SreDiagnostics.ProgressEvent -= SreScan_ProgressEvent;
                SreDiagnostics.ProgressEvent += SreScan_ProgressEvent;
                // Marks the service busy for this remediation. The save is waited on, so it is done
                // before the scan starts and ResetState removes this state.
                CentralDataStore.SaveCurrentAppStateAsync(new StateInfo { Context = ELaunchContext.Remediation, CurrentOwner = EScanSource.Remediation, IsServiceBusy = true, IsUIBusy = false, OperationType = EOperationType.Remediation_SystemOptimization }).ConfigureAwait(false).GetAwaiter().GetResult();
                // Registers SreScanTimeoutResponse as the tracker callback for this key.
                // Error-free progress events call ResetProgress on the same key, and ResetState
                // unregisters it.
                MessageTracker.Register(EMessageTrackerkey.RemediationSREScan, SreScanTimeoutResponse, 900);
                // A new request id is recorded with the scan name through HandlerUtilities before
                // the request that carries it is built.
                string requestId = Guid.NewGuid().ToString();
                HandlerUtilities.AddJobDetails(requestId, scanName);
                var request = new SoftwareScanRequest
                {
                    RequestDetails = new RequestDetails { RequestId = requestId, ScanSource = EScanSource.Remediation, LaunchContext = ELaunchContext.Remediation },
                    ScanID = scanName.ToString(),
                    Chatbot = false,
                    TriggerSourceSessionId = CreateGuid.GenerateSessionId(CreateGuid.SessionIdKey.ScriptTriggeredScan)
                };
                // The scan methods are started and not awaited here; their outcome arrives only
                // through ProgressEvent. Any other message id starts no scan, so the wait below
                // ends only when the tracker callback runs ResetState.
                switch (scanName)
                {
                    case EApiMessageId.RemediationSreCleanFileScan:
                        SreDiagnostics.RunCleanFileScanAsync(request);
                        break;
                    case EApiMessageId.RemediationSrePerformanceScan:
                        SreDiagnostics.RunTunePerformanceScanAsync(request);
                        break;
                    case EApiMessageId.RemediationSreNetworkOptimizationScan:
                        SreDiagnostics.RunNetworkOptimizationScanAsync(request);
                        break;
                    case EApiMessageId.RemediationSreSecurityScan:
                        SreDiagnostics.RunSecurityScanAsync(request);
                        break;
                    default:
                        break;
                }
                // Blocks until ResetState sets the event, whether after completion, cancellation,
                // an error event, an exception in the handler or the tracker timeout.
                waitForSreScanComplete.WaitOne();
                // For the clean-file scan the counts are read from the store. Other scans return
                // the last progress payload as it is.
                sreResponseData = CheckAndPopulateCleanFileDetails(scanName);
            }
            catch (Exception ex)
            {
                // Resets the event so that a signal no waiter took does not carry over and let the
                // next run's WaitOne return at once.
                waitForSreScanComplete.Reset();
                Logger.Error($"Exception occured at RunSoftwareOptimization method with message : {ex.Message}");
                sreResponseData = null;
            }
            return sreResponseData;
        }

        private SreResponseData CheckAndPopulateCleanFileDetails(EApiMessageId scanName)
        {
            // Only the clean-file scan gets extra data. Other scan types return the field
            // unchanged, which may be null.
            if (scanName != EApiMessageId.RemediationSreCleanFileScan)
            {
                return sreResponseData;
            }
            // getting the last record of clean files table.
            var cleanFileEntries = CentralDataStore.GetCleanFilesAsync().ConfigureAwait(false).GetAwaiter().GetResult();
            // The highest Id is taken as the newest clean-files record, so the counts come from
            // the latest stored scan.
            var cleanFile = cleanFileEntries.OrderByDescending(x => x.Id).FirstOrDefault();
            if (cleanFile != null)
            {
                // If the last progress payload was not an SreResponseData, the field is null here
                // and this assignment throws. RunSoftwareOptimization's catch then returns null.
                sreResponseData.DeletedFiles = cleanFile.DeletedFiles;
                sreResponseData.ScannedFiles = cleanFile.ScannedFiles;
                sreResponseData.ScannedSpace = cleanFile.PotentialRecoveryInMB;
                sreResponseData.SpaceRecovered = cleanFile.RecoveredStorageInMB;
            }
            return sreResponseData;
        }

        private void SreScan_ProgressEvent(object sender, MessageResponse e)
        {
            Logger.Info($"Event received from the software diags plugin..");
            try
            {
                // The "as" cast gives null for any other payload type. The field is overwritten
                // either way, so the last event received decides the result.
                var responseData = e.ResponseData as SreResponseData;
                sreResponseData = responseData;
                // An error from the plugin ends the run at once with full cleanup, including
                // unloading the software diagnostics sub-agents.
                if (e.ErrorDetails != null)
                {
                    Logger.Info($"An error message received from the SRE plugin. So, aborting the Remediation scan process");
                    ResetState();
                }
                else
                {
                    // Every error-free event calls ResetProgress on the tracker key for this scan.
                    MessageTracker.ResetProgress(EMessageTrackerkey.RemediationSREScan);
                    // IsRedirectRequired marks the final event. Events without it leave the wait
                    // in place. A null responseData throws here and ends in the catch, which also
                    // calls ResetState.
                    if (responseData.IsRedirectRequired)
                    {
                        Logger.Info($"Remediation scan process completed.");
                        if (responseData.IsScanCancelled)
                        {
                            Logger.Info("Software Remediation scan got canceled");
                            // A cancelled scan is cleaned up but leaves the software diagnostics
                            // sub-agents loaded.
                            ResetState(isTerminateAgent: false);
                        }
                        else
                        {
                            ResetState();
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                Logger.Error($"An internal error occurred while processing message from the software diags plugin: {ex.Message}");
                ResetState();
            }
        }

        private void SreScanTimeoutResponse()
        {
            // Called by the message tracker for the registered key. It ends the wait with full
            // cleanup, and the payload stays whatever the last event stored.
            Logger.Error(@"Remediation SRE scan progress timeout occured");
            ResetState();
        }

        /// <summary>
        /// Reset states.
        /// </summary>
        private void ResetState(bool isTerminateAgent = true)
        {
            // Cleanup runs in this order: detach the progress handler, unregister the tracker key,
            // remove the app state saved when the scan began (same operation type and source), and
            // optionally unload the sub-agents.
            SreDiagnostics.ProgressEvent -= SreScan_ProgressEvent;
            MessageTracker.UnRegister(EMessageTrackerkey.RemediationSREScan);
            // Waited on synchronously, so the busy state is gone before the scan wait is released.
            CentralDataStore.RemoveCurrentAppStateAsync(EOperationType.Remediation_SystemOptimization, EScanSource.Remediation).ConfigureAwait(false).GetAwaiter().GetResult();
            if (isTerminateAgent)
            {
                TerminateAgents.UnLoadPluginsAndTerminateSubAgents(PluginConstant.Agent, EServiceType.SoftwareDiags);
            }
            // This is the only place that releases the scan wait.
            waitForSreScanComplete.Set();
        }

        /// <summary>
        /// Deletes remediation File and CheckSum details from Agent.exe.config and DB
        /// </summary>
        /// <param name="remediationId"></param>
        /// <param name="operationDetails"></param>
        public bool DeleteRemediationFilesAndCheckSumDetails(string remediationId)
        {
            try
            {
                // A null install record gives a null ProgramDataDir to the folder lookup. The
                // remediation folder is then that feature folder plus the remediation id.
                var info = CentralDataStore.GetInstallDetailsAsync().ConfigureAwait(false).GetAwaiter().GetResult();
                var addonPath = Path.Combine(FolderPath.GetFolderPath(EFeaurePath.SAWinRemediation, info?.ProgramDataDir), remediationId);
                // While the folder remains, its checksum rows are kept.
                if (!DeleteFiles(addonPath) && Directory.Exists(addonPath))
                {
                    return false;
                }
                // Reached when DeleteFiles succeeded or when the folder did not exist, for example
                // because an earlier call had already removed it.
                _dataAccessService.DeleteRemediationFileCheckSumDetails(remediationId);
                // True means the folder is gone and the checksum rows were deleted.
                return true;
            }
            catch (Exception ex)
            {
                Logger.Error($"Exception occured at DeleteRemediationFilesAndCheckSumDetails method with message : {ex.Message}");
                return false;
            }
        }

        /// <summary>
        /// logic to unload external plugins
        /// </summary>
        /// <param name="unloadRequired"></param>
        public void UnLoadExternalPlugins(bool unloadRequired = true)
        {
            // Passing false makes the call do nothing.
            if (!unloadRequired)
            {
                return;
            }
            // While the UI is connected the software diagnostics sub-agents stay loaded. Only with
            // no UI are they unloaded, through the same call ResetState uses.
            bool isUIConnected = CentralDataStore.IsUIConnectedAsync().GetAsyncResult();
            if (!isUIConnected)
            {
                TerminateAgents.UnLoadPluginsAndTerminateSubAgents(PluginConstant.Agent, EServiceType.SoftwareDiags);
            }
        }

        /// <summary>
        /// To </summary>
        /// <param name="eProject"></param>
        /// <returns>boolean</returns>
        public bool IsProjectAndSubClientMatch(EProjectType eProject)
        {
            // Passes the current central data store and the project type to the helper.
            return ScriptUtilityProvider.IsProjectAndSubClientMatch(CentralDataStore, eProject);
        }

        /// <summary>
        /// Saves CDS App setting values.
        /// </summary>
        /// <param name="key">Key to save</param>
        /// <param name="value">Value to set for key</param>
        /// <param name="needsEncryption">Sets if encryption is needed for the key</param>
        /// <returns>Returns true on success else false</returns>
        public bool SaveCdsAppSettingValue(EAppSetting key, string value, bool needsEncryption)
        {
            // The key, value and encryption flag go to the helper together with the current
            // central data store.
            return ScriptUtilityProvider.SaveCdsAppSettingValue(key, value, needsEncryption, CentralDataStore);
        }

        /// <summary>
        /// Reads CDS App setting values.
        /// </summary>
        /// <param name="key">Key to save</param>
        /// <returns>Returns Value</returns>
        public string ReadCdsAppSettingValue(EAppSetting key)
        {
            // The read uses the same helper family and central data store as
            // SaveCdsAppSettingValue.
            return ScriptUtilityProvider.ReadCdsAppSettingValue(key, CentralDataStore);
        }

        /// <summary>
        /// Returns SRERemediationDdvSummaryFilePath from latest DCSA output log 
        /// </summary>
        /// <returns>Returns SRERemediationDdvSummaryFilePath</returns>
        public string GetLatestDdvSummaryFilePath()
        {
            // Takes no plugin; the helper finds the latest summary path itself.
            return ScriptUtilityProvider.GetLatestDdvSummaryFilePath();
        }

        /// <summary>
        /// Returns UserProfileAppData Path  
        /// </summary>
        /// <returns>Returns full AppData directory path</returns>
        public string GetUserProfileAppDataPath()
        {
            // Forwards to the helper with no arguments and returns its path.
            return ScriptUtilityProvider.GetUserProfileAppDataPath();
        }

        /// <summary>
        /// Read Registry key
        /// </summary>
        /// <param name="registryPath">Registry path to be accessed</param>
        /// <param name="propertyName">Required property key</param>
        /// <returns>returns true if success else false along with value</returns>
        public (bool result, object value) ReadRegistryKey(string registryPath, string propertyName)
        {
            // Returns the helper's tuple, pairing a success flag with the value read.
            return ScriptUtilityProvider.ReadRegistryKey(registryPath, propertyName);
        }

        /// <summary>
        /// Initates OSRecovery setup files.
        /// </summary>
        public void InitiateOsRecoverySetupStatus()
        {
            // Only the UI plugin is passed to the helper.
            ScriptUtilityProvider.InitiateOsRecoverySetupStatus(UIPlugin);
        }

        /// <summary>
        /// Serializes the object and writes json to file
        /// </summary>
        /// <param name="filePath">File path to be written.</param>
        /// <param name="obj">Object to be serialized to json.</param>
        /// <returns>bool</returns>
        public bool WriteToJsonFile(string filePath, object obj)
        {
            // Serialization and writing are done by the helper, whose bool result is returned.
            return ScriptUtilityProvider.WriteToJsonFile(filePath, obj);
        }

        /// <summary>
        /// Gets hardware scan details
        /// </summary>
        /// <returns>Hardware scan details</returns>
        public IEnumerable<HardwareDiagResults> GetHardwareScanDetails()
        {
            // Reads hardware scan results through the helper from the current central data store.
            return ScriptUtilityProvider.GetHardwareScanDetails(CentralDataStore);
        }

        /// <summary>
        /// Checks if driver install failed due to result code
        /// </summary>
        /// <param name="driverUpdateProgressResponse">driver update progress response</param>
        /// <param name="resultCode">result code as string to compare</param>
        /// <returns>returns true if driver install failed due to given result code, else returns false</returns>
        public bool IsDriverInstallFailedDueToResultCode(DriverUpdateProgressResponse driverUpdateProgressResponse, string resultCode)
        {
            // The driver-manager plugin is resolved at call time and passed with the response and
            // result code.
            return ScriptUtilityProvider.IsDriverInstallFailedDueToResultCode(driverUpdateProgressResponse, resultCode, DriverManager);
        }

        /// <summary>
        /// Checks if power adapter is connected
        /// </summary>
        /// <returns>returns true if power adapter is connected, else returns false</returns>
        public bool IsPowerAdapterConnected()
        {
            // The adapter state is looked up through the helper with the current central data
            // store.
            return ScriptUtilityProvider.IsPowerAdapterConnected(CentralDataStore);
        }
        /// <summary>
        /// Checks if any actionable Hardware alert exists.
        /// </summary>
        /// <returns></returns>
        public bool IsActionableHardwareFailureExists()
        {
            // Checks hardware alerts through the helper and the central data store.
            return ScriptUtilityProvider.IsActionableHardwareFailureExists(CentralDataStore);
        }

        /// <summary>
        /// Checks if open cases exists.
        /// </summary>
        /// <returns></returns>
        public bool IsOpenCasesExists()
        {
            // Unlike the alert checks above, this one passes the alert-management plugin rather
            // than the central data store.
            return ScriptUtilityProvider.IsOpenCasesExists(AlertManager);
        }

        /// <summary>
        /// Checks if application is installed
        /// </summary>
        /// <param name="applicationName">List of application name which needs to be validated</param>
        /// <param name="searchByExactWord">Optional parameter to search by exact word, default value is true</param>
        /// <returns></returns>
        public (bool isAppAvailable, DCSA_Summary_LogSoftware_InventoryApplication appDetails) IsApplicationExistsInDdvSummaryFile(IEnumerable<string> applicationList, bool searchByExactWord = true)
        {
            // searchByExactWord defaults to true and is passed on unchanged with the list. The
            // tuple carries the matching application details.
            return ScriptUtilityProvider.IsApplicationExistsInDdvSummaryFile(applicationList, searchByExactWord);
        }

        /// <summary>
        /// Returns DCSA_Summary_Log
        /// </summary>
        /// <returns></returns>
        public DCSA_Summary_Log GetDDVFileSummaryInfo()
        {
            // Returns the parsed DCSA summary log object from the helper.
            return ScriptUtilityProvider.GetDDVFileSummaryInfo();
        }
        /// <summary>
        /// gets details of AV and PUP
        /// </summary>
        /// <returns></returns>
        public List<PupGroup> GetAntiVirusPupDetails()
        {
            // Both anti-virus and PUP groups come from one helper call on the central data store.
            return ScriptUtilityProvider.GetAntiVirusPupDetails(CentralDataStore);
        }

        /// <summary>
        /// Gets the driver update last scan details
        /// </summary>
        /// <returns>Returns the lastscan driver update details</returns>
        public List<DriverScanDetails> GetLastScanDriverDetails()
        {
            // Driver scan details are read through the helper from the central data store.
            return ScriptUtilityProvider.GetLastScanDriverDetails(CentralDataStore);
        }
        
        /// <summary>
         /// Gets the Utc date format string.
         /// </summary>
         /// <param></param>
         /// <returns>Utc Date</returns>
        public string GetUtcDateFormatString()
        {
            // The format string comes from the helper.
            return ScriptUtilityProvider.GetUtcDateFormatString();
        }

        /// <summary>
        /// Upload all OOBE related collections
        /// </summary>
        public bool UploadOobeCollections()
        {
            // The file-upload plugin is resolved at call time and handed to the helper, whose bool
            // result is returned.
            return ScriptUtilityProvider.UploadOobeCollections(FileUpload);
        }
        #endregion
    }
}
