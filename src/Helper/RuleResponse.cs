using System;
using System.Collections.Generic;
using System.Text.Json.Serialization;

namespace Torritix.SupportAssist.Client.Plugin.SupportAssistRemediation.Helper
{
    /// <summary>
    /// Whether a rule runs once or repeats.
    /// </summary>
    public enum RemediationOccurance
    {
        None,
        Once,
        Repeated
    }

    /// <summary>
    /// How often a repeated rule runs.
    /// </summary>
    public enum RemediationFrequency
    {
        None,
        Daily,
        Weekly
    }

    /// <summary>
    /// The script language of a rule; PS is PowerShell, CS is C# script.
    /// </summary>
    public enum RemediationLanguage
    {
        None,
        PS,
        CS
    }

    /// <summary>
    /// One rule of a rules response; the lowercase property names follow the incoming field names.
    /// Source is set by the plug-in, not read from the response.
    /// </summary>
    public class RuleResponse
    {
        public string id { get; set; }

        public int scriptId { get; set; }

        public RemediationLanguage language { get; set; }

        public long scriptUpdated { get; set; }

        /// <summary>
        /// "true" or "false", as text.
        /// </summary>
        public string active { get; set; }

        public RemediationSchedule schedule { get; set; }

        public List<ParameterInputDetail> parameters { get; set; }

        public string version { get; set; }

        public string Source { get; set; }
    }

    /// <summary>
    /// When a rule runs; day is the day of the week, numbered as DayOfWeek (Sunday = 0).
    /// </summary>
    public class RemediationSchedule
    {
        public RemediationOccurance occurrence { get; set; }

        public RemediationFrequency frequency { get; set; }

        public int? day { get; set; }

        public DateTime? date { get; set; }

        public RemediationMeridiem timeOfDay { get; set; }
    }

    /// <summary>
    /// One input parameter of a rule.
    /// </summary>
    public class ParameterInputDetail
    {
        public string name { get; set; }

        public string type { get; set; }

        public string value { get; set; }

        [JsonPropertyName("operator")]
        public string Operator { get; set; }

        public string occurrence { get; set; }

        public string duration { get; set; }
    }
}
