/*
 * Runs ProcessRemediationAsync for the ThreatDefence source and checks what ends up in the tables,
 * AgentState and the outbox. UseRules takes the rules answer first, followed by the ids the
 * cabinet offers. When the rules cannot be fetched, the half-hourly retry job is scheduled.
 * Cabinet failures lead to the six-hour or network retry jobs instead. Rules that disappear cause
 * an upload to the outbox and the removal of that remediation's rows and notification.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Torritix.SupportAssist.Client.DomainModel;
using Torritix.SupportAssist.Client.Utilities;
using Xunit;

namespace Remediation.Tests
{
    public class ThreatDefenceTests
    {
        private static readonly List<RemoteActionTriggerdSource> ThreatDefence = new() { RemoteActionTriggerdSource.ThreatDefence };

        /// <summary>
        /// Rewrites the active flag in the bundled rules.json by plain text replacement. It only
        /// takes effect while the file contains "active": "true" with exactly that spacing;
        /// otherwise the text comes back unchanged.
        /// </summary>
        private static string OneRule(string active) => File.ReadAllText(Path.Combine(AgentHarness.DataFolder, "rules", "rules.json"))
            .Replace("\"active\": \"true\"", $"\"active\": \"{active}\"");

        [Fact]
        public void RunStoresRulesRunsTheScriptAndPushesItsNotification()
        {
            using var harness = new AgentHarness();
            harness.UseRules(null, "20001");

            harness.Manager.ProcessRemediationAsync(ThreatDefence).Wait();

            var inputs = harness.Query("select RemediationId, IsEnabled, Source, ScriptLanguage from InputDetails order by RemediationId");
            // Both rules are stored even though only 20001 is enabled; IsEnabled comes back as a
            // long, 1 or 0.
            Assert.Equal(new object[] { "20001", 1L, "ThreatDefence", "CS" }, inputs[0]);
            Assert.Equal(new object[] { "20002", 0L, "ThreatDefence", "CS" }, inputs[1]);
            var details = harness.Query("select RemediationName, LastMethodExecuted, NextMethodToExecute, RemediationStatus from RemediationDetails").Single();
            // The first step NotificationBehavior ran and the next one is
            // HandleSecondaryButtonClick, the same state the other test classes get from
            // AgentHarness.Started.
            Assert.Equal(new object[] { "Sample disk clean-up", "NotificationBehavior", "HandleSecondaryButtonClick", "Valid" }, details);
            Assert.Equal("20001", harness.Query("select RemediationId from RemediationFileDetails").Single()[0]);
            Assert.Equal("20001", AgentState.Load().Notifications.Single().Notification.NotificationTypeId);
        }

        [Fact]
        public void ChainedStepThatReturnsNothingIsStoredAsAFailure()
        {
            using var harness = new AgentHarness();
            // Points the only rule at script 20003 and offers a cabinet containing 20003.
            harness.UseRules(OneRule("true").Replace("\"scriptId\": 20001", "\"scriptId\": 20003"), "20003");

            harness.Manager.ProcessRemediationAsync(ThreatDefence).Wait();

            var details = harness.Query("select LastMethodExecuted, NextMethodToExecute, RemediationStatus, CurrentNumberOfFailure, ErrorMessage from RemediationDetails").Single();
            // The missing response is stored as a failure: status Failed, a failure count of 1 and
            // an error text naming the id. The chain is left going from AddOnInput to
            // ValidationResult.
            Assert.Equal(new object[] { "AddOnInput", "ValidationResult", "Failed", 1L, "Script for remediationId : 20003 has not returned response." }, details);
        }

        [Fact]
        public void EmptyTokenStoresNothingAndSchedulesTheHalfHourlyRetry_WhichRunsTheRulesAgain()
        {
            // The settings callback empties the access token before the harness starts.
            using var harness = new AgentHarness(s => s.AccessToken = "");
            harness.UseRules(null, "20001");

            harness.Manager.ProcessRemediationAsync(ThreatDefence).Wait();

            // Without a token nothing is stored, and the retry job is scheduled instead.
            Assert.Empty(harness.Query("select * from InputDetails"));
            Assert.Contains("HalfHourlyRemediationResponseJob", AgentState.Load().SchedulerJobs.Keys);

            // With a token restored, the raised retry job can fetch the rules and run them again.
            AgentState.Update(s => s.AccessToken = "test-jwt");
            harness.Agent.RaiseEvent("HalfHourlyRemediationResponseJob");

            Assert.True(AgentHarness.Eventually(() => harness.Query("select * from RemediationDetails").Length == 1));
            Assert.Equal(2, harness.Query("select * from InputDetails").Length);
            Assert.DoesNotContain("HalfHourlyRemediationResponseJob", AgentState.Load().SchedulerJobs.Keys);
        }

        [Fact]
        public void RulesServerNotAnsweringSchedulesTheHalfHourlyRetry()
        {
            // UseRules is never called here, so the request for rules gets no answer.
            using var harness = new AgentHarness();

            harness.Manager.ProcessRemediationAsync(ThreatDefence).Wait();

            Assert.Empty(harness.Query("select * from InputDetails"));
            Assert.Contains("HalfHourlyRemediationResponseJob", AgentState.Load().SchedulerJobs.Keys);
        }

        [Fact]
        public void EmptyAnswerUploadsAndDeletesEveryStoredRemediation()
        {
            using var harness = new AgentHarness();
            harness.UseRules(null, "20001");
            harness.Manager.ProcessRemediationAsync(ThreatDefence).Wait();
            // An empty rules answer is treated as no rules at all, so every stored remediation
            // counts as removed.
            harness.UseRules("");

            harness.Manager.ProcessRemediationAsync(ThreatDefence).Wait();

            Assert.Empty(harness.Query("select * from InputDetails"));
            Assert.Empty(harness.Query("select * from RemediationDetails"));
            Assert.Empty(AgentState.Load().Notifications);
            // Single() expects exactly one upload file; its path must contain the id and
            // ReadyForDiagnosis.
            string upload = Directory.GetFiles(Path.Combine(harness.Folder, "outbox")).Single();
            Assert.Contains("20001-ReadyForDiagnosis", upload);
        }

        [Fact]
        public void RuleNoLongerListedIsUploadedAndCleanedUp()
        {
            using var harness = AgentHarness.Started();
            string rules = File.ReadAllText(Path.Combine(AgentHarness.DataFolder, "rules", "rules.json"));
            // Renumbering the only rule to 20009 drops 20001 from the answer, so 20001 is cleaned
            // up.
            harness.UseRules(rules.Replace("\"scriptId\": 20001", "\"scriptId\": 20009"));

            harness.Manager.ProcessRemediationAsync(ThreatDefence).Wait();

            Assert.Empty(harness.Query("select * from RemediationDetails where RemediationId = '20001'"));
            Assert.Empty(harness.Query("select * from InputDetails where RemediationId = '20001'"));
            Assert.Empty(AgentState.Load().Notifications);
            Assert.Contains("20001-ReadyForDiagnosis", Directory.GetFiles(Path.Combine(harness.Folder, "outbox")).Single());
        }

        [Fact]
        public void RuleTurnedInactiveRemovesItsNotificationAndRestartsAtAddOnInput()
        {
            using var harness = new AgentHarness();
            harness.UseRules(null, "20001");
            harness.Manager.ProcessRemediationAsync(ThreatDefence).Wait();
            // Same rules and cabinet, but with the rule's active flag set to false.
            harness.UseRules(OneRule("false"), "20001");

            harness.Manager.ProcessRemediationAsync(ThreatDefence).Wait();

            Assert.Empty(AgentState.Load().Notifications);
            // The subquery reads the input's IsEnabled next to the details row, so one row answers
            // all three checks: next method AddOnInput, status New and the input disabled as 0.
            Assert.Equal(new object[] { "AddOnInput", "New", 0L }, harness.Query("select NextMethodToExecute, RemediationStatus, (select IsEnabled from InputDetails where RemediationId='20001') from RemediationDetails").Single());
        }

        /// <summary>With no stored retry count the first miss only resets the count to 0 (as the code says); the next is kept.</summary>
        [Fact]
        public void IdMissingFromTheCabinetIsKeptForTheSixHourRetry()
        {
            using var harness = new AgentHarness();
            harness.UseRules(null, "20003");
            harness.Manager.ProcessRemediationAsync(ThreatDefence).Wait();
            Assert.Equal("0", harness.Setting("SARemediationMissingCabJobRetryCount"));
            Assert.Null(harness.Setting("SARemedationMissingCabJobMissingScriptIDs"));

            harness.Manager.ProcessRemediationAsync(ThreatDefence).Wait();

            Assert.Equal("20001", harness.Setting("SARemedationMissingCabJobMissingScriptIDs"));
            // 360 minutes is the six-hour interval of the missing-cabinet retry job.
            Assert.Equal(360, AgentState.Load().SchedulerJobs["SARemediationMissingCabExtract"].TimeIntervalInMinutes);
            // Nothing runs for the missing id, so no details row is made.
            Assert.Empty(harness.Query("select * from RemediationDetails"));
        }

        /// <summary>With no stored retry count the first failure only resets the count to 0 (as the code says); the next is kept.</summary>
        [Fact]
        public void FailedCabinetDownloadKeepsTheIdsForTheNetworkRetry()
        {
            using var harness = new AgentHarness();
            harness.UseRules();
            harness.Manager.ProcessRemediationAsync(ThreatDefence).Wait();
            Assert.Equal("0", harness.Setting("SARemediationNetworkCheckJobRetryCount"));
            Assert.Null(harness.Setting("SARemediationNetworkCheckJobRemediationIds"));

            harness.Manager.ProcessRemediationAsync(ThreatDefence).Wait();

            Assert.Equal("20001", harness.Setting("SARemediationNetworkCheckJobRemediationIds"));
            // This retry is triggered when the network becomes available, not by a time interval.
            Assert.Equal(PrimaryTriggerCondition.OnNetworkAvailable, AgentState.Load().SchedulerJobs["CheckRemediationInNetwork"].PrimaryTriggerCondition);
            Assert.Empty(harness.Query("select * from RemediationDetails"));
        }

        [Fact]
        public void PrivacyOffRunsNothing()
        {
            // Privacy is set off in the app settings: the rules are still stored, but no details
            // row is made and no programdata folder is created.
            using var harness = new AgentHarness(s => s.AppSettings["Privacy"] = "false");
            harness.UseRules(null, "20001");

            harness.Manager.ProcessRemediationAsync(ThreatDefence).Wait();

            Assert.Equal(2, harness.Query("select * from InputDetails").Length);
            Assert.Empty(harness.Query("select * from RemediationDetails"));
            Assert.False(Directory.Exists(Path.Combine(harness.Folder, "programdata")));
        }
    }
}
