/*
 * Checks what a first start of the plug-in leaves behind: four tables, three RemediationSettings
 * keys, and the ThirtyDaysRemediation and ThirtyMinsRemediation jobs in AgentState. The second
 * half clears the jobs and restarts. It then expects no job to be registered again, the random key
 * to be kept and the settings count to stay at 3.
 */
using System.Linq;
using Torritix.SupportAssist.Client.Utilities;
using Xunit;

namespace Remediation.Tests
{
    public class StartTests
    {
        [Fact]
        public void FirstStartCreatesTablesKeyAndJobs_SecondStartKeepsKeyAndRegistersNothing()
        {
            using var harness = new AgentHarness();

            // sqlite_master lists the database's objects; filtering on type='table' keeps only the
            // table names.
            var tables = harness.Query("select name from sqlite_master where type='table'").Select(r => (string)r[0]).ToList();
            Assert.Contains("InputDetails", tables);
            Assert.Contains("RemediationDetails", tables);
            Assert.Contains("RemediationFileDetails", tables);
            Assert.Contains("RemediationSettings", tables);
            var settings = harness.Query("select Key, Value from RemediationSettings").ToDictionary(r => (string)r[0], r => (string)r[1]);
            Assert.False(string.IsNullOrEmpty(settings["RandomSecureKey"]));
            Assert.Equal("0", settings["RandomInitialVectorWasRegenerated"]);
            Assert.Equal("0", settings["BackgroundMonitoringModeEnabled"]);
            // OrderBy fixes the order, so the comparison does not depend on the order of the
            // dictionary's keys.
            Assert.Equal(new[] { "ThirtyDaysRemediation", "ThirtyMinsRemediation" }, AgentState.Load().SchedulerJobs.Keys.OrderBy(k => k));
            Assert.False(AgentState.Load().FirstServiceStart);

            AgentState.Update(s => { s.SchedulerJobs.Clear(); return true; });
            harness.Restart();

            Assert.Empty(AgentState.Load().SchedulerJobs);
            Assert.Equal(settings["RandomSecureKey"], harness.Query("select Value from RemediationSettings where Key='RandomSecureKey'").Single()[0]);
            // The pattern match turns a count that is not a long into -1, so the assert fails
            // instead of a cast throwing.
            Assert.Equal(3, harness.Query("select count(*) from RemediationSettings").Single()[0] is long n ? n : -1);
        }
    }
}
