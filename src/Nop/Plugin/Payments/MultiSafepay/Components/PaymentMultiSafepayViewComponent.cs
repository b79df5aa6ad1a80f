using Microsoft.AspNetCore.Mvc;
using Nop.Web.Framework.Components;

namespace Nop.Plugin.Payments.MultiSafepay.Components
{
    [ViewComponent(Name = "PaymentMultiSafepay")]
    public class PaymentMultiSafepayViewComponent : NopViewComponent
    {
        public IViewComponentResult Invoke()
        {
            return View("~/Plugins/Payments.MultiSafepay/Views/PaymentInfo.cshtml");
        }
    }
}
