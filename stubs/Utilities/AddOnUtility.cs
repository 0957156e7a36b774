// Stand-in for the agent's add-on script utilities: the agent's part of what scripts get through
// Globals.Utilities, answering from the agent state and the plug-in stand-ins.
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Text.Json;
using Torritix.SupportAssist.Client.AgentContracts;
using Torritix.SupportAssist.Client.DomainModel;
using Torritix.SupportAssist.Client.DomainModel.DriverUpdate;
using Torritix.SupportAssist.Client.DomainModel.FullSysInfo;
using Torritix.SupportAssist.Client.DomainModel.Notification;
using Torritix.SupportAssist.Client.Logger;
using Torritix.SupportAssist.Client.SecurityHelper;
using Torritix.SupportAssist.Client.Utilities.Contracts;
using Torritix.SupportAssist.Client.XmlSchemaDefinition.Generated;

namespace Torritix.SupportAssist.Client.Utilities.AddOnUtility
{
    /// <summary>CSX and UserDefinedCode name the C# script kind, PS1 and InternalExternalCode the PowerShell kind.</summary>
    public enum AddonFileType
    {
        None,
        CSX,
        PS1,
        UserDefinedCode = CSX,
        InternalExternalCode = PS1
    }

    public static class ScriptConstant
    {
        public const string CsxScriptFileName = "Notification.csx";
        public const string PowershellScriptFileName = "Notification.ps1";
    }

    public enum UploadAddOnInfoDetails
    {
        MethodLastExecuted,
        FailedAttempt,
        Details
    }

    public class FileCheckSum
    {
        public string Checksum { get; set; }
        public string FileName { get; set; }
        public string NotificationId { get; set; }
    }

    public class CabFileDetails
    {
        public string NotificationId { get; set; }
        public List<string> Files { get; set; }
    }

    public static class ScriptUtilityProvider
    {
        private static readonly ILogger Logger = LogManager.GetLogger(typeof(ScriptUtilityProvider));

        private static AgentState State => AgentState.Load();

        public static string ReadScript(string scriptPath) => File.Exists(scriptPath) ? File.ReadAllText(scriptPath) : null;

        public static bool CheckForUIBusy(ICentralDataStore centralDataStore) => State.AppStates.Any(s => s.IsUIBusy);

        public static bool IsServiceBusy(ICentralDataStore centralDataStore) => State.AppStates.Any(s => s.IsServiceBusy);

        public static HistorySummary Get90DaysHistorySummaryforSOG(IUIPlugin ui) => State.DataValue<HistorySummary>("HistorySummary") ?? new HistorySummary();

        public static void InitiateOsRecoverySetupStatus(IUIPlugin ui) => AgentState.Update(s => s.Registry["OsRecoverySetupInitiated"] = "true");

        public static object GetDynamicData(string tableName, ICentralDataStore centralDataStore) => State.DataValue<JsonElement?>(tableName);

        public static SysInfoModel GetFull_sysinfo_Object(ICentralDataStore centralDataStore) => State.DataValue<SysInfoModel>("SysInfo");

        public static string GetIotScanName(IIotPlugin iot) => State.DataValue<string>("IotScanName");

        public static ESoftwareScanType GetScanTypewhichHasOptimizationsAvailable(ICentralDataStore centralDataStore) => State.DataValue<ESoftwareScanType>("OptimizationsAvailable");

        public static WarrantyDetails GetWarrantyDetailsBeforeExpiry(IWarranty warranty)
            => State.WarrantyList.Where(w => w.EndDate >= DateTime.Today).OrderBy(w => w.EndDate).FirstOrDefault();

        public static bool IsAlertDetailsPresentForCaseId(string caseId, ICentralDataStore centralDataStore)
            => (State.DataValue<List<string>>("AlertCaseIds") ?? new()).Contains(caseId);

        public static bool IsOpenCasesExists(IAlertManagement alertManagement) => (State.DataValue<List<string>>("OpenCases") ?? new()).Count > 0;

        private static string TextFromFolder(string addOnId, EFeaurePath featurePath, string pattern)
        {
            string folder = Path.Combine(FolderPath.GetFolderPath(featurePath, State.InstallDetails?.ProgramDataDir), addOnId);
            string file = Directory.Exists(folder) ? Directory.EnumerateFiles(folder, pattern, SearchOption.AllDirectories).FirstOrDefault() : null;
            return file == null ? null : File.ReadAllText(file);
        }

        public static string GetTakeoverHtmlContents(string addOnId, ICentralDataStore centralDataStore, EFeaurePath featurePath)
            => TextFromFolder(addOnId, featurePath, "*.html");

        public static CustomLocale GetAddOnWacInfoDetails(string addOnId, ICentralDataStore centralDataStore, EFeaurePath featurePath)
        {
            string json = TextFromFolder(addOnId, featurePath, "*.json");
            if (json == null)
                return null;
            string language = State.AppSettings.GetValueOrDefault(nameof(EAppSetting.ApplicationLanguage));
            return new CustomLocale { Language = language, Texts = JsonSerializer.Deserialize<Dictionary<string, string>>(json) };
        }

        public static (bool, int) LaunchProcessInUserContext(string fileName, string arguments, bool waitForExit, IServiceWindowLauncher launcher)
        {
            try
            {
                return (true, StartProcess(fileName, arguments, waitForExit, launcher, null, null));
            }
            catch (Exception ex)
            {
                Logger.Error($"Launch of {fileName} failed: {ex.Message}");
                return (false, -1);
            }
        }

        public static int StartProcess(string fileName, string arguments, bool waitForExit, IServiceWindowLauncher launcher, string runAs, string workingDirectory)
        {
            var info = new ProcessStartInfo(fileName, arguments ?? string.Empty) { UseShellExecute = false };
            if (!string.IsNullOrEmpty(workingDirectory))
                info.WorkingDirectory = workingDirectory;
            using var process = Process.Start(info);
            if (!waitForExit)
                return 0;
            process.WaitForExit();
            return process.ExitCode;
        }

        /// <summary>Stand-in: the device is not restarted; the request is logged and kept in the agent state.</summary>
        public static void RestartSystem(IProcessUtility processUtility, int delayInSeconds)
        {
            Logger.Info($"Restart of the system asked for in {delayInSeconds} seconds");
            AgentState.Update(s => s.Registry["RestartRequestedInSeconds"] = delayInSeconds.ToString());
        }

        public static bool UploadDebugLogs(List<string> filePaths, IFileUpload fileUpload)
        {
            var existing = (filePaths ?? new()).Where(File.Exists).ToList();
            return existing.Count > 0 && existing.All(f => fileUpload.UploadAsync("debuglog-" + Path.GetFileName(f), File.ReadAllText(f)).GetAsyncResult());
        }

        public static bool UploadAddOnInfo(AddOnDetails details, IFileUpload fileUpload, EClientInfoUploadReason reason)
            => fileUpload != null && fileUpload.UploadAsync($"addon-{details.ID}-{reason}.json", JsonSerializer.Serialize(new { Reason = reason.ToString(), AddOn = details })).GetAsyncResult();

        public static bool UploadOobeCollections(IFileUpload fileUpload)
            => fileUpload != null && fileUpload.UploadAsync("oobe-collections.json", JsonSerializer.Serialize(State.DataValue<JsonElement?>("OobeCollections"))).GetAsyncResult();

        /// <summary>Runs the statements through the UnitOfWork of the named data-access type, found in the loaded assemblies.</summary>
        public static bool ProcessSupportAssistDbUpdate(SupportAssistDB db, IEnumerable<string> sqlQueries, Type pluginType, string dataAccessTypeName, Type unitOfWorkOpenType)
        {
            var unitOfWork = OpenUnitOfWork(db, pluginType, dataAccessTypeName, unitOfWorkOpenType);
            if (unitOfWork == null)
                return false;
            unitOfWork.BeginTransaction();
            try
            {
                foreach (string sql in sqlQueries)
                    unitOfWork.RunSqlQuery(sql);
                unitOfWork.CommitTransaction();
                return true;
            }
            catch (Exception ex)
            {
                unitOfWork.RollbackTransaction();
                Logger.Error($"Update of {db} failed: {ex.Message}");
                return false;
            }
        }

        public static List<object> ProcessSupportAssistDbRead(SupportAssistDB db, string sqlQuery, Type pluginType, string dataAccessTypeName, Type unitOfWorkOpenType)
        {
            var unitOfWork = OpenUnitOfWork(db, pluginType, dataAccessTypeName, unitOfWorkOpenType);
            if (unitOfWork == null)
                return null;
            unitOfWork.BeginTransaction();
            try
            {
                List<object> rows = ((IEnumerable<object>)unitOfWork.ReadSqlQuery(sqlQuery)).ToList();
                unitOfWork.CommitTransaction();
                return rows;
            }
            catch (Exception ex)
            {
                unitOfWork.RollbackTransaction();
                Logger.Error($"Read of {db} failed: {ex.Message}");
                return null;
            }
        }

        private static dynamic OpenUnitOfWork(SupportAssistDB db, Type pluginType, string dataAccessTypeName, Type unitOfWorkOpenType)
        {
            Type owner = pluginType?.Assembly.GetType(dataAccessTypeName)
                         ?? AppDomain.CurrentDomain.GetAssemblies().Select(a => a.GetType(dataAccessTypeName)).FirstOrDefault(t => t != null);
            if (owner == null)
            {
                Logger.Error($"No data access type {dataAccessTypeName} is loaded for {db}");
                return null;
            }
            string dbFile = db == SupportAssistDB.SupportAssistRemediation ? "RemediationManager.db" : db + ".db";
            return Activator.CreateInstance(unitOfWorkOpenType.MakeGenericType(owner), dbFile, false);
        }

        public static bool VerifyFileSignature(string filePath, ICertificateUtility certificateUtility) => certificateUtility.IsSignedByTrustedPublisher(filePath);

        public static bool DeleteFiles(string path)
        {
            try
            {
                if (Directory.Exists(path))
                    Directory.Delete(path, true);
                else if (File.Exists(path))
                    File.Delete(path);
                else
                    return false;
                return true;
            }
            catch (Exception ex)
            {
                Logger.Error($"Delete of {path} failed: {ex.Message}");
                return false;
            }
        }

        public static bool CheckIsAddOnValid(string status)
            => Enum.TryParse(status, out ENotificationStatus value) && value is not (ENotificationStatus.InValid or ENotificationStatus.Failed or ENotificationStatus.Expired or ENotificationStatus.Deleted or ENotificationStatus.NotExecuted);

        public static void ScriptLogging(LogLevel level, string content)
        {
            switch (level)
            {
                case LogLevel.Error: Logger.Error(content); break;
                case LogLevel.Warning: Logger.Warning(content); break;
                case LogLevel.Info: Logger.Info(content); break;
                default: Logger.Debug(content); break;
            }
        }

        public static string GetResouceValue(string key, string language) => Resource.Resources.Get(key, language);

        public static ELob GetLOBDetails(string deviceModel)
            => (State.DataValue<Dictionary<string, ELob>>("ModelLob") ?? new()).TryGetValue(deviceModel ?? string.Empty, out var lob) ? lob : ELob.Unknown;

        public static List<object> GenerateAddOnMessage(string message) => new() { new Dictionary<string, string> { { "Message", message } } };

        public static string ReadAddOnDataKeyValue(string addOnData, string key)
        {
            if (string.IsNullOrWhiteSpace(addOnData))
                return null;
            using var document = JsonDocument.Parse(addOnData);
            var items = document.RootElement.ValueKind == JsonValueKind.Array ? document.RootElement.EnumerateArray().ToList() : new() { document.RootElement };
            foreach (var item in items)
                if (item.ValueKind == JsonValueKind.Object && item.TryGetProperty(key, out var value))
                    return value.ValueKind == JsonValueKind.String ? value.GetString() : value.GetRawText();
            return null;
        }

        public static bool IsProjectAndSubClientMatch(ICentralDataStore centralDataStore, EProjectType project) => centralDataStore.GetSubClientTypeAsync().GetAsyncResult() == project;

        public static bool SaveCdsAppSettingValue(EAppSetting key, string value, bool needsEncryption, ICentralDataStore centralDataStore)
            => AgentState.Update(s => { s.AppSettings[key.ToString()] = value; return true; });

        public static string ReadCdsAppSettingValue(EAppSetting key, ICentralDataStore centralDataStore) => centralDataStore.GetAppSettingsValueAsync(key).GetAsyncResult();

        public static string GetLatestDdvSummaryFilePath()
        {
            string folder = AgentState.Resolve(State.DataValue<string>("DdvFolder") ?? "ddv");
            return Directory.Exists(folder) ? new DirectoryInfo(folder).GetFiles("*.json").OrderByDescending(f => f.LastWriteTimeUtc).FirstOrDefault()?.FullName : null;
        }

        public static DCSA_Summary_Log GetDDVFileSummaryInfo()
        {
            string file = GetLatestDdvSummaryFilePath();
            return file == null ? null : JsonSerializer.Deserialize<DCSA_Summary_Log>(File.ReadAllText(file));
        }

        public static (bool, DCSA_Summary_LogSoftware_InventoryApplication) IsApplicationExistsInDdvSummaryFile(IEnumerable<string> applicationList, bool searchByExactWord)
        {
            var app = GetDDVFileSummaryInfo()?.Applications.FirstOrDefault(a => applicationList.Any(name => searchByExactWord
                ? string.Equals(a.Name, name, StringComparison.OrdinalIgnoreCase)
                : a.Name?.Contains(name, StringComparison.OrdinalIgnoreCase) == true));
            return (app != null, app);
        }

        public static string GetUserProfileAppDataPath() => Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData);

        /// <summary>Stand-in: the registry is the Registry map of the agent state, keyed "path\name".</summary>
        public static (bool, object) ReadRegistryKey(string registryPath, string propertyName)
            => State.Registry.TryGetValue($"{registryPath}\\{propertyName}", out string value) ? (true, value) : (false, null);

        public static bool WriteToJsonFile(string filePath, object obj)
        {
            try
            {
                File.WriteAllText(filePath, JsonSerializer.Serialize(obj));
                return true;
            }
            catch (Exception ex)
            {
                Logger.Error($"Write of {filePath} failed: {ex.Message}");
                return false;
            }
        }

        public static IEnumerable<HardwareDiagResults> GetHardwareScanDetails(ICentralDataStore centralDataStore) => State.DataValue<List<HardwareDiagResults>>("HardwareScan") ?? new();

        public static bool IsActionableHardwareFailureExists(ICentralDataStore centralDataStore)
            => GetHardwareScanDetails(centralDataStore).Any(r => string.Equals(r.Result, "Failed", StringComparison.OrdinalIgnoreCase));

        public static bool IsPowerAdapterConnected(ICentralDataStore centralDataStore) => State.DataValue<bool>("PowerAdapterConnected");

        public static bool IsDriverInstallFailedDueToResultCode(DriverUpdateProgressResponse response, string resultCode, IDriverManager driverManager)
            => response != null && string.Equals(response.ResultCode, resultCode, StringComparison.OrdinalIgnoreCase);

        public static List<PupGroup> GetAntiVirusPupDetails(ICentralDataStore centralDataStore) => State.DataValue<List<PupGroup>>("PupGroups") ?? new();

        public static List<DriverScanDetails> GetLastScanDriverDetails(ICentralDataStore centralDataStore) => State.DataValue<List<DriverScanDetails>>("DriverScan") ?? new();

        public static string GetUtcDateFormatString() => DateTime.UtcNow.ToString("yyyy-MM-ddTHH:mm:ss.fffZ");
    }
}

namespace Torritix.SupportAssist.Client.Utilities.Resource
{
    /// <summary>The agent's localized texts: the "Resources" map of the agent state, keyed "language:key", falling back to the key.</summary>
    public static class Resources
    {
        public static string Get(string key, string language)
        {
            var texts = AgentState.Load().DataValue<Dictionary<string, string>>("Resources") ?? new();
            return texts.TryGetValue($"{language}:{key}", out string text) ? text : texts.GetValueOrDefault(key, key);
        }
    }
}
