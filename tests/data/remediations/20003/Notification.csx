// Sample remediation whose every step fails, for the failure paths.
Func<Globals, object> Invoke = g => new ActionResult { LastMethodExecuted = g.Action.NextMethodToExecute, LastMethodExecutedStatus = false, ErrorMessage = "Sample failure", NextMethodToExecute = "None", NextActionPeriod = ENextActionPeriod.In24Hours };
