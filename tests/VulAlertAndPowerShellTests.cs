/*
 * Drives the remediation manager through an AgentHarness, which gives each test its own rules
 * folder, database and persisted AgentState. Each test installs rules, calls
 * ProcessRemediationAsync with trigger sources or remediation ids, and blocks on Wait. It then
 * checks rows queried from the remediation tables and the notifications saved in AgentState. The
 * cases cover alert-message runs, rules rewritten to the PS language, and runs by stored id with
 * repeated or empty input.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Torritix.SupportAssist.Client.DomainModel;
using Torritix.SupportAssist.Client.Utilities;
using Xunit;

namespace Remediation.Tests
{
    public class VulAlertAndPowerShellTests
    {
        /// <summary>
        /// Trigger list for the alert-message runs; the tests only read it, so one static instance
        /// serves them all.
        /// </summary>
        private static readonly List<RemoteActionTriggerdSource> VulAlert = new() { RemoteActionTriggerdSource.VulAlert };

        private static void UseVaAnswers(AgentHarness harness, params string[] cabFolders)
        {
            // Installs the default rules with the given cab folders. It then copies every sample
            // file from the data folder's rules/va into the harness's own va folder, overwriting
            // any existing copies.
            harness.UseRules(null, cabFolders);
            Directory.CreateDirectory(Path.Combine(harness.RulesFolder, "va"));
            foreach (string file in Directory.GetFiles(Path.Combine(AgentHarness.DataFolder, "rules", "va")))
                File.Copy(file, Path.Combine(harness.RulesFolder, "va", Path.GetFileName(file)), true);
        }

        /// <summary>A rule set of the one sample rule, as the given id and language.</summary>
        private static string PowerShellRule(string id) => File.ReadAllText(Path.Combine(AgentHarness.DataFolder, "rules", "rules.json"))
            .Replace("\"scriptId\": 20001, \"language\": \"CS\"", $"\"scriptId\": {id}, \"language\": \"PS\"");

        [Fact]
        public void VaRunStoresTheMessageFindsTheScriptLanguageAndRunsIt_OnceOnly()
        {
            using var harness = new AgentHarness();
            UseVaAnswers(harness, "20004");

            harness.Manager.ProcessRemediationAsync(VulAlert, "MSG-1").Wait();

            // A single input row shows the remediation id taken from cab 20004, the message id
            // stored as RuleId, and the script language resolved to CS.
            Assert.Equal(new object[] { "20004", "MSG-1", "VulAlert", "CS" }, harness.Query("select RemediationId, RuleId, Source, ScriptLanguage from InputDetails").Single());
            Assert.Equal(new object[] { "NotificationBehavior", "Valid" }, harness.Query("select LastMethodExecuted, RemediationStatus from RemediationDetails").Single());
            Assert.Equal("20004", AgentState.Load().Notifications.Single().Notification.NotificationTypeId);

            // Clears saved notifications so the repeat run's effect is visible. Running the same
            // message again must add no input row and raise no notification.
            AgentState.Update(s => { s.Notifications.Clear(); return true; });
            harness.Manager.ProcessRemediationAsync(VulAlert, "MSG-1").Wait();

            Assert.Single(harness.Query("select * from InputDetails"));
            Assert.Empty(AgentState.Load().Notifications);
        }

        [Fact]
        public void VaAnswerWithAnErrorRunsNothing()
        {
            using var harness = new AgentHarness();
            UseVaAnswers(harness, "20004");

            // Expects this message to produce no input row and no programdata folder under the
            // harness, so nothing was run.
            harness.Manager.ProcessRemediationAsync(VulAlert, "MSG-ERR").Wait();

            Assert.Empty(harness.Query("select * from InputDetails"));
            Assert.False(Directory.Exists(Path.Combine(harness.Folder, "programdata")));
        }

        [Fact]
        public void PowerShellRemediationRunsItsStepsWithTheGlobals()
        {
            using var harness = new AgentHarness();
            // The rule set is rewritten to id 20005 with language PS, matching the cab folder
            // 20005.
            harness.UseRules(PowerShellRule("20005"), "20005");

            harness.Manager.ProcessRemediationAsync(new List<RemoteActionTriggerdSource> { RemoteActionTriggerdSource.ThreatDefence }).Wait();

            // RemediationData holds the globals as a JSON array, here the harness service tag.
            Assert.Equal(new object[] { "Sample PowerShell remediation", "ValidationResult", "HandleSecondaryButtonClick", "Valid", "[\"ServiceTag=TESTTAG\"]" },
                harness.Query("select RemediationName, LastMethodExecuted, NextMethodToExecute, RemediationStatus, RemediationData from RemediationDetails").Single());
        }

        [Fact]
        public void PowerShellErrorStreamCountsAsAFailedStep()
        {
            using var harness = new AgentHarness();
            harness.UseRules(PowerShellRule("20006"), "20006");

            harness.Manager.ProcessRemediationAsync(new List<RemoteActionTriggerdSource> { RemoteActionTriggerdSource.ThreatDefence }).Wait();

            // The numeric columns come back as long, hence 0L and 1L. One failure sets the status
            // to Failed and schedules the next action in 24 hours.
            Assert.Equal(new object[] { "AddOnInput", "ValidationResult", "Failed", 0L, 1L, "In24Hours" },
                harness.Query("select LastMethodExecuted, NextMethodToExecute, RemediationStatus, LastMethodExecutedStatus, CurrentNumberOfFailure, NextActionPeriod from RemediationDetails").Single());
        }

        [Fact]
        public void RunByIdsRunsStoredIdsOnce_AndAnEmptyListDoesNothing()
        {
            // Privacy starts false, and this first trigger run leaves no RemediationDetails row.
            using var harness = new AgentHarness(s => s.AppSettings["Privacy"] = "false");
            harness.UseRules(null, "20001");
            harness.Manager.ProcessRemediationAsync(new List<RemoteActionTriggerdSource> { RemoteActionTriggerdSource.ThreatDefence }).Wait();
            AgentState.Update(s => s.AppSettings["Privacy"] = "true");

            // An empty id list must create nothing.
            harness.Manager.ProcessRemediationAsync(new List<string>()).Wait();
            Assert.Empty(harness.Query("select * from RemediationDetails"));

            // The id is listed twice but runs once: one details row, one file row and one
            // notification.
            harness.Manager.ProcessRemediationAsync(new List<string> { "20001", "20001" }).Wait();

            Assert.Equal("NotificationBehavior", harness.Query("select LastMethodExecuted from RemediationDetails").Single()[0]);
            Assert.Single(harness.Query("select * from RemediationFileDetails"));
            Assert.Single(AgentState.Load().Notifications);
        }
    }
}
