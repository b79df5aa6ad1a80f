/*
 * Builds MultiSafepay XML requests from merchant, customer and transaction data held in public
 * struct fields, posts them to the test or live endpoint chosen by Merchant.TestAccount, and
 * parses the XML reply. Callers fill Customer and Transaction, call LoadSettings to fill Merchant,
 * then call StartTransaction to get a payment URL or GetStatus to get the status of the
 * transaction named by Transaction.ID. Both calls post and read replies the same way. When the
 * root result attribute of a reply is not "ok", they copy the error code and description into
 * ErrorCode and ErrorDescription and then throw.
 */
using System;
using System.IO;
using System.Text;
using System.Security.Cryptography;
using System.Net;
using System.Xml;
using System.Web;

public class MultiSafepayModel
{
    /// <summary>
    /// Merchant credentials and callback URLs, set together by LoadSettings and read by both
    /// request builders.
    /// </summary>
    public struct MerchantStruct
    {
        public bool TestAccount;
        public string AccountId;
        public string SiteId;
        public string SiteCode;
        public string NotificationUrl;
        public string RedirectUrl;
        public string CancelUrl;
    }
        
    /// <summary>
    /// Buyer data written into the customer element of the transaction request. StartTransaction
    /// takes the IP addresses as parameters and does not read IpAddress or ForwardedIp.
    /// </summary>
    public struct CustomerStruct
    {
        public string Locale;
        public string IpAddress;
        public string ForwardedIp;
        public string Firstname;
        public string Lastname;
        public string Address1;
        public string Address2;
        public string Housenumber;
        public string Zipcode;
        public string City;
        public string State;
        public string Country;
        public string Phone;
        public string Email;
    }

    /// <summary>
    /// All transaction fields are strings and are sent as given. Amount, Currency and ID also feed
    /// the signature in StartTransaction, so the signed text matches the text that is sent.
    /// </summary>
    public struct TransactionStruct
    {
        public string ID;
        public string Currency;
        public string Amount;
        public string Description;
        public string Var1;
        public string Var2;
        public string Var3;
        public string Items;
    }

    public MerchantStruct Merchant;
    public CustomerStruct Customer;
    public TransactionStruct Transaction;

    public string signature;
    /// <summary>
    /// Set only when a reply is not "ok", just before the exception is thrown. It is not cleared on
    /// a later success.
    /// </summary>
    public string ErrorCode;
    public string ErrorDescription;

    /// <summary>
    /// Returns Merchant.AccountId, which stays null until LoadSettings or a direct assignment sets
    /// it.
    /// </summary>
    public string Test()
    {
        return (this.Merchant.AccountId);
    }


    public MultiSafepayModel()
    {
    }

    /// <summary>
    /// Overwrites every Merchant field. Call it before StartTransaction or GetStatus, which read
    /// these values to build and route their requests.
    /// </summary>
    public void LoadSettings(bool testAccount, string accountId, string siteId,
            string siteCode, string notificationUrl, string redirectUrl, string cancelUrl)
    {
        this.Merchant.TestAccount = testAccount;
        this.Merchant.AccountId = accountId;
        this.Merchant.SiteId = siteId;
        this.Merchant.SiteCode = siteCode;
        this.Merchant.NotificationUrl = notificationUrl;
        this.Merchant.RedirectUrl = redirectUrl;
        this.Merchant.CancelUrl = cancelUrl;
    }
    /// <summary>
    /// HtmlEncode replaces &amp;, &lt; and &gt; with entities, so field text cannot open or close
    /// elements in the hand-built XML.
    /// </summary>
    public string XmlEscape(string content)
    {
        // This enables quotes.
        return HttpUtility.HtmlEncode(content);
    }

    public string StartTransaction(string ipAddress, string forwardedIP)
    {
        MD5 md5 = new MD5CryptoServiceProvider(); Encoding enc = new UTF8Encoding();
        // The signature is the MD5 of amount, currency, account ID, site ID and transaction ID
        // joined with no separator, written as lowercase hex without dashes. For example, Amount
        // "1999", Currency "EUR", AccountId "10", SiteId "20" and ID "5" give the hashed text
        // "1999EUR10205".
        string strSignature = System.BitConverter.ToString(md5.ComputeHash(
                enc.GetBytes(
                this.Transaction.Amount +
                this.Transaction.Currency +
                this.Merchant.AccountId +
                this.Merchant.SiteId +
                this.Transaction.ID
                ))).Replace("-", "").ToLower();

        // The XML is assembled by string concatenation. Every value except the signature and the
        // fixed manual flag passes through XmlEscape, including the two IP parameters.
        string strXml = "<?xml version=\"1.0\" encoding=\"utf-8\"?>\n";
        strXml += "<redirecttransaction>\n";
        strXml += "  <merchant>\n";
        strXml += "    <account>" + XmlEscape(Merchant.AccountId) + "</account>\n";
        strXml += "    <site_id>" + XmlEscape(Merchant.SiteId) + "</site_id>\n";
        strXml += "    <site_secure_code>" + XmlEscape(Merchant.SiteCode) + "</site_secure_code>\n";
        strXml += "    <notification_url>" + XmlEscape(Merchant.NotificationUrl) + "</notification_url>\n";
        strXml += "    <redirect_url>" + XmlEscape(Merchant.RedirectUrl) + "</redirect_url>\n";
        strXml += "    <cancel_url>" + XmlEscape(Merchant.CancelUrl) + "</cancel_url>\n";
        strXml += "  </merchant>\n";
        strXml += "  <customer>\n";
        strXml += "    <locale>" + XmlEscape(Customer.Locale) + "</locale>\n";
        strXml += "    <ipaddress>" + XmlEscape(ipAddress) + "</ipaddress>\n";
        strXml += "    <forwardedip>" + XmlEscape(forwardedIP) + "</forwardedip>\n";
        strXml += "    <firstname>" + XmlEscape(Customer.Firstname) + "</firstname>\n";
        strXml += "    <lastname>" + XmlEscape(Customer.Lastname) + "</lastname>\n";
        strXml += "    <address1>" + XmlEscape(Customer.Address1) + "</address1>\n";
        strXml += "    <address2>" + XmlEscape(Customer.Address2) + "</address2>\n";
        strXml += "    <housenumber>" + XmlEscape(Customer.Housenumber) + "</housenumber>\n";
        strXml += "    <zipcode>" + XmlEscape(Customer.Zipcode) + "</zipcode>\n";
        strXml += "    <city>" + XmlEscape(Customer.City) + "</city>\n";
        strXml += "    <state>" + XmlEscape(Customer.State) + "</state>\n";
        strXml += "    <country>" + XmlEscape(Customer.Country) + "</country>\n";
        strXml += "    <phone>" + XmlEscape(Customer.Phone) + "</phone>\n";
        strXml += "    <email>" + XmlEscape(Customer.Email) + "</email>\n";
        strXml += "  </customer>\n";
        strXml += "  <transaction>\n";
        strXml += "    <id>" + XmlEscape(Transaction.ID) + "</id>\n";
        strXml += "    <currency>" + XmlEscape(Transaction.Currency) + "</currency>\n";
        strXml += "    <amount>" + XmlEscape(Transaction.Amount) + "</amount>\n";
        strXml += "    <description>" + XmlEscape(Transaction.Description) + "</description>\n";
        strXml += "    <var1>" + XmlEscape(Transaction.Var1) + "</var1>\n";
        strXml += "    <var2>" + XmlEscape(Transaction.Var2) + "</var2>\n";
        strXml += "    <var3>" + XmlEscape(Transaction.Var3) + "</var3>\n";
        strXml += "    <items>" + XmlEscape(Transaction.Items) + "</items>\n";
        strXml += "    <manual>false</manual>\n";
        strXml += "  </transaction>\n";
        // The signature is lowercase hex, so it is inserted without escaping.
        strXml += "  <signature>" + strSignature + "</signature>\n";
        strXml += "</redirecttransaction>\n";

        string strDomain;
        // The same XML is posted either way; only the endpoint changes.
        if (Merchant.TestAccount)
        {
            strDomain = "https://testapi.multisafepay.com/ewx/";
        }
        else
        {
            strDomain = "https://api.multisafepay.com/ewx/";
        }
            
        HttpWebRequest myHttpWebRequest = (HttpWebRequest)WebRequest.Create(strDomain);
        myHttpWebRequest.Method = "POST";
        // ContentLength counts UTF-8 bytes rather than characters, so non-ASCII data such as an
        // accented city name still matches what the StreamWriter sends (its default encoding is
        // UTF-8 without a byte order mark).
        myHttpWebRequest.ContentLength = Encoding.UTF8.GetByteCount(strXml);
        myHttpWebRequest.ContentType = "application/x-www-form-urlencoded";
            
        StreamWriter stOut = new StreamWriter(myHttpWebRequest.GetRequestStream());
        stOut.Write(strXml);
        // Closing the writer completes the request body, which has to happen before GetResponse is
        // called.
        stOut.Close();

        using StreamReader stIn = new StreamReader(myHttpWebRequest.GetResponse().GetResponseStream());
        // GetResponse throws a WebException for an HTTP error status, so only replies the server
        // accepted reach the XML parsing below.
        var body = stIn.ReadToEnd();

        XmlDocument xdoc = new XmlDocument();
        xdoc.LoadXml(body);
        XmlElement root = xdoc.DocumentElement;

        // The root element's result attribute decides the outcome. "ok" returns the payment_url
        // text; anything else falls through to the error path.
        if (root.Attributes.GetNamedItem("result").Value == "ok")
        {
            return xdoc.SelectSingleNode("/redirecttransaction/transaction/payment_url").InnerText;
        }

        // The error nodes are read before throwing, so a caller that catches the exception can
        // inspect ErrorCode and ErrorDescription. The exception message carries the whole reply
        // XML.
        ErrorCode = xdoc.SelectSingleNode("/redirecttransaction/error/code").InnerText;
        ErrorDescription = xdoc.SelectSingleNode("/redirecttransaction/error/description").InnerText;

        throw new Exception(root.OuterXml);

    }

    /// <summary>
    /// Follows the same post-and-parse flow as StartTransaction but sends no signature: only the
    /// merchant credentials and Transaction.ID. On success it returns the text of
    /// /status/ewallet/status.
    /// </summary>
    public string GetStatus()
    {
        string strXml = "<?xml version=\"1.0\" encoding=\"utf-8\"?>\n";
        strXml += "<status>\n";
        strXml += "  <merchant>\n";
        strXml += "    <account>" + XmlEscape(this.Merchant.AccountId) + "</account>\n";
        strXml += "    <site_id>" + XmlEscape(this.Merchant.SiteId) + "</site_id>\n";
        strXml += "    <site_secure_code>" + XmlEscape(this.Merchant.SiteCode) + "</site_secure_code>\n";
        strXml += "  </merchant>\n";
        strXml += "  <transaction>\n";
        strXml += "    <id>" + XmlEscape(this.Transaction.ID) + "</id>\n";
        strXml += "  </transaction>\n";
        strXml += "</status>\n";

        string strDomain;
        if (this.Merchant.TestAccount)
        {
            strDomain = "https://testapi.multisafepay.com/ewx/";
        }
        else
        {
            strDomain = "https://api.multisafepay.com/ewx/";
        }
            
        HttpWebRequest myHttpWebRequest = (HttpWebRequest)WebRequest.Create(strDomain);
        myHttpWebRequest.Method = "POST";
        myHttpWebRequest.ContentLength = Encoding.UTF8.GetByteCount(strXml);
        myHttpWebRequest.ContentType = "application/x-www-form-urlencoded";

        StreamWriter stOut = new StreamWriter(myHttpWebRequest.GetRequestStream());
        stOut.Write(strXml);
        stOut.Close();

        using StreamReader stIn = new StreamReader(myHttpWebRequest.GetResponse().GetResponseStream());
        var body = stIn.ReadToEnd();

        XmlDocument xdoc = new XmlDocument();
        xdoc.LoadXml(body);
        XmlElement root = xdoc.DocumentElement;

        if (root.Attributes.GetNamedItem("result").Value == "ok")
        {
            return xdoc.SelectSingleNode("/status/ewallet/status").InnerText;
        }

        ErrorCode = xdoc.SelectSingleNode("/status/error/code").InnerText;
        ErrorDescription = xdoc.SelectSingleNode("/status/error/description").InnerText;

        throw new Exception(root.OuterXml);
    }
}
