// Stand-in for the agent's notification model: the step result a script returns and the notifications built from it.
using System;
using System.Collections.Generic;
using System.Text.Json.Serialization;

namespace Torritix.SupportAssist.Client.DomainModel.Notification
{
    public enum ENotificationStatus
    {
        New,
        Valid,
        InValid,
        Success,
        Failed,
        Completed,
        CompletedWithoutConsumer,
        Expired,
        Deleted,
        NotExecuted
    }

    public enum ENextActionPeriod
    {
        Immediate,
        In24Hours,
        Scheduled,
        InitiateNow
    }

    public enum NotificationType
    {
        Remediation,
        General
    }

    public enum ECampaignType
    {
        None,
        Remediation
    }

    /// <summary>The result of one script step; NextMethodToExecute names the next step.</summary>
    public class ActionResult
    {
        public string NextMethodToExecute { get; set; }
        public string LastMethodExecuted { get; set; }
        public bool LastMethodExecutedStatus { get; set; }
        public string ErrorMessage { get; set; }
        public ENextActionPeriod NextActionPeriod { get; set; }
        public double NextTriggerPointInHours { get; set; }
        public ENotificationStatus AddOnStatus { get; set; }
        public int? AddOnStatusCode { get; set; }
        public int NoOfClicks { get; set; }
        public List<object> AddOnData { get; set; }

        /// <summary>The compiled C# script kept between steps; never serialized.</summary>
        [JsonIgnore]
        public object ScriptState { get; set; }
    }

    /// <summary>What the first step returns: the definition stored for the remediation.</summary>
    public class NotificationInput : ActionResult
    {
        public string AddOnName { get; set; }
        public DateTime ExpiryDate { get; set; }
        public ECampaignType CampaignType { get; set; }
        public int MaxNumberOfSuccess { get; set; }
        public int MaxNumberOfFailure { get; set; }
        public bool ExecuteOnSuccess { get; set; }
    }

    public class NotificationBehavior : ActionResult
    {
        public NotificationType NotificationType { get; set; }
        public string NotificationTypeId { get; set; }
        public string Title { get; set; }
        public string Message { get; set; }
    }

    public class TakeOverNotificationDetails : ActionResult
    {
        public string NotificationTypeId { get; set; }
        public string Content { get; set; }
    }

    public class AddOnDetails
    {
        public string ID { get; set; }
        public string Name { get; set; }
        public bool IsValid { get; set; }
        public string Status { get; set; }
        public string StatusCode { get; set; }
        public Dictionary<string, string> Details { get; set; }
    }
}
