// Sample VA remediation: a definition, then a notification.
Func<Globals, object> Invoke = g => g.Action.NextMethodToExecute == "AddOnInput"
    ? new NotificationInput { AddOnName = "Sample VA fix", ExpiryDate = DateTime.Now.AddDays(7), MaxNumberOfSuccess = 1, MaxNumberOfFailure = 1,
        LastMethodExecuted = "AddOnInput", LastMethodExecutedStatus = true, NextMethodToExecute = "NotificationBehavior", NextActionPeriod = ENextActionPeriod.Immediate }
    : new NotificationBehavior { NotificationType = NotificationType.Remediation, NotificationTypeId = "20004", Title = "Sample VA fix",
        LastMethodExecuted = "NotificationBehavior", LastMethodExecutedStatus = true, AddOnStatus = ENotificationStatus.Valid, NextMethodToExecute = "None", NextActionPeriod = ENextActionPeriod.Scheduled };
