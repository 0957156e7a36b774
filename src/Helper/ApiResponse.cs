/*
 * Data holder pairing a version string with a list of RuleResponse rules.
 */
using System.Collections.Generic;

namespace Torritix.SupportAssist.Client.Plugin.SupportAssistRemediation.Helper
{
    public class ApiResponse
    {
        public string version { get; set; }
        public List<RuleResponse> rules { get; set; }
    }
}
