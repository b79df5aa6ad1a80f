using System;
using System.Linq;
using System.Net.Http;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Builder;
using Microsoft.Extensions.Hosting;
using Xunit;

// the example host keeps process-wide state (the provider's address, EngineContext, the token cache)
[assembly: CollectionBehavior(DisableTestParallelization = true)]

/// <summary>
/// Starts the example host, as its README start command does, against one stand-in server for the whole run
/// </summary>
public static class Hosts
{
    public const string AccountId = "111", SiteId = "222", SiteCode = "333";

    public static readonly Lazy<string> StandIn = new Lazy<string>(() =>
    {
        var standIn = StandInServer.Build(new[] { "--urls", "http://127.0.0.1:0",
            "--Merchant:AccountId", AccountId, "--Merchant:SiteId", SiteId, "--Merchant:SiteCode", SiteCode });
        standIn.Start();
        return standIn.Urls.First() + "/";
    });

    public static readonly HttpClient Client = new HttpClient(new HttpClientHandler { AllowAutoRedirect = false });

    public static async Task<WebApplication> StartExampleAsync()
    {
        var app = ExampleHost.Build(new[] { "--urls", "http://127.0.0.1:0", "--StandIn", StandIn.Value });
        await app.StartAsync();
        return app;
    }
}
