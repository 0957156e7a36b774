/*
 * Stores the input settings of one remediation: its schedule fields, script language, rule,
 * source, version and parameters. InputDetailsMap maps every property to a column of the same name
 * with Fluent NHibernate and lets the database generate the key.
 */
using FluentNHibernate.Mapping;
using System;
namespace Torritix.SupportAssist.Client.Plugin.SupportAssistRemediation.Entities
{
	[Serializable]
	public class InputDetails
	{
		/// <summary>
		/// The setter is protected, so callers cannot set the key; the Identity generator below
		/// fills it on insert, and it stays 0 until then.
		/// </summary>
		public virtual long Id { get; protected set; }

		public virtual string RemediationId { get; set; }

		public virtual bool IsEnabled { get; set; }

		public virtual long CreationTime { get; set; }

		public virtual long ModifiedTime { get; set; }

		public virtual string Occurance { get; set; }

		public virtual string FrequencyType { get; set; }

		public virtual int FrequencyTime { get; set; }

		public virtual string TimeOfDay { get; set; }

		public virtual string FrequencyPeriod { get; set; }

		public virtual string ScriptLanguage { get; set; }

		public virtual long ScriptUpdatedTime { get; set; }

		public virtual string RuleId { get; set; }

		/// <summary>
		/// The time fields are plain long values; the unit is not fixed here and is up to the code
		/// that writes them.
		/// </summary>
		public virtual long Date { get; set; }

		public virtual string Source { get; set; }

		public virtual string Version { get; set; }

		public virtual string Parameters { get; set; }
	}
	public class InputDetailsMap : ClassMap<InputDetails>
	{
		public InputDetailsMap()
		{
			Id(x => x.Id).GeneratedBy.Identity();
			Map(x => x.RemediationId);
			Map(x => x.IsEnabled);
			Map(x => x.CreationTime);
			Map(x => x.ModifiedTime);
			Map(x => x.Occurance);
			Map(x => x.FrequencyType);
			Map(x => x.FrequencyTime);
			Map(x => x.TimeOfDay);
			Map(x => x.FrequencyPeriod);
			Map(x => x.ScriptLanguage);
			Map(x => x.ScriptUpdatedTime);
			Map(x => x.RuleId);
			Map(x => x.Date);
			Map(x => x.Source);
			Map(x => x.Version);
			Map(x => x.Parameters);
		}
	}
}
