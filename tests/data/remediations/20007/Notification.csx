// Sample remediation that tries the script utilities by group; its ValidationResult step returns what they answered in AddOnData.
Func<Globals, object> Invoke = g =>
{
    var u = g.Utilities;
    if (g.Action.NextMethodToExecute == "AddOnInput")
        return new NotificationInput { AddOnName = "Utilities sample", ExpiryDate = DateTime.Now.AddDays(1), MaxNumberOfSuccess = 1, MaxNumberOfFailure = 1,
            LastMethodExecuted = "AddOnInput", LastMethodExecutedStatus = true, NextMethodToExecute = "ValidationResult", NextActionPeriod = ENextActionPeriod.Immediate };
    var got = new List<object>
    {
        // a. the remediation's own records
        $"Input.Occurance={u.GetInputDetails("20007")?.Occurance}",
        $"IsRemediationFrequencyRepeated={u.IsRemediationFrequencyRepeated("20007")}",
        $"IsScheduleDetailsAvailable={u.IsScheduleDetailsAvailable("20007")}",
        $"NextTriggerPointInHour={u.GetNextTriggerPointInHour("20007")}",
        $"RemediationName={u.GetRemediationDetails("20007")?.RemediationName}",
        $"CheckIsRemediationValid(Failed)={u.CheckIsRemediationValid("Failed")}",
        $"ReadRemediationDataKeyValue={u.ReadRemediationDataKeyValue("[{\"Message\":\"hello\"}]", "Message")}",
        // b. the databases
        $"ReadSupportAssistDB={u.ReadSupportAssistDB(SupportAssistDB.SupportAssistRemediation, "select count(*) from InputDetails")?.FirstOrDefault()}",
        // c. notifications and texts
        $"GetNotificationBehaviorDetails={u.GetNotificationBehaviorDetails("20007")?.NotificationTypeId}",
        $"GetResouceValue={u.GetResouceValue("Greeting", g.SALanguage)}",
        // d. files, processes and the system
        $"Download={u.Download("remediations/SupportAssistRemediation.cab", "downloads/SupportAssistRemediation.cab") ?? "ok"}",
        $"WriteToJsonFile={u.WriteToJsonFile("downloads/sample.json", new { g.DeviceDetails.ServiceTag })}",
        $"StartProcess={u.StartProcess("true", "", true)}",
        $"ReadRegistryKey={u.ReadRegistryKey("HKLM\\Software\\Sample", "Value").Item2}",
        $"UtcDate={u.GetUtcDateFormatString().Length}",
        // e. uploads
        $"UploadDebugLogs={u.UploadDebugLogs(new List<string> { "downloads/sample.json" })}",
        // f. agent state
        $"IsServiceBusy={u.IsServiceBusy()}",
        $"ReadCdsAppSettingValue={u.ReadCdsAppSettingValue(EAppSetting.ApplicationLanguage)}",
        $"IsProjectAndSubClientMatch={u.IsProjectAndSubClientMatch(EProjectType.Consumer)}",
        $"HardwareScanDetails={u.GetHardwareScanDetails().Count()}",
        // g. software optimization
        $"RunSoftwareOptimization={u.RunSoftwareOptimization(EApiMessageId.RemediationSreCleanFileScan)?.DeletedFiles}",
    };
    u.ScriptLogging(LogLevel.Info, "Utilities sample: " + string.Join("; ", got));
    return new ActionResult { LastMethodExecuted = "ValidationResult", LastMethodExecutedStatus = true, AddOnStatus = ENotificationStatus.Valid,
        AddOnData = got, NextMethodToExecute = "None", NextActionPeriod = ENextActionPeriod.Scheduled };
};
