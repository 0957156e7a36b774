# Sample PowerShell remediation: a definition, a validation, then a scheduled follow-up.
param($Globals)
$step = $Globals.Action.NextMethodToExecute
if ($step -eq 'AddOnInput') {
    $result = [Torritix.SupportAssist.Client.DomainModel.Notification.NotificationInput]::new()
    $result.AddOnName = 'Sample PowerShell remediation'
    $result.ExpiryDate = [DateTime]::Now.AddDays(30)
    $result.MaxNumberOfSuccess = 3
    $result.MaxNumberOfFailure = 3
    $result.NextMethodToExecute = 'ValidationResult'
    $result.NextActionPeriod = 'Immediate'
} else {
    $result = [Torritix.SupportAssist.Client.DomainModel.Notification.ActionResult]::new()
    $result.AddOnStatus = 'Valid'
    $result.NextMethodToExecute = 'HandleSecondaryButtonClick'
    $result.NextActionPeriod = 'Scheduled'
    $result.NextTriggerPointInHours = 24
    $result.AddOnData = [System.Collections.Generic.List[object]]::new()
    $result.AddOnData.Add("ServiceTag=$($Globals.DeviceDetails.ServiceTag)")
}
$result.LastMethodExecuted = $step
$result.LastMethodExecutedStatus = $true
$result
