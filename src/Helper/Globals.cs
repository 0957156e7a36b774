using Torritix.SupportAssist.Client.DomainModel;
using Torritix.SupportAssist.Client.DomainModel.Notification;
using Torritix.SupportAssist.Client.Plugin.SupportAssistRemediation.Interface;
using Torritix.SupportAssist.Client.Utilities.AddOnUtility;
using System.Collections.Generic;

namespace Torritix.SupportAssist.Client.Plugin.SupportAssistRemediation.Helper
{
    /// <summary>
    /// Context passed to remediation scripts. The C# Invoke function and the PowerShell Globals
    /// parameter both get this object.
    /// </summary>
    public class Globals
    {
        /// <summary>
        /// Warranty Details
        /// </summary>
        public WarrantyDetails WarrantyData { get; set; }

        public DeviceDetails DeviceDetails { get; set; }

        public InstallDetails InstallDetails { get; set; }

        /// <summary>
        /// Addon download folder path
        /// </summary>
        public string AddOnDownloadPath { get; set; }

        /// <summary>
        /// Remediation/Notification input
        /// </summary>
        public ActionResult Action { get; set; }

        /// <summary>
        /// List of Predefined functions defined in-build utilities
        /// </summary>
        public IUtilityProvider Utilities { get; set; }

        /// <summary>
        /// Admin status of user in current system
        /// </summary>
        public bool IsAdmin { get; set; }

        /// <summary>
        /// Holds List of WarrantyDetails
        /// </summary>
        public List<WarrantyDetails> WarrantyList { get; set; }

        /// <summary>
        /// Holds the page language for SupportAssist
        /// </summary>
        public string SALanguage { get; set; }

        /// <summary>
        /// It holds whether it is Triggered  because of IsTimeToNotify
        /// </summary>
        public bool IsTriggeredOnFirstOneHour { get; set; }

        /// <summary>
        /// Holds Ppid, Cpid, AccountGUID, CustomerGUID, Device GUID and Collection
        /// </summary>
        public AssetDetails AssetDetails { get; set; }

        /// <summary>
        /// It holds whether add on execution triggered by SA UI WAC flow.
        /// </summary>
        public bool IsWACButtonClick { get; set; }

        /// <summary>
        /// Defaults to C# scripting, so callers that never set this get the C# path.
        /// </summary>
        public AddOnUtility.AddonFileType AddonFileType { get; set; } = AddOnUtility.AddonFileType.UserDefinedCode;
    }
}
