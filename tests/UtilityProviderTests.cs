/*
 * Calls the plug-in's utility provider directly through harness.Utilities, after putting rows or
 * AgentState data in place. Where rows are inserted, Restart follows before the provider is asked.
 * The checks cover trigger-point hours, database reads and writes, a download gated by a feature
 * flag, software optimization results, count updates and uploads that fail, and whether a schedule
 * is present.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.Json;
using Torritix.SupportAssist.Client.AgentContracts;
using Torritix.SupportAssist.Client.DomainModel;
using Torritix.SupportAssist.Client.DomainModel.Notification;
using Torritix.SupportAssist.Client.Plugin.SupportAssistRemediation.Entities;
using Torritix.SupportAssist.Client.Utilities;
using Xunit;

namespace Remediation.Tests
{
    /// <summary>The plug-in's own logic behind Globals.Utilities.</summary>
    public class UtilityProviderTests
    {
        /// <summary>
        /// Every argument is formatted straight into the SQL text, so none may contain a quote;
        /// date defaults to 0.
        /// </summary>
        private static void Input(AgentHarness harness, string id, string occurance, string frequencyType, string frequencyPeriod, int frequencyTime, long date = 0)
        {
            harness.Query("insert into InputDetails (RemediationId, IsEnabled, Occurance, FrequencyType, FrequencyPeriod, FrequencyTime, Date, ScriptLanguage) " +
                          $"values ('{id}', 1, '{occurance}', '{frequencyType}', '{frequencyPeriod}', {frequencyTime}, {date}, 'CS')");
        }

        /// <summary>
        /// Rounds the hours from now to the target up: 8.2 hours from now gives 9. The range checks
        /// allow one hour less for the difference in rounding.
        /// </summary>
        private static int HoursUntil(DateTime target) => (int)Math.Ceiling((target - DateTime.Now).TotalHours);

        [Fact]
        public void NextTriggerPointFollowsOnceDailyAndWeeklyRulesAndRollsAPastHourForward()
        {
            using var harness = new AgentHarness();
            var tomorrow = DateTime.Today.AddDays(1);
            // A Once rule with a Date triggers at that Unix time, here tomorrow at midnight.
            Input(harness, "1", "Once", "None", "", 0, new DateTimeOffset(tomorrow).ToUnixTimeSeconds());
            Input(harness, "2", "Repeated", "Daily", "", 9);
            // Weekly, with the period set to tomorrow's day-of-week number, at hour 10.
            Input(harness, "3", "Repeated", "Weekly", ((int)tomorrow.DayOfWeek).ToString(), 10);
            // A Once rule with no Date and an hour already past is rolled forward to that hour on
            // the next day, between 22 and 24 hours away.
            Input(harness, "4", "Once", "None", "", Math.Max(0, DateTime.Now.Hour - 1));
            // A weekly rule with an empty period has no day to use; it answers int.MaxValue, just
            // as an unknown id does.
            Input(harness, "5", "Repeated", "Weekly", "", 10);
            harness.Restart();
            var utilities = harness.Utilities;

            Assert.InRange(utilities.GetNextTriggerPointInHour("1"), HoursUntil(tomorrow) - 1, HoursUntil(tomorrow));
            Assert.InRange(utilities.GetNextTriggerPointInHour("2"), HoursUntil(tomorrow.AddHours(9)) - 1, HoursUntil(tomorrow.AddHours(9)));
            Assert.InRange(utilities.GetNextTriggerPointInHour("3"), HoursUntil(tomorrow.AddHours(10)) - 1, HoursUntil(tomorrow.AddHours(10)));
            // Skipped at hour 0, where Math.Max clamps the hour to 0 and it is not in the past.
            if (DateTime.Now.Hour > 0)
                Assert.InRange(utilities.GetNextTriggerPointInHour("4"), 22, 24);
            Assert.Equal(int.MaxValue, utilities.GetNextTriggerPointInHour("5"));
            Assert.Equal(int.MaxValue, utilities.GetNextTriggerPointInHour("missing"));
        }

        [Fact]
        public void SupportAssistDatabaseIsReadAndUpdated_EmptyQueryAndUnloadedDatabaseAnswerAsTheCodeSays()
        {
            using var harness = new AgentHarness();
            var utilities = harness.Utilities;

            // Writes are passed as an array of statements; the count read back comes as a long.
            Assert.True(utilities.UpdateSupportAssistDB(SupportAssistDB.SupportAssistRemediation, new[] { "insert into InputDetails (RemediationId, IsEnabled) values ('30001', 1)" }));
            Assert.Equal(1L, utilities.ReadSupportAssistDB(SupportAssistDB.SupportAssistRemediation, "select count(*) from InputDetails where RemediationId = '30001'").Single());
            Assert.Equal("30001", utilities.GetInputDetails("30001").RemediationId);

            // An empty statement array returns false and a blank query an empty result. The
            // Scheduler database is not loaded here, so its write returns false and its read
            // returns null.
            Assert.False(utilities.UpdateSupportAssistDB(SupportAssistDB.SupportAssistRemediation, new string[0]));
            Assert.Empty(utilities.ReadSupportAssistDB(SupportAssistDB.SupportAssistRemediation, " "));
            Assert.False(utilities.UpdateSupportAssistDB(SupportAssistDB.Scheduler, new[] { "delete from Jobs" }));
            Assert.Null(utilities.ReadSupportAssistDB(SupportAssistDB.Scheduler, "select * from Jobs"));
        }

        [Fact]
        public void DownloadRunsOnlyWithTheFeatureOn()
        {
            using var harness = new AgentHarness(s => s.FeatureStates["SupportAssistRemediation"] = false);
            Directory.CreateDirectory(harness.RulesFolder);
            File.WriteAllText(Path.Combine(harness.RulesFolder, "sample.txt"), "sample");

            // With the feature off, Download returns text instead of null and writes no file.
            Assert.NotNull(harness.Utilities.Download("remediations/sample.txt", "downloads/sample.txt"));
            Assert.False(File.Exists(Path.Combine(harness.Folder, "downloads", "sample.txt")));

            AgentState.Update(s => s.FeatureStates["SupportAssistRemediation"] = true);
            // null means the file was copied; a missing remote file gives text containing 404.
            Assert.Null(harness.Utilities.Download("remediations/sample.txt", "downloads/sample.txt"));
            Assert.Equal("sample", File.ReadAllText(Path.Combine(harness.Folder, "downloads", "sample.txt")));
            Assert.Contains("404", harness.Utilities.Download("remediations/missing.txt", "downloads/missing.txt"));
        }

        [Fact]
        public void SoftwareOptimizationReturnsTheScanWithTheNewestCleanFileFigures_AndNullOnAnError()
        {
            using var harness = new AgentHarness(s =>
            {
                // Two clean-file records. The one with the higher Id, 2, holds the figures
                // expected back (7 deleted, 9 scanned), so the newest is picked by Id and not by
                // list order.
                s.CleanFiles = new() { new CleanFileDetails { Id = 2, DeletedFiles = 7, ScannedFiles = 9 }, new CleanFileDetails { Id = 1, DeletedFiles = 3 } };
                // SreScan holds the stored scan data; the security scan is expected to return its
                // ScannedFiles value of 1.
                s.Data["SreScan"] = JsonSerializer.SerializeToElement(new SreResponseData { ScannedFiles = 1 });
            });

            var result = harness.Utilities.RunSoftwareOptimization(EApiMessageId.RemediationSreCleanFileScan);
            Assert.Equal((7L, 9L), (result.DeletedFiles, result.ScannedFiles));
            Assert.Equal(1L, harness.Utilities.RunSoftwareOptimization(EApiMessageId.RemediationSreSecurityScan).ScannedFiles);
            Assert.Empty(AgentState.Load().AppStates);

            // With an error stored, the clean-file scan returns null; once the error is removed,
            // the security scan answers again.
            AgentState.Update(s => s.Data["SreScanError"] = JsonSerializer.SerializeToElement("scan failed"));
            Assert.Null(harness.Utilities.RunSoftwareOptimization(EApiMessageId.RemediationSreCleanFileScan));
            Assert.Empty(AgentState.Load().AppStates);

            AgentState.Update(s => s.Data.Remove("SreScanError"));
            Assert.Equal(1L, harness.Utilities.RunSoftwareOptimization(EApiMessageId.RemediationSreSecurityScan).ScannedFiles);
        }

        [Fact]
        public void FailedCountUpdatesReleaseTheDatabase()
        {
            using var harness = AgentHarness.Started();
            var utilities = harness.Utilities;
            // Renaming the table makes both updates fail. When it is renamed back, the next
            // increment succeeds, which shows the failed calls left the database usable.
            harness.Query("alter table RemediationDetails rename to HeldAside");

            Assert.False(utilities.IncrementRemediationSuccessCount("20001"));
            Assert.False(utilities.ResetRemediationRestrictedProperties(new RemediationDetails { RemediationId = "20001" }));

            harness.Query("alter table HeldAside rename to RemediationDetails");
            Assert.True(utilities.IncrementRemediationSuccessCount("20001"));
            Assert.Equal(1L, harness.Query("select CurrentNumberOfSuccess from RemediationDetails").Single()[0]);
        }

        [Fact]
        public void FailedUploadRaisesTheRowsUploadRetryCount()
        {
            using var harness = new AgentHarness();
            harness.UseRules(null, "20001");
            harness.Manager.ProcessRemediationAsync(new List<RemoteActionTriggerdSource> { RemoteActionTriggerdSource.ThreatDefence }).Wait();
            // UploadFails makes the upload fail, and the failure is counted on the details row.
            AgentState.Update(s => s.Data["UploadFails"] = JsonSerializer.SerializeToElement(true));

            Assert.False(harness.Utilities.UploadRemediationInfo(new AddOnDetails { ID = "20001", Name = "Sample" }));

            Assert.Equal(1L, harness.Query("select TorritixBackendUploadRetryCount from RemediationDetails").Single()[0]);
        }

        [Fact]
        public void ScheduleDetailsAreAvailableOnlyWithAnOccurrence()
        {
            using var harness = new AgentHarness();
            Input(harness, "1", "Once", "None", "", 0);
            // An empty Occurance means no schedule details are available.
            Input(harness, "2", "", "None", "", 0);
            harness.Restart();

            Assert.True(harness.Utilities.IsScheduleDetailsAvailable("1"));
            Assert.False(harness.Utilities.IsScheduleDetailsAvailable("2"));
        }
    }
}
