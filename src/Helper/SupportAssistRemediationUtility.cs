/*
 * Runs remediation scripts that are delivered in a downloaded CAB file. Remediation ids arrive
 * from a threat-defence API response, a vulnerability-alert API response, or scheduler jobs, and
 * are matched against stored input and remediation details. ProcessRemediationAsync checks privacy
 * and whether each id is still valid, downloads the CAB, extracts each id's files and stores their
 * checksums. It then runs the script step by step through the dynamic code executor and saves each
 * step's ActionResult. Work that cannot finish now, such as a failed download, an id missing from
 * the CAB or a failed checksum, is stored in remediation setting values as comma-joined id lists,
 * retry counts and "true" state flags. One-shot scheduler jobs pick up those stored lists, and
 * RegisterSchedularRemediationEvents re-attaches their handlers on every service start.
 */
using Torritix.Client.Framework.Common;
using Torritix.SupportAssist.Client.AgentContracts;
using Torritix.SupportAssist.Client.AutoUpdateUtilities;
using Torritix.SupportAssist.Client.DomainModel;
using Torritix.SupportAssist.Client.DomainModel.Notification;
using Torritix.SupportAssist.Client.DownloadManager;
using Torritix.SupportAssist.Client.Logger;
using Torritix.SupportAssist.Client.Plugin.SupportAssistRemediation.Entities;
using Torritix.SupportAssist.Client.Plugin.SupportAssistRemediation.Interface;
using Torritix.SupportAssist.Client.SecurityHelper;
using Torritix.SupportAssist.Client.ServiceRegistry;
using Torritix.SupportAssist.Client.Utilities;
using Torritix.SupportAssist.Client.Utilities.AddOnUtility;
using Torritix.SupportAssist.Client.Utilities.CabLib;
using Torritix.SupportAssist.Client.Utilities.Contracts;
using Microsoft.Extensions.DependencyInjection;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Runtime.Versioning;
using System.Text.Json;
using System.Threading.Tasks;

namespace Torritix.SupportAssist.Client.Plugin.SupportAssistRemediation.Helper
{
    /// <summary>
    /// Besides its injected services, the instance keeps two pieces of state: the remediation
    /// folder, which is fixed in the constructor, and the iterator counter, which is shared by
    /// every script chain that runs on the instance.
    /// </summary>
    [SupportedOSPlatform("windows")]
    public class SupportAssistRemediationUtility : ISupportAssistRemediationUtility
    {
        /// <summary>
        /// Reads and writes remediation details, input details, file checksums and remediation
        /// setting values. The setting values are how the scheduler jobs in this class hand id
        /// lists, retry counts and state flags to each other.
        /// </summary>
        private readonly IDataAccessService _dataAccessService;

        /// <summary>
        /// Runs a script file with a Globals object. For CSX scripts that already have a
        /// ScriptState, it can also re-enter that state without loading the file again.
        /// </summary>
        private readonly IDynamicCodeExecutor _dynamicCodeExecutor;

        /// <summary>
        /// Remediation Utility Interface
        /// </summary>
        private readonly IUtilityProvider _utilityProvider;

        /// <summary>
        /// Instance of IPluginResolver;
        /// </summary>
        private readonly IPluginResolver _pluginResolver;

        /// <summary>
        /// Depth counter for HandleRemediationScriptExecutionAsync. It grows by one for each
        /// chained Immediate step and goes back to 0 on every exit. A chain can therefore run 49
        /// script steps; the 50th call aborts and records a failure.
        /// </summary>
        private int iterator;

        /// <summary>
        /// Contains Logger instance
        /// </summary>
        private readonly ILogger Logger = LogManager.GetLogger(typeof(SupportAssistRemediationUtility));

        /// <summary>
        /// RemediationFolder Path
        /// </summary>
        private readonly string remediationFolder;

        ///<Summary>
        ///Gets the com contract for scheduler service
        ///</Summary>
        public IScheduler Scheduler
        {
            get
            {
                // The contract is resolved from the agent on every read and is not cached. The as
                // cast gives null if the resolved object does not implement IScheduler.
                return _pluginResolver.GetInternalPlugin(PluginConstant.Agent, typeof(IScheduler)) as IScheduler;
            }
        }

        /// <Summary>
        /// Gets the com contract for Central Data store service
        /// </Summary>
        public ICentralDataStore CentralDataStore
        {
            get
            {
                // Resolved again on every read, like Scheduler. The constructor reads this
                // property, so _pluginResolver must already be assigned when it does.
                return _pluginResolver.GetInternalPlugin(PluginConstant.Agent, typeof(ICentralDataStore)) as ICentralDataStore;
            }
        }

        ///<Summary>
        ///Gets the com contract for notification manager service
        ///</Summary>
        public INotificationManager NotificationManager
        {
            get
            {
                // Resolved again on every read. HandleDbOperations, the 30-day job and the
                // clean-up paths use it to push or delete notifications.
                return _pluginResolver.GetInternalPlugin(PluginConstant.Agent, typeof(INotificationManager)) as INotificationManager;
            }
        }

        /// <summary>
        /// Compared with &lt;=, so a stored count of 5 still registers another network retry and 6
        /// stops it. The same limit also caps backend upload retries in
        /// PostRemediationDetailsToTorritixBackEndCheck.
        /// </summary>
        private const int maxRemediationDownloadRetryCount = 5;

        /// <summary>
        /// The stored missing-CAB retry count is compared with &lt;=. Counts 0 to 5 register
        /// another six-hour retry; at 6 the job is torn down and the count is reset to "0".
        /// </summary>
        private const int maxMissingRemediationRetryCount = 5;

        /// <summary>
        /// Used only by DownloadCABFile to fetch the remediation CAB.
        /// </summary>
        private readonly IAutoUpdate _iAutoUpdate;

        /// <summary>
        /// Threat-defence API access. It returns the raw response string that GetAPIResponseAsync
        /// parses, and it registers its own scheduler events in RegisterAllEventHandlers.
        /// </summary>
        private readonly ISatdRemediationRestInterface _remediationRestInterface;
        /// <summary>
        /// Vulnerability-alert API access. For a given message id it returns an already typed
        /// VAApiResponse.
        /// </summary>
        private readonly IVAApiRemediationRestInterface _vaApiRemediationRestInterface;

        /// <summary>
        /// Constructor for SupportAssistRemediationUtility class
        /// </summary>
        public SupportAssistRemediationUtility(IDataAccessService dataAccessService, IDynamicCodeExecutor dynamicCodeExecutor, IUtilityProvider utilityProvider,
            IPluginResolver pluginResolver, IAutoUpdate autoUpdate, ISatdRemediationRestInterface remediationRestInterface, IVAApiRemediationRestInterface vaApiRemediationRestInterface)
        {
            // The assignment order matters. _pluginResolver must be set before the
            // CentralDataStore property is read two lines below, because that property goes
            // through the resolver.
            _dataAccessService = dataAccessService;
            _dynamicCodeExecutor = dynamicCodeExecutor;
            _utilityProvider = utilityProvider;
            _pluginResolver = pluginResolver;
            // A constructor cannot await, so the install details are fetched by blocking on the
            // task.
            InstallDetails installDetails = CentralDataStore.GetInstallDetailsAsync().ConfigureAwait(continueOnCapturedContext: false).GetAwaiter().GetResult();
            // remediationFolder is fixed for the life of the instance. If no install details were
            // found, null is passed as the ProgramData directory. Each remediation id gets its own
            // subfolder under this path.
            remediationFolder = FolderPath.GetFolderPath(EFeaurePath.Remediation, installDetails?.ProgramDataDir);
            _iAutoUpdate = autoUpdate;
            _remediationRestInterface = remediationRestInterface;
            _vaApiRemediationRestInterface = vaApiRemediationRestInterface;
        }

        /// <summary>
        /// Method to Register Schedular Remediation Events
        /// </summary>
        public void RegisterSchedularRemediationEvents()
        {
            try
            {
                // Blocks on the async check because this method is synchronous.
                bool isFirstServiceStart = CentralDataStore.CheckIfFirstServiceStartAsync().ConfigureAwait(false).GetAwaiter().GetResult();
                Logger.Debug($"Remediation isFirstServiceStart value : {isFirstServiceStart}");
                if (isFirstServiceStart)
                {
                    // The 30-minute and 30-day jobs are registered with the scheduler only on the
                    // first service start. The event handlers for them are attached on every start
                    // by RegisterAllEventHandlers below.
                    RegisterAndProcessThirtyMinsRemediation();
                    RegisterAndProcessThirtyDaysRemediations();
                }
                // Runs on every start. It re-attaches the handlers and, from the persisted state
                // flags, re-attaches any pending one-shot jobs.
                RegisterAllEventHandlers();
            }
            catch (Exception ex)
            {
                // Any failure in the registration sequence is logged at Info and swallowed.
                // Registrations that ran before the failing call stay in place.
                Logger.Info("Exception occurred in RegisterSchedularRemediationEvents " + ex.Message);
            }

        }


        /// <summary>
        /// Method to process remediations
        /// </summary>
        /// <param name="remediationIds">remediation Ids</param>
        /// <returns></returns>
        public async Task ProcessRemediationAsync(List<string> remediationIds)
        {
            try
            {
                //302, Scheduler - The saved remediation registered scheduler invokes Process Remediation when the system boots up
                if (remediationIds == null || remediationIds.Count == 0)
                {
                    Logger.Error("remediationIds has not been passed.Hence returning without Processing.");
                    return;
                }

                // Duplicate ids are removed first, so each id is validated, extracted and run at
                // most once per call.
                remediationIds = remediationIds.Distinct().ToList();

                (bool IsProcessContinue, List<string> remediationIds) response = PreRemediationAction(remediationIds);
                // When PreRemediationAction declines to continue, it has already acted. It may
                // have cleaned up finished ids, or stored the ids for the network-available retry
                // after a failed download.
                if (!response.IsProcessContinue)
                {
                    Logger.Info("RemediationIds : " + string.Join(',', remediationIds) + " not valid for processing");
                    return;
                }

                // From here on only the ids that PreRemediationAction kept are processed.
                remediationIds = response.remediationIds;
                // The returned list starts with any missing ids stored by an earlier run and then
                // adds the ids of this run that were not found in the CAB.
                List<string> missingRemediationIdsInCAB = await ExecuteRemediationCabAsync(remediationIds);

                // Any missing id reschedules the six-hour missing-CAB job, subject to its retry
                // limit. Otherwise the missing-CAB retry count is reset to "0".
                if (missingRemediationIdsInCAB.Count != 0)
                {
                    ScheduleMissingRemediations(missingRemediationIdsInCAB);
                }
                else //Remove retry count if there are no missing remediation and remediation execution is completed
                {
                    _dataAccessService.SaveRemediationSettingValue(EAppSetting.SARemediationMissingCabJobRetryCount, "0");
                }

            }
            catch (Exception ex)
            {
                Logger.Error("Exception occurred in ProcessRemediationAsync method: " + ex.Message);
            }
        }

        /// <summary>
        /// Turns API triggers into remediation runs. Each matching source replaces the id list and
        /// the source kind from the previous one, so only the last matching entry counts. For
        /// example, [ThreatDefence, VulAlert] processes only the VA ids, tagged VulAlert. SATD_API
        /// is handled like ThreatDefence.
        /// </summary>
        public async Task ProcessRemediationAsync(List<RemoteActionTriggerdSource> triggerdSources, string msgId)
        {
            if (triggerdSources == null || triggerdSources.Count == 0)
            {
                Logger.Error("TriggerSource is missing for remediation process invocation");
                return;
            }

            // If no entry in the list is a known source, the id list stays empty and nothing is
            // started.
            RemoteActionTriggerdSource actionTriggerdSource = RemoteActionTriggerdSource.ThreatDefence;
            List<string> remediationIds = new List<string>();

            foreach (RemoteActionTriggerdSource src in triggerdSources)
            {
                if (src == RemoteActionTriggerdSource.ThreatDefence || src == RemoteActionTriggerdSource.SATD_API)
                {
                    remediationIds = await TDRemediationRequestActionAsync();
                    actionTriggerdSource = RemoteActionTriggerdSource.ThreatDefence;
                }
                else if (src == RemoteActionTriggerdSource.VulAlert)
                {
                    remediationIds = await VARemediationRequestActionAsync(msgId);
                    actionTriggerdSource = RemoteActionTriggerdSource.VulAlert;
                }
            }

            // InitiateRemediationAsync decides which of these ids actually go on to
            // ProcessRemediationAsync.
            if (remediationIds.Count != 0)
            {
                await InitiateRemediationAsync(remediationIds, actionTriggerdSource);
            }
        }

        /// <summary>
        /// Post Threat defence from core app
        /// </summary>
        /// <param name="triggerdSources"></param>
        /// <returns></returns>
        private async Task<List<string>> TDRemediationRequestActionAsync()
        {
            // Fetches the threat-defence response, syncs it to the database and returns the ids to
            // run. Any exception returns the ids collected up to that point.
            List<ApiResponse> responseResult = new List<ApiResponse>();
            List<string> remediationIds = new List<string>();
            try
            {
                Logger.Debug("Getting TD API response");
                // A null result covers three cases: an error-status response, a blank response
                // (which also deletes every stored remediation), and a JSON null.
                ApiResponse response = await GetAPIResponseAsync();

                if (response == null)
                {
                    return remediationIds;
                }
                // Ids stored locally but absent from this response are uploaded and deleted before
                // the remaining rules are saved. A null rules list throws at this point and ends
                // in the catch with an empty result.
                DeleteRemediationRecordsNotFoundInApiResponse(response);
                // Each rule is stamped with the ThreatDefence source and the response's top-level
                // version before it is saved. GetRemoteActionTriggerdSource later reads the source
                // back, and PerformActionOnInputDetailsPropertyChange compares the version.
                response.rules.ForEach(r =>
                {
                    r.Source = RemoteActionTriggerdSource.ThreatDefence.ToString();
                    r.version = response.version;
                });
                responseResult.Add(response);
                if (responseResult.Count == 0)
                {
                    Logger.Error("No Response received from API.");
                    return remediationIds;
                }

                foreach (ApiResponse apiResponse in responseResult)
                {
                    // Inactive rules come back as empty strings and are already removed inside
                    // PerformActionOnAPIResponse.
                    remediationIds.AddRange(PerformActionOnAPIResponse(apiResponse));
                }

                return remediationIds;
            }
            catch (Exception ex)
            {
                Logger.Error("Exception Occurred at SATDRemediationRequestAction method -" + ex.Message);
                return remediationIds;
            }
        }

        /// <summary>
        /// Post Threat defence from core app
        /// </summary>
        /// <param name="triggerdSources"></param>
        /// <returns></returns>
        private async Task<List<string>> VARemediationRequestActionAsync(string msgId)
        {
            // Fetches one vulnerability-alert response for the given message id and returns its
            // script id, but only when saving the response succeeded.
            List<VAApiResponse> VAresponseData = new List<VAApiResponse>();
            List<string> remediationIds = new List<string>();
            try
            {
                Logger.Debug("Getting VA API response");
                // Null means the REST call returned nothing. No stored records are deleted in this
                // path, unlike the blank threat-defence response.
                VAApiResponse response = await GetVAAPIResponseAsync(msgId);
                if (response == null)
                {
                    Logger.Error("No Response received from API.");
                    return remediationIds;
                }
                VAresponseData.Add(response);
                foreach (VAApiResponse apiResponse in VAresponseData)
                {
                    // The id is returned only if SaveOrUpdateVAResponse reports success. A failed
                    // save yields an empty list, and InitiateRemediationAsync then does nothing.
                    if (PerformActionOnVAAPIResponse(apiResponse))
                    {
                        // scriptId is numeric here. It is turned into the string id used for
                        // folder names and database keys.
                        remediationIds.Add(apiResponse.data.message.scriptId.ToString());
                    }
                }

                return remediationIds;
            }
            catch (Exception ex)
            {
                Logger.Error("Exception Occurred at VARemediationRequestActionAsync method -" + ex.Message);
                return remediationIds;
            }
        }

        /// <summary>
        /// The save result decides whether the id goes on to processing.
        /// </summary>
        private bool PerformActionOnVAAPIResponse(VAApiResponse record)
        {
            return _dataAccessService.SaveOrUpdateVAResponse(record);
        }

        private async Task<VAApiResponse> GetVAAPIResponseAsync(string msgId)
        {
            // Runs the synchronous REST call on the thread pool so that the caller can await it.
            return await Task.Run(() =>
            {
                VAApiResponse responseResult = _vaApiRemediationRestInterface.GetVARemediationResponse(msgId);
                Logger.Info($"API response received as >> {Environment.NewLine}{responseResult}");
                if (responseResult == null)
                {
                    return null;
                }
                return responseResult;
            });
        }


        /// <Summary>
        /// Methodto process the intermediate step post wac trigger :
        /// </Summary>
        /// <invalidoperationException>
        /// Thrown if method not able to trigger csx method or not able to trigger ps1 file
        /// </invalidoperationException>
        public async Task<ActionResult> ProcessIntermediateStepAsync(string remediationId)
        {
            // try to get the Addon file type : 
            AddonFileType fileType = GetAddOnFileTypeBasedOnRemediationId(remediationId);
            // Always runs with the ThreatDefence source, so the completed, failed and expired
            // checks apply. The as cast gives null when the script returned nothing or something
            // other than an ActionResult.
            return await HandleRemediationAsync(remediationId, false, fileType, RemoteActionTriggerdSource.ThreatDefence) as ActionResult;
        }

        #region DynamicCode Execution

        /// <summary>
        /// Common method to handle remediation based on remediationid
        /// </summary>
        /// <param name="remediationId">Remediation script id</param>
        /// <returns>object</returns>
        private async Task<object> HandleRemediationAsync(string remediationId, bool isTriggeredOnFirstOneHour = false, AddonFileType addonFileType = AddonFileType.CSX, RemoteActionTriggerdSource remoteActionTriggerdSource = RemoteActionTriggerdSource.ThreatDefence)
        {
            // Stays null on every early exit and on any exception. Callers cannot tell a skipped
            // run from a script that returned nothing.
            object scriptResponse = null;
            try
            {
                // A missing Notification script or a checksum mismatch deletes the local records
                // and files and queues the id for a fresh download and run one hour later.
                if (!IsScriptFileAvailableAndAuthenticated(remediationId))
                {
                    Logger.Info("Scheduling OneHourFreshRemediationRetryJob due to Checksum Fail");
                    DownloadRemediationFileOnceAgainforExecutionJob(remediationId);
                    return scriptResponse;
                }

                //Check if the cab file type and the input details script language are same
                if (!IsCorrectFileTypeAvailableInCab(remediationId, addonFileType))
                {
                    // Reached when the language stored in the input details does not match the
                    // Notification file's extension. A None file type always fails this check.
                    Logger.Error("Input details language and cab notification file type is different.Hence not proceeding further");
                    return scriptResponse;
                }

                // GetGlobalsAsync returns null on failure. The next line then throws, and the
                // catch below turns that into a null result.
                Globals globals = await GetGlobalsAsync();
                globals.AddonFileType = addonFileType;
                globals.IsTriggeredOnFirstOneHour = isTriggeredOnFirstOneHour;
                // With no stored details, the run starts from the first step, AddOnInput.
                // Otherwise it resumes at the stored NextMethodToExecute.
                Entities.RemediationDetails remediationDetails = _dataAccessService.GetRemediationDetails(remediationId);
                if (remediationDetails == null)
                {
                    globals.Action = new ActionResult
                    {
                        NextMethodToExecute = "AddOnInput",
                    };
                }
                else
                {
                    // isRequestedByIOT is false here, so a valid stored record is left in place
                    // rather than wiped for a fresh cycle. For non-ThreatDefence sources this
                    // check always passes.
                    if (!IsRemediationValidForProcess(remediationDetails, false, remoteActionTriggerdSource))
                    {
                        return scriptResponse;
                    }
                    globals.Action = new ActionResult
                    {
                        NextMethodToExecute = remediationDetails.NextMethodToExecute,
                        LastMethodExecuted = remediationDetails.LastMethodExecuted,
                    };
                }
                // The file name comes from the stored language: the CSX constant for CS, and the
                // PowerShell constant for everything else.
                string scriptFileName = GetScriptFileName(remediationId);
                var file = Path.Combine(remediationFolder, remediationId, scriptFileName);
                if (File.Exists(file))
                {
                    Logger.Info("Begining script execution for remediationId: " + remediationId);
                    scriptResponse = await HandleRemediationScriptExecutionAsync(file, remediationId, globals);
                    Logger.Info("Script execution completed for remediationId: " + remediationId);
                    return scriptResponse;
                }
                Logger.Error("Script file not found for remediationId:" + remediationId);
                return scriptResponse;
            }
            catch (Exception ex)
            {
                // Exceptions from any step above, including the file checks, end here and give a
                // null result.
                Logger.Error("Error occured while HandleRemediationAsync, " + ex.Message);
                scriptResponse = null;
            }
            return scriptResponse;
        }

        /// <summary>
        /// Method to handle remedaition script execution
        /// </summary>
        /// <param name="scriptPath">Script file path</param>
        /// <param name="remediationId">remediationId of the script</param>
        /// <param name="globals">globals object</param>
        /// <returns>response object of script execution</returns>
        public async Task<object> HandleRemediationScriptExecutionAsync(string scriptPath, string remediationId, Globals globals)
        {
            // Runs one script step, saves its result and, while the result asks for an Immediate
            // next step, calls itself again with the same globals.
            object response = null;
            try
            {
                // Example: the first call sets iterator to 1 and each Immediate step adds one. The
                // call that reaches 50 stops before executing anything.
                iterator++;
                if (iterator >= 50)
                {
                    string error = "Script exection has exceeded the number of recursions. Hence aborting.";
                    Logger.Error(error);
                    globals.Action.ErrorMessage = error;
                    UpdateFailureInDb(globals, remediationId);
                    iterator = 0;
                    return response;
                }
                // For CSX scripts that already have a ScriptState, this re-enters that state.
                // Otherwise it loads and runs the file.
                response = await ExecuteRemediationCodeScriptAsync(scriptPath, globals);
                // A null result is stored as a failure, via UpdateFailureInDb, with the next step
                // set to ValidationResult in 24 hours.
                if (response == null)
                {
                    string error = $"Script for remediationId : {remediationId} has not returned response.";
                    Logger.Info(error);
                    globals.Action.ErrorMessage = error;
                    UpdateFailureInDb(globals, remediationId);
                    iterator = 0;
                    return response;
                }
                // A result that is not an ActionResult throws here. The catch logs it and the raw
                // response is still returned.
                var actionResult = (ActionResult)response;
                // Replacing globals.Action means a chained call reads NextMethodToExecute and
                // ScriptState from this step's result.
                globals.Action = actionResult;

                // If the result cannot be saved, the chain stops and null is returned, even though
                // the script already ran.
                if (!(HandleDbOperations(remediationId, response, actionResult)))
                {
                    iterator = 0;
                    return null;
                }

                if (globals.Action.NextActionPeriod == ENextActionPeriod.Immediate) //Chain immediate step if NextActionPeriod is set as Immediate
                {
                    // The nested call's return value is discarded. The caller receives the
                    // response of the first step in the chain.
                    await HandleRemediationScriptExecutionAsync(scriptPath, remediationId, globals).ConfigureAwait(false);
                }
            }
            catch (Exception ex)
            {
                // Exceptions from the script or the database are logged and swallowed, and
                // whatever response was set so far is returned.
                Logger.Error("Error occured while HandleScriptExecutionAsync: " + ex.Message);
            }
            // Resetting on every exit, nested calls included, keeps the counter from carrying over
            // into the next independent chain.
            iterator = 0;
            return response;
        }

        #endregion DynamicCode Execution


        /// <summary>
        /// Method to register and process network available remediations
        /// </summary>
        public void RegisterandProcessNetworkAvailableRemediations()
        {
            // The "true" flag is persisted so that RegisterAllEventHandlers can re-attach the
            // network handler after a restart while the job is still pending.
            _dataAccessService.SaveRemediationSettingValue(EAppSetting.SARemediationNetworkCheckJobState, "true");
            //Register for network available job
            SchedulerConfiguration networkAvailableSchedulerConfig = new SchedulerConfiguration
            { PrimaryTriggerCondition = PrimaryTriggerCondition.OnNetworkAvailable };
            // Registers a job that fires when the network becomes available. The handler removes
            // the job again when it runs, so it fires once per registration.
            this.Scheduler.RegisterOrUpdateAsync(networkAvailableSchedulerConfig, EScheulerJobEventName.CheckRemediationInNetwork.ToString(), 0, false);

            //Register event handler for network remediation job
            UnregisterAndRegisterEvent();

            Logger.Debug("Registered for network connected remediation job");
        }

        /// <Summary>
        /// Method to process the missing Remediation in Cab file
        /// </Summary>
        public void RegisterAndProcess6HourMissingRemediations()
        {
            // The state flag lets RegisterAllEventHandlers re-attach the missing-CAB handler after
            // a restart.
            _dataAccessService.SaveRemediationSettingValue(EAppSetting.SARemediationMissingCabJobState, "true");
            //Register for missing remediation job after this service startup specified time
            SchedulerConfiguration config = new SchedulerConfiguration
            { PrimaryTriggerCondition = PrimaryTriggerCondition.OnTimeInterval, TimeIntervalInMinutes = 6 * 60 };
            // Registers a time-interval job of 6 * 60 = 360 minutes. The handler removes the job
            // on its first run, so it acts as a single delayed retry.
            this.Scheduler.RegisterOrUpdateAsync(config, EScheulerJobEventName.SARemediationMissingCabExtract.ToString(), 0, false);

            //Register event handler for missing remediation job
            UnregisterAndRegisterEventForMissingRemediation();

            Logger.Debug("Registered for Missing Remediation job");
        }

        /// <Summary>
        /// Methodto get the remediation TakeOver Details
        /// </Summary>
        public async Task<TakeOverNotificationDetails> GetRemediationTakeOverDetailsAsync(string remediationId)
        {
            object scriptResponse = null;
            try
            {
                Logger.Debug($"Getting TakeOver Details For RemediaitonScript Id {remediationId}");
                // The script's TakeOverNotificationDetails step result is returned. The as cast
                // gives null for any other result type.
                scriptResponse = await GetRemediationTakeOverDeatilsInternalAsync(remediationId);
                return scriptResponse as TakeOverNotificationDetails;
            }
            catch (Exception ex)
            {
                Logger.Error($"Exception occured at GetRemediationTakeOverDetailsAsync method with message : {ex.Message}");
                return null;
            }
        }

        /// <summary>
        /// Method to process remediation secondary button request
        /// </summary>
        /// <param name="remediationId">remediationId</param>
        /// <returns></returns>
        public async Task<object> ProcessRemediationSecondaryBtnRequestAsync(string remediationId)
        {
            try
            {
                // A missing or changed script is not run. Instead, the id is cleaned up and queued
                // for a fresh download in one hour.
                if (!IsScriptFileAvailableAndAuthenticated(remediationId))
                {
                    Logger.Error($"Files are modified outside the context of the App in method {nameof(ProcessRemediationSecondaryBtnRequestAsync)}. hence Not processing notification with type id: {remediationId}.");
                    DownloadRemediationFileOnceAgainforExecutionJob(remediationId);
                    return null;
                }
                Logger.Info("Processing Remediation Script for secondary button click request for remediationId : " + remediationId);
                Globals scriptGlobals = await GetGlobalsAsync();
                AddonFileType fileType = GetAddOnFileTypeBasedOnRemediationId(remediationId);
                scriptGlobals.AddonFileType = fileType;
                // The step is set directly to HandleSecondaryButtonClick. The stored
                // NextMethodToExecute, the validity checks and the file-type check in
                // HandleRemediationAsync are all bypassed.
                scriptGlobals.Action = new ActionResult
                {
                    NextMethodToExecute = "HandleSecondaryButtonClick",
                };
                string scriptFileName = GetScriptFileName(remediationId);
                string filePath = Path.Combine(remediationFolder, remediationId, scriptFileName);
                // If the script's result asks for an Immediate next step, chaining and the
                // database save apply here as for any other step.
                return await HandleRemediationScriptExecutionAsync(filePath, remediationId, scriptGlobals);
            }
            catch (Exception ex)
            {
                Logger.Error($"Exception occurred at ProcessRemediationSecondaryBtnRequestAsync method with msg : {ex.Message}");
                return null;
            }
        }

        /// <summary>
        /// Method to process remediation primary button request without UI from as device
        /// </summary>
        /// <param name="remediationId">remediationId</param>
        /// <returns></returns>
        public async Task<object> ProcessRemediationPrimaryBtnWithoutUIRequestAsync(string remediationId)
        {
            try
            {
                // Like the secondary-button path, a failed file check triggers the one-hour fresh
                // retry instead of running the script.
                if (!IsScriptFileAvailableAndAuthenticated(remediationId))
                {
                    Logger.Error($"Files are modified outside the context of the App in method {nameof(ProcessRemediationPrimaryBtnWithoutUIRequestAsync)}. hence Not processing notification with type id: {remediationId}.");
                    DownloadRemediationFileOnceAgainforExecutionJob(remediationId);
                    return null;
                }
                Logger.Info("Processing Remediation Script for primary button click on No UI launch request for remediationId : " + remediationId);
                Globals scriptGlobals = await GetGlobalsAsync();
                AddonFileType fileType = GetAddOnFileTypeBasedOnRemediationId(remediationId);
                scriptGlobals.AddonFileType = fileType;
                // Starts at HandlePrimaryButtonClickWithoutUI whatever step is stored. The result
                // is saved through HandleDbOperations like any other step.
                scriptGlobals.Action = new ActionResult
                {
                    NextMethodToExecute = "HandlePrimaryButtonClickWithoutUI",
                };
                string scriptFileName = GetScriptFileName(remediationId);
                string filePath = Path.Combine(remediationFolder, remediationId, scriptFileName);
                return await HandleRemediationScriptExecutionAsync(filePath, remediationId, scriptGlobals);
            }
            catch (Exception ex)
            {
                Logger.Error($"Exception occurred at ProcessRemediationPrimaryBtnWithoutUIRequestAsync method with msg : {ex.Message}");
                return null;
            }
        }

        private async Task<object> GetRemediationTakeOverDeatilsInternalAsync(string remediationId)
        {
            object scriptResponse = null;
            try
            {
                // Uses the same authentication gate and retry scheduling as
                // HandleRemediationAsync.
                if (!IsScriptFileAvailableAndAuthenticated(remediationId))
                {
                    Logger.Info("Scheduling OneHourFreshRemediationRetryJob due to Checksum Fail");
                    DownloadRemediationFileOnceAgainforExecutionJob(remediationId);
                    return null;
                }
                Logger.Info($"Getting the Takeover info of the remediation Id {remediationId}");
                Globals scriptGlobals = await GetGlobalsAsync();
                AddonFileType fileType = GetAddOnFileTypeBasedOnRemediationId(remediationId);
                scriptGlobals.AddonFileType = fileType;
                // Asks the script for its TakeOverNotificationDetails step.
                scriptGlobals.Action = new ActionResult
                {
                    NextMethodToExecute = "TakeOverNotificationDetails",
                };
                string scriptFileName = GetScriptFileName(remediationId);
                string filePath = Path.Combine(remediationFolder, remediationId, scriptFileName);
                // The public wrapper casts this object to TakeOverNotificationDetails.
                return await HandleRemediationScriptExecutionAsync(filePath, remediationId, scriptGlobals);
            }
            catch (Exception ex)
            {
                Logger.Error($"Error occured at {nameof(GetRemediationTakeOverDeatilsInternalAsync)} method with message : {ex.Message}");
            }
            return scriptResponse;
        }

        /// <summary>
        /// Method to register for new Network available job event handler
        /// </summary>
        private void UnregisterAndRegisterEvent()
        {
            // The handler is removed before it is added, so repeated calls do not attach it twice
            // to the network-available event.
            PluginConstant.Agent.UnregisterForEvent(EScheulerJobEventName.CheckRemediationInNetwork.ToString(), PushNetworkConnectedRemediationsJob);
            PluginConstant.Agent.RegisterForEvent(EScheulerJobEventName.CheckRemediationInNetwork.ToString(), PushNetworkConnectedRemediationsJob);
        }

        /// <summary>
        /// Method to register for Missing Remediation id in th Cab 
        /// </summary>
        private void UnregisterAndRegisterEventForMissingRemediation()
        {
            // Same remove-then-add pattern, here for the missing-CAB event.
            PluginConstant.Agent.UnregisterForEvent(EScheulerJobEventName.SARemediationMissingCabExtract.ToString(), PushMissingRemediationsJob);
            PluginConstant.Agent.RegisterForEvent(EScheulerJobEventName.SARemediationMissingCabExtract.ToString(), PushMissingRemediationsJob);
        }

        /// <summary>
        /// Method to process network remediations
        /// </summary>
        /// <param name="sender">event sender object</param>
        /// <param name="e">event args</param>
        private void PushNetworkConnectedRemediationsJob(object sender, EventManagerArgs e)
        {
            // One-shot handler for the network-available job. It removes its own handler, its
            // scheduler job and the state flag before doing any work.
            Logger.Debug("Network connected Remediation job triggered");
            PluginConstant.Agent.UnregisterForEvent(EScheulerJobEventName.CheckRemediationInNetwork.ToString(), PushNetworkConnectedRemediationsJob);
            Scheduler.UnRegisterAsync(EScheulerJobEventName.CheckRemediationInNetwork.ToString());
            _dataAccessService.DeleteRemediationSettingValue(EAppSetting.SARemediationNetworkCheckJobState);
            // Example: a stored count of 2 is saved as 3. If the download then fails again, the
            // retry check reads 3, which is not above 5, and registers the job once more. A
            // successful download resets the count to "0".
            var retryCount = GetDownloadRetryCount() + 1;
            Logger.Debug($"Download retry count increased to: {retryCount}");
            _dataAccessService.SaveRemediationSettingValue(EAppSetting.SARemediationNetworkCheckJobRetryCount, retryCount.ToString());
            // The stored ids are read and then deleted before processing, so ids that fail again
            // are stored afresh by PreRemediationAction.
            string remediationIdsString = _dataAccessService.GetRemediationSettingValue(EAppSetting.SARemediationNetworkCheckJobRemediationIds);
            if (!string.IsNullOrWhiteSpace(remediationIdsString))
            {
                Logger.Debug("ProcessRemediationAsync triggered with remediationIds : " + remediationIdsString);
                _dataAccessService.DeleteRemediationSettingValue(EAppSetting.SARemediationNetworkCheckJobRemediationIds);
                // Splitting with StringSplitOptions.None keeps empty entries, so a value such as
                // "7,,8" yields an empty id.
                List<string> remList = remediationIdsString.Split(',', StringSplitOptions.None).Distinct().ToList();
                List<string> alreadyExecutedIds = new List<string>();
                remList.ForEach(id =>
                {
                    // Ids that already have remediation details are dropped from the retry.
                    if (_dataAccessService.IsRemediationDetailsExists(id))
                    {
                        alreadyExecutedIds.Add(id);
                    }
                });
                remList = remList.Except(alreadyExecutedIds).ToList();
                if (remList.Count != 0)
                {
                    // Blocks until processing finishes, because the scheduler event handler is
                    // synchronous.
                    ProcessRemediationAsync(remList).ConfigureAwait(false).GetAwaiter().GetResult();
                }
            }
        }

        /// <summary>
        /// Method to process remediations which is found as a missing remediation in Cab file
        /// </summary>
        /// <param name="sender">event sender object</param>
        /// <param name="e">event args</param>
        private void PushMissingRemediationsJob(object sender, EventManagerArgs e)
        {
            Logger.Debug("Missing Remediations in CAB job triggered");
            // One-shot handler for the six-hour missing-CAB job. It tears down its own
            // registration before processing.
            PluginConstant.Agent.UnregisterForEvent(EScheulerJobEventName.SARemediationMissingCabExtract.ToString(), PushMissingRemediationsJob);
            Scheduler.UnRegisterAsync(EScheulerJobEventName.SARemediationMissingCabExtract.ToString());
            _dataAccessService.DeleteRemediationSettingValue(EAppSetting.SARemediationMissingCabJobState);
            // The count goes up before processing. If ids are still missing afterwards,
            // CheckMissingRetryCountAndRegisterForMissingRemediationRetry compares the new value
            // with the limit.
            var retryCount = GetMissingRemediationRetryCount() + 1;
            Logger.Debug($"Missing Remediation execution retry count increased to: {retryCount}");
            _dataAccessService.SaveRemediationSettingValue(EAppSetting.SARemediationMissingCabJobRetryCount, retryCount.ToString());
            // This list is deleted before ProcessRemediationAsync runs.
            // GetPreviousMissingRemediationIds therefore starts empty in this path, and only ids
            // that are still missing are stored again.
            string remediationIdsString = _dataAccessService.GetRemediationSettingValue(EAppSetting.SARemedationMissingCabJobMissingScriptIDs);
            if (!string.IsNullOrWhiteSpace(remediationIdsString))
            {
                Logger.Info("ProcessRemediationAsync triggered as part of missing remediation Id in CAB with Ids " + remediationIdsString);
                _dataAccessService.DeleteRemediationSettingValue(EAppSetting.SARemedationMissingCabJobMissingScriptIDs);
                List<string> remList = remediationIdsString.Split(',', StringSplitOptions.None).Distinct().ToList();
                List<string> alreadyExecutedIds = new List<string>();
                remList.ForEach(id =>
                {
                    if (_dataAccessService.IsRemediationDetailsExists(id))
                    {
                        alreadyExecutedIds.Add(id);
                    }
                });
                // Ids whose remediation details already exist are not retried.
                // ProcessRemediationAsync runs only if any ids remain.
                remList = remList.Except(alreadyExecutedIds).ToList();
                if(remList.Count!=0)
                {
                    ProcessRemediationAsync(remList).ConfigureAwait(false).GetAwaiter().GetResult();
                }
            }
        }

        #region ThirtyMins and Thirty days remediations
        /// <summary>
        /// Method to process and register for new 30mins missing abort remediation job
        /// </summary>
        private void RegisterAndProcessThirtyMinsRemediation()
        {
            // Registers a repeating 30-minute interval job. Its handler is attached in
            // RegisterAllEventHandlers.
            SchedulerConfiguration config = new SchedulerConfiguration
            { PrimaryTriggerCondition = PrimaryTriggerCondition.OnTimeInterval, TimeIntervalInMinutes = 30 };
            Scheduler.RegisterOrUpdateAsync(config, EScheulerJobEventName.ThirtyMinsRemediation.ToString(), 0, false);
            Logger.Debug("Registered for 30mins remediation job");
        }

    
        /// <summary>
        /// Method to process and register for Thirty days Remediations
        /// </summary>
        private void RegisterAndProcessThirtyDaysRemediations()
        {
            // 60 * 24 * 30 = 43200 minutes, that is, 30 days.
            SchedulerConfiguration config = new SchedulerConfiguration
            { PrimaryTriggerCondition = PrimaryTriggerCondition.OnTimeInterval, TimeIntervalInMinutes = 60 * 24 * 30 };
            Scheduler.RegisterOrUpdateAsync(config, EScheulerJobEventName.ThirtyDaysRemediation.ToString(), 0, false);
            Logger.Debug("Registered Thirty days remediation job");
        }
        #endregion ThirtyMins and Thirty days remediations

        #region private methods

        /// <summary>
        /// Method to Get NetworkRemediationRetryCount
        /// </summary>
        /// <returns></returns>
        private int GetDownloadRetryCount()
        {
            // Reads the network retry count from the persisted setting value.
            if (int.TryParse(_dataAccessService.GetRemediationSettingValue(EAppSetting.SARemediationNetworkCheckJobRetryCount), out int count))
            {
                Logger.Debug($"Download retry count {count}.");
                return count;
            }
            else
            {
                // A missing or unparsable count is reported as int.MaxValue, which counts as over
                // the limit. Example: on the first failed download with no stored count, the retry
                // check takes the exceeded branch and resets the count to "0". The next failure
                // then reads 0 and registers the network job.
                return int.MaxValue;
            }

        }

        /// <summary>
        /// Method to Get Missing Remediation Job RetryCount
        /// </summary>
        /// <returns></returns>
        private int GetMissingRemediationRetryCount()
        {
            // Reads the missing-CAB retry count from the persisted setting value.
            if (int.TryParse(_dataAccessService.GetRemediationSettingValue(EAppSetting.SARemediationMissingCabJobRetryCount), out int count))
            {
                Logger.Debug($"Missing Remediation retry count {count}.");
                return count;
            }
            else
            {
                // As with the download count, a missing value reads as int.MaxValue and is treated
                // as exceeded.
                return int.MaxValue;
            }
        }

        /// <summary>
        /// Method to check download retry count and register for network availability
        /// </summary>
        private void CheckDownloadRetryCountAndRegisterForNetworkAvailable()
        {
            // Counts up to and including the limit register the network-available job again.
            if (GetDownloadRetryCount() <= maxRemediationDownloadRetryCount)
            {
                RegisterandProcessNetworkAvailableRemediations();
            }
            else
            {
                Logger.Info("Download retry count has exceeded maximum download retry count");
                // Over the limit, the network job and its handler are removed. The count is reset
                // to "0" and the stored ids are deleted, so those ids are dropped until something
                // triggers them again.
                PluginConstant.Agent.UnregisterForEvent(EScheulerJobEventName.CheckRemediationInNetwork.ToString(), PushNetworkConnectedRemediationsJob);
                Scheduler.UnRegisterAsync(EScheulerJobEventName.CheckRemediationInNetwork.ToString());
                _dataAccessService.SaveRemediationSettingValue(EAppSetting.SARemediationNetworkCheckJobRetryCount, "0");
                _dataAccessService.DeleteRemediationSettingValue(EAppSetting.SARemediationNetworkCheckJobRemediationIds);
            }
        }

        /// <summary>
        /// Method to check download retry count and register for Missing Remediation In oldCab
        /// </summary>
        private void CheckMissingRetryCountAndRegisterForMissingRemediationRetry()
        {
            // The count is read once, so the log line below shows the same value that was
            // compared.
            int retryCount = GetMissingRemediationRetryCount();
            if (retryCount <= maxMissingRemediationRetryCount)
            {
                RegisterAndProcess6HourMissingRemediations();
            }
            else
            {
                Logger.Info($"Missing remediation retry count has exceeded maximum retry attempts as Current Retry count is {retryCount} but maximum allowed retry is {maxMissingRemediationRetryCount} only.");

                // Over the limit, the job is torn down, the pending missing ids are discarded and
                // the count is reset to "0" for the next cycle.
                PluginConstant.Agent.UnregisterForEvent(EScheulerJobEventName.SARemediationMissingCabExtract.ToString(), PushMissingRemediationsJob);
                Scheduler.UnRegisterAsync(EScheulerJobEventName.SARemediationMissingCabExtract.ToString());
                _dataAccessService.DeleteRemediationSettingValue(EAppSetting.SARemedationMissingCabJobMissingScriptIDs);
                _dataAccessService.SaveRemediationSettingValue(EAppSetting.SARemediationMissingCabJobRetryCount, "0");
            }
        }


        /// <summary>
        /// Method to extract remediation CAB and execute remediations
        /// </summary>
        /// <param name="remediationIds">remediation Ids</param>
        /// <returns>missing remediationIds in CAB</returns>
        private async Task<List<string>> ExecuteRemediationCabAsync(List<string> remediationIds)
        {
            // Starts from the ids that a previous run stored as missing, so that rescheduling
            // keeps them alongside new ones. ScheduleMissingRemediations removes duplicates later.
            List<string> missingRemediationIdsInCAB = GetPreviousMissingRemediationIds();
            try
            {
                foreach (string remediationId in remediationIds)
                {
                    Logger.Info("Started Remediation Notification for " + remediationId);
                    // Holds only this id's extraction result, so a checksum save covers one
                    // remediation at a time.
                    List<CabFileDetails> filesDetails = new List<CabFileDetails>();
                    (bool isExtracted, CabFileDetails fileInfo) cabFile = ExtractRemediationCab(remediationId);

                    // Extraction fails when the CAB has no files for this id or throws, and the id
                    // is then reported as missing.
                    if (cabFile.isExtracted)
                    {
                        // For vulnerability-alert ids, the script language is taken from the
                        // extracted file's extension and stored before the file type is read from
                        // the input details.
                        if(GetRemoteActionTriggerdSource(remediationId)==RemoteActionTriggerdSource.VulAlert)
                        {
                            GetFileExtensionandSave(remediationId,cabFile.fileInfo);
                        }

                        filesDetails.Add(cabFile.fileInfo);
                        // The script runs only if checksums for all extracted files were saved. If
                        // saving fails, the id is neither run nor reported as missing.
                        if (SaveFileCheckSum(filesDetails))
                        {
                            AddonFileType fileType = GetAddOnFileTypeBasedOnRemediationId(remediationId);
                            // The source is read again because it decides whether the completed,
                            // failed and expired checks apply.
                            await HandleRemediationAsync(remediationId, false, fileType, GetRemoteActionTriggerdSource(remediationId));
                        }
                    }
                    else
                    {
                        missingRemediationIdsInCAB.Add(remediationId);
                    }
                }
                return missingRemediationIdsInCAB;
            }
            catch (Exception ex)
            {
                // An exception stops the loop. Ids after the failing one are neither run nor added
                // to the missing list.
                Logger.Error("Exception occurred in ExecuteRemediationCabAsync method: " + ex.Message);
            }
            return missingRemediationIdsInCAB;
        }

        private RemoteActionTriggerdSource GetRemoteActionTriggerdSource(string remediationId)
        {
            // If the stored source does not parse, src keeps the default value of
            // RemoteActionTriggerdSource. Missing input details throw a NullReferenceException to
            // the caller.
            Enum.TryParse(_dataAccessService.GetInputDetails(remediationId).Source, out RemoteActionTriggerdSource src);
            return src;
        }

        public void HandleRemediationExpiredPersistenceDuration(NotificationBehavior notificationBehaviourObj)
        {
            // Acts only on Remediation notifications. It moves the stored record to a
            // ValidationResult step that runs about a day later.
            if (notificationBehaviourObj.NotificationType == NotificationType.Remediation)
            {
                Entities.RemediationDetails remediationDetails = _dataAccessService.GetRemediationDetails(notificationBehaviourObj.NotificationTypeId);
                // NextTriggerPointInHours is 24 + 1 = 25. The 30-minute job runs the step once
                // more than 25 hours have passed since the record's ModifiedTime.
                var result = new ActionResult()
                {
                    NextMethodToExecute = "ValidationResult",
                    ErrorMessage = "WAC Persistence duration expired",
                    NextActionPeriod = ENextActionPeriod.In24Hours,
                    NextTriggerPointInHours = 24d + 1,
                    LastMethodExecuted = remediationDetails.LastMethodExecuted,
                    LastMethodExecutedStatus = remediationDetails.LastMethodExecutedStatus,
                    AddOnStatus = Enum.Parse<ENotificationStatus>(remediationDetails.RemediationStatus)
                };
                // The last method, its status and the remediation status carry over unchanged.
                // Enum.Parse throws if the stored status is not an ENotificationStatus name, and
                // nothing here catches it.
                _dataAccessService.UpdateRemediationDefinition(result, notificationBehaviourObj.NotificationTypeId);
            }
        }

        private void UpdateFailureInDb(Globals globals, string notificationTypeId)
        {
            // actionResult is the same object as globals.Action, so these changes are also visible
            // to the caller.
            var actionResult = globals.Action;
            actionResult.LastMethodExecutedStatus = false;
            actionResult.NextMethodToExecute = "ValidationResult";
            // If the failing step left no LastMethodExecuted, the value stored in the database is
            // used. It is null when no record exists.
            if (string.IsNullOrWhiteSpace(globals.Action.LastMethodExecuted))
            {
                globals.Action.LastMethodExecuted = _dataAccessService.GetRemediationDetails(notificationTypeId)?.LastMethodExecuted;
            }
            actionResult.LastMethodExecuted = globals.Action.LastMethodExecuted;
            // The record is stored as Failed, with ValidationResult due in 24 hours.
            actionResult.NextActionPeriod = ENextActionPeriod.In24Hours;
            actionResult.AddOnStatus = ENotificationStatus.Failed;
            _dataAccessService.UpdateRemediationDefinition(actionResult, notificationTypeId);
        }

        /// <summary>
        /// Method to handle the DB operations
        /// </summary>
        /// <param name="remediationId">Remediation Id</param>
        /// <param name="response">response object</param>
        /// <param name="actionResult">Action result object</param>
        /// <returns></returns>
        private bool HandleDbOperations(string remediationId, object response, ActionResult actionResult)
        {
            bool saveResponse = false;
            // The switch uses the step name that the script's own result reports as last executed.
            switch (actionResult?.LastMethodExecuted)
            {
                // The first step stores a new definition. The same response object is also cast to
                // NotificationInput, so the script must return that type for this step.
                case "AddOnInput":
                    saveResponse = _dataAccessService.SaveRemediationDefinition((NotificationInput)response, remediationId);
                    break;

                // The behaviour step updates the record and may then push a notification to the
                // user.
                case "NotificationBehavior":
                    saveResponse = _dataAccessService.UpdateRemediationDefinition(actionResult, remediationId);
                    // The notification is pushed only when the update succeeded and the step
                    // reported success, and the push is waited for synchronously.
                    if (saveResponse && actionResult.LastMethodExecutedStatus)
                    {
                        NotificationManager.PushNotificationAsync((NotificationBehavior)actionResult, true, false).GetAsyncResult(false);
                    }
                    break;

                // Every other step name, including null, updates the existing record.
                default:
                    saveResponse = _dataAccessService.UpdateRemediationDefinition(actionResult, remediationId);
                    break;
            }
            return saveResponse;
        }

        /// <summary>
        /// Method to get Globals object
        /// </summary>
        /// <returns>Globals object</returns>
        private async Task<Globals> GetGlobalsAsync()
        {
            try
            {
                Logger.Info("Setting globals object");
                // A new Globals is built on every call and filled from the central data store.
                // Nothing is cached between runs.
                Globals scriptGlobals = new Globals();
                var warranty = await CentralDataStore.GetWarrantyAsync();
                var devicdetails = await CentralDataStore.GetDeviceDetailsAsync();
                var SaLanguage = await CentralDataStore.GetAppSettingsValueAsync(EAppSetting.ApplicationLanguage);
                var installDetails = await CentralDataStore.GetInstallDetailsAsync();
                var warrantyList = await CentralDataStore.GetWarrantyListAsync();
                // The remaining end-of-life days are computed from the device details and then
                // written back onto the same DeviceDetails object.
                int systemEndOfLife = CommonUtility.EndOfLifeRemainingDays(devicdetails);
                scriptGlobals.DeviceDetails = devicdetails;
                scriptGlobals.DeviceDetails.SystemEndOfLife = systemEndOfLife;
                scriptGlobals.WarrantyData = warranty;
                scriptGlobals.InstallDetails = installDetails;
                scriptGlobals.AddOnDownloadPath = remediationFolder;
                scriptGlobals.Utilities = _utilityProvider;
                scriptGlobals.WarrantyList = warrantyList;
                // A blank application-language setting falls back to "en-US".
                scriptGlobals.SALanguage = !string.IsNullOrWhiteSpace(SaLanguage) ? SaLanguage : "en-US";
                scriptGlobals.AssetDetails = await CentralDataStore.GetAssetDetailsAsync();

                //Check current admin privileges of the user
                var serviceWindowLauncher = RemediationUnityResolver.Instance.ServiceProvider.GetService<IServiceWindowLauncher>();
                ////This is common both for Silent and WAC. Silent does not have the UI and it will be obtained during the remedaition from previous context
                scriptGlobals.IsWACButtonClick = false;
                // The admin check goes through a service resolved from RemediationUnityResolver.
                // If that service is not registered, GetService returns null and the catch below
                // returns null.
                scriptGlobals.IsAdmin = serviceWindowLauncher.CheckAdminPrivilegesForCurrentUser();
                return scriptGlobals;
            }
            catch (Exception ex)
            {
                Logger.Error($"Exception occurred during setting globals {ex.Message}");
                // Callers dereference the result without a null check, so a failure here surfaces
                // as an exception in their own catch blocks.
                return null;
            }
        }

        /// <summary>
        /// Checks weather the files are authenticated or not
        /// </summary>
        /// <returns>if valid returns true else returns false</returns>
        private bool IsFilesSecured(string remediationId)
        {
            // These are the checksums that SaveFileCheckSum stored when the CAB was extracted.
            var fileDetails = _dataAccessService.GetRemediationChecksumValues(remediationId).ToList();
            // Directory.GetFiles throws if the id's folder does not exist. Callers reach this
            // method only after finding the script file, which means the folder exists.
            string[] fileNames = Directory.GetFiles(Path.Combine(remediationFolder, remediationId));

            // With no stored checksum rows the loop does not run and the result stays true.
            bool isValid = true;
            foreach (var file in fileDetails)
            {
                var fileName = Path.GetFileName(file.FileName);
                // The stored bare file name is matched against full paths with Contains, and the
                // first matching path is hashed. The check stops at the first mismatch.
                isValid = (HashUtility.GetHashFromFile(fileNames.FirstOrDefault(x => x.Contains(fileName))) == file.Checksum);
                if (!isValid)
                {
                    Logger.Error($"Custom add on for remediation {file.NotificationId} {file.FileName} file modified");
                    break;
                }
            }
            return isValid;
        }

        /// <summary>
        /// Clean-up remediation records in database and file system
        /// </summary>
        /// <param name="remediationId">remediation id</param>
        /// <param name="remediationStatus">remediation status if it is not to delete</param>
        private void CleanUpRemediationData(string remediationId, ENotificationStatus remediationStatus)
        {
            // Deleted removes both the checksum rows and the details row. Any other status only
            // updates the stored status, so the row remains for later upload or completion checks.
            if (remediationStatus == ENotificationStatus.Deleted)
            {
                _dataAccessService.DeleteRemediationFileDetails(remediationId);
                _dataAccessService.DeleteRemediationDetails(remediationId);
            }
            else
            {
                _dataAccessService.UpdateRemediationStatus(remediationId, remediationStatus);
            }
            // The id's folder is deleted in both cases, so the next run needs a fresh extraction.
            _utilityProvider.DeleteFiles(Path.Combine(remediationFolder, remediationId));
        }

        /// <summary>
        /// Method to check whether the privacy is set or not
        /// </summary>
        /// <returns></returns>
        private bool IsPrivacyEnabled()
        {
            // Blocks on the async settings read. GetBoolValueFromString turns the stored text into
            // the flag.
            return CentralDataStore.GetAppSettingsValueAsync(EAppSetting.Privacy).ConfigureAwait(false).GetAwaiter().GetResult().GetBoolValueFromString();
        }

        /// <summary>
        /// Save fileCheckSum
        /// </summary>
        /// <param name="fildeDetails"></param>
        /// <returns>returns true if check calculation of all file was successfully saved else return false </returns>
        private bool SaveFileCheckSum(List<CabFileDetails> fildeDetails)
        {
            // Returns false in three cases: the list is null, nothing was collected, or the save
            // fails.
            bool isSuccess = false;
            try
            {
                if (fildeDetails != null)
                {
                    List<FileCheckSum> remediationCheckSums = new List<FileCheckSum>();

                    foreach (var fileDetail in fildeDetails)
                    {
                        string notificationId = fileDetail.NotificationId;
                        foreach (var file in fileDetail.Files)
                        {
                            Logger.Debug("Saving File Checksum for fileName : " + file);
                            // One missing file makes the whole save fail and returns before
                            // anything is written, so there are never partial checksum sets.
                            if (!(File.Exists(file)))
                            {
                                Logger.Info($"File doesn't exist to save its checksum. File path: {file}.");
                                return false;
                            }
                            // Only the bare file name is stored with the hash. IsFilesSecured
                            // later finds the file again by matching that name against the id
                            // folder.
                            string Checksum = HashUtility.GetHashFromFile(file);
                            FileInfo fileDetails = new FileInfo(file);
                            remediationCheckSums.Add(new FileCheckSum
                            {
                                Checksum = Checksum,
                                FileName = fileDetails.Name,
                                NotificationId = notificationId
                            });
                        }
                    }
                    // An empty file list saves nothing and returns false, which also stops the
                    // script from running.
                    if (remediationCheckSums.Count > 0)
                    {
                        isSuccess = _dataAccessService.SaveRemediationFileDetails(remediationCheckSums);
                    }
                }
            }
            catch (Exception e)
            {
                isSuccess = false;
                Logger.Error($"Error occurred at {nameof(SaveFileCheckSum)} :{e.Message} ");
            }
            return isSuccess;
        }

        /// <summary>
        /// Method to Pre Remediation Action
        /// </summary>
        /// <param name="remediationIds">Remediation Ids</param>
        /// <returns>validation response</returns>
        private (bool IsProcessContinue, List<string> remediationIds) PreRemediationAction(List<string> remediationIds)
        {
            var remediationIdsList = new List<string>();

            // With privacy off, nothing is validated or downloaded, and the original ids are
            // returned unprocessed.
            if (!IsPrivacyEnabled())
            {
                Logger.Info("Privacy has not been enabled in this box, so Remediation implementation has been disabled");
                return (false, remediationIds);
            }
            // The filter has side effects. Finished ids are uploaded and cleaned up. Still-valid
            // ThreatDefence ids with stored details are wiped because isRequestedByIOT is true, so
            // they start again at AddOnInput.
            remediationIdsList.AddRange(remediationIds.Where(remediationId => IsRemediationValidForProcess(_dataAccessService.GetRemediationDetails(remediationId), true, GetRemoteActionTriggerdSource(remediationId))));
            if (remediationIdsList.Count != 0)
            {
                // The CAB is downloaded only when at least one id is valid, and once per call for
                // all of them.
                if (!DownloadCABFile())
                {
                    Logger.Error("Unable to download file SupportAssistRemediation.cab");
                    // The valid ids are stored so that the network-available job can retry them.
                    _dataAccessService.SaveRemediationSettingValue(EAppSetting.SARemediationNetworkCheckJobRemediationIds, String.Join(',', remediationIdsList));
                    CheckDownloadRetryCountAndRegisterForNetworkAvailable();
                    return (false, remediationIdsList);
                }
                else
                {
                    // A successful download resets the network retry count to "0".
                    _dataAccessService.SaveRemediationSettingValue(EAppSetting.SARemediationNetworkCheckJobRetryCount, "0");
                    return (true, remediationIdsList);
                }
            }
            // Reached when no id passed validation.
            return (false, remediationIdsList);
        }

        /// <summary>
        /// Method to check whether the remediation is valid to process or not.
        /// </summary>
        /// <param name="remediationDetails">Remediation details object</param>
        /// <param name="isRequestedByIOT">Power Bi requested or not</param>
        /// <returns>whether the remediation details is valid</returns>
        private bool IsRemediationValidForProcess(Entities.RemediationDetails remediationDetails, bool isRequestedByIOT, RemoteActionTriggerdSource remoteActionTriggerdSource = RemoteActionTriggerdSource.ThreatDefence)
        {
            // Only ThreatDefence records are checked. Every other source falls through to true.
            if (remoteActionTriggerdSource == RemoteActionTriggerdSource.ThreatDefence)
            {
                if (remediationDetails == null)
                {
                    // A record that has never run is always valid.
                    return true;
                }
                else if (remediationDetails.RemediationStatus == ENotificationStatus.Completed.ToString() || string.Equals(remediationDetails.NextMethodToExecute, "None", StringComparison.InvariantCultureIgnoreCase) || (remediationDetails.CurrentNumberOfSuccess != 0 && remediationDetails.CurrentNumberOfSuccess >= remediationDetails.MaxNumberOfSuccess))
                {
                    // The life cycle is over if the record is Completed, its next step is "None",
                    // or its success count has reached the maximum. For example, Current 3 with
                    // Max 3 ends it. A current count of 0 never ends it, whatever the maximum.
                    remediationDetails.ErrorMessage = $"Remediation with Id : {remediationDetails.RemediationId} life cycle has been Completed as " +
                            $"Remediation status is {remediationDetails.RemediationStatus}," +
                            $"maximum number of Success is {remediationDetails.MaxNumberOfSuccess}," +
                            $"Remediation Current Number of Success is {remediationDetails.CurrentNumberOfSuccess}," +
                            $"Remediation NextMethodToExecute is {remediationDetails.NextMethodToExecute}." +
                            $"Hence Not proceeding further";

                    // The folder is deleted, and the record is either deleted or kept with its own
                    // status. The upload that follows uses the in-memory copy, so it is not
                    // affected.
                    CleanUpRemediationData(remediationDetails.RemediationId, Enum.Parse<ENotificationStatus>(remediationDetails.RemediationStatus));
                    // Unlike the failed and expired branches, this upload is done once and its
                    // result is ignored.
                    PostRemediationDetailsToTorritixBackEnd(remediationDetails);
                    return false;
                }
                else if (remediationDetails.CurrentNumberOfFailure != 0 && remediationDetails.CurrentNumberOfFailure >= remediationDetails.MaxNumberOfFailure)
                {
                    // Example: Current 2 with Max 2 fails. A current count of 0 never fails,
                    // whatever the maximum.
                    remediationDetails.ErrorMessage = $"Remediation with Id : {remediationDetails.RemediationId} has Failed as " +
                        $"Maximum Failed Attempt is {remediationDetails.MaxNumberOfFailure} " +
                        $"but Remediation Current Failure Attempt is {remediationDetails.CurrentNumberOfFailure}." +
                        $"Hence Not proceeding further";
                    // The status is set to Failed before the upload, so the backend receives it.
                    remediationDetails.RemediationStatus = ENotificationStatus.Failed.ToString();
                    PostRemediationDetailsToTorritixBackEndCheck(remediationDetails);
                    return false;
                }
                else if (remediationDetails.ExpiryDate < DateTime.Now.ToUnixTimeStamp())
                {
                    // ExpiryDate and the current time are both compared as Unix timestamps.
                    remediationDetails.ErrorMessage = $"Remediation with Id : {remediationDetails.RemediationId} has Expired " +
                        $"as expiry date of Remediation was {remediationDetails.ExpiryDate.ConvertToSystemDateTimeFromUnixTimeStamp():d MMMM yyyy}";
                    // The in-memory status becomes Expired before the upload.
                    remediationDetails.RemediationStatus = ENotificationStatus.Expired.ToString();
                    PostRemediationDetailsToTorritixBackEndCheck(remediationDetails);
                    return false;
                }
                else if (isRequestedByIOT)
                {
                    // For a still-valid record on a new processing request, the details, checksums
                    // and folder are deleted so that the run starts from AddOnInput.
                    CleanUpRemediationData(remediationDetails.RemediationId, ENotificationStatus.Deleted);
                }
            }
            return true;
        }

        private void PostRemediationDetailsToTorritixBackEndCheck(Entities.RemediationDetails remediationDetails)
        {
            // Uploads the status and then decides whether the local record can be closed.
            if (!PostRemediationDetailsToTorritixBackEnd(remediationDetails))
            {
                // After a failed upload, the record is closed only once
                // TorritixBackendUploadRetryCount is above 5. This method never changes that
                // count. While the record remains, the next validity check tries the upload again.
                if (remediationDetails.TorritixBackendUploadRetryCount > maxRemediationDownloadRetryCount)
                {
                    CleanUpRemediationData(remediationDetails.RemediationId, ENotificationStatus.Completed);
                }
            }
            else
            {
                // A successful upload marks the record Completed and deletes its folder. The row
                // is kept, so the next validity check sees Completed.
                CleanUpRemediationData(remediationDetails.RemediationId, ENotificationStatus.Completed);
            }
        }


        /// <summary>
        /// Method to Push The RemediationScript Comand Once Again
        /// </summary>
        /// <param name="remediationId">Remediation Id</param>
        /// <param name="isClickFeedRequired">isClickFeedRequired</param>
        /// <returns></returns>
        public async Task PushRemediationOnceAgainAsync(string remediationId, bool isClickFeedRequired = true, bool isSilentPush = false)
        {
            // The script path comes from the stored language, as in HandleRemediationAsync.
            string scriptFilename = GetScriptFileName(remediationId);
            string filePath = Path.Combine(remediationFolder, remediationId, scriptFilename);
            if (!File.Exists(filePath))
            {
                Logger.Error("There is no script file at path: " + filePath);
                return;
            }
            // A checksum mismatch here only returns. No fresh retry is scheduled, unlike the other
            // entry points.
            if (!IsFilesSecured(remediationId))
            {
                return;
            }
            Globals scriptGlobals = await GetGlobalsAsync();
            AddonFileType fileType = GetAddOnFileTypeBasedOnRemediationId(remediationId);
            scriptGlobals.AddonFileType = fileType;
            // Replays the NotificationBehavior step as if ValidationResult had just succeeded.
            scriptGlobals.Action = new ActionResult
            {
                NextMethodToExecute = "NotificationBehavior",
                LastMethodExecutedStatus = true,
                LastMethodExecuted = "ValidationResult",
            };
            // Calls the executor directly, so the result is not saved and Immediate steps are not
            // chained.
            var response = await _dynamicCodeExecutor.ExecuteCodeAsync(filePath, scriptGlobals);
            // The as cast gives null if the script returned something other than a
            // NotificationBehavior.
            NotificationManager.PushNotificationAsync(response as NotificationBehavior, isClickFeedRequired, isSilentPush).GetAsyncResult(false);
        }

        /// <summary>
        /// Method used to execute the newly added SQL statements.
        /// </summary>
        public void SqlQueryToUpdateTable()
        {
            // Passes the call straight on to the data access service.
            _dataAccessService.SqlQueryToUpdateTable();
        }

        /// <summary>
        /// Method to Delete Remediation Notification
        /// </summary>
        /// <returns></returns>
        public bool DeleteAllRemediationNotifications()
        {
            try
            {
                Logger.Info("Deleting all remediation records from Db");
                // Every stored remediation id goes through full clean-up, including its input
                // record.
                var notificationIds = _dataAccessService.GetAllRemediationIds();
                foreach (string id in notificationIds)
                {
                    // CleanUpRemediationRecords logs its own failures, so one failed id does not
                    // stop the loop.
                    CleanUpRemediationRecords(id, true, true);
                }
                // Returns true even if individual clean-ups failed. Only an exception escaping the
                // loop, such as one from reading the ids, gives false.
                return true;
            }
            catch (Exception ex)
            {
                Logger.Error($"Exception occurred at DeleteAllRemediationNotifications method with message : {ex.Message}");

                return false;
            }
        }

        /// <summary>
        /// Method to download the CAB file
        /// </summary>
        /// <returns></returns>
        private bool DownloadCABFile()
        {
            // The remediation folder is created first, so later extraction into it has a target.
            if (!Directory.Exists(remediationFolder))
            {
                Directory.CreateDirectory(remediationFolder);
            }
            var proxyDetails = CentralDataStore.GetProxyAsync().ConfigureAwait(false).GetAwaiter().GetResult();
            // This relative path is combined with EBaseLocation.Secured by the auto-update
            // download.
            string cabFilePath = Path.Combine("Agent", "Downloads", "Notification", "Remediations", PluginConstant.CabFileName);
            // The proxy settings from the central data store are passed along. The boolean result
            // decides whether PreRemediationAction continues.
            return _iAutoUpdate.DownloadFile(AutoUpdateUtilities.AutoUpdateConstants.FtpServerRemediationCabDownloadPath, cabFilePath, EBaseLocation.Secured, proxyDetails);
        }

        /// <summary>
        /// Method to post remediation details to torritix backend
        /// </summary>
        /// <param name="remediationDetails">remediation details</param>
        /// <returns>returns true if the remediation is successfully posted else return false</returns>
        private bool PostRemediationDetailsToTorritixBackEnd(Entities.RemediationDetails remediationDetails)
        {
            Dictionary<string, string> uploadInfo = new Dictionary<string, string>
            {
                { UploadAddOnInfoDetails.MethodLastExecuted.ToString(), remediationDetails.LastMethodExecuted },
            };
            // The failure count is sent only when it is above zero.
            if (remediationDetails.CurrentNumberOfFailure > 0)
            {
                uploadInfo.Add(UploadAddOnInfoDetails.FailedAttempt.ToString(), remediationDetails.CurrentNumberOfFailure.ToString());
            }
            // ErrorMessage was set by IsRemediationValidForProcess and explains why the cycle
            // ended.
            uploadInfo.Add(UploadAddOnInfoDetails.Details.ToString(), remediationDetails.ErrorMessage);

            // IsValid comes from the utility provider based on the status text. The numeric status
            // code is sent as a string.
            var remediationInfo = new AddOnDetails()
            {
                Name = remediationDetails.RemediationName,
                ID = remediationDetails.RemediationId,
                IsValid = _utilityProvider.CheckIsRemediationValid(remediationDetails.RemediationStatus),
                Status = remediationDetails.RemediationStatus,
                StatusCode = remediationDetails.RemediationStatusCode.ToString(),
                Details = uploadInfo,
            };


            Logger.Info("Sending Data to Torritix backend with message : " + remediationDetails.ErrorMessage);

            // The boolean result decides whether the local record can be closed.
            return _utilityProvider.UploadRemediationInfo(remediationInfo);
        }

        /// <summary>
        /// Method to Extract Remediation Cab
        /// </summary>
        /// <param name="remediationId">remediationId</param>
        /// <returns></returns>
        private (bool isExtracted, CabFileDetails fileInfo) ExtractRemediationCab(string remediationId)
        {
            try
            {
                // Reads the CAB from the remediation folder under the plugin's CAB file name.
                CabExtractor cabExtractor = new CabExtractor(Path.Combine(remediationFolder, PluginConstant.CabFileName));
                // Extracts only the entries for this remediation id into the remediation folder.
                cabExtractor.ExtractCabFiles(remediationId, remediationFolder, out List<string> fileNames);
                // No files for the id means the id is missing from this CAB, and the caller
                // schedules a retry.
                if (fileNames == null || fileNames.Count == 0)
                {
                    Logger.Info("No file found in CAB for remediationId " + remediationId);
                    return (false, null);
                }
                var fillist = new List<string>();
                foreach (string fileName in fileNames)
                {
                    // The returned names are combined with the remediation folder to give the
                    // paths that SaveFileCheckSum hashes.
                    var filePath = Path.Combine(remediationFolder, fileName);
                    fillist.Add(filePath);
                }

                return (true, new CabFileDetails { NotificationId = remediationId, Files = fillist });
            }
            catch (Exception ex)
            {
                Logger.Error("Exception occurred in Extracting CAB for remediationId " + remediationId + " with message : " + ex.Message);
            }
            return (false, null);
        }



        /// <summary>
        /// Method to schedule missing remediations in the CAB file
        /// </summary>
        /// <param name="missingRemediationIds"></param>
        private void ScheduleMissingRemediations(List<string> missingRemediationIds)
        {
            // Duplicates are removed because the list already combines earlier stored ids with new
            // ones.
            missingRemediationIds = missingRemediationIds.Distinct().ToList();
            Logger.Info("Unable to execute remediationIds : " + string.Join(',', missingRemediationIds));
            // Overwrites the stored list, which PushMissingRemediationsJob reads six hours later.
            _dataAccessService.SaveRemediationSettingValue(EAppSetting.SARemedationMissingCabJobMissingScriptIDs, string.Join(',', missingRemediationIds));

            // Depending on the stored retry count, this either registers the retry or drops the
            // list.
            CheckMissingRetryCountAndRegisterForMissingRemediationRetry();
        }

        /// <summary>
        /// Method to get already processed missing remediation IDs
        /// </summary>
        /// <returns>already processed missing remediation Ids</returns>
        private List<string> GetPreviousMissingRemediationIds()
        {
            // Returns the ids stored by an earlier run, or an empty list.
            string ids = _dataAccessService.GetRemediationSettingValue(EAppSetting.SARemedationMissingCabJobMissingScriptIDs);
            if (!string.IsNullOrWhiteSpace(ids))
            {
                // Duplicates are not removed here. The caller removes them before saving.
                return ids.Split(",").ToList();
            }
            return new List<string>();
        }

        /// <summary>
        /// Method to register for scheduler jobs
        /// </summary>
        private void RegisterAllEventHandlers()
        {
            // These two handlers are added without removing them first, and this method runs on
            // every service start.
            PluginConstant.Agent.RegisterForEvent(EScheulerJobEventName.ThirtyMinsRemediation.ToString(), ProcessThirtyMinsRemediationJob);
            PluginConstant.Agent.RegisterForEvent(EScheulerJobEventName.ThirtyDaysRemediation.ToString(), ProcessThirtyDaysRemediationsJob);

            // The REST interface registers its own scheduler events.
            _remediationRestInterface.RegisterSchedularRemediationApiEvents();


            // Each persisted flag that reads "true" means a one-shot job was still pending at
            // shutdown, so its handler is attached again. The scheduler registrations themselves
            // are not redone here.
            if (bool.TryParse(_dataAccessService.GetRemediationSettingValue(EAppSetting.SARemediationNetworkCheckJobState), out bool networkJobState) && networkJobState)
            {
                UnregisterAndRegisterEvent();
            }
            if (bool.TryParse(_dataAccessService.GetRemediationSettingValue(EAppSetting.SARemediationMissingCabJobState), out bool missingCabJobState) && missingCabJobState)
            {
                UnregisterAndRegisterEventForMissingRemediation();
            }
            if (bool.TryParse(_dataAccessService.GetRemediationSettingValue(EAppSetting.ProcessNotificationFreshRetryJob), out bool freshRetryJobState) && freshRetryJobState)
            {
                UnregisterAndRegisterEventForProcessRemediationFreshRetryScheduledJob();
            }
        }

        /// <summary>
        /// Method to trigger remediation event through scheduler
        /// </summary>
        /// <param name="sender">event caller</param>
        /// <param name="e">event args</param>
        private void ProcessThirtyMinsRemediationJob(object sender, EventManagerArgs e)
        {
            Logger.Debug("Triggered 30mins work-flow job for Remediation.");
            // Checks each scheduled remediation to see whether its next step is due.
            List<Entities.RemediationDetails> scheduledRemediations = _dataAccessService.GetAllScheduledRemediations().ToList();
            foreach (var detail in scheduledRemediations)
            {
                var inputDetails = _dataAccessService.GetInputDetails(detail.RemediationId);
                // ModifiedTime is a Unix timestamp converted to local time.
                var modifiedTime = !string.IsNullOrEmpty(detail.ModifiedTime.ToString()) ? Convert.ToInt64(detail.ModifiedTime).ConvertToSystemDateTimeFromUnixTimeStamp() : DateTime.Now;
                if (inputDetails.IsEnabled)
                {
                    // A step is due when strictly more hours have passed since ModifiedTime than
                    // NextTriggerPointInHours, and the next step is not "None". Example: 25.5
                    // hours against 25 runs the step; exactly 25 hours does not.
                    if ((DateTime.Now - modifiedTime).TotalHours.CompareTo(detail.NextTriggerPointInHours) > 0 && !string.Equals(detail.NextMethodToExecute, "None", StringComparison.InvariantCultureIgnoreCase))
                    {
                        Logger.Info("Processing remediation as part of 30 mins workflow for id : " + detail.RemediationId);
                        AddonFileType addonFileType = GetAddOnFileTypeBasedOnRemediationId(detail.RemediationId);
                        // No source is passed, so the ThreatDefence default applies and the
                        // completed, failed and expired checks run. The handler blocks until the
                        // run ends.
                        HandleRemediationAsync(detail.RemediationId, false, addonFileType).ConfigureAwait(false).GetAwaiter().GetResult();
                    }
                }
            }
        }

        /// <summary>
        /// Method to process Remediation Once in Thirty days jobs
        /// </summary>
        /// <param name="sender">event sender object</param>
        /// <param name="e">event args</param>
        private void ProcessThirtyDaysRemediationsJob(object sender, EventManagerArgs e)
        {
            Logger.Debug("Processing for ProcessThirtyDaysRemediationsJob");
            //Delete local data of the notifications which are 30 days old and completed.
            var remediationIds = _dataAccessService.GetThirtyDaysOldCompletedRemediations();

            // Completed remediations older than 30 days lose their files and checksum rows.
            if (remediationIds != null)
            {
                foreach (var remediationInfo in remediationIds)
                {
                    // The utility provider deletes both the files and the checksum rows.
                    _utilityProvider.DeleteRemediationFilesAndCheckSumDetails(remediationInfo.RemediationId);
                }
            }

            // Expired notifications older than 30 days, together with their takeovers, are deleted
            // in a separate pass.
            var notificationDetails = NotificationManager.GetThirtyDaysOldNotificationDetailsBasedOnStatusAsync(ENotificationStatus.Expired)
                .ConfigureAwait(false).GetAwaiter().GetResult();
            if (notificationDetails != null)
            {
                foreach (var detail in notificationDetails)
                {
                    NotificationManager.DeleteNotificationAndTakeOverAsync(detail.NotificationTypeId).ConfigureAwait(false).GetAwaiter().GetResult();
                }
            }
        }



        /// <summary>
        /// Method to execute remediation script code execution
        /// </summary>
        /// <param name="scriptPath">script path</param>
        /// <param name="globals">globals object</param>
        /// <returns></returns>
        private async Task<object> ExecuteRemediationCodeScriptAsync(string scriptPath, Globals globals)
        {
            object result = null;
            // Only a CSX step that already has a ScriptState is continued in memory. PowerShell
            // steps and first CSX steps always run the file.
            if (globals.AddonFileType == AddonFileType.CSX && globals.Action.ScriptState != null)
            {
                // The result is the Action on the returned globals. It is null when the executor
                // returns null, which is then treated as no response.
                globals = _dynamicCodeExecutor.TriggerCSXScriptMethodWithoutLoading(globals);
                result = globals?.Action;
            }
            else
            {
                // A full execution loads the script from scriptPath with the given globals.
                result = await _dynamicCodeExecutor.ExecuteCodeAsync(scriptPath, globals);
            }
            return result;
        }

        private string GetScriptFileName(string remediationId)
        {
            // Any language other than CS, including an unknown one, maps to the PowerShell file
            // name.
            return GetAddOnFileTypeBasedOnRemediationId(remediationId) == AddonFileType.CSX ? ScriptConstant.CsxScriptFileName : ScriptConstant.PowershellScriptFileName;
        }

        /// <summary>
        /// Get SATD remediation predefined response
        /// </summary>
        /// <returns></returns>
        private async Task<ApiResponse> GetAPIResponseAsync()
        {
            return await Task.Run(() =>
            {
                // The REST call is synchronous and runs on the thread pool.
                string responseResult = _remediationRestInterface.GetSATDRemediationResponse();
                Logger.Info($"API response received as >> {Environment.NewLine}{responseResult}");
                // A response that parses as a SatdApiErrorStatus is treated as an error and gives
                // null. Enum.TryParse also accepts numeric strings, so a bare number counts as an
                // error status.
                if (!Enum.TryParse<SatdApiErrorStatus>(responseResult, out var _))
                {
                    // A blank response is taken to mean that no rules apply. Every stored
                    // remediation is uploaded and deleted, and null is returned.
                    if (string.IsNullOrWhiteSpace(responseResult))
                    {
                        DeleteAllRemediationRecords();
                        return null;
                    }
                    // The string enum converter lets enum fields, such as the schedule occurrence,
                    // arrive as names.
                    JsonSerializerOptions options = new JsonSerializerOptions
                    {
                        Converters = { new System.Text.Json.Serialization.JsonStringEnumConverter() }
                    };
                    // A JSON null literal deserializes to null, which callers treat as no
                    // response.
                    return JsonSerializer.Deserialize<ApiResponse>(responseResult, options);
                }
                // An error status returns null without touching stored records.
                return null;
            });
        }

        /// <summary>
        /// Delete all remediation records as part of no GPO receiving
        /// </summary>
        private void DeleteAllRemediationRecords()
        {
            Logger.Info($"Deleting entire remediation records from the Box");
            // Every stored id is removed, not just those absent from a response.
            var remediationIdsNotFoundInApiResponse = _dataAccessService.GetAllRemediationIds();

            PerformRemediationDeleteOperation(remediationIdsNotFoundInApiResponse);
        }

        private List<string> PerformActionOnAPIResponse(ApiResponse response)
        {
            // A rule list that is null or empty yields no ids.
            if (response.rules == null || response.rules.Count == 0)
            {
                Logger.Error("Response rules is null or empty");
                return Enumerable.Empty<string>().ToList();
            }

            var resultRemediationId = new List<string>();
            foreach (RuleResponse record in response.rules)
            {
                // For Once rules, frequency and day are cleared. They then compare equal to the
                // defaults that FormatInputDetailsForComparison fills in (None and -1), so
                // one-time rules do not show a change on each poll.
                if (record.schedule.occurrence == RemediationOccurance.Once)
                {
                    record.schedule.frequency = RemediationFrequency.None;
                    record.schedule.day = null;
                }
                // The comparison with the previously stored input must happen before
                // SaveOrUpdateResponse overwrites it on the next line.
                var id = RemediationApiResponsePreAction(record);
                resultRemediationId.Add(id);
                // Every rule is saved, whether it is active or not.
                _dataAccessService.SaveOrUpdateResponse(record);
            }
            //null is handled as null is returned to denote input type is wac data
            //Empty is handled to denote there is no change in the schdule since last time
            resultRemediationId.RemoveAll(string.IsNullOrWhiteSpace);
            return resultRemediationId;
        }

        /// <summary>
        /// Remove remediation which are not present in the GPO
        /// </summary>
        /// <param name="apiResponse"></param>
        private void DeleteRemediationRecordsNotFoundInApiResponse(ApiResponse apiResponse)
        {
            // Works out which stored ids the latest response no longer contains.
            var remediationIdsPresentInDb = _dataAccessService.GetAllRemediationIds();

            // The response ids are compared as strings, matching the form of the stored ids.
            var remediationIdsInApiResponse = apiResponse.rules.Select(x => x.scriptId.ToString());
            // Except also removes duplicates. The sequence is evaluated lazily each time it is
            // used below.
            var remediationIdsNotFoundInApiResponse = remediationIdsPresentInDb.Except(remediationIdsInApiResponse);

            if (remediationIdsNotFoundInApiResponse.Any())
            {
                Logger.Info("List of remediationIds not found in apiResponse but presents in Db are : " + string.Join(",", remediationIdsNotFoundInApiResponse));

                PerformRemediationDeleteOperation(remediationIdsNotFoundInApiResponse);
            }
        }

        private void PerformRemediationDeleteOperation(IEnumerable<string> remediationIdsNotFoundInApiResponse)
        {
            try
            {
                string message = $"Remediation details not found in Api response";
                // Each id is first reported to the backend as closed and then fully removed,
                // including its input record.
                foreach (string remediationId in remediationIdsNotFoundInApiResponse)
                {
                    Logger.Info("Performing torritix backend upload and delete operation for RemediationId : " + remediationId);
                    //Step 1 : Upload info to torritix that this cycle is being closed
                    UploadRemediationDetailsBeforeNewCycle(remediationId, message);
                    //Step 2: Clean up records
                    CleanUpRemediationRecords(remediationId, true, true);
                }
            }
            catch (Exception ex)
            {
                // An exception stops the loop, so ids after the failing one stay in place until
                // the next response.
                Logger.Error($"Exception occured at PerformRemediationDeleteOperation method with message : {ex.Message}");
            }
        }

        private void CleanUpRemediationRecords(string remediationId, bool deleteAddonFile = true, bool deleteInputRecord = false)
        {
            try
            {
                // The active notification and takeover are removed first, whichever flags are set.
                NotificationManager.DeleteNotificationAndTakeOverAsync(remediationId).ConfigureAwait(false).GetAwaiter().GetResult();
                // With deleteAddonFile, the details row, the checksum rows and the id's folder are
                // removed.
                if (deleteAddonFile)
                {
                    _dataAccessService.DeleteRemediationDetails(remediationId);
                    _dataAccessService.DeleteRemediationFileDetails(remediationId);
                    _utilityProvider.DeleteFiles(Path.Combine(remediationFolder, remediationId));
                }
                // Only full deletions remove the input record. A reset for a new cycle keeps it.
                if (deleteInputRecord)
                {
                    _dataAccessService.DeleteInputDetails(remediationId);
                }
                // The id is also removed from the pending network and missing-CAB job lists. The
                // jobs are torn down when their list becomes empty.
                ResetProcessRemediationAsyncJob(remediationId);
            }
            catch (Exception ex)
            {
                Logger.Error($"Exception occured in CleanUpRemediationRecords() with message : {ex.Message}");
            }
        }

        private string RemediationApiResponsePreAction(RuleResponse apiResponse)
        {
            // Returns the script id to run, or an empty string for a rule that is not active.
            bool isValid = true;
            //Api response invalidation step
            if (!string.Equals(apiResponse.active, "true", StringComparison.InvariantCultureIgnoreCase))
            {
                Logger.Info($"SATD response for {apiResponse.scriptId} is disabled");
                // Any value of active other than "true" in any letter case, null included, marks
                // the rule as not to be run.
                isValid = false;
            }

            //For the newly received response of remediationId if already exists compare their input changes
            var inputDetails = _dataAccessService.GetInputDetails(apiResponse.scriptId.ToString());
            // Only ids that already have stored input are compared for changes or disabled.
            if (inputDetails != null)
            {
                // This may reset or clean up the stored record before the new rule is saved.
                PerformActionOnInputDetailsPropertyChange(apiResponse, inputDetails);

                //If the wac callback comes back with a disabled it means that there has to be a wac disable
                if (bool.TryParse(apiResponse.active, out bool isActive) && (isActive == false) && (isActive != inputDetails.IsEnabled))
                {
                    // Acts only when active parses as false and the stored input was enabled. A
                    // value that does not parse skips this step but is still not run.
                    PerformActionOnDisabledScriptResponse(apiResponse.scriptId.ToString());
                }
            }

            if (!isValid)
            {
                // An empty string is removed by PerformActionOnAPIResponse.
                return string.Empty;
            }

            return apiResponse.scriptId.ToString();
        }

        /// <summary>
        /// Method to perform actions when the input details does not match with the given api response
        /// </summary>
        /// <param name="apiResponse"></param>
        /// <param name="inputDetails"></param>
        private void PerformActionOnInputDetailsPropertyChange(RuleResponse apiResponse, InputDetails inputDetails)
        {
            // Decides whether a changed rule starts a new cycle, and whether that cycle also
            // deletes the extracted files.
            bool isUpdateRequired = false;
            bool deleteFileDuringReloading = false;
            // Normalising the stored values means that nulls compare equal to the None and -1
            // defaults of the response.
            inputDetails = FormatInputDetailsForComparison(inputDetails);

            // A newer script update time always starts a new cycle and deletes the old files, so
            // the new script is extracted.
            if (apiResponse.scriptUpdated > inputDetails.ScriptUpdatedTime)
            {
                isUpdateRequired = true;
                deleteFileDuringReloading = true;
            }
            else if (!string.Equals(apiResponse.schedule.occurrence.ToString(), inputDetails.Occurance, StringComparison.InvariantCultureIgnoreCase)
                || !string.Equals(apiResponse.schedule.timeOfDay.ToString(), inputDetails.TimeOfDay, StringComparison.InvariantCultureIgnoreCase)
                || !string.Equals(apiResponse.schedule.frequency.ToString(), inputDetails.FrequencyType, StringComparison.InvariantCultureIgnoreCase)
                || !string.Equals(apiResponse.version, inputDetails.Version, StringComparison.InvariantCultureIgnoreCase)
                || !string.Equals(apiResponse.language.ToString(), inputDetails.ScriptLanguage, StringComparison.InvariantCultureIgnoreCase)
                || FormatDateValueForComparison(apiResponse.schedule.date) != inputDetails.Date
                || apiResponse.schedule.day.GetValueOrDefault(-1) != Convert.ToInt32(inputDetails.FrequencyPeriod)
                || !IsApiParameterMatchWithDBEntry(apiResponse.parameters, inputDetails.Parameters))
            {
                // A completed Once remediation that stays Once is not restarted when its other
                // fields change.
                if (!RemediationAllowedForOnceFrequencyType(inputDetails.RemediationId, apiResponse.schedule.occurrence.ToString()))
                {
                    return;
                }
                isUpdateRequired = true;
                // On a schedule or parameter change, files are deleted only when the stored
                // occurrence was Once and the new one is different.
                deleteFileDuringReloading = isDeleteFileRequired(apiResponse.schedule.occurrence.ToString(), inputDetails.Occurance);
                // Reset the next method execution info as the new details given is different from the earlier one
                _dataAccessService.ResetRemediationNextMethodToExecute(inputDetails.RemediationId, "AddOnInput");
            }
            // The current cycle is reported before clean-up. When files are kept, clean-up removes
            // only the notification and the pending job entries, and keeps the rows and folder for
            // the reset AddOnInput step.
            if (isUpdateRequired)
            {
                //Step 1 : Upload info to torritix that this cycle is being closed
                UploadRemediationDetailsBeforeNewCycle(inputDetails.RemediationId, "New script input request has been received. Hence going to start remediation addon freshly.");
                //Step 2: Clean up records
                CleanUpRemediationRecords(inputDetails.RemediationId, deleteFileDuringReloading, false);
            }
        }

        /// <summary>
        /// This method is added to fix the SA renaming issue.
        /// During the renamin iteration it was renamed as Weekly.
        /// During the revert iteration it was renamed as Once. we need to support both the terminologies. hence iski this fix.
        /// </summary>
        /// <param name="apiOccuranceDetails"></param>
        /// <param name="dbOccuranceDetails"></param>
        /// <returns></returns>
        private static bool isDeleteFileRequired(string apiOccuranceDetails, string dbOccuranceDetails)
        {
            // The stored value must equal the Once name exactly, while the new value is compared
            // ignoring case. Example: stored Once and new Weekly gives true; stored Weekly and new
            // Once gives false.
            if ((dbOccuranceDetails == RemediationOccurance.Once.ToString()) && (!string.Equals(dbOccuranceDetails, apiOccuranceDetails, StringComparison.InvariantCultureIgnoreCase)))
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// Format the InputDetail values to match it with the response object values
        /// Example : Input details contains null but response object contains default frequency type and day
        /// </summary>
        /// <param name="inputDetails"></param>
        /// <returns></returns>
        private static InputDetails FormatInputDetailsForComparison(InputDetails inputDetails)
        {
            // Changes the passed object in place and returns it. The stored values get the same
            // defaults the response uses for absent values.
            inputDetails.Occurance = inputDetails.Occurance ?? RemediationOccurance.None.ToString();
            inputDetails.TimeOfDay = inputDetails.TimeOfDay ?? RemediationMeridiem.None.ToString();
            inputDetails.FrequencyType = inputDetails.FrequencyType ?? RemediationFrequency.None.ToString();
            inputDetails.Version = inputDetails.Version ?? "";
            inputDetails.FrequencyPeriod = string.IsNullOrWhiteSpace(inputDetails.FrequencyPeriod) ? "-1" : inputDetails.FrequencyPeriod;
            return inputDetails;
        }

        /// <summary>
        /// Method to format the date value for comparision
        /// </summary>
        /// <param name="date"></param>
        /// <returns></returns>
        private static long FormatDateValueForComparison(DateTime? date)
        {
            // A missing date compares as 0.
            return !date.HasValue ? 0 : date.Value.ToUnixTimeStamp();
        }

        /// <summary>
        /// Method to Upload Remediation Details to torritix backend before new cycle begins
        /// </summary>
        /// <param name="remediationId"></param>
        private void UploadRemediationDetailsBeforeNewCycle(string remediationId, string uploadMessage)
        {
            // No details row means nothing has run, so there is nothing to report.
            var remediationDetails = _dataAccessService.GetRemediationDetails(remediationId);
            if (remediationDetails == null)
            {
                Logger.Info("No need to upload to torritix backend as no records found in remediationDetails table");
                return;
            }
            /*As this is a service call flow. We have used the default nls data here */
            Dictionary<string, string> Details = new Dictionary<string, string>
            {
                { UploadAddOnInfoDetails.MethodLastExecuted.ToString(),remediationDetails.LastMethodExecuted},
                { UploadAddOnInfoDetails.FailedAttempt.ToString(),remediationDetails.CurrentNumberOfFailure.ToString()},
                { UploadAddOnInfoDetails.Details.ToString(),uploadMessage }
            };

            // FailedAttempt is always sent here, even when it is 0, and no status code is
            // included.
            var remediationInfo = new AddOnDetails
            {
                ID = remediationId,
                IsValid = _utilityProvider.CheckIsRemediationValid(remediationDetails.RemediationStatus.ToString()),
                Name = remediationDetails.RemediationName,
                Status = remediationDetails.RemediationStatus,
                Details = Details
            };
            // The payload is also logged as JSON for diagnosis.
            Logger.Info("Current remediation execution info :\n " + JsonSerializer.Serialize(remediationInfo, JsonSerializerOptionsUtility.JsonSerializeOptions()));

            // The upload result is ignored. The clean-up that follows goes ahead either way.
            _utilityProvider.UploadRemediationInfo(remediationInfo);
        }

        /// <summary>
        /// Method to perform action when the WAC disables the remediation mechanism.there is no 
        /// callback to the secure tunnel back to this extension saying that the remediation is down through the WAC UI
        /// </summary>
        /// <param name="remediationId"></param>
        private void PerformActionOnDisabledScriptResponse(string remediationId)
        {
            // Without a details row there is no notification or step to reset.
            if (_dataAccessService.GetRemediationDetails(remediationId) is null)
            {
                return;
            }

            // As the wac disables the remediation. we need to clean any active active notification and cleanup the db
            NotificationManager.DeleteNotificationAndTakeOverAsync(remediationId).ConfigureAwait(false).GetAwaiter().GetResult();
            // Cleaning of the remediation record is not necessary here as the app does not expose a disable button for the user to do that
            _dataAccessService.ResetRemediationNextMethodToExecute(remediationId, "AddOnInput");
        }

        private async Task InitiateRemediationAsync(List<string> remediationIds, RemoteActionTriggerdSource triggeredSrc)
        {
            try
            {
                // For ThreatDefence, newRemIds collects ids that already have remediation details,
                // and those ids are skipped. For other sources every id goes through. Example:
                // ThreatDefence ids [7, 8] with details for 7 only processes 8.
                List<string> alreadyExecutedIds;
                List<string> newRemIds = new List<string>();
                remediationIds = remediationIds.Distinct().ToList();

                // Only ThreatDefence filters on stored details. Vulnerability-alert ids are always
                // processed.
                if (triggeredSrc == RemoteActionTriggerdSource.ThreatDefence)
                {
                    newRemIds.AddRange(remediationIds.Where(id => IsRemediationDetailsExist(id)));
                }

                // Before processing, each id that will run is removed from the pending network and
                // missing-CAB lists, so it is not run twice.
                alreadyExecutedIds = remediationIds.Except(newRemIds).ToList();
                if (alreadyExecutedIds.Count != 0)    //Already executed ids
                {
                    alreadyExecutedIds.ForEach(id => ResetProcessRemediationAsyncJob(id));
                    await ProcessRemediationAsync(alreadyExecutedIds);
                }
            }
            catch (Exception ex)
            {
                Logger.Error("Exception occured at InitiateRemediationAsync with message : " + ex.Message);
            }
        }

        private bool IsRemediationDetailsExist(string remediationId)
        {
            // Passes the call straight on to the data access service.
            return _dataAccessService.IsRemediationDetailsExists(remediationId);
        }

        /// <summary>
        /// Method to save the script language of the remediation based on the extracted file extension
        /// </summary>
        /// <param name="remediationId">remediation Id</param>
        /// <param name="fileInfo">extracted file details</param>
        private void GetFileExtensionandSave(string remediationId, CabFileDetails fileInfo)
        {
            // Every extracted file updates the stored language, so the last file in the list
            // decides it.
            foreach (string file in fileInfo.Files)
            {
                string extension = new FileInfo(file).Extension;
                // The response object only carries the numeric script id. Convert.ToInt32 throws
                // for an id that is not a number.
                var vaResponse = new VAApiResponse
                {
                    data = new VAResponse
                    {
                        message = new ResponseData { scriptId = Convert.ToInt32(remediationId) }
                    }
                };
                // Only the exact extension ".csx" gives CS. Any other extension, whatever its
                // case, is stored as PS.
                _dataAccessService.UpdateScriptLangForVARemediaiton(vaResponse, extension == ".csx" ? "CS" : "PS");
            }
        }

        /// <summary>
        /// Method to compare the api parameters with the parameters saved in DB
        /// </summary>
        /// <param name="apiParameter">api parameters</param>
        /// <param name="parameter">serialized DB parameters</param>
        /// <returns>true if both are matching</returns>
        private bool IsApiParameterMatchWithDBEntry(List<ParameterInputDetail> apiParameter, string parameter)
        {
            // The stored parameters are a serialized string and are turned back into a list for
            // comparison.
            List<ParameterInputDetail> dbParameters = _utilityProvider.DeserializeParameterInputDetails(parameter);
            // Lists of different lengths never match. A null API list matches only an empty stored
            // list.
            if ((apiParameter == null && dbParameters.Count != 0) || (apiParameter != null && apiParameter.Count != dbParameters.Count))
            {
                return false;
            }
            // Both sides are empty, which counts as a match.
            if (apiParameter == null && dbParameters.Count == 0)
            {
                return true;
            }
            // Entries are compared by position, so order matters. Example: API [a, b] against
            // stored [b, a] is a change. All six fields are compared ignoring case.
            for (int index = 0; index < apiParameter.Count; index++)
            {
                if (!string.Equals(apiParameter[index].name, dbParameters[index].name, StringComparison.InvariantCultureIgnoreCase)
                    || !string.Equals(apiParameter[index].type, dbParameters[index].type, StringComparison.InvariantCultureIgnoreCase)
                    || !string.Equals(apiParameter[index].value, dbParameters[index].value, StringComparison.InvariantCultureIgnoreCase)
                    || !string.Equals(apiParameter[index].Operator, dbParameters[index].Operator, StringComparison.InvariantCultureIgnoreCase)
                    || !string.Equals(apiParameter[index].occurrence, dbParameters[index].occurrence, StringComparison.InvariantCultureIgnoreCase)
                    || !string.Equals(apiParameter[index].duration, dbParameters[index].duration, StringComparison.InvariantCultureIgnoreCase))
                {
                    return false;
                }
            }
            return true;
        }

        /// <summary>
        /// Method to get the addon file type of the remediation
        /// </summary>
        /// <param name="remediationId">remediation Id</param>
        /// <returns>addon file type</returns>
        private AddonFileType GetAddOnFileTypeBasedOnRemediationId(string remediationId)
        {
            // An unknown language gives None. IsCorrectFileTypeAvailableInCab always rejects None,
            // so such scripts are not run through HandleRemediationAsync.
            switch (GetRemediationType(remediationId))
            {
                case RemediationLanguage.PS:
                    return AddonFileType.PS1;
                case RemediationLanguage.CS:
                    return AddonFileType.CSX;
                default:
                    return AddonFileType.None;
            }
        }

        /// <summary>
        /// Method to get the script language of the remediation
        /// </summary>
        /// <param name="remediationId">remediation Id</param>
        /// <returns>remediation language</returns>
        private RemediationLanguage GetRemediationType(string remediationId)
        {
            // The language is upper-cased, so "ps" and "cs" also match. Missing input details or a
            // null language throw here.
            switch (_dataAccessService.GetInputDetails(remediationId).ScriptLanguage.ToUpper())
            {
                case "PS":
                    return RemediationLanguage.PS;
                case "CS":
                    return RemediationLanguage.CS;
                default:
                    return RemediationLanguage.None;
            }
        }

        /// <summary>
        /// Method to check whether the notification file extension matches the addon file type
        /// </summary>
        /// <param name="remediationId">remediation Id</param>
        /// <param name="addonFileType">addon file type</param>
        /// <returns>true if the file type is matching</returns>
        private bool IsCorrectFileTypeAvailableInCab(string remediationId, AddonFileType addonFileType)
        {
            // Searches the id folder and its subfolders for a file named exactly Notification,
            // with any extension.
            string notificationFile = Directory.EnumerateFiles(Path.Combine(remediationFolder, remediationId), "*", SearchOption.AllDirectories)
                .FirstOrDefault(file => Path.GetFileNameWithoutExtension(file) == "Notification");
            if (notificationFile == null)
            {
                Logger.Error("No file exists with filename as Notification");
                return false;
            }
            // The extension is compared ignoring case, so Notification.PS1 passes the PS1 check.
            string extension = Path.GetExtension(notificationFile);
            switch (addonFileType)
            {
                case AddonFileType.PS1:
                    return string.Equals(extension, ".ps1", StringComparison.InvariantCultureIgnoreCase);
                case AddonFileType.CSX:
                    return string.Equals(extension, ".csx", StringComparison.InvariantCultureIgnoreCase);
                default:
                    Logger.Error("Invalid extension as Notification file has extension : " + extension);
                    return false;
            }
        }

        /// <summary>
        /// Method to clean up the remediation and schedule it for a fresh execution after an hour
        /// </summary>
        /// <param name="remediationId">remediation Id</param>
        private void DownloadRemediationFileOnceAgainforExecutionJob(string remediationId)
        {
            // Deletes the checksum and details rows and the id's folder, so the next run downloads
            // and extracts everything again.
            CleanUpRemediationData(remediationId, ENotificationStatus.Deleted);
            string savedIds = _dataAccessService.GetRemediationSettingValue(EAppSetting.ProcessNotificationFreshRetryJobRemediationIds);
            // Keeps any ids already waiting, so several failures within the hour share one retry
            // run.
            List<string> retryIds = string.IsNullOrWhiteSpace(savedIds) ? new List<string>() : savedIds.Split(',', StringSplitOptions.None).ToList();
            retryIds.Add(remediationId);
            retryIds = retryIds.Distinct().ToList();
            _dataAccessService.SaveRemediationSettingValue(EAppSetting.ProcessNotificationFreshRetryJobRemediationIds, string.Join(',', retryIds));
            _dataAccessService.SaveRemediationSettingValue(EAppSetting.ProcessNotificationFreshRetryJob, "true");
            // Registers a one-time trigger with a 60-minute value under a fixed job name. A later
            // call re-registers the same job through RegisterOrUpdateAsync.
            SchedulerConfiguration config = new SchedulerConfiguration
            { PrimaryTriggerCondition = PrimaryTriggerCondition.OnTime, TimeIntervalInMinutes = 60 };
            // The flag saved above lets RegisterAllEventHandlers re-attach this handler after a
            // restart.
            Scheduler.RegisterOrUpdateAsync(config, EScheulerJobEventName.OneHourFreshRemediationRetryJob.ToString(), 0, false);
            // The handler is attached once, using remove-then-add.
            UnregisterAndRegisterEventForProcessRemediationFreshRetryScheduledJob();
        }

        /// <summary>
        /// Method to register for the fresh retry job event handler
        /// </summary>
        private void UnregisterAndRegisterEventForProcessRemediationFreshRetryScheduledJob()
        {
            PluginConstant.Agent.UnregisterForEvent(EScheulerJobEventName.OneHourFreshRemediationRetryJob.ToString(), PushProcessRemediationAsyncScheduledJob);
            PluginConstant.Agent.RegisterForEvent(EScheulerJobEventName.OneHourFreshRemediationRetryJob.ToString(), PushProcessRemediationAsyncScheduledJob);
        }

        /// <summary>
        /// Method to process the remediations scheduled for a fresh execution
        /// </summary>
        /// <param name="sender">event sender object</param>
        /// <param name="e">event args</param>
        private void PushProcessRemediationAsyncScheduledJob(object sender, EventManagerArgs e)
        {
            Logger.Info("Processing scheduled Remediation job");
            // One-shot: the handler, the scheduler job and the flag are removed before processing.
            PluginConstant.Agent.UnregisterForEvent(EScheulerJobEventName.OneHourFreshRemediationRetryJob.ToString(), PushProcessRemediationAsyncScheduledJob);
            Scheduler.UnRegisterAsync(EScheulerJobEventName.OneHourFreshRemediationRetryJob.ToString());
            _dataAccessService.DeleteRemediationSettingValue(EAppSetting.ProcessNotificationFreshRetryJob);
            string remediationIdsString = _dataAccessService.GetRemediationSettingValue(EAppSetting.ProcessNotificationFreshRetryJobRemediationIds);
            // The id list is deleted before processing, so any new checksum failure during this
            // run starts a new list and a new job.
            _dataAccessService.DeleteRemediationSettingValue(EAppSetting.ProcessNotificationFreshRetryJobRemediationIds);
            if (!string.IsNullOrWhiteSpace(remediationIdsString))
            {
                Logger.Info("ProcessRemediationAsync triggered as part of scheduled notification retry for fresh execution " + remediationIdsString);
                // The ids are not deduplicated here. ProcessRemediationAsync removes duplicates
                // itself.
                ProcessRemediationAsync(remediationIdsString.Split(',', StringSplitOptions.None).ToList());
            }
        }

        /// <summary>
        /// Method to check whether the script file is available and not modified
        /// </summary>
        /// <param name="remediationId">remediation Id</param>
        /// <returns>true if the script file is available and authenticated</returns>
        private bool IsScriptFileAvailableAndAuthenticated(string remediationId)
        {
            // The path is empty when no Notification file exists, and File.Exists then returns
            // false.
            string scriptFilePath = GetRemediationScriptFilePath(remediationId);
            // This checks the file found by its Notification prefix, not the language-based name
            // used for execution.
            if (!File.Exists(scriptFilePath))
            {
                Logger.Error("There is no csx file at path: " + scriptFilePath);
                return false;
            }
            // Every stored checksum must match the current files.
            if (!IsFilesSecured(remediationId))
            {
                Logger.Error("Files are modified outside the context of the App for remediationId " + remediationId + ".");
                return false;
            }
            return true;
        }

        /// <summary>
        /// Method to remove the remediation from the network push job
        /// </summary>
        /// <param name="remediationId">remediation Id</param>
        private void ResetRemediationNetworkPushJob(string remediationId)
        {
            // Removes one id from the pending network-retry list, and tears the job down when
            // nothing is left.
            string savedIds = _dataAccessService.GetRemediationSettingValue(EAppSetting.SARemediationNetworkCheckJobRemediationIds);
            if (string.IsNullOrWhiteSpace(savedIds))
            {
                return;
            }
            List<string> pendingIds = savedIds.Split(',', StringSplitOptions.None).ToList();
            // Ids not in the list leave the job unchanged.
            if (!pendingIds.Contains(remediationId, StringComparer.InvariantCultureIgnoreCase))
            {
                return;
            }
            Logger.Info("Resetting remediationId : " + remediationId + " for network push job");
            // Only entries equal to the id are removed.
            pendingIds.RemoveAll(id => id == remediationId);
            string remainingIds = pendingIds.Count != 0 ? string.Join(',', pendingIds) : string.Empty;
            _dataAccessService.SaveRemediationSettingValue(EAppSetting.SARemediationNetworkCheckJobRemediationIds, remainingIds);
            // With an empty list, the count, list and flag are cleared, and the handler and
            // scheduler job are removed.
            if (string.IsNullOrWhiteSpace(remainingIds))
            {
                Logger.Info("No remediation id is left for trigger hence unregistering network push job");
                _dataAccessService.SaveRemediationSettingValue(EAppSetting.SARemediationNetworkCheckJobRetryCount, "0");
                _dataAccessService.DeleteRemediationSettingValue(EAppSetting.SARemediationNetworkCheckJobRemediationIds);
                _dataAccessService.DeleteRemediationSettingValue(EAppSetting.SARemediationNetworkCheckJobState);
                PluginConstant.Agent.UnregisterForEvent(EScheulerJobEventName.CheckRemediationInNetwork.ToString(), PushNetworkConnectedRemediationsJob);
                Scheduler.UnRegisterAsync(EScheulerJobEventName.CheckRemediationInNetwork.ToString());
            }
        }

        /// <summary>
        /// Method to remove the remediation from the missing CAB extract job
        /// </summary>
        /// <param name="remediationId">remediation Id</param>
        private void ResetRemediationMissingCabExtractJob(string remediationId)
        {
            // Same clean-up for the pending missing-CAB list and its six-hour job.
            string savedIds = _dataAccessService.GetRemediationSettingValue(EAppSetting.SARemedationMissingCabJobMissingScriptIDs);
            if (string.IsNullOrWhiteSpace(savedIds))
            {
                return;
            }
            List<string> pendingIds = savedIds.Split(',', StringSplitOptions.None).ToList();
            if (!pendingIds.Contains(remediationId, StringComparer.InvariantCultureIgnoreCase))
            {
                return;
            }
            Logger.Info("Resetting remediationId : " + remediationId + " for CabExtract missing job");
            pendingIds.RemoveAll(id => id == remediationId);
            string remainingIds = pendingIds.Count != 0 ? string.Join(',', pendingIds) : string.Empty;
            _dataAccessService.SaveRemediationSettingValue(EAppSetting.SARemedationMissingCabJobMissingScriptIDs, remainingIds);
            // With an empty list, the count, list and flag are reset, and the missing-CAB handler
            // and job are removed.
            if (string.IsNullOrWhiteSpace(remainingIds))
            {
                Logger.Info("No remediation id is left for trigger hence unregistering network push job");
                _dataAccessService.SaveRemediationSettingValue(EAppSetting.SARemediationMissingCabJobRetryCount, "0");
                _dataAccessService.DeleteRemediationSettingValue(EAppSetting.SARemedationMissingCabJobMissingScriptIDs);
                _dataAccessService.DeleteRemediationSettingValue(EAppSetting.SARemediationMissingCabJobState);
                PluginConstant.Agent.UnregisterForEvent(EScheulerJobEventName.SARemediationMissingCabExtract.ToString(), PushMissingRemediationsJob);
                Scheduler.UnRegisterAsync(EScheulerJobEventName.SARemediationMissingCabExtract.ToString());
            }
        }

        private void ResetProcessRemediationAsyncJob(string remediationId)
        {
            // Both lists are checked, since an id can wait in either one.
            ResetRemediationNetworkPushJob(remediationId);
            ResetRemediationMissingCabExtractJob(remediationId);
        }

        /// <summary>
        /// Method to get the notification script file path of the remediation
        /// </summary>
        /// <param name="remediationId">remediation Id</param>
        /// <returns>script file path, empty if not found</returns>
        private string GetRemediationScriptFilePath(string remediationId)
        {
            // An empty name becomes an empty path, which the caller treats as a missing file.
            string scriptFileName = GetRemediationScriptFileName(remediationId);
            if (string.IsNullOrWhiteSpace(scriptFileName))
            {
                Logger.Error("Notification file is missing for remediationId : " + remediationId);
                return string.Empty;
            }
            return Path.Combine(remediationFolder, remediationId, scriptFileName);
        }

        /// <summary>
        /// Method to get the notification script file name of the remediation
        /// </summary>
        /// <param name="remediationId">remediation Id</param>
        /// <returns>script file name, empty if not found</returns>
        private string GetRemediationScriptFileName(string remediationId)
        {
            try
            {
                // Takes the first file in the id folder, not its subfolders, whose name begins
                // with Notification. A missing folder throws and is turned into an empty name
                // below.
                string scriptFile = Directory.EnumerateFiles(Path.Combine(remediationFolder, remediationId), "Notification*").FirstOrDefault();
                if (string.IsNullOrWhiteSpace(scriptFile))
                {
                    Logger.Error("Notification file is missing for remediationId : " + remediationId);
                    return string.Empty;
                }
                return Path.GetFileName(scriptFile);
            }
            catch (Exception ex)
            {
                Logger.Error("GetRemediationScriptFileName methods throws exception : " + ex.Message);
                return string.Empty;
            }
        }

        /// <summary>
        /// Method to check whether a completed once-only remediation may run again
        /// </summary>
        /// <param name="remediationId">remediation Id</param>
        /// <param name="apiOccurrence">occurrence received in the api response</param>
        /// <returns>false if the remediation is completed and stays once-only</returns>
        private bool RemediationAllowedForOnceFrequencyType(string remediationId, string apiOccurrence)
        {
            // Returns false only in one case, which stops
            // PerformActionOnInputDetailsPropertyChange from restarting the remediation.
            bool isAllowed = true;
            Entities.RemediationDetails remediationDetails = _dataAccessService.GetRemediationDetails(remediationId);
            InputDetails inputDetails = _dataAccessService.GetInputDetails(remediationId);
            // All three must hold: the record is Completed, the stored occurrence is Once, and the
            // new occurrence is Once. All three are compared ignoring case.
            if (remediationDetails != null
                && string.Equals(remediationDetails.RemediationStatus, ENotificationStatus.Completed.ToString(), StringComparison.InvariantCultureIgnoreCase)
                && string.Equals(inputDetails.Occurance, RemediationOccurance.Once.ToString(), StringComparison.InvariantCultureIgnoreCase)
                && string.Equals(apiOccurrence, RemediationOccurance.Once.ToString(), StringComparison.InvariantCultureIgnoreCase))
            {
                Logger.Info("RemediationId " + remediationId + " is already completed and frequency was set as once and new occurrence is also set as once hence not allowing");
                isAllowed = false;
            }
            return isAllowed;
        }
        #endregion
    }
}
