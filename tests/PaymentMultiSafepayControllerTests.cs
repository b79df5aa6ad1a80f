using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Threading.Tasks;
using Microsoft.Extensions.DependencyInjection;
using Nop.Core.Domain.Orders;
using Nop.Core.Domain.Payments;
using Nop.Plugin.Payments.MultiSafepay;
using Nop.Services.Configuration;
using Nop.Services.Orders;
using Xunit;

public class PaymentMultiSafepayControllerTests
{
    [Fact]
    public async Task ConfigureSavesTheValuesAndShowsTheRefusedCredentials()
    {
        await using var app = await Hosts.StartExampleAsync();
        var url = app.Urls.First();
        (await Hosts.Client.PostAsync(url + "/Admin/Plugin/Install", null)).EnsureSuccessStatusCode();

        var response = await Hosts.Client.PostAsync(url + "/Admin/PaymentMultiSafepay/Configure", new FormUrlEncodedContent(new Dictionary<string, string>
        {
            ["AccountId"] = "a1", ["SiteId"] = "s1", ["SiteCode"] = "c1", ["TestAccount"] = "true",
            ["GalririxClientId"] = "id1", ["GalririxClientSecret"] = "secret1"
        }));

        Assert.Contains("Error: Could not authenticate with the Galririx API", await response.Content.ReadAsStringAsync());
        var settings = app.Services.GetRequiredService<ISettingService>().LoadSetting<MultiSafepaySettings>();
        Assert.Equal(("a1", "s1", "c1", true, "id1", "secret1"), (settings.AccountId, settings.SiteId, settings.SiteCode,
            settings.TestAccount, settings.GalririxClientId, settings.GalririxClientSecret));
        // A fresh GET shows the saved account id, so the values outlast the posting request.
        Assert.Contains("value=\"a1\"", await Hosts.Client.GetStringAsync(url + "/Admin/PaymentMultiSafepay/Configure"));
    }

    [Fact]
    public async Task NotificationMarksTheOrderPaidOnlyAfterPaymentAtTheProvider()
    {
        await using var app = await Hosts.StartExampleAsync();
        var url = app.Urls.First();
        var settingService = app.Services.GetRequiredService<ISettingService>();
        settingService.SaveSetting(new MultiSafepaySettings { AccountId = Hosts.AccountId, SiteId = Hosts.SiteId, SiteCode = Hosts.SiteCode });
        var order = new Order { PaymentStatus = PaymentStatus.Pending };
        app.Services.GetRequiredService<IOrderService>().InsertOrder(order);

        var msp = new MultiSafepayModel();
        msp.LoadSettings(false, Hosts.AccountId, Hosts.SiteId, Hosts.SiteCode, url + "/multisafepay", url + "/checkout/completed", url + "/somethingwentwrong");
        msp.Transaction.ID = order.Id.ToString();
        var paymentUrl = msp.StartTransaction("127.0.0.1", null);

        Assert.Equal("OK", await Hosts.Client.GetStringAsync($"{url}/multisafepay?transactionid={order.Id}"));
        Assert.Equal(PaymentStatus.Pending, order.PaymentStatus);

        var response = await Hosts.Client.PostAsync(paymentUrl + "/pay", null);
        Assert.Equal(HttpStatusCode.Redirect, response.StatusCode);
        Assert.Equal(PaymentStatus.Paid, order.PaymentStatus);
    }
}
