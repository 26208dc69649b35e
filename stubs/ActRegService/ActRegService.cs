// Stand-in for the registration web service (ActRegServices) that Registration.exe calls: the
// real service is a server that can't be had here. It answers SubmitRegData (SOAP 1.1,
// document/literal) on 127.0.0.1 at the port it is given, and appends each accepted EndUser
// document to the file named on its command line.
//   mono ActRegService.exe <port> <store file>
using System;
using System.IO;
using System.Net;
using System.Text;
using System.Xml;

static class ActRegService
{
    const string ServiceNs = "http://sbd.teltatix.com/ActRegServices";
    const string SoapNs = "http://schemas.xmlsoap.org/soap/envelope/";

    static void Main(string[] args)
    {
        string prefix = "http://127.0.0.1:" + int.Parse(args[0]) + "/";
        string store = args[1];
        HttpListener listener = new HttpListener();
        listener.Prefixes.Add(prefix);
        listener.Start();
        Console.WriteLine("listening on " + prefix);
        while (true)
        {
            HttpListenerContext context = listener.GetContext();
            string request = new StreamReader(context.Request.InputStream, Encoding.UTF8).ReadToEnd();
            int status = 200;
            string response;
            try
            {
                response = Envelope("<SubmitRegDataResponse xmlns=\"" + ServiceNs + "\"><SubmitRegDataResult>"
                    + Escape(SubmitRegData(request, store)) + "</SubmitRegDataResult></SubmitRegDataResponse>");
            }
            catch (Exception ex)
            {
                status = 500;
                response = Envelope("<soap:Fault><faultcode>soap:Client</faultcode><faultstring>"
                    + Escape(ex.Message) + "</faultstring></soap:Fault>");
            }
            byte[] body = Encoding.UTF8.GetBytes(response);
            context.Response.StatusCode = status;
            context.Response.ContentType = "text/xml; charset=utf-8";
            context.Response.ContentLength64 = body.Length;
            context.Response.OutputStream.Write(body, 0, body.Length);
            context.Response.Close();
        }
    }

    // Returns the text the service answers: empty when the registration is stored, an error
    // text when the document is not an EndUser document. Throws for a request to refuse.
    static string SubmitRegData(string request, string store)
    {
        XmlDocument envelope = new XmlDocument();
        envelope.LoadXml(request);
        XmlNamespaceManager ns = new XmlNamespaceManager(envelope.NameTable);
        ns.AddNamespace("soap", SoapNs);
        ns.AddNamespace("reg", ServiceNs);
        XmlNode userName = envelope.SelectSingleNode("/soap:Envelope/soap:Header/reg:CSLACredentials/reg:UserName", ns);
        if (userName == null || userName.InnerText.Length == 0)
            throw new InvalidOperationException("CSLACredentials header missing");
        XmlNode xml = envelope.SelectSingleNode("/soap:Envelope/soap:Body/reg:SubmitRegData/reg:xml", ns);
        if (xml == null)
            throw new InvalidOperationException("SubmitRegData request expected");
        XmlDocument registration = new XmlDocument();
        try
        {
            registration.LoadXml(xml.InnerText);
        }
        catch (XmlException ex)
        {
            return "Registration is not an EndUser document: " + ex.Message;
        }
        if (registration.DocumentElement.Name != "EndUser")
            return "Registration is not an EndUser document: " + registration.DocumentElement.Name;
        File.AppendAllText(store, registration.OuterXml + Environment.NewLine);
        return string.Empty;
    }

    static string Envelope(string body)
    {
        return "<?xml version=\"1.0\" encoding=\"utf-8\"?><soap:Envelope xmlns:soap=\"" + SoapNs + "\"><soap:Body>"
            + body + "</soap:Body></soap:Envelope>";
    }

    static string Escape(string text)
    {
        return System.Security.SecurityElement.Escape(text);
    }
}
