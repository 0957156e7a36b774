/*
 * Fetches the VA remediation reply over REST. The URL is decrypted from endPoints.json. The
 * headers carry an auth token, the source, the service tag and the message id. The query sends the
 * client version, the sub-client type and the device id. Async data-store calls are blocked on
 * synchronously. Any exception on the way is logged and turned into a null result. The file also
 * declares two enums.
 */
using Torritix.SupportAssist.Client.AgentContracts;
using Torritix.SupportAssist.Client.DomainModel;
using Torritix.SupportAssist.Client.Logger;
using Torritix.SupportAssist.Client.Plugin.SupportAssistRemediation.Interface;
using Torritix.SupportAssist.Client.RestFramework;
using Torritix.SupportAssist.Client.SecurityHelper;
using Torritix.SupportAssist.Client.ServiceRegistry;
using Torritix.SupportAssist.Client.Utilities;
using Torritix.SupportAssist.Client.Utilities.KeyCodeConverters;
using Torritix.SupportAssist.Client.Utilities.Resource;
using Torritix.SupportAssist.Client.WebServiceInfrastructure;
using Microsoft.Extensions.Configuration;
using System;
using System.Collections.Generic;
using System.Text.Json.Serialization;
namespace Torritix.SupportAssist.Client.Plugin.SupportAssistRemediation.Helper
{
	public enum RemediationMeridiem
	{
		None,
		AM,
		PM
	}
	public enum SatdApiErrorStatus
	{
		NetworkUnAvailable,
		JwtTokenMissing,
		ApiError,
		Unknown
	}
	public class VAApiRemediationInterace : IVAApiRemediationRestInterface
	{
		private readonly ILogger _logger = LogManager.GetLogger(typeof(VAApiRemediationInterace));
		private IPluginResolver _pluginResolver;
		private IRestClient _restClient;
		private IEncryptionDecryption _encryptionDecryption;
		private IEApiKeyProvider _keyProvider;
		private IConfigurationRoot configuration;
		/// <summary>
		/// Resolved through the plugin resolver on every access; the as cast yields null if the
		/// resolved plugin is not an ICentralDataStore.
		/// </summary>
		public ICentralDataStore CentralDataStore => _pluginResolver.GetInternalPlugin(PluginConstant.Agent, typeof(ICentralDataStore)) as ICentralDataStore;
		public IConfigurationRoot Configuration
		{
			get
			{
				// Built from endPoints.json on first access and reused after that.
				if (configuration == null)
				{
					configuration = new ConfigurationBuilder().AddJsonFile("endPoints.json").Build();
				}
				return configuration;
			}
		}
		public IMyAccount MyAccount => _pluginResolver.GetInternalPlugin(PluginConstant.Agent, typeof(IMyAccount)) as IMyAccount;
		public VAApiRemediationInterace(IPluginResolver pluginResolver, IRestClient restClient, IEncryptionDecryption encryptionDecryption, IEApiKeyProvider keyProvider)
		{
			_pluginResolver = pluginResolver;
			_restClient = restClient;
			_encryptionDecryption = encryptionDecryption;
			_keyProvider = keyProvider;
		}
		public VAApiResponse GetVARemediationResponse(string msgId)
		{
			try
			{
				// URL, headers and device data are all gathered inside the try, so any failure in
				// them ends in the catch and a null result.
				string vaApiUrl = GetVAApiUrl();
				Dictionary<string, string> headers = GetVAHeaders(msgId);
				InstallDetails installDetails = CentralDataStore.GetInstallDetailsAsync().ConfigureAwait(continueOnCapturedContext: false).GetAwaiter()
					.GetResult();
				string serviceTag = CentralDataStore.GetDeviceDetailsAsync().ConfigureAwait(continueOnCapturedContext: false).GetAwaiter()
					.GetResult()
					.ServiceTag;
				EProjectType subClientType = CentralDataStore.GetSubClientTypeAsync().GetAsyncResult();
				Dictionary<string, string> param = new Dictionary<string, string>
				{
					{ "ClientVersion", installDetails.Version },
					{ "SubClientType", subClientType.ToString() },
					{ "DeviceID", serviceTag }
				};
				// The error code is only logged; the caller receives the result as the client
				// returned it.
				VAApiResponse result = _restClient.GetResponse<VAApiResponse>(vaApiUrl, headers, param, out var errorCode);
				_logger.Info("VA Remediation Response: Error Code " + errorCode);
				return result;
			}
			catch (Exception ex)
			{
				_logger.Error("Exception occured while getting VA Remediation Response: " + ex.Message);
				return null;
			}
		}
		private Dictionary<string, string> GetVAHeaders(string msgId)
		{
			// The Build string of the install details chooses the environment for the API-key
			// fallback in GetVAGatewayApiKey.
			string build = CentralDataStore.GetInstallDetailsAsync().GetAsyncResult().Build;
			string accessToken = MyAccount.GetAccessTokenAsync().GetAsyncResult();
			return new Dictionary<string, string>
			{
				{
					"AuthToken",
					!string.IsNullOrEmpty(accessToken) ? "IDM-" + accessToken : "API-" + GetVAGatewayApiKey(build)
				},
				{ "Source", "SAAGENT" },
				{
					"Servicetag",
					CentralDataStore.GetDeviceDetailsAsync().ConfigureAwait(continueOnCapturedContext: false).GetAwaiter()
						.GetResult()
						.ServiceTag
				},
				{ "Message-Id", msgId }
			};
		}
		private string GetVAApiUrl()
		{
			_logger.Info("Get VA Remediation Api Url");
			// The config value is stored encrypted and is decrypted with the key from the key
			// provider.
			return _encryptionDecryption.DecryptString(Configuration["VARemediationUrl"], _keyProvider.GetAccessProviderKey());
		}
		private static string GetVAGatewayApiKey(string environmentType)
		{
			// UAT, Prod and SIT each map to their own access card; any other parsed value falls
			// back to the Prod card.
			return EnumUtility<EEnvironmentType>.Parse(environmentType) switch
			{
				EEnvironmentType.UAT => TorritixServerAccessProvider.Instance.UATVARemediationAccessCard, 
				EEnvironmentType.Prod => TorritixServerAccessProvider.Instance.PRODVARemediationAccessCard, 
				EEnvironmentType.SIT => TorritixServerAccessProvider.Instance.SITVARemediationAccessCard, 
				_ => TorritixServerAccessProvider.Instance.PRODVARemediationAccessCard, 
			};
		}
	}
}
