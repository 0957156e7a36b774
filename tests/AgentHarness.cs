/*
 * Builds one isolated agent per test. Each harness gets a new temporary folder that becomes the
 * process's current directory. The folder receives copies of the plug-in assemblies and a state
 * file seeded with default install, device, settings, feature and rules-server values, which a
 * setup callback can override. Restart clears the plug-in resolver's static instance by reflection
 * and starts a new Agent over the same folder. Tests then stage rules and a gcab cabinet with
 * UseRules, poll background work with Eventually, and read the plug-in's SQLite database through
 * Query and Setting. Parallel tests are disabled because the harness changes process-wide state:
 * the current directory, AgentState.FilePath and that static instance.
 */
using System;
using System.IO;
using System.Linq;
using System.Reflection;
using Microsoft.Data.Sqlite;
using Torritix.SupportAssist.Client.DomainModel;
using Torritix.SupportAssist.Client.Plugin.SupportAssistRemediation;
using Torritix.SupportAssist.Client.Plugin.SupportAssistRemediation.Interface;
using Torritix.SupportAssist.Client.Utilities;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Remediation.Tests
{
    /// <summary>
    /// An agent stand-in in a folder of its own: state file, database and remediation folder. The
    /// plug-in's container is a process-wide singleton, so it is dropped before each agent is built.
    /// </summary>
    public sealed class AgentHarness : IDisposable
    {
        public string Folder { get; }
        public Torritix.SupportAssist.Client.Agent.Agent Agent { get; private set; }

        /// <summary>
        /// Passing an existing folder reuses its state file, which the existence check below then
        /// leaves untouched, so setup is not invoked in that case.
        /// </summary>
        public AgentHarness(Action<AgentState> setup = null, string folder = null)
        {
            Folder = folder ?? Path.Combine(Path.GetTempPath(), "remediation-tests", Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(Folder);
            // Relative paths in the stubs, such as relative download targets passed to
            // Path.GetFullPath, resolve against this folder.
            Environment.CurrentDirectory = Folder;
            // The agent runs in its install folder, where the PowerShell path finds these assemblies.
            foreach (string dll in new[] { "DomainModel", "Utilities", "Plugin.Notification", "Plugin.SupportAssistRemediation" })
                File.Copy(Path.Combine(AppContext.BaseDirectory, $"Torritix.SupportAssist.Client.{dll}.dll"), Path.Combine(Folder, $"Torritix.SupportAssist.Client.{dll}.dll"), true);
            // Must be set before the Update call below so the seeded state is written into this
            // harness's folder and not a previous one.
            AgentState.FilePath = Path.Combine(Folder, "agent-state.json");
            if (!File.Exists(AgentState.FilePath))
            {
                AgentState.Update(state =>
                {
                    state.InstallDetails = new() { Version = "4.0.0", Build = "PROD", ProgramDataDir = "programdata" };
                    state.DeviceDetails = new() { ServiceTag = "TESTTAG" };
                    state.AccessToken = "test-jwt";
                    state.AppSettings["Privacy"] = "true";
                    state.AppSettings["ApplicationLanguage"] = "en-US";
                    state.FeatureStates["SupportAssistRemediation"] = true;
                    state.RulesServerUrl = "http://127.0.0.1:5080/";
                    state.RulesFolder = "rules";
                    // Runs after every default is assigned, so a test can override any of them.
                    setup?.Invoke(state);
                    return true;
                });
            }
            Restart();
        }

        /// <summary>An agent whose threat-defence run has started the sample remediation 20001.</summary>
        public static AgentHarness Started()
        {
            var harness = new AgentHarness();
            harness.UseRules(null, "20001");
            // Blocks until the threat-defence run completes, so the caller gets an agent whose
            // remediation 20001 has already been started.
            harness.Manager.ProcessRemediationAsync(new System.Collections.Generic.List<RemoteActionTriggerdSource> { RemoteActionTriggerdSource.ThreatDefence }).Wait();
            return harness;
        }

        /// <summary>A new agent and plug-in over the same folder, as after a service restart.</summary>
        public SupportAssistRemediationManager Restart()
        {
            // The old agent is disposed before the singleton is cleared, so the two plug-in
            // instances never run side by side.
            Agent?.Dispose();
            // Nulls the private static field instance so the next agent builds a fresh container.
            // If that type or field is renamed, GetType or GetField returns null and this line
            // throws a NullReferenceException.
            typeof(SupportAssistRemediationManager).Assembly
                .GetType("Torritix.SupportAssist.Client.Plugin.SupportAssistRemediation.Helper.RemediationUnityResolver")
                .GetField("instance", BindingFlags.NonPublic | BindingFlags.Static).SetValue(null, null);
            Agent = new Torritix.SupportAssist.Client.Agent.Agent();
            Agent.Start();
            return Agent.Manager;
        }

        public SupportAssistRemediationManager Manager => Agent.Manager;

        /// <summary>What scripts get as Globals.Utilities, from the plug-in's container.</summary>
        public IUtilityProvider Utilities
        {
            get
            {
                // Reads the public Instance and ServiceProvider properties by reflection. The
                // result is null if the container has no IUtilityProvider registered.
                var resolverType = typeof(SupportAssistRemediationManager).Assembly.GetType("Torritix.SupportAssist.Client.Plugin.SupportAssistRemediation.Helper.RemediationUnityResolver");
                var resolver = resolverType.GetProperty("Instance", BindingFlags.Public | BindingFlags.Static).GetValue(null);
                var services = (IServiceProvider)resolverType.GetProperty("ServiceProvider").GetValue(resolver);
                return (IUtilityProvider)services.GetService(typeof(IUtilityProvider));
            }
        }

        public static string DataFolder => Path.Combine(AppContext.BaseDirectory, "data");

        /// <summary>
        /// Same name as the RulesFolder value seeded into the state.
        /// </summary>
        public string RulesFolder => Path.Combine(Folder, "rules");

        /// <summary>Puts the rules (the sample's when none are given) and a cabinet of the given sample folders into the rules folder.</summary>
        public void UseRules(string rulesJson = null, params string[] cabFolders)
        {
            Directory.CreateDirectory(RulesFolder);
            File.WriteAllText(Path.Combine(RulesFolder, "rules.json"), rulesJson ?? File.ReadAllText(Path.Combine(DataFolder, "rules", "rules.json")));
            string cab = Path.Combine(RulesFolder, "SupportAssistRemediation.cab");
            // File.Delete does not throw when the file is absent. Clearing the old cabinet means a
            // call with no folders leaves no cabinet at all.
            File.Delete(cab);
            if (cabFolders.Length == 0)
                return;
            // Running gcab in data/remediations stores entries by relative path, so folder 20001
            // holding a.ps1 yields the entry 20001/a.ps1. That matches the id/ prefix that
            // CabExtractor filters on. Directory.GetFiles is not recursive, so nested subfolders
            // are left out.
            var info = new System.Diagnostics.ProcessStartInfo("gcab") { WorkingDirectory = Path.Combine(DataFolder, "remediations") };
            info.ArgumentList.Add("-c");
            info.ArgumentList.Add(cab);
            foreach (string file in cabFolders.SelectMany(f => Directory.GetFiles(Path.Combine(info.WorkingDirectory, f))))
                info.ArgumentList.Add(Path.GetRelativePath(info.WorkingDirectory, file));
            // Waits for gcab to exit so the cabinet is complete before the test continues; its
            // exit code is not checked.
            System.Diagnostics.Process.Start(info).WaitForExit();
        }

        /// <summary>Waits up to 30 seconds for work the plug-in does in the background.</summary>
        public static bool Eventually(Func<bool> condition)
        {
            // 300 checks spaced 100 ms apart give the 30-second limit. After the last failed check
            // it returns false without sleeping again.
            for (int i = 0; i < 300; i++)
            {
                if (condition())
                    return true;
                System.Threading.Thread.Sleep(100);
            }
            return false;
        }

        /// <summary>
        /// SingleOrDefault gives null when no row matches and throws when more than one does. A
        /// non-text value also yields null through the as cast.
        /// </summary>
        public string Setting(string key)
            => Query($"select Value from RemediationSettings where Key='{key}'").Select(r => r[0] as string).SingleOrDefault();

        public object[][] Query(string sql)
        {
            // Pooling=False means the database file is released as soon as this connection is
            // disposed, so a restarted agent can open it.
            using var connection = new SqliteConnection($"Data Source={Path.Combine(Folder, "RemediationManager.db")};Pooling=False");
            connection.Open();
            using var command = connection.CreateCommand();
            command.CommandText = sql;
            using var reader = command.ExecuteReader();
            var rows = new System.Collections.Generic.List<object[]>();
            while (reader.Read())
                rows.Add(Enumerable.Range(0, reader.FieldCount).Select(reader.GetValue).ToArray());
            return rows.ToArray();
        }

        /// <summary>
        /// Stops the agent only; the temporary folder and its files stay on disk.
        /// </summary>
        public void Dispose() => Agent?.Dispose();
    }
}
