// Stand-in for the agent's own stores: the state that the agent's plug-ins answer from, kept in one JSON
// file that the person trying the plug-in edits. Saves write it back.
using System;
using System.Collections.Generic;
using System.IO;
using System.Text.Json;
using System.Text.Json.Serialization;
using Torritix.SupportAssist.Client.AgentContracts;
using Torritix.SupportAssist.Client.DomainModel;
using Torritix.SupportAssist.Client.DomainModel.Notification;

namespace Torritix.SupportAssist.Client.Utilities
{
    public class StoredNotification
    {
        public NotificationBehavior Notification { get; set; }
        public TakeOverNotificationDetails TakeOver { get; set; }
        public ENotificationStatus Status { get; set; }
        public DateTime ModifiedTime { get; set; }
        public bool IsClickFeedRequired { get; set; }
        public bool IsSilentPush { get; set; }
    }

    public class AgentState
    {
        private static readonly object Gate = new();
        private static readonly JsonSerializerOptions Options = new() { WriteIndented = true, Converters = { new JsonStringEnumConverter() } };

        /// <summary>The state file; relative paths inside it are resolved against its folder.</summary>
        public static string FilePath { get; set; } = "agent-state.json";

        public InstallDetails InstallDetails { get; set; } = new();
        public DeviceDetails DeviceDetails { get; set; } = new();
        public EProjectType SubClientType { get; set; }
        public bool FirstServiceStart { get; set; } = true;
        public string AccessToken { get; set; }
        public Dictionary<string, string> AppSettings { get; set; } = new();
        public Dictionary<string, bool> FeatureStates { get; set; } = new();
        public WarrantyDetails Warranty { get; set; }
        public List<WarrantyDetails> WarrantyList { get; set; } = new();
        public AssetDetails AssetDetails { get; set; }
        public bool IsAdmin { get; set; }
        public bool UIConnected { get; set; }
        public List<StateInfo> AppStates { get; set; } = new();
        public List<CleanFileDetails> CleanFiles { get; set; } = new();
        public Dictionary<string, string> Registry { get; set; } = new();
        /// <summary>The rules-server stand-in's address; downloads of relative paths are made from it.</summary>
        public string RulesServerUrl { get; set; }
        /// <summary>The folder the rules-server stand-in answers from.</summary>
        public string RulesFolder { get; set; } = "rules";
        /// <summary>The folder the file-upload stand-in writes each upload into.</summary>
        public string OutboxFolder { get; set; } = "outbox";
        /// <summary>Other agent data the script utilities read (hardware scan, alerts, driver scan, ...), by name.</summary>
        public Dictionary<string, JsonElement> Data { get; set; } = new();
        public Dictionary<string, SchedulerConfiguration> SchedulerJobs { get; set; } = new();
        public List<StoredNotification> Notifications { get; set; } = new();

        public static AgentState Load()
        {
            lock (Gate)
            {
                return File.Exists(FilePath) ? JsonSerializer.Deserialize<AgentState>(File.ReadAllText(FilePath), Options) : new AgentState();
            }
        }

        /// <summary>Loads the state, applies the change and writes it back, as one step.</summary>
        public static T Update<T>(Func<AgentState, T> change)
        {
            lock (Gate)
            {
                var state = Load();
                var result = change(state);
                File.WriteAllText(FilePath, JsonSerializer.Serialize(state, Options));
                return result;
            }
        }

        /// <summary>The named entry of Data, or the default when there is none.</summary>
        public T DataValue<T>(string name)
            => Data != null && Data.TryGetValue(name, out var value) ? value.Deserialize<T>(Options) : default;

        /// <summary>A path from the state file, resolved against the state file's folder.</summary>
        public static string Resolve(string path)
            => string.IsNullOrEmpty(path) ? path : Path.GetFullPath(Path.Combine(Path.GetDirectoryName(Path.GetFullPath(FilePath)), path));
    }
}
