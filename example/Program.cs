// The host's part (nopCommerce 4.30 does this for a real store): joins the plug-in as the host does and
// serves its plug-in list, admin page and checkout on this machine.
using System;
using System.IO;
using System.Net;
using System.Text.Json;
using Autofac;
using Autofac.Extensions.DependencyInjection;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Http;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Hosting;
using Nop.Core;
using Nop.Core.Configuration;
using Nop.Core.Infrastructure;
using Nop.Plugin.Payments.MultiSafepay;
using Nop.Plugin.Payments.MultiSafepay.Infrastructure;
using Nop.Services.Catalog;
using Nop.Services.Configuration;
using Nop.Services.Customers;
using Nop.Services.Localization;
using Nop.Services.Logging;
using Nop.Services.Messages;
using Nop.Services.Orders;
using Nop.Services.Payments;

ExampleHost.Build(args).Run();

public static class ExampleHost
{
    /// <summary>
    /// Sends the provider's requests to the stand-in's address instead of the provider's
    /// </summary>
    private class StandInRequestCreator : IWebRequestCreate
    {
        private readonly Uri _address;

        public StandInRequestCreator(Uri address) => _address = address;

        public WebRequest Create(Uri uri) => WebRequest.CreateHttp(_address);
    }

    public static WebApplication Build(string[] args)
    {
        var builder = WebApplication.CreateBuilder(args);
        var standIn = new Uri(builder.Configuration["StandIn"]);
        builder.Host.UseServiceProviderFactory(new AutofacServiceProviderFactory());
        builder.Services.AddHttpContextAccessor();
        builder.Services.AddControllersWithViews()
            .AddApplicationPart(typeof(ExampleHost).Assembly)
            .AddApplicationPart(typeof(MultiSafepayPaymentProcessor).Assembly);

        var nopStartup = new NopStartup();
        nopStartup.ConfigureServices(builder.Services, builder.Configuration);
        // the licence service's stand-in on this machine
        builder.Services.AddHttpClient("apiAuth", client => client.BaseAddress = new Uri(standIn, "api/"));

        builder.Host.ConfigureContainer<ContainerBuilder>(containerBuilder =>
        {
            containerBuilder.RegisterType<SettingService>().As<ISettingService>().SingleInstance();
            containerBuilder.RegisterType<LocalizationService>().As<ILocalizationService>().SingleInstance();
            containerBuilder.RegisterType<DefaultLogger>().As<ILogger>().SingleInstance();
            containerBuilder.RegisterType<CustomerService>().As<ICustomerService>().SingleInstance();
            containerBuilder.RegisterType<ProductService>().As<IProductService>().SingleInstance();
            containerBuilder.RegisterType<OrderService>().As<IOrderService>().SingleInstance();
            containerBuilder.RegisterType<OrderProcessingService>().As<IOrderProcessingService>().SingleInstance();
            containerBuilder.RegisterType<WebHelper>().As<IWebHelper>().InstancePerLifetimeScope();
            containerBuilder.RegisterType<NotificationService>().As<INotificationService>().InstancePerLifetimeScope();
            // settings are loaded anew in each request's scope
            containerBuilder.Register(context => context.Resolve<ISettingService>().LoadSetting<MultiSafepaySettings>()).InstancePerLifetimeScope();

            new DependencyRegistrar().Register(containerBuilder, null, new NopConfig());
            containerBuilder.RegisterType<MultiSafepayPaymentProcessor>().As<IPaymentMethod>().InstancePerLifetimeScope();
        });

        // the payment provider's stand-in on this machine
        var standInApi = new StandInRequestCreator(new Uri(standIn, "ewx/"));
        WebRequest.RegisterPrefix("https://api.multisafepay.com/ewx/", standInApi);
        WebRequest.RegisterPrefix("https://testapi.multisafepay.com/ewx/", standInApi);

        var app = builder.Build();
        EngineContext.Current = app.Services;
        nopStartup.Configure(app);
        app.MapControllerRoute("areaRoute", "{area:exists}/{controller}/{action}");
        new RouteProvider().RegisterRoutes(app);
        app.MapControllerRoute("default", "{controller=Checkout}/{action=Index}");

        // the plug-in list, with the plug-in's name from its plugin.json
        var plugin = JsonDocument.Parse(File.ReadAllText(Path.Combine(AppContext.BaseDirectory, "plugin.json"))).RootElement;
        app.MapGet("/Admin/Plugin/List", () => Results.Content(
            $"<h1>{plugin.GetProperty("FriendlyName")} {plugin.GetProperty("Version")}</h1>" +
            "<form method=\"post\" action=\"/Admin/Plugin/Install\"><button>Install</button></form>" +
            "<form method=\"post\" action=\"/Admin/Plugin/Uninstall\"><button>Uninstall</button></form>" +
            "<a href=\"/Admin/PaymentMultiSafepay/Configure\">Configure</a> <a href=\"/checkout\">Checkout</a>", "text/html"));
        app.MapPost("/Admin/Plugin/Install", (IPaymentMethod paymentMethod) =>
        {
            paymentMethod.Install();
            return "The plug-in is installed.";
        });
        app.MapPost("/Admin/Plugin/Uninstall", (IPaymentMethod paymentMethod) =>
        {
            paymentMethod.Uninstall();
            return "The plug-in is uninstalled.";
        });
        app.MapGet("/checkout/completed", () => "Your order is completed.");
        app.MapGet("/somethingwentwrong", () => "Something went wrong with your payment.");

        return app;
    }
}
