using System;
using System.IO;
using System.Linq;
using System.Reflection;
using Microsoft.Data.Sqlite;
using Torritix.SupportAssist.Client.Plugin.SupportAssistRemediation;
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

        public AgentHarness(Action<AgentState> setup = null, string folder = null)
        {
            Folder = folder ?? Path.Combine(Path.GetTempPath(), "remediation-tests", Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(Folder);
            Environment.CurrentDirectory = Folder;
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
                    setup?.Invoke(state);
                    return true;
                });
            }
            Restart();
        }

        /// <summary>A new agent and plug-in over the same folder, as after a service restart.</summary>
        public SupportAssistRemediationManager Restart()
        {
            Agent?.Dispose();
            typeof(SupportAssistRemediationManager).Assembly
                .GetType("Torritix.SupportAssist.Client.Plugin.SupportAssistRemediation.Helper.RemediationUnityResolver")
                .GetField("instance", BindingFlags.NonPublic | BindingFlags.Static).SetValue(null, null);
            Agent = new Torritix.SupportAssist.Client.Agent.Agent();
            Agent.Start();
            return Agent.Manager;
        }

        public SupportAssistRemediationManager Manager => Agent.Manager;

        public object[][] Query(string sql)
        {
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

        public void Dispose() => Agent?.Dispose();
    }
}
