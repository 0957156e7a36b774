// Stand-ins for the agent's plug-ins that the remediation plug-in calls: central data store, scheduler,
// my-account, policy manager, file upload and software diagnostics. They answer from the agent state
// and write back where the plug-in saves something.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using Torritix.SupportAssist.Client.AgentContracts;
using Torritix.SupportAssist.Client.DomainModel;
using Torritix.SupportAssist.Client.Logger;
using Torritix.SupportAssist.Client.Utilities;

namespace Torritix.SupportAssist.Client.Agent
{
    public class CentralDataStore : ICentralDataStore
    {
        public Task<InstallDetails> GetInstallDetailsAsync() => Task.FromResult(AgentState.Load().InstallDetails);
        public Task<DeviceDetails> GetDeviceDetailsAsync() => Task.FromResult(AgentState.Load().DeviceDetails);
        public Task<EProjectType> GetSubClientTypeAsync() => Task.FromResult(AgentState.Load().SubClientType);
        public Task<bool> CheckIfFirstServiceStartAsync() => Task.FromResult(AgentState.Load().FirstServiceStart);
        public Task<WarrantyDetails> GetWarrantyAsync() => Task.FromResult(AgentState.Load().Warranty);
        public Task<List<WarrantyDetails>> GetWarrantyListAsync() => Task.FromResult(AgentState.Load().WarrantyList);
        public Task<string> GetAppSettingsValueAsync(EAppSetting key) => Task.FromResult(AgentState.Load().AppSettings.GetValueOrDefault(key.ToString()));
        public Task<AssetDetails> GetAssetDetailsAsync() => Task.FromResult(AgentState.Load().AssetDetails);
        public Task<ProxyDetails> GetProxyAsync() => Task.FromResult<ProxyDetails>(null);
        public Task<IEnumerable<CleanFileDetails>> GetCleanFilesAsync() => Task.FromResult<IEnumerable<CleanFileDetails>>(AgentState.Load().CleanFiles);
        public Task<bool> IsUIConnectedAsync() => Task.FromResult(AgentState.Load().UIConnected);

        public Task SaveCurrentAppStateAsync(StateInfo stateInfo)
            => Task.FromResult(AgentState.Update(s => { s.AppStates.Add(stateInfo); return true; }));

        public Task RemoveCurrentAppStateAsync(EOperationType operationType, EScanSource scanSource)
            => Task.FromResult(AgentState.Update(s => s.AppStates.RemoveAll(a => a.OperationType == operationType && a.CurrentOwner == scanSource)));
    }

    /// <summary>Records the registrations; the agent raises a job's event by name when it is due.</summary>
    public class Scheduler : IScheduler
    {
        private readonly ILogger Logger = LogManager.GetLogger(typeof(Scheduler));

        public Task<bool> RegisterOrUpdateAsync(SchedulerConfiguration configuration, string jobName, int delayInMinutes = 0, bool runNow = false)
        {
            Logger.Info($"Job {jobName} registered: {configuration.PrimaryTriggerCondition}, {configuration.TimeIntervalInMinutes} minutes");
            return Task.FromResult(AgentState.Update(s => { s.SchedulerJobs[jobName] = configuration; return true; }));
        }

        public Task<bool> UnRegisterAsync(string jobName)
        {
            Logger.Info($"Job {jobName} unregistered");
            return Task.FromResult(AgentState.Update(s => s.SchedulerJobs.Remove(jobName)));
        }
    }

    public class MyAccount : IMyAccount
    {
        public Task<string> GetAccessTokenAsync() => Task.FromResult(AgentState.Load().AccessToken);
    }

    public class PolicyManager : IPolicyManager
    {
        public Task<bool> GetFeatureStateAsync(EFeatureName feature, ELaunchContext context)
            => Task.FromResult(AgentState.Load().FeatureStates.GetValueOrDefault(feature.ToString()));
    }

    /// <summary>Writes each upload into the outbox folder.</summary>
    public class FileUpload : IFileUpload
    {
        public Task<bool> UploadAsync(string fileName, string content)
        {
            var state = AgentState.Load();
            if (state.DataValue<bool>("UploadFails"))
                return Task.FromResult(false);
            string outbox = AgentState.Resolve(state.OutboxFolder);
            Directory.CreateDirectory(outbox);
            File.WriteAllText(Path.Combine(outbox, $"{DateTime.Now:yyyyMMddHHmmssfff}-{fileName}"), content);
            return Task.FromResult(true);
        }
    }

    /// <summary>
    /// Answers each scan with a progress message and a final one carrying the "SreScan" result of the
    /// agent state, or with an error message when the state holds "SreScanError".
    /// </summary>
    public class SreDiagnostics : ISreDiagnostics
    {
        public event EventHandler<MessageResponse> ProgressEvent;

        private Task Scan(SoftwareScanRequest request)
        {
            var state = AgentState.Load();
            string error = state.DataValue<string>("SreScanError");
            var result = state.DataValue<SreResponseData>("SreScan") ?? new SreResponseData();
            result.IsRedirectRequired = true;
            return Task.Run(() =>
            {
                ProgressEvent?.Invoke(this, new MessageResponse { ResponseData = new SreResponseData() });
                ProgressEvent?.Invoke(this, error == null ? new MessageResponse { ResponseData = result } : new MessageResponse { ErrorDetails = error });
            });
        }

        public Task RunCleanFileScanAsync(SoftwareScanRequest request) => Scan(request);
        public Task RunTunePerformanceScanAsync(SoftwareScanRequest request) => Scan(request);
        public Task RunNetworkOptimizationScanAsync(SoftwareScanRequest request) => Scan(request);
        public Task RunSecurityScanAsync(SoftwareScanRequest request) => Scan(request);
    }
}
