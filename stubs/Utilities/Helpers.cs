// Stand-in for the agent's general helpers, contracts and DI implementation classes that the plug-in registers.
using System;
using System.Collections.Generic;
using System.IO;
using System.Text.Encodings.Web;
using System.Text.Json;
using System.Text.Json.Serialization;
using System.Threading;
using System.Threading.Tasks;
using Torritix.Client.Framework.Interfaces;
using Torritix.SupportAssist.Client.AgentContracts;
using Torritix.SupportAssist.Client.DomainModel;
using Torritix.SupportAssist.Client.Logger;
using Torritix.SupportAssist.Client.Utilities.Contracts;

namespace Torritix.SupportAssist.Client.Utilities
{
    public static class TaskExtensions
    {
        public static T GetAsyncResult<T>(this Task<T> task, bool continueOnCapturedContext = false)
            => task.ConfigureAwait(continueOnCapturedContext).GetAwaiter().GetResult();
    }

    public static class DateTimeExtensions
    {
        /// <summary>Seconds since 1970-01-01 UTC.</summary>
        public static long ToUnixTimeStamp(this DateTime value) => new DateTimeOffset(value).ToUnixTimeSeconds();

        public static DateTime ConvertToSystemDateTimeFromUnixTimeStamp(this long value) => DateTimeOffset.FromUnixTimeSeconds(value).LocalDateTime;
    }

    public static class StringExtensions
    {
        public static bool GetBoolValueFromString(this string value) => bool.TryParse(value, out bool result) && result;
    }

    public static class EnumUtility<T> where T : struct, Enum
    {
        public static T Parse(string value) => Enum.Parse<T>(value, true);
    }

    public enum EFeaurePath
    {
        Remediation,
        SAWinRemediation
    }

    public static class FolderPath
    {
        /// <summary>Both remediation names map to the folder that the remediation cabinet is downloaded into.</summary>
        public static string GetFolderPath(EFeaurePath feature, string programDataDir)
        {
            string root = AgentState.Resolve(programDataDir ?? ".");
            return feature switch
            {
                EFeaurePath.Remediation or EFeaurePath.SAWinRemediation => Path.Combine(root, "Agent", "Downloads", "Notification", "Remediations"),
                _ => root
            };
        }
    }

    public static class CommonUtility
    {
        public static int EndOfLifeRemainingDays(DeviceDetails deviceDetails)
            => deviceDetails?.EndOfLifeDate == null ? 0 : Math.Max(0, (deviceDetails.EndOfLifeDate.Value.Date - DateTime.Today).Days);
    }

    public static class JsonSerializerOptionsUtility
    {
        public static JsonSerializerOptions JsonSerializeOptions() => new() { Converters = { new JsonStringEnumConverter() } };

        public static JsonSerializerOptions JsonSerializeEncoderOptions() => new() { Encoder = JavaScriptEncoder.UnsafeRelaxedJsonEscaping };
    }

    public static class CreateGuid
    {
        public enum SessionIdKey { ScriptTriggeredScan }

        public static string GenerateSessionId(SessionIdKey key) => $"{key}-{Guid.NewGuid()}";
    }

    public static class HandlerUtilities
    {
        private static readonly Dictionary<string, EApiMessageId> Jobs = new();

        public static bool AddJobDetails(string requestId, EApiMessageId messageId)
        {
            lock (Jobs)
            {
                return Jobs.TryAdd(requestId, messageId);
            }
        }
    }

    /// <summary>Registry stand-in: the first-service-start flag comes from the agent state.</summary>
    public class RegistryUtility : IRegistryUtility
    {
        public bool IsFirstServiceStart(bool checkServiceKey) => AgentState.Load().FirstServiceStart;
    }

    /// <summary>Stand-in for the service-to-user-session launcher; admin rights come from the agent state.</summary>
    public class ServiceWindowLauncher : IServiceWindowLauncher
    {
        public bool CheckAdminPrivilegesForCurrentUser() => AgentState.Load().IsAdmin;
    }

    public class ProcessUtility : IProcessUtility { }

    public class DllImports : IDllImports { }

    /// <summary>Calls the timeout callback of a registered key unless it is reset or unregistered in time.</summary>
    public class MessageTracker : Torritix.SupportAssist.Client.DiagsHelper.IMessageTracker
    {
        private readonly Dictionary<EMessageTrackerkey, (Timer timer, int seconds)> _timers = new();

        public void Register(EMessageTrackerkey key, Action onTimeout, int timeoutSeconds)
        {
            lock (_timers)
            {
                UnRegister(key);
                var timer = new Timer(_ => { UnRegister(key); onTimeout(); }, null, timeoutSeconds * 1000L, Timeout.Infinite);
                _timers[key] = (timer, timeoutSeconds);
            }
        }

        public void ResetProgress(EMessageTrackerkey key)
        {
            lock (_timers)
            {
                if (_timers.TryGetValue(key, out var entry))
                    entry.timer.Change(entry.seconds * 1000L, Timeout.Infinite);
            }
        }

        public void UnRegister(EMessageTrackerkey key)
        {
            lock (_timers)
            {
                if (_timers.Remove(key, out var entry))
                    entry.timer.Dispose();
            }
        }
    }

    /// <summary>Stand-in: there are no sub-agents here, so the request is logged.</summary>
    public class TerminateAgents : Torritix.SupportAssist.Client.DiagsHelper.ITerminateAgents
    {
        private readonly ILogger Logger = LogManager.GetLogger(typeof(TerminateAgents));

        public void UnLoadPluginsAndTerminateSubAgents(IAgent agent, EServiceType serviceType)
            => Logger.Info($"Unloading the external plug-ins of {serviceType}");
    }
}

namespace Torritix.SupportAssist.Client.Utilities.Contracts
{
    public interface IRegistryUtility
    {
        bool IsFirstServiceStart(bool checkServiceKey);
    }

    public interface IServiceWindowLauncher
    {
        bool CheckAdminPrivilegesForCurrentUser();
    }

    public interface IProcessUtility { }

    public interface IDllImports { }
}

namespace Torritix.SupportAssist.Client.DiagsHelper
{
    public interface IMessageTracker
    {
        void Register(EMessageTrackerkey key, Action onTimeout, int timeoutSeconds);
        void ResetProgress(EMessageTrackerkey key);
        void UnRegister(EMessageTrackerkey key);
    }

    public interface ITerminateAgents
    {
        void UnLoadPluginsAndTerminateSubAgents(IAgent agent, EServiceType serviceType);
    }
}

namespace Torritix.SupportAssist.Client.ServiceRegistry
{
    public interface IPluginResolver
    {
        object GetInternalPlugin(IAgent agent, Type contractType);
        object GetExternalPlugin(IAgent agent, Type contractType, EServiceType serviceType = EServiceType.InvalidService);
    }

    /// <summary>Asks the agent for the plug-in that serves a contract; the agent answers null for one it has not loaded.</summary>
    public class PluginResolver : IPluginResolver
    {
        public object GetInternalPlugin(IAgent agent, Type contractType) => (agent as IServiceProvider)?.GetService(contractType);

        public object GetExternalPlugin(IAgent agent, Type contractType, EServiceType serviceType = EServiceType.InvalidService)
            => (agent as IServiceProvider)?.GetService(contractType);
    }
}

namespace Torritix.SupportAssist.Client.Utilities.KeyCodeConverters
{
    /// <summary>The gateway keys: stand-in values of this project's own.</summary>
    public class TorritixServerAccessProvider
    {
        public static TorritixServerAccessProvider Instance { get; } = new();

        public string UATSatdTorritixGatewayEApiKey => "standin-satd-uat";
        public string[] PRODSatdTorritixGatewayEApiKey => new[] { "standin-satd-prod-1", "standin-satd-prod-2" };
        public string SITSatdTorritixGatewayEApiKey => "standin-satd-sit";
        public string UATVARemediationAccessCard => "standin-va-uat";
        public string PRODVARemediationAccessCard => "standin-va-prod";
        public string SITVARemediationAccessCard => "standin-va-sit";
    }
}
