/*
 * Provides the remediation plugin's dependency-injection container through a single, lazily
 * created instance. The first read of ServiceProvider builds a ServiceCollection that registers
 * the plugin's interfaces, the download manager and the REST client, and later reads reuse that
 * built provider. Callers resolve types such as IDynamicCodeExecutor or
 * ISatdRemediationRestInterface from it, and the container fills their constructor arguments from
 * the same registrations.
 */
using Torritix.SupportAssist.Client.AutoUpdateUtilities;
using Torritix.SupportAssist.Client.DiagsHelper;
using Torritix.SupportAssist.Client.DownloadManager;
using Torritix.SupportAssist.Client.Logger;
using Torritix.SupportAssist.Client.Plugin.SupportAssistRemediation.Interface;
using Torritix.SupportAssist.Client.RestFramework;
using Torritix.SupportAssist.Client.SecurityHelper;
using Torritix.SupportAssist.Client.ServiceRegistry;
using Torritix.SupportAssist.Client.Utilities;
using Torritix.SupportAssist.Client.Utilities.Contracts;
using Torritix.SupportAssist.Client.WebServiceInfrastructure;
using Microsoft.Extensions.DependencyInjection;
using System;
using System.Runtime.Versioning;

namespace Torritix.SupportAssist.Client.Plugin.SupportAssistRemediation.Helper
{
    /// <summary>
    /// Marked Windows-only, so platform analyzers flag calls from code that is not guarded for
    /// Windows.
    /// </summary>
    [SupportedOSPlatform("windows")]
    class RemediationUnityResolver
    {
        private static RemediationUnityResolver instance;
        private IServiceProvider _serviceProvider;
        private readonly ILogger Logger = LogManager.GetLogger(typeof(RemediationUnityResolver));
        /// <summary>
        /// The private constructor leaves Instance as the only way to obtain this class.
        /// </summary>
        private RemediationUnityResolver() 
        {
        }

        public IServiceProvider ServiceProvider
        {
            get
            {
                // The provider is built on first access only, so every singleton it hands out is
                // shared by all later callers.
                if (_serviceProvider == null)
                {
                    this.Configure();
                }
                return _serviceProvider;
            }
        }

        public static RemediationUnityResolver Instance
        {
            get
            {
                // Creates the instance on first read and returns that same object on every later
                // read.
                if (instance == null)
                {
                    instance = new RemediationUnityResolver();
                }

                return instance;
            }
        }

        /// <summary>
        /// Configure Remediation plugin DI.
        /// </summary>
        private void Configure()
        {
            Logger.Info("Registering the entities for remediation plugin");
            ServiceCollection services = new ServiceCollection();
            services.AddSingleton<IPluginResolver, PluginResolver>();
            services.AddSingleton<ISupportAssistRemediationUtility, SupportAssistRemediationUtility>();
            services.AddSingleton<IEncryptionDecryption, EncryptionDecryption>();
            services.AddSingleton<ICertificateUtility, CertificateUtility>();
            services.AddSingleton<IDataAccessService, DataAccessService>();
            services.AddSingleton<IDynamicCodeExecutor, DynamicCodeExecutor>();
            services.AddSingleton<IUtilityProvider, UtilityProvider>();
            services.AddSingleton<IAutoUpdate, AutoUpdate>();
            services.AddSingleton<Utilities.Contracts.IRegistryUtility, RegistryUtility>();
            services.AddSingleton<IServiceWindowLauncher, ServiceWindowLauncher>();
            services.AddSingleton<IDllImports, DllImports>();
            services.AddSingleton<IProcessUtility, ProcessUtility>();
            services.AddSingleton<IHttpClientFactoryExtn, HttpClientFactoryExtn>();
            services.AddDownloadManager();
            services.AddRestClient();
            // Its constructor takes IPluginResolver, IRestClient, IEncryptionDecryption and
            // IEApiKeyProvider; all but IRestClient are registered by name in this method.
            services.AddSingleton<ISatdRemediationRestInterface, SatdRemediationRestInterface>();
            services.AddSingleton<IVAApiRemediationRestInterface, VAApiRemediationInterace>();
            services.AddSingleton<IEApiKeyProvider, EApiKeyProvider>();
            services.AddSingleton<IMessageTracker, MessageTracker>();
            services.AddSingleton<ITerminateAgents, TerminateAgents>();
            // The collection is not kept after this, so registrations can only be added before the
            // provider is built.
            _serviceProvider = services.BuildServiceProvider();
        }
    }
}
