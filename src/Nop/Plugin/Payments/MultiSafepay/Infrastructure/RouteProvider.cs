using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Routing;
using Nop.Web.Framework.Mvc.Routing;

namespace Nop.Plugin.Payments.MultiSafepay.Infrastructure
{
    public class RouteProvider : IRouteProvider
    {
        /// <summary>
        /// Serves the notification_url, "{store}multisafepay", that PostProcessPayment sends the provider
        /// </summary>
        public void RegisterRoutes(IEndpointRouteBuilder endpointRouteBuilder)
        {
            endpointRouteBuilder.MapControllerRoute("Plugin.Payments.MultiSafepay.Notification", "multisafepay",
                new { controller = "PaymentMultiSafepay", action = "Notification" });
        }

        public int Priority => 0;
    }
}
