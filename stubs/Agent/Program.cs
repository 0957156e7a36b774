// The example that plays the agent: starts the real remediation plug-in with the agent stand-in,
// does the one call that the command names, prints what came back and stops the plug-in.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.Json;
using System.Text.Json.Serialization;
using System.Threading;
using Torritix.SupportAssist.Client.AgentContracts;
using Torritix.SupportAssist.Client.DomainModel;
using Torritix.SupportAssist.Client.DomainModel.Notification;
using Torritix.SupportAssist.Client.Utilities;

namespace Torritix.SupportAssist.Client.Agent
{
    public static class Program
    {
        private static readonly JsonSerializerOptions PrintOptions = new() { WriteIndented = true, Converters = { new JsonStringEnumConverter() } };

        private const string Usage = "commands: start | td | va MSGID | run ID[,ID...] | step ID | push ID | expire ID | takeover ID | secondary ID | primary ID | delete-all | event NAME";

        public static int Main(string[] args)
        {
            if (args.Length == 0)
            {
                Console.WriteLine(Usage);
                return 2;
            }
            // The agent runs in its install folder; the PowerShell path loads the dlls from there.
            Environment.CurrentDirectory = AppContext.BaseDirectory;
            AgentState.FilePath = Path.GetFullPath(Environment.GetEnvironmentVariable("AGENT_STATE") ?? "agent-state.json");
            using var agent = new Agent();
            agent.Start();
            int exitCode = Run(agent, args[0], args.Skip(1).FirstOrDefault());
            WaitForQuiet();
            agent.Manager.OnStopPlugin();
            return exitCode;
        }

        public static int Run(Agent agent, string command, string argument)
        {
            var manager = agent.Manager;
            switch (command)
            {
                case "start":
                    Print("GetAgentPluginInfo", manager.GetAgentPluginInfo());
                    Print("GetServiceTypeAsync", manager.GetServiceTypeAsync().Result);
                    manager.NotifyAsync(new BaseCommand { CommandName = "Ping" }).Wait();
                    manager.NotifyAsync(new MessageResponse { ResponseData = "Ping" }).Wait();
                    Print("NotifyAsync", "done");
                    return 0;
                case "td":
                    manager.ProcessRemediationAsync(new List<RemoteActionTriggerdSource> { RemoteActionTriggerdSource.ThreatDefence }).Wait();
                    Print("ProcessRemediationAsync", "done");
                    return 0;
                case "va" when argument != null:
                    manager.ProcessRemediationAsync(new List<RemoteActionTriggerdSource> { RemoteActionTriggerdSource.VulAlert }, argument).Wait();
                    Print("ProcessRemediationAsync", "done");
                    return 0;
                case "run" when argument != null:
                    manager.ProcessRemediationAsync(argument.Split(',', StringSplitOptions.RemoveEmptyEntries | StringSplitOptions.TrimEntries).ToList()).Wait();
                    Print("ProcessRemediationAsync", "done");
                    return 0;
                case "step" when argument != null:
                    Print("ProcessIntermediateStepAsync", manager.ProcessIntermediateStepAsync(argument).Result);
                    return 0;
                case "push" when argument != null:
                    manager.PushRemediationOnceAgainAsync(argument).Wait();
                    Print("PushRemediationOnceAgainAsync", AgentState.Load().Notifications.FirstOrDefault(n => n.Notification?.NotificationTypeId == argument));
                    return 0;
                case "expire" when argument != null:
                    var stored = AgentState.Load().Notifications.FirstOrDefault(n => n.Notification?.NotificationTypeId == argument);
                    if (stored?.Notification != null)
                        manager.HandleRemediationExpiredPersistenceDuration(stored.Notification);
                    Print("HandleRemediationExpiredPersistenceDuration", stored?.Notification == null ? "no notification" : "done");
                    return 0;
                case "takeover" when argument != null:
                    Print("GetRemediationTakeOverDetailsAsync", manager.GetRemediationTakeOverDetailsAsync(argument).Result);
                    return 0;
                case "secondary" when argument != null:
                    Print("ProcessRemediationSecondaryBtnRequestAsync", manager.ProcessRemediationSecondaryBtnRequestAsync(argument).Result);
                    return 0;
                case "primary" when argument != null:
                    Print("ProcessRemediationPrimaryBtnWithoutUIRequestAsync", manager.ProcessRemediationPrimaryBtnWithoutUIRequestAsync(argument).Result);
                    return 0;
                case "delete-all":
                    Print("DeleteAllRemediationNotificationsAsync", manager.DeleteAllRemediationNotificationsAsync().Result);
                    return 0;
                case "event" when argument != null:
                    Print("event " + argument, agent.RaiseEvent(argument) ? "handled" : "no handler");
                    return 0;
                default:
                    Console.WriteLine(Usage);
                    return 2;
            }
        }

        private static void Print(string call, object value)
            => Console.WriteLine($"{call}: {(value is string text ? text : JsonSerializer.Serialize(value, value?.GetType() ?? typeof(object), PrintOptions))}");

        /// <summary>Some steps go on in the background (chained steps, retries); waits until nothing has been logged for two seconds and no thread-pool worker is busy (a script's first compile logs nothing for about that long).</summary>
        private static void WaitForQuiet()
        {
            static int BusyWorkers() { ThreadPool.GetMaxThreads(out int max, out _); ThreadPool.GetAvailableThreads(out int available, out _); return max - available; }
            for (int i = 0; i < 120 && (DateTime.UtcNow - Torritix.SupportAssist.Client.Logger.LogManager.LastWriteUtc < TimeSpan.FromSeconds(2) || BusyWorkers() > 0); i++)
                Thread.Sleep(500);
        }
    }
}
