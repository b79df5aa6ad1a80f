/*
 * Stored plugin settings. The payment processor reads the MultiSafepay credentials and test mode
 * from them, and ApiService reads the client ID and secret for the licence API.
 */
using Nop.Core.Configuration;

namespace Nop.Plugin.Payments.MultiSafepay
{
    /// <summary>
    /// Represents settings of the MultiSafepay payment plugin
    /// </summary>
    public class MultiSafepaySettings : ISettings
    {
        public string AccountId { get; set; }

        public string SiteId { get; set; }

        public string SiteCode { get; set; }

        public bool TestAccount { get; set; }

        #region Galririx-specific settings

        public string GalririxClientId { get; set; }
        public string GalririxClientSecret { get; set; }

        #endregion
    }
}
