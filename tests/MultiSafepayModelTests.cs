using System;
using System.Threading.Tasks;
using Xunit;

public class MultiSafepayModelTests
{
    [Fact]
    public async Task StartTransactionReturnsThePaymentUrlOrFillsTheProvidersError()
    {
        await using var app = await Hosts.StartExampleAsync();
        var msp = new MultiSafepayModel();
        msp.LoadSettings(true, Hosts.AccountId, Hosts.SiteId, Hosts.SiteCode, "http://shop/multisafepay", "http://shop/done", "http://shop/cancel");
        msp.Transaction.ID = "7001";
        msp.Transaction.Amount = "1999";
        msp.Transaction.Currency = "EUR";

        Assert.Equal(Hosts.StandIn.Value + "pay/7001", msp.StartTransaction("127.0.0.1", null));

        // Only the site code changes, so the provider's merchant check answers 1001. Assert.Throws
        // passes only for exactly Exception, not a subclass.
        msp.Merchant.SiteCode = "wrong";
        Assert.Throws<Exception>(() => msp.StartTransaction("127.0.0.1", null));
        Assert.Equal("1001", msp.ErrorCode);
        Assert.Equal("Unknown merchant or wrong site code", msp.ErrorDescription);
    }
}
