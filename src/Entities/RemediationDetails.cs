/*
 * Holds the run state of one remediation: success and failure counters with their maximums, the
 * last and next method, status text and an optional status code, expiry, error message and an
 * upload retry count. RemediationDetailsMap persists every property as a column with a
 * database-generated key.
 */
using FluentNHibernate.Mapping;
using System;
namespace Torritix.SupportAssist.Client.Plugin.SupportAssistRemediation.Entities
{
	[Serializable]
	public class RemediationDetails
	{
		/// <summary>
		/// Unlike the other entities, the setter is public, but the map still uses an Identity
		/// generator, so the database assigns the key on insert.
		/// </summary>
		public virtual long Id { get; set; }

		public virtual string RemediationId { get; set; }

		public virtual string RemediationName { get; set; }

		public virtual string CampaignType { get; set; }

		/// <summary>
		/// A double allows fractional hours, so 0.5 stands for thirty minutes.
		/// </summary>
		public virtual double NextTriggerPointInHours { get; set; }

		public virtual long ModifiedTime { get; set; }

		/// <summary>
		/// The maximum counters pair with CurrentNumberOfSuccess and CurrentNumberOfFailure further
		/// down.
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
		/// Nullable, so the column can hold null when no numeric status code has been recorded,
		/// unlike the non-nullable counters, which default to 0.
		/// </summary>
		public virtual int? RemediationStatusCode { get; set; }

		public virtual int NoOfClicks { get; set; }

		public virtual string RemediationData { get; set; }

		public virtual int TorritixBackendUploadRetryCount { get; set; }
	}
	public class RemediationDetailsMap : ClassMap<RemediationDetails>
	{
		public RemediationDetailsMap()
		{
			Id(x => x.Id).GeneratedBy.Identity();
			Map(x => x.RemediationId);
			Map(x => x.RemediationName);
			Map(x => x.CampaignType);
			Map(x => x.NextTriggerPointInHours);
			Map(x => x.ModifiedTime);
			Map(x => x.MaxNumberOfSuccess);
			Map(x => x.MaxNumberOfFailure);
			Map(x => x.LastMethodExecutedStatus);
			Map(x => x.ExecuteOnSuccess);
			Map(x => x.ExpiryDate);
			Map(x => x.ErrorMessage);
			Map(x => x.NextMethodToExecute);
			Map(x => x.LastMethodExecuted);
			Map(x => x.NextActionPeriod);
			// Fluent mappings bind columns by property expression, so the order differs from the
			// class but every property is still mapped.
			Map(x => x.CurrentNumberOfFailure);
			Map(x => x.CurrentNumberOfSuccess);
			Map(x => x.RemediationStatusCode);
			Map(x => x.RemediationStatus);
			Map(x => x.NoOfClicks);
			Map(x => x.RemediationData);
			Map(x => x.TorritixBackendUploadRetryCount);
		}
	}
}
