/*
 * Acts as a plugin object whose work is handed to an ISupportAssistRemediationUtility. The
 * constructor only stores the agent. OnStartPlugin resolves the utility from
 * RemediationUnityResolver, registers scheduler remediation events and, on the first service
 * start, runs the SQL table update. Every other remediation method forwards to that utility, so
 * OnStartPlugin must run before them. Some forwarding methods catch exceptions, log only the
 * message and return null or a completed task. Others let exceptions reach the caller.
 */
using Torritix.Client.Framework.Common;
using Torritix.Client.Framework.Common.Annotations;
using Torritix.Client.Framework.Interfaces;
using Torritix.SupportAssist.Client.AgentContracts;
using Torritix.SupportAssist.Client.DomainModel;
using Torritix.SupportAssist.Client.DomainModel.Notification;
using Torritix.SupportAssist.Client.Logger;
using Torritix.SupportAssist.Client.Plugin.SupportAssistRemediation.Helper;
using Torritix.SupportAssist.Client.Plugin.SupportAssistRemediation.Interface;
using Torritix.SupportAssist.Client.Utilities;
using Torritix.SupportAssist.Client.Utilities.Contracts;
using Microsoft.Extensions.DependencyInjection;
using System;
using System.Collections.Generic;
using System.Runtime.Versioning;
using System.Threading.Tasks;

namespace Torritix.SupportAssist.Client.Plugin.SupportAssistRemediation
{
    /// <summary>
    /// Built in plugin for SupportAssistRemediation 
    /// </summary>
    [SupportedOSPlatform("windows")]
    [Plugin("{A3E2D1F6-24BA-42B0-B57E-E2352A888E3E}", "SupportAssistRemediationManager", Version = PluginVersion)]
    [Descriptor(Description = PluginDesc)]
    [Publisher(Name = PublisherCompany, Website = PublisherWebsite, Support = PublisherSupport)]
    [PublishedInterface(typeof(ISupportAssistRemediationManager))]
    [PluginRequires(Id = "{7c9e6679-7425-40de-944b-e07fc1f90ae7}", Version = "1.0")]
    [PluginRequires(Id = "{90fc112c-d4d6-48f7-8388-17bd13e16a38}", Version = "1.0")]
    [PluginRequires(Id = "{fbe3f4b8-4ca0-45ee-bfc4-042defafa9cc}", Version = "1.0")]
    public class SupportAssistRemediationManager : ISupportAssistRemediationManager
    {
        /// <summary>
        /// Logger
        /// </summary>
        private readonly ILogger Logger = LogManager.GetLogger(typeof(ISupportAssistRemediationManager));

        /// <summary>
        /// remediationUtility
        /// </summary>
        private ISupportAssistRemediationUtility _remediationUtility;

        /// <summary>
        /// plugin name
        /// </summary>
        private const string PluginName = "SupportAssistRemediationManager";

        /// <summary>
        /// plugin Version
        /// </summary>
        private const string PluginVersion = "1.0";

        /// <summary>
        /// plugin Id
        /// </summary>
        private const string PluginId = "{A3E2D1F6-24BA-42B0-B57E-E2352A888E3E}";

        /// <summary>
        /// plugin Descriptions
        /// </summary>
        private const string PluginDesc = "SupportAssistRemediation Manager Plugin";

        /// <summary>
        /// plugin Publisher Company
        /// </summary>
        private const string PublisherCompany = "Example Vendor Corp.";

        /// <summary>
        /// plugin Publisher Website
        /// </summary>
        private const string PublisherWebsite = "https://www.vendor.example";

        /// <summary>
        /// plugin Publisher Support
        /// </summary>
        private const string PublisherSupport = "SupportAssist Client";


        /// <summary>
        /// The constructor of the class.
        /// </summary>
        /// <param name="agent"></param>
        public SupportAssistRemediationManager(IAgent agent)
        {
            // The agent goes into a static member of PluginConstant rather than an instance field,
            // so any code reading PluginConstant.Agent sees it. Nothing else is set up here, and
            // _remediationUtility stays null until OnStartPlugin runs.
            PluginConstant.Agent = agent;
        }

        /// <summary>
        /// This method will called to get the plugin information.
        /// </summary>
        /// <returns></returns>
        public AgentPluginInfo GetAgentPluginInfo()
        {
            // Provide plugin information
            return new AgentPluginInfo()
            {
                PluginName = PluginName,
                PluginGuid = new Guid(PluginId),
                PluginVersion = PluginVersion,
                PluginDescription = PluginDesc,
                PluginApiVersion = PluginVersion
            };
        }

        /// <summary>
        /// This method is called to start the plugin.
        /// </summary>
        public void OnStartPlugin()
        {
            Logger.Info($"Remediation Manager Plugin Started.");
            // _remediationUtility is assigned only here. The generic GetService returns null when
            // the type is not registered, and the next line would then throw a
            // NullReferenceException.
            _remediationUtility = RemediationUnityResolver.Instance.ServiceProvider.GetService<ISupportAssistRemediationUtility>();
            // Scheduler event registration happens on every start, before the first-start check
            // below.
            _remediationUtility.RegisterSchedularRemediationEvents();

            var regUtiltiy = RemediationUnityResolver.Instance.ServiceProvider.GetService<IRegistryUtility>();
            // IsFirstServiceStart is called with true, and only a true result leads to the table
            // update. On later starts that report false, the update is skipped.
            if (regUtiltiy.IsFirstServiceStart(true))
            {
                SqlQueryToUpdateTable();
            }
        }

        /// <summary>
        /// Thin private wrapper around the utility's table update, which relies on
        /// _remediationUtility having been assigned in OnStartPlugin.
        /// </summary>
        private void SqlQueryToUpdateTable()
        {
            _remediationUtility.SqlQueryToUpdateTable();
        }

        /// <summary>
        /// This method is called to stop the plugin.
        /// </summary>
        public void OnStopPlugin()
        {
            // Only logs; no field is cleared and nothing registered at start is undone here.
            Logger.Info($"Remediation Manager Plugin Stopped.");
        }

        /// <inheritdoc/>
        public Task<EServiceType> GetServiceTypeAsync()
            => Task.Run(() => EServiceType.SupportAssistRemediation);

        /// <inheritdoc/>
        public Task NotifyAsync(BaseCommand eventMessage)
        {
            // Both NotifyAsync overloads ignore the message and return an already finished task.
            Logger.Debug($"NotifyAsync method executed");
            return Task.CompletedTask;
        }

        /// <inheritdoc/>
        public Task NotifyAsync(MessageResponse eventMessage)
        {
            Logger.Debug($"NotifyAsync method executed");
            return Task.CompletedTask;
        }
        /// <inheritdoc/>
        public async Task ProcessRemediationAsync(List<string> remediationIds)
        {
            try
            {
                // The null-conditional turns a null list into null, and null > 0 is false. Both a
                // null list and an empty one (Count 0) are skipped with no log and no call.
                if (remediationIds?.Count > 0)
                {
                    // string.Join with ',' logs ids such as "r1" and "r2" as "r1,r2".
                    Logger.Info("Process started for Remediation for Remediation ids : " + string.Join(',', remediationIds));
                    await _remediationUtility.ProcessRemediationAsync(remediationIds);
                }
            }
            catch (Exception ex)
            {
                // The exception is swallowed and only its message is logged, so the caller's task
                // completes normally even on failure. This includes a NullReferenceException when
                // OnStartPlugin has not run.
                Logger.Error("Error occured in Process Remediation Async method: " + ex.Message);
            }
        }

        /// <inheritdoc/>
        public async Task ProcessRemediationAsync(List<RemoteActionTriggerdSource> triggerdSources, string msgId = null)
        {
            try
            {
                Logger.Info("Received request to trigger Remediation flow");
                // Unlike the id-list overload, this one has no null or empty check.
                // triggerdSources and msgId (null by default) go straight to the utility.
                await _remediationUtility.ProcessRemediationAsync(triggerdSources, msgId);
            }
            catch (Exception ex)
            {
                Logger.Error("Exception occured at ProcessRemediationAsync with message : " + ex.Message);
            }
        }

        /// <inheritdoc/>
        public async Task<ActionResult> ProcessIntermediateStepAsync(string remediationId)
        {
            try
            {
                // Awaiting inside the try means both a synchronous throw and a faulted task from
                // the utility are caught below.
                return await _remediationUtility.ProcessIntermediateStepAsync(remediationId);
            }
            catch (Exception ex)
            {
                Logger.Error("Error occured in ProcessIntermediateStepAsync method: " + ex.Message);
                // A null ActionResult reaches callers when an exception was logged here, so
                // callers must handle null.
                return null;
            }
        }

        /// <inheritdoc/>
        public async Task PushRemediationOnceAgainAsync(string remediationId, bool isClickFeedRequired = true, bool isSilentPush = false)
        {
            // There is no try/catch here, so any exception from the utility surfaces at the
            // caller's await. Both flags are passed through unchanged.
            await _remediationUtility.PushRemediationOnceAgainAsync(remediationId, isClickFeedRequired, isSilentPush);
        }

        /// <inheritdoc/>
        public void HandleRemediationExpiredPersistenceDuration(NotificationBehavior notificationBehaviourObj)
        {
           // Synchronous pass-through with no exception handling.
           _remediationUtility.HandleRemediationExpiredPersistenceDuration(notificationBehaviourObj);
        }

        /// <inheritdoc/>
        public async Task<TakeOverNotificationDetails> GetRemediationTakeOverDetailsAsync(string remediationId)
        {
            try
            {
                return await _remediationUtility.GetRemediationTakeOverDetailsAsync(remediationId);
            }
            catch (Exception ex)
            {
                Logger.Error("Exception occured at GetRemediationTakeOverDetailsAsync method with message : " + ex.Message);
                // As in ProcessIntermediateStepAsync, a failure becomes a null result after the
                // message is logged.
                return null;
            }
        }

        public Task<bool> DeleteAllRemediationNotificationsAsync()
        {
            // Task.Run moves the synchronous deletion onto the thread pool. An exception there,
            // including a null _remediationUtility, faults the returned task instead of throwing
            // at the call.
            return Task.Run(() => _remediationUtility.DeleteAllRemediationNotifications());
        }

        public Task<object> ProcessRemediationSecondaryBtnRequestAsync(string remediationId)
        {
            // The utility's task is returned without await or try/catch. If _remediationUtility is
            // null, the call throws synchronously instead of faulting a task.
            return _remediationUtility.ProcessRemediationSecondaryBtnRequestAsync(remediationId);
        }

        /// <inheritdoc/>
        public Task<object> ProcessRemediationPrimaryBtnWithoutUIRequestAsync(string remediationId)
        {
            // Same direct hand-off as the secondary-button method, with the same exception
            // behaviour.
            return _remediationUtility.ProcessRemediationPrimaryBtnWithoutUIRequestAsync(remediationId);
        }

    }
}
