/*
 * Raises each scheduler job by its event name on the harness agent and checks what the job
 * changes. Pending ids and retry counters are kept as keys in the RemediationSettings table. A job
 * that finishes is expected to clear its keys and remove its entry from AgentState.SchedulerJobs.
 * The network and missing-cabinet tests call ProcessRemediationAsync twice on purpose: the first
 * failure only sets the retry count to 0, and the second stores the ids and schedules the retry
 * job.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Torritix.SupportAssist.Client.DomainModel;
using Torritix.SupportAssist.Client.DomainModel.Notification;
using Torritix.SupportAssist.Client.Utilities;
using Xunit;

namespace Remediation.Tests
{
    /// <summary>
    /// The scheduler jobs, raised by name as the agent does. Rows are changed behind the plug-in's
    /// back, then the plug-in is restarted so that it reads them afresh.
    /// </summary>
    public class ScheduledJobTests
    {
        /// <summary>
        /// Static readonly list that every test passes to ProcessRemediationAsync; none of them
        /// changes it.
        /// </summary>
        private static readonly List<RemoteActionTriggerdSource> ThreatDefence = new() { RemoteActionTriggerdSource.ThreatDefence };

        /// <summary>
        /// Gives the Unix time in seconds a number of hours before now. For example, HoursAgo(23)
        /// is now minus 82800 seconds; it is used to age the stored ModifiedTime.
        /// </summary>
        private static long HoursAgo(double hours) => DateTimeOffset.Now.AddHours(-hours).ToUnixTimeSeconds();

        /// <summary>
        /// A NULL column comes back as DBNull, so this cast would throw on a row with no step run
        /// yet.
        /// </summary>
        private static string LastStep(AgentHarness harness) => (string)harness.Query("select LastMethodExecuted from RemediationDetails").Single()[0];

        [Fact]
        public void ThirtyMinutesJobRunsTheNextStepOfADueScheduledRemediationOnly()
        {
            using var harness = AgentHarness.Started();
            // 23 hours is short of the 24-hour trigger stored on the started row, so the job must
            // leave the step at NotificationBehavior.
            harness.Query($"update RemediationDetails set ModifiedTime = {HoursAgo(23)}");
            harness.Restart();
            harness.Agent.RaiseEvent("ThirtyMinsRemediation");
            Assert.Equal("NotificationBehavior", LastStep(harness));

            // At 25 hours the row is due, but with its input disabled the job is still expected to
            // run nothing.
            harness.Query($"update RemediationDetails set ModifiedTime = {HoursAgo(25)}");
            harness.Query("update InputDetails set IsEnabled = 0 where RemediationId = '20001'");
            harness.Restart();
            harness.Agent.RaiseEvent("ThirtyMinsRemediation");
            Assert.Equal("NotificationBehavior", LastStep(harness));

            // Re-enabling the input lets the due row run its next step,
            // HandleSecondaryButtonClick.
            harness.Query("update InputDetails set IsEnabled = 1 where RemediationId = '20001'");
            harness.Restart();
            harness.Agent.RaiseEvent("ThirtyMinsRemediation");
            Assert.Equal("HandleSecondaryButtonClick", LastStep(harness));
        }

        [Fact]
        public void ThirtyDaysJobDropsOldCompletedFilesAndOldExpiredNotifications()
        {
            using var harness = AgentHarness.Started();
            // Marks the remediation Success and ages it 31 days, more than the thirty the job is
            // named for.
            harness.Query($"update RemediationDetails set RemediationStatus = 'Success', ModifiedTime = {HoursAgo(31 * 24)}");
            AgentState.Update(s =>
            {
                // The notification is aged the same way and marked Expired, so the job is expected
                // to drop it as well.
                s.Notifications.Single().Status = ENotificationStatus.Expired;
                s.Notifications.Single().ModifiedTime = DateTime.Now.AddDays(-31);
                return true;
            });
            harness.Restart();

            harness.Agent.RaiseEvent("ThirtyDaysRemediation");

            Assert.Empty(harness.Query("select * from RemediationFileDetails"));
            Assert.False(Directory.Exists(Path.Combine(harness.Folder, "programdata", "Agent", "Downloads", "Notification", "Remediations", "20001")));
            Assert.Empty(AgentState.Load().Notifications);
            // The details row itself stays; only the file records, the script folder and the
            // notification are removed.
            Assert.Single(harness.Query("select * from RemediationDetails"));
        }

        [Fact]
        public void NetworkJobAfterAFailedDownloadRunsTheKeptIdsInALaterStart()
        {
            // A bare harness with nothing started, so the first ProcessRemediationAsync finds no
            // stored retry count.
            using var harness = new AgentHarness();
            // With no cabinet ids given, the download for 20001 fails, which the ThreatDefence
            // tests show as well.
            harness.UseRules();
            // The first failure only sets the count to 0; the second run stores 20001 and adds the
            // CheckRemediationInNetwork job.
            harness.Manager.ProcessRemediationAsync(ThreatDefence).Wait();
            harness.Manager.ProcessRemediationAsync(ThreatDefence).Wait();
            // Now a cabinet containing 20001 is offered, so the retried download can succeed.
            harness.UseRules(null, "20001");
            harness.Restart();
            // After the restart, the handler for the kept job is expected to be registered again.
            Assert.True(harness.Agent.HasHandler("CheckRemediationInNetwork"));

            harness.Agent.RaiseEvent("CheckRemediationInNetwork");

            Assert.Equal("NotificationBehavior", LastStep(harness));
            Assert.Null(harness.Setting("SARemediationNetworkCheckJobRemediationIds"));
            Assert.Null(harness.Setting("SARemediationNetworkCheckJobState"));
            // The counter is set back to "0" rather than removed, unlike the ids and state keys.
            Assert.Equal("0", harness.Setting("SARemediationNetworkCheckJobRetryCount"));
            Assert.DoesNotContain("CheckRemediationInNetwork", AgentState.Load().SchedulerJobs.Keys);
        }

        [Fact]
        public void NetworkJobPastFiveRetriesDropsTheJobAndTheIds()
        {
            using var harness = new AgentHarness();
            harness.UseRules();
            harness.Manager.ProcessRemediationAsync(ThreatDefence).Wait();
            harness.Manager.ProcessRemediationAsync(ThreatDefence).Wait();
            // A stored count of 5 makes the next raise go past the retry limit, so the job gives
            // up instead of retrying.
            harness.Query("update RemediationSettings set Value = '5' where Key = 'SARemediationNetworkCheckJobRetryCount'");
            harness.Restart();

            harness.Agent.RaiseEvent("CheckRemediationInNetwork");

            Assert.Null(harness.Setting("SARemediationNetworkCheckJobRemediationIds"));
            Assert.Equal("0", harness.Setting("SARemediationNetworkCheckJobRetryCount"));
            Assert.DoesNotContain("CheckRemediationInNetwork", AgentState.Load().SchedulerJobs.Keys);
            // Giving up also unregisters the handler, not just the job entry.
            Assert.False(harness.Agent.HasHandler("CheckRemediationInNetwork"));
        }

        [Fact]
        public void MissingCabinetJobRunsTheMissingIdsButSkipsOnesThatRanMeanwhile()
        {
            using var harness = new AgentHarness();
            // The offered cabinet holds only 20003, so 20001 from the rules is missing from it.
            harness.UseRules(null, "20003");
            harness.Manager.ProcessRemediationAsync(ThreatDefence).Wait();
            harness.Manager.ProcessRemediationAsync(ThreatDefence).Wait();
            // Lists 20004 as missing as well, then inserts a Valid row for it so that it counts as
            // already run.
            harness.Query("update RemediationSettings set Value = '20001,20004' where Key = 'SARemedationMissingCabJobMissingScriptIDs'");
            harness.Query("insert into RemediationDetails (RemediationId, RemediationStatus) values ('20004', 'Valid')");
            harness.UseRules(null, "20001", "20004");
            harness.Restart();

            harness.Agent.RaiseEvent("SARemediationMissingCabExtract");

            Assert.Equal("NotificationBehavior", harness.Query("select LastMethodExecuted from RemediationDetails where RemediationId = '20001'").Single()[0]);
            // The row for 20004 is left untouched: its LastMethodExecuted stays NULL, which the
            // query returns as DBNull.
            Assert.IsType<DBNull>(harness.Query("select LastMethodExecuted from RemediationDetails where RemediationId = '20004'").Single()[0]);
            Assert.Equal("0", harness.Setting("SARemediationMissingCabJobRetryCount"));
            // IsNullOrEmpty accepts either a removed key or an emptied value.
            Assert.True(string.IsNullOrEmpty(harness.Setting("SARemedationMissingCabJobMissingScriptIDs")));
            Assert.DoesNotContain("SARemediationMissingCabExtract", AgentState.Load().SchedulerJobs.Keys);
        }

        [Fact]
        public void FreshRetryJobRunsTheIdAgainFromAFreshDownload()
        {
            using var harness = AgentHarness.Started();
            // Changing the script makes the intermediate step return null, delete the row and
            // queue 20001 for the fresh retry job.
            File.AppendAllText(Path.Combine(harness.Folder, "programdata", "Agent", "Downloads", "Notification", "Remediations", "20001", "Notification.csx"), "\n// changed");
            Assert.Null(harness.Manager.ProcessIntermediateStepAsync("20001").Result);
            Assert.Empty(harness.Query("select * from RemediationDetails"));
            harness.Restart();

            harness.Agent.RaiseEvent("OneHourFreshRemediationRetryJob");

            // Eventually polls the condition because the row may appear only after RaiseEvent
            // returns; SingleOrDefault gives null while the table is still empty.
            Assert.True(AgentHarness.Eventually(() => harness.Query("select LastMethodExecuted from RemediationDetails").SingleOrDefault()?[0] as string == "NotificationBehavior"));
            Assert.Null(harness.Setting("ProcessNotificationFreshRetryJobRemediationIds"));
            Assert.DoesNotContain("OneHourFreshRemediationRetryJob", AgentState.Load().SchedulerJobs.Keys);
        }
    }
}
