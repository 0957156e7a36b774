/*
 * Fetches the remediation response from the SATD REST API and keeps a half-hourly retry job alive
 * around that call. GetSATDRemediationResponse first removes any existing retry job and handler,
 * then gets a JWT, decrypts the endpoint URL from endPoints.json, picks a gateway API key by build
 * environment and sends the version, sub-client type and device ID as client information. On a
 * missing token, an error message, an unexpected status or an exception, it registers the
 * 30-minute job again and returns a status name instead of a body. When the job fires, its handler
 * removes it and starts remediation processing from the SATD source. Other plugins are reached
 * through PluginConstant.Agent on every property read.
 */
using Torritix.Client.Framework.Common;
using Torritix.Client.Framework.Interfaces;
using Torritix.SupportAssist.Client.AgentContracts;
using Torritix.SupportAssist.Client.DomainModel;
using Torritix.SupportAssist.Client.Logger;
using Torritix.SupportAssist.Client.Plugin.SupportAssistRemediation.Interface;
using Torritix.SupportAssist.Client.RestFramework;
using Torritix.SupportAssist.Client.SecurityHelper;
using Torritix.SupportAssist.Client.ServiceRegistry;
using Torritix.SupportAssist.Client.Utilities;
using Torritix.SupportAssist.Client.Utilities.KeyCodeConverters;
using Torritix.SupportAssist.Client.WebServiceInfrastructure;
using Microsoft.Extensions.Configuration;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Security.Cryptography;
using System.Threading.Tasks;

namespace Torritix.SupportAssist.Client.Plugin.SupportAssistRemediation.Helper
{
    public class SatdRemediationRestInterface : ISatdRemediationRestInterface
    {
        private IConfigurationRoot configuration;
        /// <summary>
        /// Each of these properties asks the plugin resolver again on every read instead of
        /// caching, and gives null if the returned object is of another type.
        /// </summary>
        public ICentralDataStore CentralDataStore => _pluginResolver.GetInternalPlugin(PluginConstant.Agent, typeof(ICentralDataStore)) as ICentralDataStore;

        private IMyAccount MyAccount => _pluginResolver.GetInternalPlugin(PluginConstant.Agent, typeof(IMyAccount)) as IMyAccount;

        public IScheduler Scheduler => _pluginResolver.GetInternalPlugin(PluginConstant.Agent, typeof(IScheduler)) as IScheduler;

        public ISupportAssistRemediationManager SupportAssistRemediationManager => _pluginResolver.GetInternalPlugin(PluginConstant.Agent, typeof(ISupportAssistRemediationManager)) as ISupportAssistRemediationManager;

        public IConfigurationRoot Configuration
        {
            get
            {
                // Reads endPoints.json on first access and keeps the built configuration for later
                // reads.
                if (configuration == null)
                {
                    configuration = new ConfigurationBuilder()
                        .AddJsonFile("endPoints.json")
                        .Build();
                }

                return configuration;
            }
        }

        private readonly ILogger _logger = LogManager.GetLogger(typeof(SatdRemediationRestInterface));

        private readonly IPluginResolver _pluginResolver;

        private readonly IRestClient _restClient;

        private readonly IEncryptionDecryption _encryptionDecryption;

        private readonly IEApiKeyProvider _keyProvider;

        public SatdRemediationRestInterface(IPluginResolver pluginResolver, IRestClient restClient, IEncryptionDecryption encryptionDecryption, IEApiKeyProvider keyProvider)
        {
            _pluginResolver = pluginResolver;
            _restClient = restClient;
            _encryptionDecryption = encryptionDecryption;
            _keyProvider = keyProvider;
        }

        public string GetSATDRemediationResponse()
        {
            // This is a precautionary measure.
            // Two events will be registered as part of this flow.
            // 1. The HalfHourlyRemediationResponseJob will get triggered every 30 minutes.
            // 2. Internally, the API will register the next event after every API response, in case of an API error response or making an unregister call if the SATD API response is success.
            // This is the part where the SA service was down/restarted right after unregistering job and it missed to register the next trigger.
            UnRegisterHalfHourlyRemediationResponseJob();

            string apiResponse;
            // Starts as the Unknown status name, so every exit that does not succeed returns a
            // status name; only the success path replaces it with the API body.
            SatdApiErrorStatus apiErrorStatus = SatdApiErrorStatus.Unknown;
            apiResponse = apiErrorStatus.ToString();
            try
            {
                _logger.Info("Attempting to invoke SATD API.");
                // Blocks on the async token call; an empty or whitespace token stops before any
                // request is made and schedules a retry.
                var jwt = MyAccount.GetAccessTokenAsync().GetAsyncResult(false);
                if (string.IsNullOrWhiteSpace(jwt))
                {
                    _logger.Error("JWT cannot be empty.");
                    apiErrorStatus = SatdApiErrorStatus.JwtTokenMissing;
                    apiResponse = apiErrorStatus.ToString();
                    RegisterHalfHourlyRemediationResponseJob();
                    return apiResponse;
                }

                string url = GetSATDApiUrl();
                InstallDetails installDetails = CentralDataStore.GetInstallDetailsAsync().ConfigureAwait(false).GetAwaiter().GetResult();
                // If the device details come back null, ServiceTag becomes null, and that null is
                // sent as DeviceID.
                string deviceId = CentralDataStore.GetDeviceDetailsAsync().ConfigureAwait(false).GetAwaiter().GetResult()?.ServiceTag;
                EProjectType subClientType = CentralDataStore.GetSubClientTypeAsync().GetAsyncResult(false);
                Dictionary<string, string> clientInformation = new()
                {
                    { "ClientVersion", installDetails.Version },
                    { "SubClientType", subClientType.ToString() },
                    { "DeviceID", deviceId }
                };
                _logger.Info(">>Remediation SATD API | REST.");
                var headers = GetSATDHeaders(jwt);
                // httpResponseMessage and statusCode report how the request went; apiResponse
                // holds the body that is returned on success.
                apiResponse = _restClient.GetResponseString(url, headers, clientInformation, out string httpResponseMessage, out HttpStatusCode statusCode);
                _logger.Info("<<Remediation SATD API | REST.");
                List<HttpStatusCode> acceptableHttpStatusCodes = new()
                {
                    HttpStatusCode.OK,
                    HttpStatusCode.NoContent
                };
                // Success needs both an empty httpResponseMessage and a status of 200 or 204; for
                // example, a 401 with no message still counts as ApiError and schedules a retry.
                if (!string.IsNullOrWhiteSpace(httpResponseMessage) || !acceptableHttpStatusCodes.Any(x => x == statusCode))
                {
                    _logger.Error($"Error occurred in while fetching SATD Remediation response | Error : {httpResponseMessage} | HttpStatusCode : {statusCode}");
                    apiErrorStatus = SatdApiErrorStatus.ApiError;
                    apiResponse = apiErrorStatus.ToString();
                    RegisterHalfHourlyRemediationResponseJob();
                    return apiResponse;
                }
            }
            catch (Exception ex)
            {
                _logger.Error($"Error occurred in GetSATDRemediationResponse method while fetching SATD API response with message : {ex.Message}");
                apiErrorStatus = SatdApiErrorStatus.Unknown;
                apiResponse = apiErrorStatus.ToString();
                // Registering here too means an exception anywhere after the initial unregister,
                // including a failed token call, still leaves a retry scheduled.
                RegisterHalfHourlyRemediationResponseJob();
            }
            // On success the raw response string is returned and no job is registered, leaving the
            // scheduler without this job until something schedules it again.
            return apiResponse;
        }

        public void RegisterSchedularRemediationApiEvents()
        {
            // Attaches HalfHourlyRemediationResponseJob to the agent event named after the
            // scheduler job.
            PluginConstant.Agent.RegisterForEvent(EScheulerJobEventName.HalfHourlyRemediationResponseJob.ToString(), new EventManagerHandler(HalfHourlyRemediationResponseJob));
        }

        private string GetSATDApiUrl()
        {
            var encryptedUrl = Configuration["SATDRemediationUrl"];
            // The stored URL is encrypted and is decrypted with the key from IEApiKeyProvider on
            // each call.
            return _encryptionDecryption.DecryptString(encryptedUrl, _keyProvider.GetAccessProviderKey());
        }

        private Dictionary<string, string> GetSATDHeaders(string jwt)
        {
            Dictionary<string, string> headers = new();
            var installDetails = CentralDataStore.GetInstallDetailsAsync().GetAsyncResult(false);
            // The install Build value selects the environment: UAT and PROD get their own keys,
            // and any other parsed value falls through to the SIT key.
            var apiKey = GetSatdGatewayApiKey(installDetails.Build);

            headers.Add("apikey", apiKey);
            headers.Add("Authorization", $"Bearer {jwt}");
            return headers;
        }

        private static string GetSatdGatewayApiKey(string environmentType)
        {
            var eEnvironmentType = EnumUtility<EEnvironmentType>.Parse(environmentType);
            switch (eEnvironmentType)
            {
                case EEnvironmentType.UAT:
                    return TorritixServerAccessProvider.Instance.UATSatdTorritixGatewayEApiKey;

                case EEnvironmentType.PROD:
                    {
                        // For PROD, one key is picked at random on each call; with three keys the
                        // index is 0, 1 or 2, because the upper bound of GetInt32 is exclusive.
                        var index = RandomNumberGenerator.GetInt32(0, TorritixServerAccessProvider.Instance.PRODSatdTorritixGatewayEApiKey.Length);
                        return TorritixServerAccessProvider.Instance.PRODSatdTorritixGatewayEApiKey[index];
                    }

                default:
                    return TorritixServerAccessProvider.Instance.SITSatdTorritixGatewayEApiKey;
            }
        }

        private void RegisterHalfHourlyRemediationResponseJob()
        {
            _logger.Info("Scheduling HalfHourlyRemediationResponseJob");
            SchedulerConfiguration schedulerConfiguration = new()
            {
                PrimaryTriggerCondition = PrimaryTriggerCondition.Time,
                TimeIntervalInMinutes = 30
            };
            // Blocks until the scheduler has taken the 30-minute time trigger for this job name.
            Scheduler.RegisterOrUpdateAsync(schedulerConfiguration, EScheulerJobEventName.HalfHourlyRemediationResponseJob.ToString()).ConfigureAwait(false).GetAwaiter().GetResult();
            // The handler was detached when this call began, so it is attached again with the job.
            RegisterSchedularRemediationApiEvents();
        }

        private void HalfHourlyRemediationResponseJob(object sender, EventManagerArgs e)
        {
            _logger.Info($"Event Triggered : {EScheulerJobEventName.HalfHourlyRemediationResponseJob}");
            // Removing the job first stops it from firing again on its own; in this class only a
            // failing GetSATDRemediationResponse schedules it again.
            UnRegisterHalfHourlyRemediationResponseJob();
            // The task is discarded, so the handler returns at once and exceptions from processing
            // are not observed here.
            _ = SupportAssistRemediationManager.ProcessRemediationAsync(new List<RemoteActionTriggerdSource>() { RemoteActionTriggerdSource.SATD_API });
        }

        private void UnRegisterHalfHourlyRemediationResponseJob()
        {
            _logger.Info($"Unregistering HalfHourlyRemediationResponseJob");
            // A fresh delegate over the same method and instance is equal by delegate equality to
            // the one attached in RegisterSchedularRemediationApiEvents, which lets it name that
            // handler.
            PluginConstant.Agent.UnregisterForEvent(EScheulerJobEventName.HalfHourlyRemediationResponseJob.ToString(), new EventManagerHandler(HalfHourlyRemediationResponseJob));
            Scheduler.UnRegisterAsync(EScheulerJobEventName.HalfHourlyRemediationResponseJob.ToString()).GetAsyncResult(false);
        }
    }
}
