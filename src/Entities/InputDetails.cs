using FluentNHibernate.Mapping;
using System;
namespace Torritix.SupportAssist.Client.Plugin.SupportAssistRemediation.Entities
{
	/// <summary>
	/// One schedule and input record per remediation; Id is assigned by the database identity on
	/// insert.
	/// </summary>
	[Serializable]
	public class InputDetails
	{
		public virtual long Id { get; protected set; }

		public virtual string RemediationId { get; set; }

		public virtual bool IsEnabled { get; set; }

		/// <summary>
		/// Times are stored as long values; all long timestamps in these entities must use the same
		/// unit.
		/// </summary>
		public virtual long CreationTime { get; set; }

		public virtual long ModifiedTime { get; set; }

		public virtual string Occurance { get; set; }

		public virtual string FrequencyType { get; set; }

		/// <summary>
		/// Interpreted together with FrequencyType and FrequencyPeriod to form the repeat interval.
		/// </summary>
		public virtual int FrequencyTime { get; set; }

		public virtual string TimeOfDay { get; set; }

		public virtual string FrequencyPeriod { get; set; }

		public virtual string ScriptLanguage { get; set; }

		public virtual long ScriptUpdatedTime { get; set; }

		public virtual string RuleId { get; set; }

		public virtual long Date { get; set; }

		public virtual string Source { get; set; }

		public virtual string Version { get; set; }

		/// <summary>
		/// Stored as a single string; any structure is defined by the code that writes it.
		/// </summary>
		public virtual string Parameters { get; set; }
	}
	public class InputDetailsMap : ClassMap<InputDetails>
	{
		public InputDetailsMap()
		{
			Id((InputDetails x) => x.Id).GeneratedBy.Identity();
			Map((InputDetails x) => x.RemediationId);
			Map((InputDetails x) => x.IsEnabled);
			Map((InputDetails x) => x.CreationTime);
			Map((InputDetails x) => x.ModifiedTime);
			Map((InputDetails x) => x.Occurance);
			Map((InputDetails x) => x.FrequencyType);
			Map((InputDetails x) => x.FrequencyTime);
			Map((InputDetails x) => x.TimeOfDay);
			Map((InputDetails x) => x.FrequencyPeriod);
			Map((InputDetails x) => x.ScriptLanguage);
			Map((InputDetails x) => x.ScriptUpdatedTime);
			Map((InputDetails x) => x.RuleId);
			Map((InputDetails x) => x.Date);
			Map((InputDetails x) => x.Source);
			Map((InputDetails x) => x.Version);
			Map((InputDetails x) => x.Parameters);
		}
	}
}
