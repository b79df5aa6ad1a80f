/*
 * Implements the store's redirect payment method for MultiSafepay. At checkout the payment is
 * first left pending. PostProcessPayment then checks a licence through ApiService, builds a
 * MultiSafepayModel from the order, the customer's e-mail, product names, quantities and stored
 * settings, and redirects the shopper to the payment URL that StartTransaction returns. A failed
 * licence check or a failed transaction request sends the shopper to the store's error page
 * instead. Capture, refund, void and recurring payments return an error result, and
 * Install/Uninstall create and remove the settings and locale strings.
 */
using System;
using System.Collections.Generic;
using Microsoft.AspNetCore.Http;
using Nop.Core;
using Nop.Core.Domain.Orders;
using Nop.Core.Domain.Payments;
using Nop.Plugin.Payments.MultiSafepay.Services;
using Nop.Services.Catalog;
using Nop.Services.Configuration;
using Nop.Services.Customers;
using Nop.Services.Localization;
using Nop.Services.Logging;
using Nop.Services.Orders;
using Nop.Services.Payments;
using Nop.Services.Plugins;

namespace Nop.Plugin.Payments.MultiSafepay
{
    /// <summary>
    /// MultiSafepay payment processor
    /// </summary>
    public class MultiSafepayPaymentProcessor : BasePlugin, IPaymentMethod
    {
        #region Fields

        private readonly ISettingService _settingService;
        private readonly IWebHelper _webHelper;
        private readonly IOrderService _orderService;
        private readonly ILocalizationService _localizationService;
        private readonly IHttpContextAccessor _httpContextAccessor;
        private readonly ICustomerService _customerService;
        private readonly IProductService _productService;
        private readonly ILogger _logger;

        /// <summary>
        /// Client for the licence API, supplied through the registration in DependencyRegistrar.
        /// </summary>
        private readonly ApiService _apiService;

        #endregion

        #region Ctor

        public MultiSafepayPaymentProcessor(ISettingService settingService,
            IWebHelper webHelper,
            IOrderService orderService,
            ILocalizationService localizationService,
            IHttpContextAccessor httpContextAccessor,
            ICustomerService customerService,
            IProductService productService,
            ILogger logger,
            ApiService apiService)
        {
            _settingService = settingService;
            _webHelper = webHelper;
            _orderService = orderService;
            _localizationService = localizationService;
            _httpContextAccessor = httpContextAccessor;
            _customerService = customerService;
            _productService = productService;
            _logger = logger;

            _apiService = apiService;
        }

        #endregion

        #region Methods

        /// <summary>
        /// Leaves the order pending; payment is started later by the redirect in
        /// PostProcessPayment.
        /// </summary>
        public ProcessPaymentResult ProcessPayment(ProcessPaymentRequest processPaymentRequest)
        {
            return new ProcessPaymentResult { NewPaymentStatus = PaymentStatus.Pending };
        }

        /// <summary>
        /// Runs after the order is placed. A failed licence check or transaction request is logged
        /// and becomes a redirect to the error page.
        /// </summary>
        public void PostProcessPayment(PostProcessPaymentRequest postProcessPaymentRequest)
        {
            try
            {
                // The async check is blocked on with Wait, so its exceptions arrive wrapped in an
                // AggregateException and land in the catch below. A false result also covers
                // failed or unparsable API replies, because the generic request returns
                // default(bool) in those cases.
                var licenceIsValidTask = _apiService.LicenceIsValid();
                licenceIsValidTask.Wait();
                if (licenceIsValidTask.Result == false)
                {
                    _logger.Error("WelriNix MultiSafepay licence not found, payment was cancelled.");
                    PaymentWentWrong();
                    return;
                }
            }
            catch (Exception e)
            {
                _logger.Error($"Got an error while checking WelriNix MultiSafepay licence, payment was cancelled", e);
                PaymentWentWrong();
                return;
            }

            var order = postProcessPaymentRequest.Order;

            var msp = new MultiSafepayModel();
            // Only the customer e-mail is copied; the other customer fields are left unset.
            msp.Customer.Email = _customerService.GetCustomerById(order.CustomerId).Email;
            // The order ID becomes the transaction ID and is part of the signature.
            msp.Transaction.ID = order.Id.ToString();
            msp.Transaction.Currency = order.CustomerCurrencyCode;
            // Converts the total to the customer's currency, then to minor units, and truncates; for
            // example 12.345 becomes 1234, and 19.99 becomes 1999.
            msp.Transaction.Amount = ((int)(order.OrderTotal * order.CurrencyRate * 100)).ToString();

            // Builds one line per item as name, " x ", quantity, for example "Mug x 2\nShirt x 1".
            // Trim removes the trailing newline, and an order with no items gives an empty
            // description.
            var orderItems = _orderService.GetOrderItems(order.Id);
            var description = "";
            
            foreach (var item in orderItems)
            {
                description += _productService.GetProductById(item.ProductId).Name + " x " + item.Quantity.ToString() + "\n";
            }

            msp.Transaction.Description = description.Trim();

            // Settings are loaded on each call, so configuration changes apply to the next
            // payment.
            var settings = _settingService.LoadSetting<MultiSafepaySettings>();

            // The notification, return and cancel URLs are all paths under the store location.
            string notificationUrl = _webHelper.GetStoreLocation() + "multisafepay";
            string redirectUrl = _webHelper.GetStoreLocation() + "checkout/completed";
            string cancelUrl = _webHelper.GetStoreLocation() + "somethingwentwrong";

            msp.LoadSettings(settings.TestAccount, settings.AccountId, settings.SiteId, settings.SiteCode,
                notificationUrl, redirectUrl, cancelUrl);

            try
            {                
                // Passes the remote IP and the raw X-Forwarded-For header. The header's
                // StringValues converts implicitly to a string, with several values joined by
                // commas.
                var response = msp.StartTransaction(
                    _httpContextAccessor.HttpContext.Connection.RemoteIpAddress.ToString(),
                    _httpContextAccessor.HttpContext.Request.Headers["X-Forwarded-For"]
                );

                // An empty URL leaves the response without a redirect. Error replies make
                // StartTransaction throw, and those exceptions are handled by the catch below.
                if (!String.IsNullOrEmpty(response)) {
                    _httpContextAccessor.HttpContext.Response.Redirect(response);
                }
            }
            catch (Exception e)
            {
                _logger.Error($"MultiSafepay payment request failed", e);
                PaymentWentWrong();
            }
        }

        /// <summary>
        /// Redirects to a fixed error path; used both for licence failures and for failed
        /// transaction requests.
        /// </summary>
        private void PaymentWentWrong()
        {
            _httpContextAccessor.HttpContext.Response.Redirect("/somethingwentwrong");
        }

        /// <summary>
        /// No extra fee is charged for this method.
        /// </summary>
        public decimal GetAdditionalHandlingFee(IList<ShoppingCartItem> cart)
        {
            return decimal.Zero;
        }

        /// <summary>
        /// Capture, refund and void are not offered. Each returns an error result, and the matching
        /// Support flags below are false.
        /// </summary>
        public CapturePaymentResult Capture(CapturePaymentRequest capturePaymentRequest)
        {
            var result = new CapturePaymentResult();
            result.AddError("Capture method not supported");
            return result;
        }

        public RefundPaymentResult Refund(RefundPaymentRequest refundPaymentRequest)
        {
            var result = new RefundPaymentResult();
            result.AddError("Refund method not supported");
            return result;
        }

        public VoidPaymentResult Void(VoidPaymentRequest voidPaymentRequest)
        {
            var result = new VoidPaymentResult();
            result.AddError("Void method not supported");
            return result;
        }

        /// <summary>
        /// Recurring payments are refused, which matches RecurringPaymentType.NotSupported below.
        /// </summary>
        public ProcessPaymentResult ProcessRecurringPayment(ProcessPaymentRequest processPaymentRequest)
        {
            var result = new ProcessPaymentResult();
            result.AddError("Recurring payment not supported");
            return result;
        }

        public CancelRecurringPaymentResult CancelRecurringPayment(CancelRecurringPaymentRequest cancelPaymentRequest)
        {
            var result = new CancelRecurringPaymentResult();
            result.AddError("Recurring payment not supported");
            return result;
        }

        /// <summary>
        /// Allows the payment to be re-posted for any order.
        /// </summary>
        public bool CanRePostProcessPayment(Order order)
        {
            return true;
        }

        #endregion

        #region Properties

        public bool SupportCapture => false;

        public bool SupportPartiallyRefund => false;

        public bool SupportRefund => false;

        public bool SupportVoid => false;

        public RecurringPaymentType RecurringPaymentType => RecurringPaymentType.NotSupported;

        /// <summary>
        /// Marks this as a redirection method, which sends the shopper to an external payment page.
        /// </summary>
        public PaymentMethodType PaymentMethodType => PaymentMethodType.Redirection;

        #endregion

        #region Install / Uninstall

        /// <summary>
        /// Saves default settings with TestAccount false and all credentials unset, then adds the
        /// English locale strings. Uninstall deletes the settings and the resources under the same
        /// prefix.
        /// </summary>
        public override void Install()
        {
            var settings = new MultiSafepaySettings
            {
                TestAccount = false
            };

            _settingService.SaveSetting(settings);

            //locales
            _localizationService.AddPluginLocaleResource(new Dictionary<string, string>
            {
                ["Plugins.Payments.MultiSafepay.Fields.RedirectionTip"] = "You will be redirected to the MultiSafepay site to complete the order.",
                ["Plugins.Payments.MultiSafepay.Fields.TestAccount"] = "Test Account",
                ["Plugins.Payments.MultiSafepay.Fields.SiteCode"] = "Site code",
                ["Plugins.Payments.MultiSafepay.Fields.SiteId"] = "Site ID",
                ["Plugins.Payments.MultiSafepay.Fields.AccountId"] = "Account ID",
                ["Plugins.Payments.MultiSafepay.Fields.GalririxClientId"] = "Galririx API Client ID",
                ["Plugins.Payments.MultiSafepay.Fields.GalririxClientSecret"] = "Galririx API Client Secret",

                ["Plugins.Payments.MultiSafepay.Key.PaymentMethodDescription"] = "You will be redirected to the MultiSafepay site to complete the payment",

                ["Plugins.Payments.MultiSafepay.Notifications.IncorrectCredentialsGalririx"] = "Could not authenticate with the Galririx API. Are your credentials correct?",
                ["Plugins.Payments.MultiSafepay.Warnings.NoValidLicence"] = "Galririx Shipper licence not found, the plugin will not function."
            });

            base.Install();
        }

        public override void Uninstall()
        {
            _settingService.DeleteSetting<MultiSafepaySettings>();

            _localizationService.DeletePluginLocaleResources("Plugins.Payments.MultiSafepay");

            base.Uninstall();
        }

        #endregion

        #region Nop 4.3
        /// <summary>
        /// The method is never hidden. It collects no form data, so validation returns no errors
        /// and GetPaymentInfo returns an empty request.
        /// </summary>
        public bool HidePaymentMethod(IList<ShoppingCartItem> cart)
        {
            return false;
        }

        public IList<string> ValidatePaymentForm(IFormCollection form)
        {
            return new List<string>();
        }

        public ProcessPaymentRequest GetPaymentInfo(IFormCollection form)
        {
            return new ProcessPaymentRequest();
        }

        /// <summary>
        /// Admin configuration route under the store location.
        /// </summary>
        public override string GetConfigurationPageUrl()
        {
            return _webHelper.GetStoreLocation() + "Admin/PaymentMultiSafepay/Configure";
        }

        /// <summary>
        /// Name of the view component rendered for this payment method.
        /// </summary>
        public string GetPublicViewComponentName()
        {
            return "PaymentMultiSafepay";
        }
        public bool SkipPaymentInfo => false;
        /// <summary>
        /// Text resolved from the locale resource that Install adds.
        /// </summary>
        public string PaymentMethodDescription => _localizationService.GetResource("Plugins.Payments.MultiSafepay.Key.PaymentMethodDescription");
        #endregion
    }
}
