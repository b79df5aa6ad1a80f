using System.Linq;
using System.Net;
using System.Net.Http;
using System.Threading.Tasks;
using Microsoft.Extensions.DependencyInjection;
using Nop.Core.Domain.Payments;
using Nop.Plugin.Payments.MultiSafepay;
using Nop.Plugin.Payments.MultiSafepay.Services;
using Nop.Services.Configuration;
using Nop.Services.Localization;
using Nop.Services.Logging;
using Nop.Services.Orders;
using Nop.Services.Payments;
using Xunit;

public class PaymentProcessorTests
{
    [Fact]
    public async Task InstallAddsSettingsAndTextsAndUninstallRemovesThem()
    {
        await using var app = await Hosts.StartExampleAsync();
        var url = app.Urls.First();
        var settingService = app.Services.GetRequiredService<ISettingService>();
        var localizationService = app.Services.GetRequiredService<ILocalizationService>();
        // The install is expected to add this text. After uninstall, GetResource is expected to
        // return the key itself, which the test takes to mean the text is gone.
        const string key = "Plugins.Payments.Multisafepay.Fields.AccountId";

        (await Hosts.Client.PostAsync(url + "/Admin/Plugin/Install", null)).EnsureSuccessStatusCode();
        var settings = settingService.LoadSetting<MultiSafepaySettings>();
        // Checks that the setting exists, not only that the loaded value is false, so the
        // assertion after uninstall can tell the two states apart.
        Assert.True(settingService.SettingExists(settings, s => s.TestAccount));
        Assert.False(settings.TestAccount);
        Assert.Equal("Account ID", localizationService.GetResource(key));

        (await Hosts.Client.PostAsync(url + "/Admin/Plugin/Uninstall", null)).EnsureSuccessStatusCode();
        Assert.False(settingService.SettingExists(settings, s => s.TestAccount));
        Assert.Equal(key, localizationService.GetResource(key));
    }

    [Fact]
    public async Task LicenceCheckReadsFalseAgainstTheRefusingServiceAndLogsWhy()
    {
        await using var app = await Hosts.StartExampleAsync();
        using var scope = app.Services.CreateScope();
        var apiService = scope.ServiceProvider.GetRequiredService<ApiService>();
        apiService.InvalidateToken();

        Assert.False(await apiService.LicenceIsValid());
        var logs = app.Services.GetRequiredService<ILogger>().GetAllLogs();
        Assert.Contains(logs, log => log.ShortMessage.Contains("failed to obtain a token"));
        Assert.Contains(logs, log => log.ShortMessage.Contains("returned status Unauthorized"));
    }

    [Fact]
    public async Task UnsupportedOperationsAnswerWithTheirErrors()
    {
        await using var app = await Hosts.StartExampleAsync();
        using var scope = app.Services.CreateScope();
        var paymentMethod = scope.ServiceProvider.GetRequiredService<IPaymentMethod>();

        // Assert.Single also fails if an operation reports a second error, not only if the text
        // differs.
        Assert.Equal("Capture method not supported", Assert.Single(paymentMethod.Capture(new CapturePaymentRequest()).Errors));
        Assert.Equal("Refund method not supported", Assert.Single(paymentMethod.Refund(new RefundPaymentRequest()).Errors));
        Assert.Equal("Void method not supported", Assert.Single(paymentMethod.Void(new VoidPaymentRequest()).Errors));
        Assert.Equal("Recurring payment not supported", Assert.Single(paymentMethod.ProcessRecurringPayment(new ProcessPaymentRequest()).Errors));
        Assert.Equal("Recurring payment not supported", Assert.Single(paymentMethod.CancelRecurringPayment(new CancelRecurringPaymentRequest()).Errors));
    }

    [Fact]
    public async Task PlacingAnOrderWithTheLicenceRefusedEndsAtTheErrorPageWithTheOrderPending()
    {
        await using var app = await Hosts.StartExampleAsync();
        var url = app.Urls.First();
        (await Hosts.Client.PostAsync(url + "/Admin/Plugin/Install", null)).EnsureSuccessStatusCode();

        // A checkout for two T-shirts at 39.98 EUR. With the licence refused, the host is expected
        // to redirect to its error page instead of starting a transaction at the provider.
        var response = await Hosts.Client.PostAsync(url + "/checkout", new FormUrlEncodedContent(new[]
        {
            ("email", "customer@example.com"), ("productName", "T-shirt"), ("quantity", "2"), ("orderTotal", "39.98"), ("currency", "EUR")
        }.ToDictionary(field => field.Item1, field => field.Item2)));

        // Found (302) is visible only because Hosts.Client does not follow redirects.
        Assert.Equal(HttpStatusCode.Found, response.StatusCode);
        Assert.Equal("/somethingwentwrong", response.Headers.Location.ToString());
        Assert.Contains(app.Services.GetRequiredService<ILogger>().GetAllLogs(), log => log.ShortMessage.Contains("licence not found"));
        // GetOrderById(1) assumes the order placed above is the first one in this host's store.
        Assert.Equal(PaymentStatus.Pending, app.Services.GetRequiredService<IOrderService>().GetOrderById(1).PaymentStatus);
    }
}
