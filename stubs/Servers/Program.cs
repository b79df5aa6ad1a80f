// Stand-in for the outside servers that the plug-in talks to, run on this machine:
// - the licence service under /api/, which refuses every client;
// - the payment provider's XML API at /ewx/ with its payment page at /pay/{id}.
using System;
using System.Collections.Concurrent;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Security.Cryptography;
using System.Text;
using System.Xml.Linq;
using System.Xml.XPath;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Http;

StandInServer.Build(args).Run();

public static class StandInServer
{
    private class Transaction
    {
        public string Amount, Currency, Description, NotificationUrl, RedirectUrl, CancelUrl;
        public string Status = "initialized";
    }

    public static WebApplication Build(string[] args)
    {
        var app = WebApplication.CreateBuilder(args).Build();
        // the one merchant that the provider knows
        var account = app.Configuration["Merchant:AccountId"] ?? "10010";
        var siteId = app.Configuration["Merchant:SiteId"] ?? "2020";
        var siteCode = app.Configuration["Merchant:SiteCode"] ?? "303030";
        var transactions = new ConcurrentDictionary<string, Transaction>();

        app.MapPost("/api/Authentication", () => Results.Text("Unknown client credentials", statusCode: 401));
        app.MapGet("/api/licence/{name}", (string name) => Results.Text("No valid token", statusCode: 401));

        app.MapPost("/ewx/", async (HttpRequest request) =>
        {
            var root = XDocument.Parse(await new StreamReader(request.Body).ReadToEndAsync()).Root;
            string Field(string path) => root.XPathSelectElement(path)?.Value ?? "";
            IResult Error(string code, string description) => Results.Text(new XElement(root.Name, new XAttribute("result", "error"),
                new XElement("error", new XElement("code", code), new XElement("description", description))).ToString(), "text/xml");
            IResult Ok(XElement content) => Results.Text(new XElement(root.Name, new XAttribute("result", "ok"), content).ToString(), "text/xml");

            if (Field("merchant/account") != account || Field("merchant/site_id") != siteId || Field("merchant/site_secure_code") != siteCode)
                return Error("1001", "Unknown merchant or wrong site code");

            var id = Field("transaction/id");
            if (root.Name == "redirecttransaction")
            {
                var signature = Convert.ToHexString(MD5.HashData(Encoding.UTF8.GetBytes(
                    Field("transaction/amount") + Field("transaction/currency") + account + siteId + id))).ToLowerInvariant();
                if (Field("signature") != signature)
                    return Error("1002", "Invalid signature");

                transactions.GetOrAdd(id, _ => new Transaction
                {
                    Amount = Field("transaction/amount"),
                    Currency = Field("transaction/currency"),
                    Description = Field("transaction/description"),
                    NotificationUrl = Field("merchant/notification_url"),
                    RedirectUrl = Field("merchant/redirect_url"),
                    CancelUrl = Field("merchant/cancel_url")
                });
                return Ok(new XElement("transaction", new XElement("id", id),
                    new XElement("payment_url", $"{request.Scheme}://{request.Host}/pay/{Uri.EscapeDataString(id)}")));
            }

            if (root.Name == "status")
            {
                return transactions.TryGetValue(id, out var transaction)
                    ? Ok(new XElement("ewallet", new XElement("id", id), new XElement("status", transaction.Status)))
                    : Error("1003", "Unknown transaction");
            }

            return Error("1000", "Unknown request");
        });

        app.MapGet("/pay/{id}", (string id) => transactions.TryGetValue(id, out var transaction)
            ? Results.Content($"<h1>Pay {WebUtility.HtmlEncode(transaction.Amount)} (minor units) {WebUtility.HtmlEncode(transaction.Currency)}</h1>" +
                $"<pre>{WebUtility.HtmlEncode(transaction.Description)}</pre><p>Status: {transaction.Status}</p>" +
                $"<form method=\"post\" action=\"/pay/{Uri.EscapeDataString(id)}/pay\"><button>Pay</button></form>" +
                $"<form method=\"post\" action=\"/pay/{Uri.EscapeDataString(id)}/cancel\"><button>Cancel</button></form>", "text/html")
            : Results.NotFound());

        // paying completes the transaction and tells the shop before the browser goes back there
        app.MapPost("/pay/{id}/pay", async (string id) =>
        {
            if (!transactions.TryGetValue(id, out var transaction))
                return Results.NotFound();

            transaction.Status = "completed";
            using var client = new HttpClient();
            await client.GetAsync($"{transaction.NotificationUrl}?transactionid={Uri.EscapeDataString(id)}");
            return Results.Redirect(transaction.RedirectUrl);
        });

        app.MapPost("/pay/{id}/cancel", (string id) => transactions.TryGetValue(id, out var transaction)
            ? Results.Redirect(transaction.CancelUrl)
            : Results.NotFound());

        return app;
    }
}
