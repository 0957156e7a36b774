/*
 * Contract for remediation persistence. It covers saving and updating definitions, file checksums,
 * input details and settings, and changing status and counters. It also covers deleting old or
 * named remediations and storing VA responses. Most operations take the RemediationId string that
 * the entities use to link their rows, and most report their outcome as a bool.
 */
using Torritix.SupportAssist.Client.DomainModel;
using Torritix.SupportAssist.Client.DomainModel.Notification;
using Torritix.SupportAssist.Client.Plugin.SupportAssistRemediation.Entities;
using Torritix.SupportAssist.Client.Plugin.SupportAssistRemediation.Helper;
using Torritix.SupportAssist.Client.Utilities.AddOnUtility;
using System.Collections.Generic;
namespace Torritix.SupportAssist.Client.Plugin.SupportAssistRemediation.Interface
{
	public interface IDataAccessService
	{
		/// <summary>
		/// The remediation id is passed apart from the notification input and becomes the
		/// RemediationId of the stored rows.
		/// </summary>
		bool SaveRemediationDefinition(NotificationInput notificationInput, string remediationId);

		bool SaveRemediationFileDetails(List<FileCheckSum> fileCheckSums);

		bool UpdateRemediationDefinition(ActionResult actionResult, string remediationId);

		RemediationDetails GetRemediationDetails(string remediationId);

		List<RemediationDetails> GetAllScheduledRemediations();

		bool UpdateRemediationStatus(string remediationId, ENotificationStatus status);

		bool UpdateTorritixBackendUploadRetryCount(string remediationId);

		bool IncrementRemediationSuccessCount(string remediationId);

		bool UpdateRemediationRestrictedProperties(RemediationDetails remediationDetails);

		IEnumerable<FileCheckSum> GetRemediationChecksumValues(string remediationId);

		IEnumerable<RemediationDetails> GetThirtyDaysOldCompletedRemediations();

		bool DeleteRemediationDetails(string remediationId);

		/// <summary>
		/// Settings are keyed by EAppSetting; needsEncryption is false unless given, matching the
		/// IsEncrypted column of RemediationSettings.
		/// </summary>
		bool SaveRemediationSettingValue(EAppSetting appSetting, string value, bool needsEncryption = false);

		bool DeleteRemediationSettingValue(EAppSetting appSetting);

		string GetRemediationSettingValue(EAppSetting appSetting);

		InputDetails GetInputDetails(string remediationId);

		bool SaveOrUpdateResponse(RuleResponse response);

		bool UpdateRemediationErrorMessageField(string remediationId, string newMessage);

		bool ResetRemediationNextMethodToExecute(string remediationId, string nextMethodToExecute);

		bool IsRemediationDetailsExists(string remediationId);

		bool DeleteRemediationFileDetails(string remediationId);

		IEnumerable<string> GetAllRemediationIds();

		bool DeleteInputDetails(string remediationId);

		bool DeleteRemediationFileCheckSumDetails(string remediationId);

		/// <summary>
		/// Returns nothing, so callers cannot tell from the result whether the update ran.
		/// </summary>
		void SqlQueryToUpdateTable();

		//VA remediation
		bool SaveOrUpdateVAResponse(VAApiResponse response);
		/// <summary>
		/// The language parameter is optional and is null when omitted.
		/// </summary>
		bool UpdateScriptLangForVARemediaiton(VAApiResponse response, string language = null);
	}
}
