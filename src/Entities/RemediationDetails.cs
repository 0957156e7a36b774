using FluentNHibernate.Mapping;
using System;
namespace Torritix.SupportAssist.Client.Plugin.SupportAssistRemediation.Entities
{
	/// <summary>
	/// Main per-remediation state; RemediationId, not Id, is the key used by the data service.
	/// </summary>
	[Serializable]
	public class RemediationDetails
	{
		public virtual long Id { get; set; }

		public virtual string RemediationId { get; set; }

		public virtual string RemediationName { get; set; }

		public virtual string CampaignType { get; set; }

		public virtual double NextTriggerPointInHours { get; set; }

		public virtual long ModifiedTime { get; set; }

		/// <summary>
		/// Execution counters are compared against these limits to decide when a remediation stops.
		/// </summary>
		public virtual int MaxNumberOfSuccess { get; set; }

		public virtual int MaxNumberOfFailure { get; set; }

		public virtual bool LastMethodExecutedStatus { get; set; }

		public virtual bool ExecuteOnSuccess { get; set; }

		public virtual long ExpiryDate { get; set; }

		public virtual string ErrorMessage { get; set; }

		public virtual string NextMethodToExecute { get; set; }

		public virtual string LastMethodExecuted { get; set; }

		public virtual string NextActionPeriod { get; set; }

		public virtual string RemediationStatus { get; set; }

		public virtual int CurrentNumberOfSuccess { get; set; }

		public virtual int CurrentNumberOfFailure { get; set; }

		/// <summary>
		/// Nullable so a record can exist before any status code is assigned.
		/// </summary>
		public virtual int? RemediationStatusCode { get; set; }

		public virtual int NoOfClicks { get; set; }

		/// <summary>
		/// Free-form payload stored as text.
		/// </summary>
		public virtual string RemediationData { get; set; }

		public virtual int TorritixBackendUploadRetryCount { get; set; }
	}
	public class RemediationDetailsMap : ClassMap<RemediationDetails>
	{
		public RemediationDetailsMap()
		{
			// Id has a public setter, yet the database identity generates it, so it should not be
			// set for new rows.
			Id((RemediationDetails x) => x.Id).GeneratedBy.Identity();
			Map((RemediationDetails x) => x.RemediationId);
			Map((RemediationDetails x) => x.RemediationName);
			Map((RemediationDetails x) => x.CampaignType);
			Map((RemediationDetails x) => x.NextTriggerPointInHours);
			Map((RemediationDetails x) => x.ModifiedTime);
			Map((RemediationDetails x) => x.MaxNumberOfSuccess);
			Map((RemediationDetails x) => x.MaxNumberOfFailure);
			Map((RemediationDetails x) => x.LastMethodExecutedStatus);
			Map((RemediationDetails x) => x.ExecuteOnSuccess);
			Map((RemediationDetails x) => x.ExpiryDate);
			Map((RemediationDetails x) => x.ErrorMessage);
			Map((RemediationDetails x) => x.NextMethodToExecute);
			Map((RemediationDetails x) => x.LastMethodExecuted);
			Map((RemediationDetails x) => x.NextActionPeriod);
			Map((RemediationDetails x) => x.CurrentNumberOfFailure);
			Map((RemediationDetails x) => x.CurrentNumberOfSuccess);
			Map((RemediationDetails x) => x.RemediationStatusCode);
			Map((RemediationDetails x) => x.RemediationStatus);
			Map((RemediationDetails x) => x.NoOfClicks);
			Map((RemediationDetails x) => x.RemediationData);
			Map((RemediationDetails x) => x.TorritixBackendUploadRetryCount);
		}
	}
}
