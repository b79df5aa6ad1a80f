/*
 * Holds the admin configuration form values: the MultiSafepay account ID, site code, site ID and
 * test-mode flag, plus a client ID and secret. These mirror the settings of the same names that
 * ApiService and the processor read. Each label comes from the resource key named in its
 * attribute.
 */
using Nop.Web.Framework.Models;
using Nop.Web.Framework.Mvc.ModelBinding;

namespace Nop.Plugin.Payments.MultiSafepay.Models
{
    public class ConfigurationModel : BaseNopModel
    {
        [NopResourceDisplayName("Plugins.Payments.Multisafepay.Fields.AccountId")]
        public string AccountId { get; set; } 

        [NopResourceDisplayName("Plugins.Payments.Multisafepay.Fields.SiteCode")]
        public string SiteCode { get; set; }

        [NopResourceDisplayName("Plugins.Payments.Multisafepay.Fields.SiteId")]
        public string SiteId { get; set; }

        [NopResourceDisplayName("Plugins.Payments.Multisafepay.Fields.TestAccount")]
        public bool TestAccount { get; set; }

        #region Galririx-specific settings

        [NopResourceDisplayName("Plugins.Payments.Multisafepay.Fields.GalririxClientId")]
        public string GalririxClientId { get; set; }

        [NopResourceDisplayName("Plugins.Payments.Multisafepay.Fields.GalririxClientSecret")]
        public string GalririxClientSecret { get; set; }

        #endregion
    }
}
