using System;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Mvc;
using Nop.Core.Domain.Orders;
using Nop.Plugin.Payments.MultiSafepay.Models;
using Nop.Plugin.Payments.MultiSafepay.Services;
using Nop.Services.Configuration;
using Nop.Services.Localization;
using Nop.Services.Logging;
using Nop.Services.Messages;
using Nop.Services.Orders;
using Nop.Web.Framework;
using Nop.Web.Framework.Controllers;
using Nop.Web.Framework.Mvc.Filters;

namespace Nop.Plugin.Payments.MultiSafepay.Controllers
{
    public class PaymentMultiSafepayController : BasePaymentController
    {
        #region Fields

        private readonly MultiSafepaySettings _multiSafepaySettings;
        private readonly ISettingService _settingService;
        private readonly ILocalizationService _localizationService;
        private readonly INotificationService _notificationService;
        private readonly IOrderService _orderService;
        private readonly IOrderProcessingService _orderProcessingService;
        private readonly ILogger _logger;
        private readonly ApiService _apiService;

        #endregion

        #region Ctor

        public PaymentMultiSafepayController(MultiSafepaySettings multiSafepaySettings,
            ISettingService settingService,
            ILocalizationService localizationService,
            INotificationService notificationService,
            IOrderService orderService,
            IOrderProcessingService orderProcessingService,
            ILogger logger,
            ApiService apiService)
        {
            _multiSafepaySettings = multiSafepaySettings;
            _settingService = settingService;
            _localizationService = localizationService;
            _notificationService = notificationService;
            _orderService = orderService;
            _orderProcessingService = orderProcessingService;
            _logger = logger;
            _apiService = apiService;
        }

        #endregion

        #region Methods

        [AuthorizeAdmin]
        [Area(AreaNames.Admin)]
        public IActionResult Configure()
        {
            var model = new ConfigurationModel
            {
                AccountId = _multiSafepaySettings.AccountId,
                SiteId = _multiSafepaySettings.SiteId,
                SiteCode = _multiSafepaySettings.SiteCode,
                TestAccount = _multiSafepaySettings.TestAccount,
                GalririxClientId = _multiSafepaySettings.GalririxClientId,
                GalririxClientSecret = _multiSafepaySettings.GalririxClientSecret
            };

            return View("~/Plugins/Payments.MultiSafepay/Views/Configure.cshtml", model);
        }

        /// <summary>
        /// Saves the settings, then checks the licence credentials; ApiService shares the settings
        /// instance of this request, so it uses the saved values
        /// </summary>
        [HttpPost]
        [AuthorizeAdmin]
        [Area(AreaNames.Admin)]
        public async Task<IActionResult> Configure(ConfigurationModel model)
        {
            _multiSafepaySettings.AccountId = model.AccountId;
            _multiSafepaySettings.SiteId = model.SiteId;
            _multiSafepaySettings.SiteCode = model.SiteCode;
            _multiSafepaySettings.TestAccount = model.TestAccount;
            _multiSafepaySettings.GalririxClientId = model.GalririxClientId;
            _multiSafepaySettings.GalririxClientSecret = model.GalririxClientSecret;
            _settingService.SaveSetting(_multiSafepaySettings);

            _apiService.InvalidateToken();
            if (await _apiService.GetTokenAsync() == null)
                _notificationService.ErrorNotification(_localizationService.GetResource("Plugins.Payments.MultiSafepay.Notifications.IncorrectCredentialsGalririx"));
            else if (!await _apiService.LicenceIsValid())
                _notificationService.WarningNotification(_localizationService.GetResource("Plugins.Payments.MultiSafepay.Warnings.NoValidLicence"));

            return Configure();
        }

        /// <summary>
        /// The provider's notification_url: marks the order of the transaction paid once the
        /// provider reports it completed
        /// </summary>
        public IActionResult Notification(string transactionid)
        {
            if (!int.TryParse(transactionid, out var orderId) || !(_orderService.GetOrderById(orderId) is Order order))
            {
                _logger.Error($"MultiSafepay notification for unknown order \"{transactionid}\"");
                return Content("ERROR");
            }

            var msp = new MultiSafepayModel();
            msp.LoadSettings(_multiSafepaySettings.TestAccount, _multiSafepaySettings.AccountId,
                _multiSafepaySettings.SiteId, _multiSafepaySettings.SiteCode, null, null, null);
            msp.Transaction.ID = transactionid;

            string status;
            try
            {
                status = msp.GetStatus();
            }
            catch (Exception e)
            {
                _logger.Error($"MultiSafepay status request for order {orderId} failed", e);
                return Content("ERROR");
            }

            if (status == "completed" && _orderProcessingService.CanMarkOrderAsPaid(order))
                _orderProcessingService.MarkOrderAsPaid(order);

            return Content("OK");
        }

        #endregion
    }
}
