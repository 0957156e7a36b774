/*
 * Stores and reads remediation state in a local database file through a unit of work, using four
 * tables: per-remediation details, per-file checksums, schedule inputs taken from rule and alert
 * responses, and key-value settings. Most methods open a transaction, call Read() and filter the
 * rows with LINQ, change or create entities, and then commit. Apart from SqlQueryToUpdateTable,
 * which rethrows, each method that opens a transaction rolls back, logs and returns false, null or
 * an empty result when an exception occurs. Checksums and settings saved with encryption are
 * encrypted and decrypted with one key held in _key. The constructor loads or generates that key
 * before any setting is read, and the key itself is kept as a plain row in the settings table.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.Versioning;
using System.Security.Cryptography;
using System.Text.Json;
using Torritix.SupportAssist.Client.AutoObjectMapper;
using Torritix.SupportAssist.Client.DataStore;
using Torritix.SupportAssist.Client.DomainModel;
using Torritix.SupportAssist.Client.DomainModel.Notification;
using Torritix.SupportAssist.Client.Logger;
using Torritix.SupportAssist.Client.Plugin.SupportAssistRemediation.Entities;
using Torritix.SupportAssist.Client.Plugin.SupportAssistRemediation.Interface;
using Torritix.SupportAssist.Client.SecurityHelper;
using Torritix.SupportAssist.Client.Utilities;
using Torritix.SupportAssist.Client.Utilities.AddOnUtility;

namespace Torritix.SupportAssist.Client.Plugin.SupportAssistRemediation.Helper;

/// <summary>
/// Saves and gets Remediation metadata to and from DB
/// </summary>
[SupportedOSPlatform("windows")]
public class DataAccessService : IDataAccessService
{
    #region Fields

    /// <summary>
    /// Key passed to every EncryptString and DecryptString call in this instance. Only
    /// GetRemediationKeys sets it, during construction. It stays null when the stored key cannot be
    /// read or a new one cannot be generated.
    /// </summary>
    private string _key;

    #endregion

    #region Properties

    /// <summary>
    /// To access unit of work in DataAccessService
    /// </summary>
    public IUnitOfWork<DataAccessService> UnitOfWork { get; set; }
    
    /// <summary>
    /// Encryption utility to encrypt/decrypt values stored in DB
    /// </summary>
    private IEncryptionDecryption _encryptionUtility { get; set; }

    /// <summary>
    /// Access remediation DB
    /// </summary>
    private readonly string dbFilePath = "RemediationManager.db";

    /// <summary>
    /// To log events for DataAccessService
    /// </summary>
    private readonly ILogger Logger = LogManager.GetLogger(typeof(DataAccessService));

    #endregion

    #region Constructors

    /// <summary>
    /// The order matters here. The unit of work must exist before any other step, because each step
    /// reads or writes through it. The key must be loaded before GetRemediationSettingValue runs,
    /// because a setting row flagged as encrypted is decrypted with _key. The two flags are then
    /// seeded with "0" only when they are missing or blank, so values already stored are not
    /// overwritten.
    /// </summary>
    public DataAccessService(IEncryptionDecryption encryptionDecryption)
    {
        UnitOfWork = new UnitOfWork<DataAccessService>(dbFilePath, false);
        _encryptionUtility = encryptionDecryption;
        GetRemediationKeys();
        if (string.IsNullOrWhiteSpace(GetRemediationSettingValue(EAppSetting.RandomInitialVectorWasRegenerated)))
            SaveRemediationSettingValue(EAppSetting.RandomInitialVectorWasRegenerated, "0", false);
        if (string.IsNullOrWhiteSpace(GetRemediationSettingValue(EAppSetting.BackgroundMonitoringModeEnabled)))
            SaveRemediationSettingValue(EAppSetting.BackgroundMonitoringModeEnabled, "0", false);

    }

    #endregion

    #region RemediationSettings

    /// <summary>
    /// Returns the stored value, decrypted when the row is flagged as encrypted. It returns an
    /// empty string both when no row exists and when the read or decryption throws, so a missing
    /// setting and a failure look the same to callers. The constructor relies on that empty result
    /// to decide whether to seed a default.
    /// </summary>
    public string GetRemediationSettingValue(EAppSetting appSetting)
    {
        RemediationSettings appSettings = null;
        string value = string.Empty;

        try
        {
            UnitOfWork.BeginTransaction();
            // When Read returns null, the null-conditional leaves appSettings null and the empty
            // string is returned. The key match here is case-sensitive, while
            // SaveRemediationSettingValue matches ignoring case. Both use appSetting.ToString(),
            // so rows written by that method are still found.
            appSettings = UnitOfWork.Repository<RemediationSettings>().Read()?.FirstOrDefault(x => x.Key == appSetting.ToString());
            UnitOfWork.CommitTransaction();
            
            if(appSettings != null)
                value = appSettings.IsEncrypted ? DecryptString(appSettings.Value) : appSettings.Value;
        }
        catch (Exception ex)
        {
            UnitOfWork.RollbackTransaction();
            Logger.Error($"Exception occured in GetRemediationSettingValue: {ex.Message}");
        }

        // The RandomSecureKey row is saved unencrypted, so the name check, not IsEncrypted, keeps
        // the key out of the log. Any row flagged as encrypted is also logged as hidden.
        Logger.Debug($"AppSetting key: {appSetting}, Value: {(appSetting == EAppSetting.RandomSecureKey || appSettings?.IsEncrypted == true ? "<hidden>" : value)}");
        return value;
    }

    #endregion

    #region SaveRemediationDetails

    /// <summary>
    /// Save the notificationInput to the DB
    /// </summary>
    /// <param name="notificationInput"></param>
    /// <param name="remediationId"></param>
    /// <returns>If notificationInput got saved successfully, returns true else false.</returns>
    public bool SaveRemediationDefinition(NotificationInput notificationInput, string remediationId)
    {
        // Upserts by RemediationId, using only the first matching row. CopyTo first copies
        // whatever matching members the notification has. The explicit assignments that follow
        // then overwrite them with converted forms: dates as Unix timestamps, enums as their
        // names. Both branches set RemediationStatus to New, so saving a definition again restarts
        // its status.
        try
        {
            UnitOfWork.BeginTransaction();

            // Getting the latest record for remediationId
            RemediationDetails remediationDetails =
                UnitOfWork.Repository<RemediationDetails>().Read()
                    ?.FirstOrDefault(x => x.RemediationId == remediationId);
            // If the remediation Id doesn't Exists
            if (remediationDetails == null)
            {
                // The new-row branch assigns the same fields as the update branch below, except
                // NextMethodToExecute, LastMethodExecuted and LastMethodExecutedStatus. Those
                // fields hold only what CopyTo or the entity defaults give them.
                RemediationDetails data = new();
                notificationInput.CopyTo(data);
                data.RemediationId = remediationId;
                data.RemediationName = notificationInput.AddOnName;
                data.NoOfClicks = notificationInput.NoOfClicks;
                // ModifiedTime is stored as a Unix timestamp of local time.
                // GetThirtyDaysOldCompletedRemediations converts it back and compares it with
                // DateTime.Now.AddDays(-30).
                data.ModifiedTime = DateTime.Now.ToUnixTimeStamp();
                data.ExpiryDate = notificationInput.ExpiryDate.ToUnixTimeStamp();
                data.RemediationStatus = ENotificationStatus.New.ToString();
                data.CampaignType = notificationInput.CampaignType.ToString();
                data.NextActionPeriod = notificationInput.NextActionPeriod.ToString();
                data.NextTriggerPointInHours = notificationInput.NextTriggerPointInHours;
                UnitOfWork.Repository<RemediationDetails>().Create(data);
                UnitOfWork.CommitTransaction();
                return true;
            }

            // For an existing row, the fields are overwritten on the entity returned by Read. The
            // transaction is then committed without a separate repository update call.
            notificationInput.CopyTo(remediationDetails);
            remediationDetails.RemediationName = notificationInput.AddOnName;
            remediationDetails.NoOfClicks = notificationInput.NoOfClicks;
            remediationDetails.ModifiedTime = DateTime.Now.ToUnixTimeStamp();
            remediationDetails.ExpiryDate = notificationInput.ExpiryDate.ToUnixTimeStamp();
            remediationDetails.RemediationStatus = ENotificationStatus.New.ToString();
            remediationDetails.CampaignType = notificationInput.CampaignType.ToString();
            remediationDetails.NextActionPeriod = notificationInput.NextActionPeriod.ToString();
            remediationDetails.NextTriggerPointInHours = notificationInput.NextTriggerPointInHours;
            remediationDetails.NextMethodToExecute = notificationInput.NextMethodToExecute;
            remediationDetails.LastMethodExecuted = notificationInput.LastMethodExecuted;
            remediationDetails.LastMethodExecutedStatus = notificationInput.LastMethodExecutedStatus;
            UnitOfWork.CommitTransaction();
            return true;
        }
        catch (Exception ex)
        {
            Logger.Error("An exception occured While saving the Remediation Definition : " + ex.Message);
            UnitOfWork.RollbackTransaction();
            return false;
        }
    }

    /// <summary>
    /// To save file checksum details.
    /// </summary>
    /// <param name="fileCheckSums">InputList of FileCheckSum</param>
    /// <returns>returns true if the checksum is saved successfully to the DB</returns>
    public bool SaveRemediationFileDetails(List<FileCheckSum> fileCheckSums)
    {
        // Replaces checksums per remediation. For each input item, every stored row with its
        // NotificationId is deleted. Then one new row is created per input item, with the checksum
        // encrypted under _key. An empty list deletes nothing and passes an empty sequence to
        // Create. A false result means the catch rolled back the deletions and inserts together.
        try
        {
            UnitOfWork.BeginTransaction();
            foreach (var item in fileCheckSums)
            {
                var remediationFile =
                    UnitOfWork.Repository<RemediationFileDetails>().Read()?.Where(x => x.RemediationId == item.NotificationId);
                // Any() runs the filter, and Delete is called only when at least one row matches.
                if (remediationFile != null && remediationFile.Any())
                {
                    UnitOfWork.Repository<RemediationFileDetails>().Delete(remediationFile);
                }
            }
            // Select is deferred, so EncryptString and DateTime.Now run when Create enumerates the
            // sequence. An encryption failure therefore surfaces inside Create and reaches the
            // catch below.
            var remediationFileDetails = fileCheckSums.Select(item => new RemediationFileDetails
            {
                CheckSumValue = EncryptString(item.Checksum),
                FileName = item.FileName,
                RemediationId = item.NotificationId,
                ModifiedTime = DateTime.Now.ToUnixTimeStamp()
            });

            UnitOfWork.Repository<RemediationFileDetails>().Create(remediationFileDetails);
            UnitOfWork.CommitTransaction();
            return true;

        }
        catch (Exception ex)
        {
            Logger.Error("An exception occurred in SaveRemediationFileDetails method: " + ex.Message);
            UnitOfWork.RollbackTransaction();
            return false;
        }
    }

    /// <summary>
    /// Updates the RemediationDefinition to the DB
    /// </summary>
    /// <param name="actionResult"></param>
    /// <param name="remediationId"></param>
    /// <returns>If updating RemediationDefinition got updated successfully, returns true else false.</returns>
    public bool UpdateRemediationDefinition(ActionResult actionResult, string remediationId)
    {
        // Applies one action result to the stored remediation. Returns true only when a row was
        // found and updated. When no row matches, the transaction still commits, and the result is
        // false.
        bool isDataInserted = false;
        try
        {
            UnitOfWork.BeginTransaction();

            RemediationDetails remediationDetails =
                UnitOfWork.Repository<RemediationDetails>().Read()
                    ?.FirstOrDefault(x => x.RemediationId == remediationId);
            if (remediationDetails != null)
            {
                Logger.Debug("Updating Remediation Definition details from Action result notificationInput");
                remediationDetails.NextActionPeriod = actionResult.NextActionPeriod.ToString();
                // A zero trigger point leaves the stored value unchanged. For example, a stored 24
                // with an incoming 0 stays 24, while an incoming 6 replaces it.
                if (actionResult.NextTriggerPointInHours != 0)
                {
                    remediationDetails.NextTriggerPointInHours = actionResult.NextTriggerPointInHours;
                }

                remediationDetails.LastMethodExecutedStatus = actionResult.LastMethodExecutedStatus;
                remediationDetails.ModifiedTime = DateTime.Now.ToUnixTimeStamp();
                remediationDetails.LastMethodExecuted = actionResult.LastMethodExecuted;
                remediationDetails.NextMethodToExecute = actionResult.NextMethodToExecute;
                // A blank incoming error message keeps the previous one, so this method never
                // clears a stored error.
                remediationDetails.ErrorMessage = !string.IsNullOrWhiteSpace(actionResult.ErrorMessage)
                    ? actionResult.ErrorMessage
                    : remediationDetails.ErrorMessage;

                // Once a row holds CompletedWithoutConsumer, in any letter case, later action
                // results cannot change its status here. Every other stored status is replaced by
                // AddOnStatus.
                if (!string.Equals(remediationDetails.RemediationStatus,
                        ENotificationStatus.CompletedWithoutConsumer.ToString(), StringComparison.InvariantCultureIgnoreCase))
                {
                    remediationDetails.RemediationStatus = actionResult.AddOnStatus.ToString();
                }
                // The incoming count acts only as a flag: any non-zero value adds exactly one to
                // the stored count. For example, a stored 3 with an incoming 5 becomes 4, while an
                // incoming 0 leaves 3.
                remediationDetails.NoOfClicks = actionResult.NoOfClicks == 0 ? remediationDetails.NoOfClicks : ++remediationDetails.NoOfClicks;
                // A null status code keeps the stored code; any value, including zero, replaces
                // it.
                remediationDetails.RemediationStatusCode = actionResult.AddOnStatusCode.HasValue
                    ? actionResult.AddOnStatusCode
                    : remediationDetails.RemediationStatusCode;

                // Each failed step adds one to CurrentNumberOfFailure. Successes are counted
                // separately, through IncrementRemediationSuccessCount.
                if (!actionResult.LastMethodExecutedStatus)
                {
                    remediationDetails.CurrentNumberOfFailure += 1;
                }
                // Non-empty AddOnData replaces the stored JSON as a whole. Null or empty data
                // keeps the stored JSON.
                remediationDetails.RemediationData = MapRemediationDataValueToString(remediationDetails.RemediationData,actionResult.AddOnData);

                isDataInserted = true;
            }
            UnitOfWork.CommitTransaction();
        }
        catch (Exception ex)
        {
            Logger.Error("Exception occured while saving ActionResult:" + ex.Message);
            UnitOfWork.RollbackTransaction();
            isDataInserted = false;
        }

        return isDataInserted;
    }

    #endregion

    #region GetRemediationDetails

    /// <summary>
    /// Gets the remediation details consisting of schedule
    /// </summary>
    /// <param name="remediationId"></param>
    /// <returns>Remediation Details</returns>
    public RemediationDetails GetRemediationDetails(string remediationId)
    {
        // Returns the first row whose RemediationId equals the id, compared case-sensitively, or
        // null. An exception also yields null, so callers cannot tell absence from failure.
        try
        {
            UnitOfWork.BeginTransaction();
            var remediationDetails =
                UnitOfWork.Repository<RemediationDetails>().Read()
                    ?.FirstOrDefault(x => x.RemediationId == remediationId);
            UnitOfWork.CommitTransaction();
            return remediationDetails;
        }
        catch (Exception ex)
        {
            Logger.Error(
                "An exception occured While getting GetRemediationDetails method for remediationId " + remediationId +
                " : " +
                ex.Message);
            UnitOfWork.RollbackTransaction();
        }

        return null;
    }

    /// <summary>
    /// To get the schedule Details
    /// </summary>
    /// <returns>Schedule Details</returns>
    public List<RemediationDetails> GetAllScheduledRemediations()
    {
        // Selects rows whose NextActionPeriod is Scheduled and whose status is Valid, InValid,
        // Success or Failed, all compared ignoring case. Any other status, such as New or
        // CompletedWithoutConsumer, is excluded. An exception yields an empty list.
        try
        {
            UnitOfWork.BeginTransaction();
            // DistinctBy keeps the first row met for each RemediationId. When Read returns null,
            // the null-conditional skips the whole chain, including ToList, so null is returned
            // instead of an empty list.
            var remediationDetails = UnitOfWork.Repository<RemediationDetails>().Read()?.Where(x =>
                string.Equals(x.NextActionPeriod, ENextActionPeriod.Scheduled.ToString(), StringComparison.InvariantCultureIgnoreCase) &&
                (string.Equals(x.RemediationStatus, ENotificationStatus.Valid.ToString(),
                     StringComparison.InvariantCultureIgnoreCase) ||
                 string.Equals(x.RemediationStatus, ENotificationStatus.InValid.ToString(),
                     StringComparison.InvariantCultureIgnoreCase) ||
                 string.Equals(x.RemediationStatus, ENotificationStatus.Success.ToString(),
                     StringComparison.InvariantCultureIgnoreCase) ||
                 string.Equals(x.RemediationStatus, ENotificationStatus.Failed.ToString(),
                     StringComparison.InvariantCultureIgnoreCase))).DistinctBy(x => x.RemediationId).ToList();
            UnitOfWork.CommitTransaction();
            return remediationDetails;

        }
        catch (Exception ex)
        {
            Logger.Error("An exception occurred While getting GetAllScheduledRemediations : " + ex.Message);
            UnitOfWork.RollbackTransaction();
        }

        return new List<RemediationDetails>();
    }
    #endregion

    #region UpdateRemediationDefinition

    public bool UpdateRemediationStatus(string remediationId, ENotificationStatus status)
    {
        try
        {
            // Only null or empty ids are rejected before a transaction opens. A whitespace id
            // passes and simply finds no row. A missing row is not treated as an error: the result
            // is still true, so true means no exception, not that a row changed.
            if (string.IsNullOrEmpty(remediationId))
            {
                Logger.Error("remediationId is empty");
                return false;
            }

            UnitOfWork.BeginTransaction();
            var remediationDetails =
                UnitOfWork.Repository<RemediationDetails>().Read()
                    ?.FirstOrDefault(x => x.RemediationId == remediationId);
            if (remediationDetails != null)
            {
                remediationDetails.RemediationStatus = status.ToString();
                remediationDetails.ModifiedTime = DateTime.Now.ToUnixTimeStamp();
            }

            UnitOfWork.CommitTransaction();
            return true;
        }
        catch (Exception ex)
        {
            Logger.Error("An exception occurred in UpdateRemediationStatus method: " + ex.Message);
            UnitOfWork.RollbackTransaction();
            return false;
        }
    }

    /// <summary>
    /// Update RemediationDetails TorritixBackendUploadRetryCount Column.
    /// </summary>
    /// <param name="remediationId"></param>
    /// <returns>If updating TorritixBackendUploadRetryCount got updated successfully, returns true else false.</returns>
    public bool UpdateTorritixBackendUploadRetryCount(string remediationId)
    {
        // True only when a row was found. Each call adds one to the counter; for example, 2
        // becomes 3. It also refreshes ModifiedTime, which restarts the 30-day age that
        // GetThirtyDaysOldCompletedRemediations checks.
        bool isDataInserted = false;

        try
        {
            //start db connection
            UnitOfWork.BeginTransaction();

            //get remediation details for the given remediationId
            RemediationDetails remediationDetails =
                UnitOfWork.Repository<RemediationDetails>().Read()
                    ?.FirstOrDefault(x => x.RemediationId == remediationId);
            if (remediationDetails != null)
            {
                Logger.Debug("Updating Current Number Of Try.");
                remediationDetails.TorritixBackendUploadRetryCount += 1;
                remediationDetails.ModifiedTime = DateTime.Now.ToUnixTimeStamp();
                isDataInserted = true;
            }

            //commit the transaction to db
            UnitOfWork.CommitTransaction();
            return isDataInserted;
        }
        catch (Exception ex)
        {
            Logger.Error("Exception occured while updating entry for Current Number Of Try:" + ex.Message);
            UnitOfWork.RollbackTransaction();
            return isDataInserted;
        }

    }

    /// <summary>
    /// MEthod to increment remediation's CurrentNumberOfSuccess entry 
    /// </summary>
    /// <param name="remediationId"></param>
    /// <returns></returns>
    public bool IncrementRemediationSuccessCount(string remediationId)
    {
        // Adds one to CurrentNumberOfSuccess. Unlike most updates here, it does not refresh
        // ModifiedTime, so it leaves the 30-day age unchanged. Returns true even when no row
        // matches.
        try
        {
            UnitOfWork.BeginTransaction();

            var remediationDetails = UnitOfWork.Repository<RemediationDetails>().Read()
                ?.FirstOrDefault(x => x.RemediationId == remediationId);
            if (remediationDetails != null)
            {
                remediationDetails.CurrentNumberOfSuccess++;
            }

            UnitOfWork.CommitTransaction();
            return true;
        }
        catch (Exception ex)
        {
            Logger.Error("Exception occured while incrementing remediation CurrentNumberOfSuccess : " + ex.Message);
            UnitOfWork.RollbackTransaction();
            return false;
        }
    }

    /// <summary>
    /// UPdates the remediation details specific restricted properties
    /// </summary>
    /// <param name="remediationDetails"></param>
    /// <returns></returns>
    public bool UpdateRemediationRestrictedProperties(RemediationDetails remediationDetails)
    {
        // A null argument returns false before any transaction opens. Both counters are copied
        // without condition, so passing zero resets them. Status is copied only when it is
        // non-blank. ExpiryDate is copied only when it differs from its default; a 0 timestamp
        // keeps the stored date. A missing row still returns true.
        try
        {
            if (remediationDetails == null)
                return false;
            UnitOfWork.BeginTransaction();

            RemediationDetails remediationDetail =
                UnitOfWork.Repository<RemediationDetails>().Read()
                    ?.FirstOrDefault(x => x.RemediationId == remediationDetails.RemediationId);
            if (remediationDetail != null)
            {
                Logger.Debug("Updating Remediation Restricted Properties");
                remediationDetail.CurrentNumberOfFailure = remediationDetails.CurrentNumberOfFailure;
                remediationDetail.CurrentNumberOfSuccess = remediationDetails.CurrentNumberOfSuccess;
                remediationDetail.RemediationStatus = !string.IsNullOrWhiteSpace(remediationDetails.RemediationStatus)
                    ? remediationDetails.RemediationStatus
                    : remediationDetail.RemediationStatus;
                remediationDetail.ExpiryDate = remediationDetails.ExpiryDate != default
                    ? remediationDetails.ExpiryDate
                    : remediationDetail.ExpiryDate;
            }

            UnitOfWork.CommitTransaction();
            return true;
        }
        catch (Exception ex)
        {
            Logger.Error("Exception occured while resetting remediation restricted properties : " + ex.Message);
            UnitOfWork.RollbackTransaction();
            return false;
        }
    }
    #endregion

    #region Get/Delete Remediation check sum details
    /// <summary>
    /// To get the all the remediation notification checksums for the given remediation id
    /// </summary>
    /// <param name="remediationId">RemediationID</param>
    /// <returns>FileCheckSum objects for the remediation</returns>
    public IEnumerable<FileCheckSum> GetRemediationChecksumValues(string remediationId)
    {
        // The Where is deferred. Its rows are enumerated, and each checksum decrypted, inside
        // GetFileCheckSumsForRemediation after CommitTransaction. An exception there still reaches
        // the catch, and the empty list is returned.
        List<FileCheckSum> fileCheckSums = new();
        try
        {
            UnitOfWork.BeginTransaction();
            var remediationFileDetails =
                UnitOfWork.Repository<RemediationFileDetails>().Read()?.Where(x => x.RemediationId == remediationId);
            UnitOfWork.CommitTransaction();
            return GetFileCheckSumsForRemediation(remediationFileDetails);

        }
        catch (Exception ex)
        {
            Logger.Error("An exception occured While getting GetRemediationChecksumValues method: " + ex.Message);
            UnitOfWork.RollbackTransaction();

        }

        return fileCheckSums;
    }

    /// <summary>
    /// Returns list of Remediation which are older than 30 days
    /// </summary>
    /// <returns></returns>
    public IEnumerable<RemediationDetails> GetThirtyDaysOldCompletedRemediations()
    {
        // Selects rows whose status is CompletedWithoutConsumer, Success or NotExecuted (ignoring
        // case), whose ModifiedTime is at least 30 days before now, and whose RemediationId parses
        // to an integer of at least 20000. For example, a "success" row modified 31 days ago with
        // id "20500" is selected, while the same row with id "150" is not. Because &&
        // short-circuits, int.Parse runs only for rows that pass the first two tests. When such a
        // row has a non-numeric id, int.Parse throws and the method returns null. An exception, or
        // a null Read, returns null, not an empty list.
        List<RemediationDetails> remediationDetailsList = null;
        try
        {
            List<string> inActiveRemediationState = new()
                { ENotificationStatus.CompletedWithoutConsumer.ToString(), ENotificationStatus.Success.ToString(), ENotificationStatus.NotExecuted.ToString() };

            UnitOfWork.BeginTransaction();
            var remediationDetails = UnitOfWork.Repository<RemediationDetails>().Read()
                ?.Where(x => inActiveRemediationState.Any(inActive => string.Equals(inActive, x.RemediationStatus, StringComparison.InvariantCultureIgnoreCase))
                             && x.ModifiedTime.ConvertToSystemDateTimeFromUnixTimeStamp() <= DateTime.Now.AddDays(-30)
                             && int.Parse(x.RemediationId) >= 20000).ToList();
            UnitOfWork.CommitTransaction();

            return remediationDetails;
        }
        catch (Exception ex)
        {
            Logger.Error($"Exception occured at GetThirtyDaysOldCompletedRemediations with message : {ex.Message}");
            UnitOfWork.RollbackTransaction();
        }

        return remediationDetailsList;
    }

    /// <summary>
    /// To delete remediation details from db
    /// </summary>
    /// <param name="remediationId"></param>
    /// <returns></returns>
    public bool DeleteRemediationDetails(string remediationId)
    {
        // Deletes only the first row with this id, matched case-sensitively. Returns true when
        // none exists. InputDetails and RemediationFileDetails rows for the same id are removed by
        // their own delete methods.
        try
        {
            UnitOfWork.BeginTransaction();

            var remediationDetails =
                UnitOfWork.Repository<RemediationDetails>().Read()?.FirstOrDefault(x => x.RemediationId == remediationId);
            if (remediationDetails != null)
            {
                UnitOfWork.Repository<RemediationDetails>().Delete(remediationDetails);
            }

            UnitOfWork.CommitTransaction();
            return true;
        }
        catch (Exception ex)
        {
            Logger.Error("An exception occured in DeleteRemediationDetails method with message : " + ex.Message);
            UnitOfWork.RollbackTransaction();
        }

        return false;
    }

    #endregion

    #region Private Methods

    /// <summary>
    /// Yields the three outcomes that GetRemediationKeys tells apart: the stored value, null when
    /// there is no row (FirstOrDefault followed by ?.Value), and string.Empty on an exception. A
    /// row whose value is an empty string also returns empty, so it is handled like a read failure.
    /// </summary>
    private string GetRandomSecureKey()
    {
        try
        {
            UnitOfWork.BeginTransaction();
            var result =
                UnitOfWork.Repository<RemediationSettings>().Read()
                    ?.FirstOrDefault(x => x.Key == nameof(EAppSetting.RandomSecureKey))?.Value;
            UnitOfWork.CommitTransaction();
            return result;
        }
        catch (Exception ex)
        {
            Logger.Error("Exception occured in GetRandomSecureKey: " + ex.Message);
            UnitOfWork.RollbackTransaction();
        }

        return string.Empty;
    }

    /// <summary>
    /// Insert record into RemediationSetting table
    /// </summary>
    /// <param name="appSetting"></param>
    /// <param name="value"></param>
    /// <param name="needsEncryption"></param>
    /// <returns></returns>
    public bool SaveRemediationSettingValue(EAppSetting appSetting, string value, bool needsEncryption = false)
    {
        // Upserts one row per setting name; the key match ignores case. SqlQueryToUpdateTable
        // makes Key the table's primary key, which keeps a single row per name. When
        // needsEncryption is true, the value is encrypted with _key and IsEncrypted is recorded,
        // so GetRemediationSettingValue knows to decrypt it.
        bool isDataInserted = false;
        try
        {
            UnitOfWork.BeginTransaction();
            var result =
                UnitOfWork.Repository<RemediationSettings>().Read()
                    ?.FirstOrDefault(x => x.Key.Equals(appSetting.ToString(), StringComparison.InvariantCultureIgnoreCase));
            if (result != null)
            {
                // The value and its flag are always rewritten together. A setting saved encrypted
                // and later saved plain is therefore read back as plain text.
                result.Value = needsEncryption ? EncryptString(value) :value;
                result.IsEncrypted = needsEncryption;
                result.ModifiedTime = DateTime.Now.ToUnixTimeStamp();
                Logger.Debug($"Updating RemediationSetting value of {appSetting} value as {(needsEncryption || appSetting == EAppSetting.RandomSecureKey ? "<hidden>" : value)}");
            }
            else
            {
                RemediationSettings data = new()
                {
                    Key = appSetting.ToString(),
                    Value = needsEncryption ? EncryptString(value) : value,
                    IsEncrypted = needsEncryption,
                    ModifiedTime = DateTime.Now.ToUnixTimeStamp()
                };
                UnitOfWork.Repository<RemediationSettings>().Create(data);
                Logger.Debug($"Inserting RemediationSetting value of {appSetting} value as {(needsEncryption || appSetting == EAppSetting.RandomSecureKey ? "<hidden>" : value)}");
            }

            UnitOfWork.CommitTransaction();
            isDataInserted = true;

        }
        catch (Exception ex)
        {
            UnitOfWork.RollbackTransaction();
            Logger.Error("Exception occurred while saving the RemediationSetting value: " + ex.Message);
            isDataInserted = false;
        }

        return isDataInserted;
    }

    public InputDetails GetInputDetails(string remediationId)
    {
        try
        {
            // Returns the first InputDetails row whose RemediationId matches ignoring case.
            // Returns null when there is none or on an exception.
            UnitOfWork.BeginTransaction();
            var result = UnitOfWork.Repository<InputDetails>().Read()?.FirstOrDefault(x =>
                string.Equals(x.RemediationId, remediationId,
                    StringComparison.InvariantCultureIgnoreCase));
            UnitOfWork.CommitTransaction();
            return result;
        }
        catch (Exception ex)
        {
            Logger.Error("Exception occured in GetInputDetails method : " + ex.Message);
            UnitOfWork.RollbackTransaction();
        }

        return null;
    }

    public bool SaveOrUpdateResponse(RuleResponse response)
    {
        try
        {
            // Upserts InputDetails keyed by the response scriptId, ignoring case. The schedule is
            // converted on the way in: a null date becomes 0, any other date becomes a Unix
            // timestamp, enums become their names, and parameters become JSON. A null schedule
            // makes a dereference throw, which leads to the catch and a false result.
            UnitOfWork.BeginTransaction();
            var result =
                UnitOfWork.Repository<InputDetails>().Read()?.FirstOrDefault(x =>
                    string.Equals(x.RemediationId, response.scriptId.ToString(),
                        StringComparison.InvariantCultureIgnoreCase));

            if (result == null)
            {
                // A single timestamp is used for both CreationTime and ModifiedTime, so a new row
                // starts with equal values.
                long currentUnixTime = DateTime.Now.ToUnixTimeStamp();
                UnitOfWork.Repository<InputDetails>().Create(new InputDetails()
                {
                    RuleId = response.id,
                    RemediationId = response.scriptId.ToString(),
                    ScriptLanguage = response.language.ToString(),
                    ScriptUpdatedTime = response.scriptUpdated,
                    IsEnabled = Convert.ToBoolean(response.active),
                    Occurance = response.schedule.occurrence.ToString(),
                    Date = response.schedule.date == null ? 0 : response.schedule.date.Value.ToUnixTimeStamp(),
                    FrequencyType = response.schedule.frequency.ToString(),
                    FrequencyPeriod = response.schedule.day.ToString(),
                    FrequencyTime = GenerateRandomFrequencyTime(response.schedule.timeOfDay),
                    TimeOfDay = response.schedule.timeOfDay.ToString(),
                    CreationTime = currentUnixTime,
                    ModifiedTime = currentUnixTime,
                    Source = response.Source,
                    Version = response.version,
                    Parameters = GetStringValueOfParameterInputDetail(response.parameters)
                });
            }
            else
            {
                // FrequencyTime is a random hour picked once. It is drawn again only when the
                // TimeOfDay text changes, so repeated syncs of an unchanged schedule keep the same
                // hour. For example, a stored "AM" with an incoming AM keeps, say, 9. An incoming
                // PM draws a new hour from 12 to 20.
                if (!string.Equals(result.TimeOfDay, response.schedule.timeOfDay.ToString()))
                {
                    result.FrequencyTime = GenerateRandomFrequencyTime(response.schedule.timeOfDay);
                }
                // Source and CreationTime are not assigned in this branch, so they keep the values
                // from when the row was created.
                result.RuleId = response.id;
                result.RemediationId = response.scriptId.ToString();
                result.ScriptLanguage = response.language.ToString();
                result.ScriptUpdatedTime = response.scriptUpdated;
                result.IsEnabled = Convert.ToBoolean(response.active);
                result.Occurance = response.schedule.occurrence.ToString();
                result.Date = response.schedule.date == null ? 0 : response.schedule.date.Value.ToUnixTimeStamp();
                result.FrequencyType = response.schedule.frequency.ToString();
                result.FrequencyPeriod = response.schedule.day.ToString();
                result.TimeOfDay = response.schedule.timeOfDay.ToString();
                result.ModifiedTime = DateTime.Now.ToUnixTimeStamp();
                result.Version = response.version;
                result.Parameters =  GetStringValueOfParameterInputDetail(response.parameters);
            }

            UnitOfWork.CommitTransaction();
            return true;
        }
        catch (Exception ex)
        {
            Logger.Error("Exception occured in SaveOrUpdateResponse method : " + ex.Message);
            UnitOfWork.RollbackTransaction();
        }

        return false;
    }

    public bool SaveOrUpdateVAResponse(VAApiResponse response)
    {
        try
        {
            // Inserts only. The match uses scriptId as RemediationId (ignoring case) and messageId
            // as RuleId (case-sensitive), so one script can have several rows, one per message.
            // When a matching row exists, the read is committed and false is returned. A false
            // result therefore means either a duplicate or an exception.
            UnitOfWork.BeginTransaction();
            var result =
                UnitOfWork.Repository<InputDetails>().Read()?.FirstOrDefault(x =>
                    string.Equals(x.RemediationId, response.data.message.scriptId.ToString(),
                        StringComparison.InvariantCultureIgnoreCase) && string.Equals(x.RuleId, response.data.messageId.ToString()));

            if (result == null)
            {
                // A new row runs once, from the current time. ScriptLanguage is left empty, and
                // UpdateScriptLangForVARemediaiton later fills it. TimeOfDay holds the current
                // local time as text rather than an AM or PM name, and FrequencyTime is 0.
                long currentUnixTime = DateTime.Now.ToUnixTimeStamp();
                UnitOfWork.Repository<InputDetails>().Create(new InputDetails()
                {
                    RuleId = response.data.messageId,
                    RemediationId = response.data.message.scriptId.ToString(),
                    ScriptLanguage = string.Empty,
                    ScriptUpdatedTime = currentUnixTime,
                    IsEnabled = true,
                    Occurance = RemediationOccurance.Once.ToString(),
                    Date = currentUnixTime,
                    FrequencyType = string.Empty,
                    FrequencyPeriod = null,
                    FrequencyTime = 0,
                    TimeOfDay = DateTime.Now.ToString(),
                    CreationTime = currentUnixTime,
                    ModifiedTime = currentUnixTime,
                    Source = RemoteActionTriggerdSource.VulAlert.ToString(),
                    Version = null,
                    Parameters = null
                });
            }
            else
            {
                Logger.Info("Record already exists for remediationId : " +
                            response.data.message.scriptId.ToString() + " and MessageId : " +
                            response.data.messageId.ToString());
                UnitOfWork.CommitTransaction();
                return false;
            }

            UnitOfWork.CommitTransaction();
            return true;
        }
        catch (Exception ex)
        {
            Logger.Error("Exception occured in SaveOrUpdateVAResponse method : " + ex.Message);
            UnitOfWork.RollbackTransaction();
        }

        return false;
    }

    public bool UpdateScriptLangForVARemediaiton(VAApiResponse response, string language = null)
    {
        try
        {
            // Updates only the first row for the script whose ScriptLanguage is null or empty, so
            // a language already set is never overwritten. Leaving language as null keeps the row
            // empty, and a later call can match it again. Returns true even when nothing matched.
            UnitOfWork.BeginTransaction();
            var result = UnitOfWork.Repository<InputDetails>().Read()
                ?.FirstOrDefault(x =>
                    string.Equals(x.RemediationId, response.data.message.scriptId.ToString(),
                        StringComparison.InvariantCultureIgnoreCase) && string.IsNullOrEmpty(x.ScriptLanguage));
            if (result != null)
            {
                result.ScriptLanguage = language;
            }

            UnitOfWork.CommitTransaction();
            return true;
        }
        catch (Exception ex)
        {
            Logger.Error("Exception occured in UpdateScriptLangForVARemediaiton method : " + ex.Message);
            UnitOfWork.RollbackTransaction();
        }

        return false;
    }
    #endregion

    /// <summary>
    /// To update error message field in remediation details
    /// </summary>
    /// <param name="remediationId">Remediation Id</param>
    /// <param name="newMessage">Error message to update</param>
    /// <returns>true if update succeed else false</returns>
    public bool UpdateRemediationErrorMessageField(string remediationId, string newMessage)
    {
        try
        {
            // The message is logged before the id is checked. Whitespace ids are rejected here,
            // while UpdateRemediationStatus rejects only null or empty ones. A missing row commits
            // and returns false. ModifiedTime is not changed, and a null newMessage is stored as
            // given.
            Logger.Info("Updating ErrorMessage field for remediationId : " + remediationId + " with message as " + newMessage);
            if (string.IsNullOrWhiteSpace(remediationId))
            {
                Logger.Error($"{nameof(UpdateRemediationErrorMessageField)}() says 'remediationId is not passed for update errorMessage field'");
                return false;
            }

            UnitOfWork.BeginTransaction();
            var result = UnitOfWork.Repository<RemediationDetails>().Read()
                ?.FirstOrDefault(x =>
                    x.RemediationId == remediationId);
            if (result == null)
            {
                Logger.Error($"{nameof(UpdateRemediationErrorMessageField)}() says 'No record found with remediationId : " + remediationId + " to update errorMessage field'");
                UnitOfWork.CommitTransaction();
                return false;
            }

            result.ErrorMessage = newMessage;
            UnitOfWork.CommitTransaction();
            return true;
        }
        catch (Exception ex)
        {
            Logger.Error($"{nameof(UpdateRemediationErrorMessageField)}() Caught Exception : {ex.Message}");
            UnitOfWork.RollbackTransaction();
            return false;
        }
    }

    /// <summary>
    /// Updates the RemediationDetail->NextMethodToExecute, RemediationStatus, NextActionPeriod field to be used by RemedationManager.
    /// </summary>
    /// <param name="remediationId">ID of the cached remediation</param>
    /// <param name="nextMethodToExecute">Method to trigger</param>
    /// <returns>TRUE if update was successful else FALSE</returns>
    public bool ResetRemediationNextMethodToExecute(string remediationId, string nextMethodToExecute)
    {
        try
        {
            // Puts the row back to status New, with period InitiateNow and the given next method.
            // It clears ErrorMessage and refreshes ModifiedTime. Counters and click counts are
            // left as they are. Returns true even when no row matches.
            UnitOfWork.BeginTransaction();
            var result = UnitOfWork.Repository<RemediationDetails>().Read()
                ?.FirstOrDefault(x =>
                                     x.RemediationId == remediationId);
            if (result != null)
            {
                result.RemediationStatus = ENotificationStatus.New.ToString();
                result.NextMethodToExecute = nextMethodToExecute;
                result.NextActionPeriod = ENextActionPeriod.InitiateNow.ToString();
                result.ErrorMessage = string.Empty;
                result.ModifiedTime = DateTime.Now.ToUnixTimeStamp();
            }
            UnitOfWork.CommitTransaction();
            return true;
        }
        catch (Exception ex)
        {
            Logger.Error($"{nameof(ResetRemediationNextMethodToExecute)}() Caught Exception : {ex.Message}");
            UnitOfWork.RollbackTransaction();
            return false;
        }
    }

    /// <summary>
    /// Method checks the existence of remediation details record in DB 
    /// </summary>
    /// <param name="remediationId">ID of remediation to check</param>
    /// <returns>TRUE if record exists else FALSE</returns>
    public bool IsRemediationDetailsExists(string remediationId)
    {
        try
        {
            // An exception also yields false, so a failed read looks the same as a missing record.
            UnitOfWork.BeginTransaction();
            var data = UnitOfWork.Repository<RemediationDetails>().Read()
                ?.FirstOrDefault(x =>
                    x.RemediationId == remediationId);
            UnitOfWork.CommitTransaction();
            return data != null;
        }
        catch (Exception ex)
        {
            Logger.Error($"{nameof(IsRemediationDetailsExists)}() Caught Exception : {ex.Message}");
            UnitOfWork.RollbackTransaction();
            return false;
        }
    }

    /// <summary>
    /// Deletes records from remediationFileDetails DB against given remediation ID
    /// </summary>
    /// <param name="remediationId"></param>
    /// <returns></returns>
    public bool DeleteRemediationFileDetails(string remediationId)
    {
        try
        {
            // Deletes every row with this id, matched case-sensitively. Only a null Read result is
            // skipped; an empty sequence is passed to Delete as it is. Its behaviour matches
            // DeleteRemediationFileCheckSumDetails.
            UnitOfWork.BeginTransaction();

            var remediationFileDetails =
                UnitOfWork.Repository<RemediationFileDetails>().Read()?.Where(x => x.RemediationId == remediationId);
            if (remediationFileDetails != null)
            {
                UnitOfWork.Repository<RemediationFileDetails>().Delete(remediationFileDetails);
            }
            
            UnitOfWork.CommitTransaction();
            return true;
        }
        catch (Exception ex)
        {
            Logger.Error($"{nameof(DeleteRemediationFileDetails)}() Caught Exception : {ex.Message}");
            UnitOfWork.RollbackTransaction();
            return false;
        }
    }

    /// <summary>
    /// Get all remediation IDs from the Remediation DB 
    /// </summary>
    /// <returns>Returns all remediation IDs</returns>
    public IEnumerable<string> GetAllRemediationIds()
    {
        try
        {
            // Ids come from InputDetails, not RemediationDetails, and can repeat when one script
            // has rows for several messages. The Select is deferred, so the caller enumerates it
            // after commit, outside this try. A null Read returns null, not an empty sequence.
            UnitOfWork.BeginTransaction();
            var remediationIds = UnitOfWork.Repository<InputDetails>().Read()
                ?.Select(x => x.RemediationId);
            
            UnitOfWork.CommitTransaction();
            return remediationIds;
        }
        catch (Exception ex)
        {
            Logger.Error($"{nameof(GetAllRemediationIds)}() Caught Exception : {ex.Message}");
            UnitOfWork.RollbackTransaction();
            return Enumerable.Empty<string>();
        }

    }

    /// <summary>
    /// Deletes records from InputDetails table
    /// </summary>
    /// <param name="remediationId"></param>
    /// <returns></returns>
    public bool DeleteInputDetails(string remediationId)
    {
        try
        {
            // Removes every InputDetails row with this exact id, including the separate
            // per-message rows written by SaveOrUpdateVAResponse.
            UnitOfWork.BeginTransaction();

            var inputDetails =
                UnitOfWork.Repository<InputDetails>().Read()?.Where(x => x.RemediationId == remediationId);
            if (inputDetails != null)
            {
                UnitOfWork.Repository<InputDetails>().Delete(inputDetails);
            }
            
            UnitOfWork.CommitTransaction();
            return true;
        }
        catch (Exception ex)
        {
            Logger.Error($"{nameof(DeleteInputDetails)}() Caught Exception : {ex.Message}");
            UnitOfWork.RollbackTransaction();
            return false;
        }
    }

    /// <summary>
    /// To delete checksumDetails table for the given remediation id
    /// </summary>
    /// <param name="remediationId">Remediation Id</param>
    /// <returns>TRUE if operation succeed else FALSE</returns>
    public bool DeleteRemediationFileCheckSumDetails(string remediationId)
    {
        try
        {
            // Removes every checksum row for the id, matched case-sensitively. Returns true when
            // there were none.
            UnitOfWork.BeginTransaction();

            var remediationFileDetails = UnitOfWork.Repository<RemediationFileDetails>().Read()?.Where(x => x.RemediationId == remediationId);
            if (remediationFileDetails != null)
            {
                UnitOfWork.Repository<RemediationFileDetails>().Delete(remediationFileDetails);
            }
            UnitOfWork.CommitTransaction();
            return true;

        }
        catch (Exception ex)
        {
            UnitOfWork.RollbackTransaction();
            Logger.Error($"Exception occured at {nameof(DeleteRemediationFileCheckSumDetails)} method with message : {ex.Message}");
            return false;
        }
    }

    /// <summary>
    /// Deletes appsetting key-value pair from the remediation appsettings table.
    /// </summary>
    /// <param name="appSetting"></param>
    /// <returns></returns>
    public bool DeleteRemediationSettingValue(EAppSetting appSetting)
    {
        try
        {
            // Deletes the single row whose key matches ignoring case, and returns true when none
            // exists. When RandomSecureKey is deleted, the next instance generates a new key.
            // Values already stored encrypted stay encrypted under the old key.
            Logger.Info($"Deleting AppSetting key for remediation: {appSetting}");
            UnitOfWork.BeginTransaction();

            var result = UnitOfWork.Repository<RemediationSettings>().Read()?.FirstOrDefault(x => x.Key.Equals(appSetting.ToString(), StringComparison.InvariantCultureIgnoreCase));
            if (result != null)
            {
                UnitOfWork.Repository<RemediationSettings>().Delete(result);
            }

            UnitOfWork.CommitTransaction();
            return true;

        }
        catch (Exception ex)
        {
            UnitOfWork.RollbackTransaction();
            Logger.Error($"Exception occurred at {nameof(DeleteRemediationSettingValue)} method with message : {ex.Message}");
            return false;
        }
    }

    public void SqlQueryToUpdateTable()
    {
        // Creates the four tables only when they are absent, all in one transaction. CREATE TABLE
        // IF NOT EXISTS leaves an existing table untouched, so it does not add columns missing
        // from an older table. Unlike the other methods, it rethrows after the rollback.
        List<string> sqlQueries = new List<string>();
        sqlQueries.Add("CREATE TABLE IF NOT EXISTS InputDetails (Id  integer primary key autoincrement, RemediationId TEXT, IsEnabled INTEGER, CreationTime INTEGER, ModifiedTime INTEGER, Occurance TEXT, FrequencyType TEXT, FrequencyTime INTEGER, TimeOfDay TEXT, FrequencyPeriod TEXT, ScriptLanguage TEXT, ScriptUpdatedTime INTEGER, RuleId TEXT, Date INTEGER, Source TEXT, Version TEXT, Parameters TEXT)");
        sqlQueries.Add("CREATE TABLE IF NOT EXISTS RemediationDetails (Id  integer primary key autoincrement, RemediationId TEXT, RemediationName TEXT, CampaignType TEXT, NextTriggerPointInHours REAL, ModifiedTime INTEGER, MaxNumberOfSuccess INTEGER, MaxNumberOfFailure INTEGER, LastMethodExecutedStatus INTEGER, ExecuteOnSuccess INTEGER, ExpiryDate INTEGER, ErrorMessage TEXT, NextMethodToExecute TEXT, LastMethodExecuted TEXT, NextActionPeriod TEXT, CurrentNumberOfFailure INTEGER, CurrentNumberOfSuccess INTEGER, RemediationStatusCode INTEGER, RemediationStatus TEXT, NoOfClicks INTEGER, RemediationData TEXT, TorritixBackendUploadRetryCount INTEGER)");
        sqlQueries.Add("CREATE TABLE IF NOT EXISTS RemediationFileDetails (Id  integer primary key autoincrement, RemediationId TEXT, FileName TEXT, CheckSumValue TEXT, ModifiedTime INTEGER)");
        // Key is the primary key, so each setting name has exactly one row, which
        // SaveRemediationSettingValue then updates in place.
        sqlQueries.Add("CREATE TABLE IF NOT EXISTS RemediationSettings (Key TEXT not null, Value TEXT, IsEncrypted INTEGER, ModifiedTime INTEGER, primary key (Key))");
        try
        {
            UnitOfWork.BeginTransaction();
            foreach(string sql in sqlQueries)
            {
                UnitOfWork.RunSqlQuery(sql);
            }
            UnitOfWork.CommitTransaction();
        }
        catch (Exception)
        {
            UnitOfWork.RollbackTransaction();
            throw;
        }
    }

    #region Private Methods
    /// <summary>
    /// Encrypts the given string  
    /// </summary>
    /// <param name="valueToEncrypt">String to encrypt</param>
    /// <returns>Encrypted value to store in DB</returns>
    private string EncryptString(string valueToEncrypt)
    {
        // Null and empty strings are returned unchanged without calling the utility. DecryptString
        // does the same, so blank checksums and settings come back exactly as they were saved.
        if (!string.IsNullOrEmpty(valueToEncrypt))
        {
            // encrypting response parameter values
            return _encryptionUtility.EncryptString(valueToEncrypt,_key);
        }
        return valueToEncrypt;
    }

    /// <summary>
    /// Handles three cases from GetRandomSecureKey. An empty string means the read failed: an error
    /// is logged and _key stays null. A stored value is used as is. Null means no row exists, so a
    /// new key is generated and saved as a plain settings row, which later instances then reuse.
    /// </summary>
    private void GetRemediationKeys()
    {
        // fetch random secure key from remediation appsetting table,if does not exists then generates the random key value has to maintain same for entire session
        var randomSecureKey = GetRandomSecureKey();

        if (randomSecureKey == string.Empty)
        {
            Logger.Error("Unable to retreive the RandomSecureKey for remediation plugin");
            return;
        }
        if (randomSecureKey != null)
        {
            _key = randomSecureKey;
            return;
        }
        // Generate the new RandomSecureKey
        randomSecureKey = _encryptionUtility?.GenerateRandomSecureKey();
        // When the utility is null or returns a blank key, nothing is saved and _key stays null.
        if (!string.IsNullOrWhiteSpace(randomSecureKey))
        {
            _key = randomSecureKey;
            Logger.Info("RandomSecureKey generated and saved for remediation plugin");
            SaveRemediationSettingValue(EAppSetting.RandomSecureKey, _key, false);
        }
    }

    /// <summary>
    /// Map the remediation data value based on the incoming and DB values.
    /// </summary>
    /// <param name="dbRemediationData"></param>
    /// <param name="remediationData"></param>
    /// <returns></returns>
    private static string MapRemediationDataValueToString(string dbRemediationData, List<object> remediationData)
    {
        //if value from addon is empty then keep old value else update new one
        if (remediationData==null || remediationData.Count==0)
        {
            // When no add-on data arrives, blank stored data normalises to an empty string. For
            // example, a stored "  " becomes "", while a stored "[1]" is kept.
            if(string.IsNullOrWhiteSpace(dbRemediationData))
                return string.Empty;
            //return existing to keep existing data
            return dbRemediationData;
        }
        // Incoming data replaces the stored data rather than merging with it. For example, a
        // stored "[1]" with incoming [2] becomes "[2]".
        return JsonSerializer.Serialize(remediationData);
    }

    /// <summary>
    /// Populate the input <see cref="RemediationFileDetails"/> to list of <see cref="FileCheckSum"/>.
    /// </summary>
    /// <param name="remediationFileDetails">Input remediation file details.</param>
    /// <returns>List of file checksums.</returns>
    private List<FileCheckSum> GetFileCheckSumsForRemediation(IEnumerable<RemediationFileDetails> remediationFileDetails)
    {
        // A null input gives an empty list. Each stored checksum is decrypted with _key while the
        // deferred query is enumerated here.
        List<FileCheckSum> fileCheckSums = new();
        if (remediationFileDetails != null)
        {
            foreach (var item in remediationFileDetails)
            {
                fileCheckSums.Add(new FileCheckSum
                {
                    Checksum = DecryptString(item.CheckSumValue),
                    FileName = item.FileName,
                    NotificationId = item.RemediationId
                });
            }
        }

        return fileCheckSums;
    }

    /// <summary>
    /// Decrypts the given string  
    /// </summary>
    /// <param name="valueToDecrypt">String to Decrypt</param>
    /// <returns>Decrypted value</returns>
    private string DecryptString(string valueToDecrypt)
    {
        // Mirrors EncryptString: null or empty strings pass through, and everything else is
        // decrypted with the same instance key.
        if (!string.IsNullOrEmpty(valueToDecrypt))
        {
            // Decrypting the response parameter values
            return _encryptionUtility.DecryptString(valueToDecrypt, _key);
        }
        return valueToDecrypt;
    }

    /// <summary>
    /// Generates a random integer value for remediation input details table frequencytime column
    /// </summary>
    /// <returns></returns>
    private static int GenerateRandomFrequencyTime(RemediationMeridiem meridiem)
    {
        // RandomNumberGenerator.GetInt32 excludes its upper bound. AM therefore yields an hour
        // from 6 to 11, PM from 12 to 20, and any other value from 6 to 20.
        switch(meridiem)
        {
            case RemediationMeridiem.AM:
                return RandomNumberGenerator.GetInt32(6, 12);
            case RemediationMeridiem.PM:
                return RandomNumberGenerator.GetInt32(12, 21);
            default:
                return RandomNumberGenerator.GetInt32(6, 21);
        }
        
    }

    private static string GetStringValueOfParameterInputDetail(List<ParameterInputDetail> parameterInputDetails)
    {
        // Null or empty parameter lists are stored as an empty string rather than "[]".
        if(parameterInputDetails==null || parameterInputDetails.Count==0)
            return string.Empty;
        return  JsonSerializer.Serialize(parameterInputDetails, JsonSerializerOptionsUtility.JsonSerializeEncoderOptions());
    }
    #endregion
}
