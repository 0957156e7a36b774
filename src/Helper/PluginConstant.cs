/*
 * Static settings shared across the plugin: the agent used to reach plugins and events, and a cab
 * name.
 */
using Torritix.Client.Framework.Interfaces;

namespace Torritix.SupportAssist.Client.Plugin.SupportAssistRemediation.Helper
{
    public static class PluginConstant
    {
        public static IAgent Agent { get; set; }

        public static string CabFileName { get; set; } = "SupportAssistRemediation.cab";
    }
}
