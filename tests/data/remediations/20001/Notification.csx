// Sample remediation: each entry point answers one step of the remediation.
Func<Globals, object> Invoke = g =>
{
    string id = "20001";
    switch (g.Action.NextMethodToExecute)
    {
        case "AddOnInput":
            return new NotificationInput
            {
                AddOnName = "Sample disk clean-up", ExpiryDate = DateTime.Now.AddDays(30), CampaignType = ECampaignType.Remediation,
                MaxNumberOfSuccess = 3, MaxNumberOfFailure = 3, LastMethodExecuted = "AddOnInput", LastMethodExecutedStatus = true,
                NextMethodToExecute = "ValidationResult", NextActionPeriod = ENextActionPeriod.Immediate
            };
        case "ValidationResult":
            return new ActionResult
            {
                LastMethodExecuted = "ValidationResult", LastMethodExecutedStatus = true, AddOnStatus = ENotificationStatus.Valid,
                NextMethodToExecute = "NotificationBehavior", NextActionPeriod = ENextActionPeriod.Immediate
            };
        case "NotificationBehavior":
            return new NotificationBehavior
            {
                NotificationType = NotificationType.Remediation, NotificationTypeId = id, Title = "Free up disk space",
                Message = $"Disk space is low on {g.DeviceDetails?.ServiceTag}", LastMethodExecuted = "NotificationBehavior",
                LastMethodExecutedStatus = true, AddOnStatus = ENotificationStatus.Valid,
                NextMethodToExecute = "HandleSecondaryButtonClick", NextActionPeriod = ENextActionPeriod.Scheduled, NextTriggerPointInHours = 24
            };
        case "TakeOverNotificationDetails":
            return new TakeOverNotificationDetails
            {
                NotificationTypeId = id, Content = "Disk clean-up details", LastMethodExecuted = "TakeOverNotificationDetails",
                LastMethodExecutedStatus = true, AddOnStatus = ENotificationStatus.Valid, NextMethodToExecute = "HandleSecondaryButtonClick",
                NextActionPeriod = ENextActionPeriod.Scheduled, NextTriggerPointInHours = 24
            };
        case "HandleSecondaryButtonClick":
            return new ActionResult
            {
                LastMethodExecuted = "HandleSecondaryButtonClick", LastMethodExecutedStatus = true, AddOnStatus = ENotificationStatus.Valid,
                NoOfClicks = 1, NextMethodToExecute = "ValidationResult", NextActionPeriod = ENextActionPeriod.In24Hours, NextTriggerPointInHours = 24
            };
        case "HandlePrimaryButtonClickWithoutUI":
            return new ActionResult
            {
                LastMethodExecuted = "HandlePrimaryButtonClickWithoutUI", LastMethodExecutedStatus = true, AddOnStatus = ENotificationStatus.Success,
                NoOfClicks = 1, NextMethodToExecute = "None", NextActionPeriod = ENextActionPeriod.Scheduled
            };
        default:
            return new ActionResult { LastMethodExecuted = g.Action.NextMethodToExecute, LastMethodExecutedStatus = false, ErrorMessage = "Unknown step", NextMethodToExecute = "None", NextActionPeriod = ENextActionPeriod.In24Hours };
    }
};
