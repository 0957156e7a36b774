# Sample PowerShell remediation whose validation writes to the error stream.
param($Globals)
if ($Globals.Action.NextMethodToExecute -ne 'AddOnInput') { Write-Error 'Sample validation failed'; return }
$result = [Torritix.SupportAssist.Client.DomainModel.Notification.NotificationInput]::new()
$result.AddOnName = 'Sample failing PowerShell remediation'
$result.MaxNumberOfFailure = 3
$result.LastMethodExecuted = 'AddOnInput'
$result.LastMethodExecutedStatus = $true
$result.NextMethodToExecute = 'ValidationResult'
$result.NextActionPeriod = 'Immediate'
$result
