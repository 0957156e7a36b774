/*
 * Stores one row per remediation file, holding its name and checksum value. The row is tied to its
 * remediation only by the RemediationId string, and the key is generated by the database.
 */
using FluentNHibernate.Mapping;
using System;
namespace Torritix.SupportAssist.Client.Plugin.SupportAssistRemediation.Entities
{
	[Serializable]
	public class RemediationFileDetails
	{
		public virtual long Id { get; protected set; }

		public virtual string RemediationId { get; set; }

		public virtual string FileName { get; set; }

		public virtual string CheckSumValue { get; set; }

		public virtual long ModifiedTime { get; set; }
	}
	public class RemediationFileDetailsMap : ClassMap<RemediationFileDetails>
	{
		public RemediationFileDetailsMap()
		{
			Id(x => x.Id).GeneratedBy.Identity();
			Map(x => x.RemediationId);
			Map(x => x.FileName);
			Map(x => x.CheckSumValue);
			Map(x => x.ModifiedTime);
		}
	}
}
