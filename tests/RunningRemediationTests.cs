/*
 * Drives the remediation manager's calls for one remediation, 20001, on a harness that has already
 * run its first step. After each call the tests check the stored RemediationDetails row, the
 * notifications held in AgentState and the script files on disk. Each test opens its own harness
 * with using, so its folder and database go away when the test ends. Row reads six columns in a
 * fixed order, so every expected array must list its values in that order. The last test shows
 * that an edited script makes the next step return null, delete the remediation and queue it for
 * an hourly fresh retry.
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
    /// <summary>The calls the UI and the agent make on remediation 20001 after a threat-defence run.</summary>
    public class RunningRemediationTests
    {
        /// <summary>
        /// Builds the path where the started harness keeps remediation 20001's script; the delete
        /// and changed-script tests check this file and its folder.
        /// </summary>
        private static string ScriptFile(AgentHarness harness)
            => Path.Combine(harness.Folder, "programdata", "Agent", "Downloads", "Notification", "Remediations", "20001", "Notification.csx");

        /// <summary>
        /// Single() throws when the table holds zero rows or more than one, so these tests rely on
        /// there being exactly one remediation row. Values come back in select order: text as
        /// string, the trigger hours as a double and NoOfClicks as a long.
        /// </summary>
        private static object[] Row(AgentHarness harness)
            => harness.Query("select LastMethodExecuted, NextMethodToExecute, NextActionPeriod, NextTriggerPointInHours, RemediationStatus, NoOfClicks from RemediationDetails").Single();

        [Fact]
        public void IntermediateStepResumesFromTheStoredNextMethod()
        {
            using var harness = AgentHarness.Started();

            // .Result blocks until the asynchronous step finishes, so the row can be read straight
            // after.
            var result = harness.Manager.ProcessIntermediateStepAsync("20001").Result;

            Assert.Equal("HandleSecondaryButtonClick", result.LastMethodExecuted);
            // Running the stored next method moves the row on to ValidationResult in 24 hours and
            // raises the click count from the started 0 to 1.
            Assert.Equal(new object[] { "HandleSecondaryButtonClick", "ValidationResult", "In24Hours", 24.0, "Valid", 1L }, Row(harness));
        }

        [Fact]
        public void PushOnceAgainPushesTheNotificationStepWithItsFlagsAndSavesNothing()
        {
            using var harness = AgentHarness.Started();
            // Clearing the stored notifications first lets Single() find only the entry this push
            // adds.
            AgentState.Update(s => { s.Notifications.Clear(); return true; });
            // Snapshot of the whole row, compared after the push to show that no column was
            // written.
            var before = harness.Query("select * from RemediationDetails").Single();

            // The two flags are passed as false and true; the next assert checks they arrive on
            // the pushed entry as IsClickFeedRequired and IsSilentPush.
            harness.Manager.PushRemediationOnceAgainAsync("20001", false, true).Wait();

            var pushed = AgentState.Load().Notifications.Single();
            Assert.Equal(("20001", false, true), (pushed.Notification.NotificationTypeId, pushed.IsClickFeedRequired, pushed.IsSilentPush));
            Assert.Equal(before, harness.Query("select * from RemediationDetails").Single());
        }

        [Fact]
        public void ExpiredPersistenceMovesTheRowToValidationResult_ButNotForAnotherNotificationType()
        {
            using var harness = AgentHarness.Started();
            var notification = AgentState.Load().Notifications.Single().Notification;

            // With the type set to General, the call is expected to leave the row exactly as it
            // was after start.
            notification.NotificationType = NotificationType.General;
            harness.Manager.HandleRemediationExpiredPersistenceDuration(notification);
            Assert.Equal(new object[] { "NotificationBehavior", "HandleSecondaryButtonClick", "Scheduled", 24.0, "Valid", 0L }, Row(harness));

            notification.NotificationType = NotificationType.Remediation;
            harness.Manager.HandleRemediationExpiredPersistenceDuration(notification);
            // Only a Remediation-typed notification moves the row: the next step becomes
            // ValidationResult in 24 hours and the trigger hours go from 24.0 to 25.0. The last
            // method and the click count stay the same.
            Assert.Equal(new object[] { "NotificationBehavior", "ValidationResult", "In24Hours", 25.0, "Valid", 0L }, Row(harness));
        }

        [Fact]
        public void TakeOverRunsTheTakeOverStep()
        {
            using var harness = AgentHarness.Started();

            var details = harness.Manager.GetRemediationTakeOverDetailsAsync("20001").Result;

            Assert.Equal(("20001", "Disk clean-up details"), (details.NotificationTypeId, details.Content));
        }

        [Fact]
        public void SecondaryButtonRunsAndSavesItsStep()
        {
            using var harness = AgentHarness.Started();

            // The call returns object, so the cast to ActionResult is needed to read
            // LastMethodExecuted; a result of another type would throw and fail the test.
            var result = (ActionResult)harness.Manager.ProcessRemediationSecondaryBtnRequestAsync("20001").Result;

            Assert.Equal("HandleSecondaryButtonClick", result.LastMethodExecuted);
            Assert.Equal(new object[] { "HandleSecondaryButtonClick", "ValidationResult", "In24Hours", 24.0, "Valid", 1L }, Row(harness));
        }

        [Fact]
        public void PrimaryButtonWithoutUIRunsAndSavesItsStep()
        {
            using var harness = AgentHarness.Started();

            var result = (ActionResult)harness.Manager.ProcessRemediationPrimaryBtnWithoutUIRequestAsync("20001").Result;

            Assert.Equal("HandlePrimaryButtonClickWithoutUI", result.LastMethodExecuted);
            // Unlike the secondary button, this path ends the chain: the next method is None and
            // the status is Success, while the period stays Scheduled at 24 hours.
            Assert.Equal(new object[] { "HandlePrimaryButtonClickWithoutUI", "None", "Scheduled", 24.0, "Success", 1L }, Row(harness));
        }

        [Fact]
        public void DeleteAllRemovesNotificationsRowsFilesAndPendingIds()
        {
            using var harness = AgentHarness.Started();
            // Seeds the network-check pending list with 20001 and one other id, so the test can
            // show that only 20001 is removed.
            harness.Query("insert into RemediationSettings (Key, Value, IsEncrypted, ModifiedTime) values ('SARemediationNetworkCheckJobRemediationIds', '20001,20009', 0, 0)");

            Assert.True(harness.Manager.DeleteAllRemediationNotificationsAsync().Result);

            Assert.Empty(harness.Query("select * from RemediationDetails"));
            Assert.Empty(harness.Query("select * from RemediationFileDetails"));
            Assert.Empty(harness.Query("select * from InputDetails"));
            Assert.Empty(AgentState.Load().Notifications);
            // The whole folder for the remediation is expected to be gone, not just the script
            // file.
            Assert.False(Directory.Exists(Path.GetDirectoryName(ScriptFile(harness))));
            // '20001,20009' becomes '20009', so the other id in the list survives the delete.
            Assert.Equal("20009", harness.Setting("SARemediationNetworkCheckJobRemediationIds"));
        }

        [Fact]
        public void ChangedScriptRunsNothing_DeletesTheRemediationAndSchedulesAFreshRetry()
        {
            using var harness = AgentHarness.Started();
            File.AppendAllText(ScriptFile(harness), "\n// changed");

            // A push does not look at the changed script, so the row still matches its state after
            // start.
            harness.Manager.PushRemediationOnceAgainAsync("20001").Wait();
            Assert.Equal(new object[] { "NotificationBehavior", "HandleSecondaryButtonClick", "Scheduled", 24.0, "Valid", 0L }, Row(harness));

            // Running the intermediate step on the changed script returns null instead of a
            // result.
            Assert.Null(harness.Manager.ProcessIntermediateStepAsync("20001").Result);

            Assert.Empty(harness.Query("select * from RemediationDetails"));
            Assert.Empty(harness.Query("select * from RemediationFileDetails"));
            Assert.False(File.Exists(ScriptFile(harness)));
            // The id is queued for a fresh retry, and the job that runs it is scheduled every 60
            // minutes.
            Assert.Equal("20001", harness.Setting("ProcessNotificationFreshRetryJobRemediationIds"));
            Assert.Equal(60, AgentState.Load().SchedulerJobs["OneHourFreshRemediationRetryJob"].TimeIntervalInMinutes);
            // Once the remediation is removed, the button and take-over calls for it also answer
            // null.
            Assert.Null(harness.Manager.ProcessRemediationSecondaryBtnRequestAsync("20001").Result);
            Assert.Null(harness.Manager.GetRemediationTakeOverDetailsAsync("20001").Result);
        }
    }
}
