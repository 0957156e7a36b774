// Sample remediation whose chained ValidationResult step returns nothing, for the failure paths.
Func<Globals, object> Invoke = g => g.Action.NextMethodToExecute != "AddOnInput" ? null : new NotificationInput
{
    AddOnName = "Sample failing remediation", ExpiryDate = DateTime.Now.AddDays(30), MaxNumberOfSuccess = 3, MaxNumberOfFailure = 3,
    LastMethodExecuted = "AddOnInput", LastMethodExecutedStatus = true, NextMethodToExecute = "ValidationResult", NextActionPeriod = ENextActionPeriod.Immediate
};
