/*
 * Stores one setting as a key and a string value, with a flag telling whether the value is
 * encrypted.
 */
using FluentNHibernate.Mapping;
using System;
namespace Torritix.SupportAssist.Client.Plugin.SupportAssistRemediation.Entities
{
	[Serializable]
	public class RemediationSettings
	{
		public virtual string Key { get; set; }

		public virtual string Value { get; set; }

		public virtual bool IsEncrypted { get; set; }

		public virtual long ModifiedTime { get; set; }
	}
	public class RemediationSettingsMap : ClassMap<RemediationSettings>
	{
		public RemediationSettingsMap()
		{
			// Assigned means the caller must set Key before saving; the key is the primary key, so
			// one row exists per key.
			Id(x => x.Key).GeneratedBy.Assigned();
			Map(x => x.Value);
			Map(x => x.IsEncrypted);
			Map(x => x.ModifiedTime);
		}
	}
}
