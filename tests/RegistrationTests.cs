/*
 * Runs the registration tool end to end, judging it by its console output and by what reaches the
 * service. Each test copies the executable into a fresh directory, points its config at a free
 * port and seeds a registry folder with name/value pairs. Tests that need a live service start
 * ActRegService.exe on that port with a store file, wait for its first output line, run the tool,
 * and kill the service in a finally block. Only then do they read the store. Other tests answer
 * with a hand-built SOAP fault, or leave the port unused, to check how errors are reported.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Threading.Tasks;
using Xunit;

// Registration.exe as its users run it, against the service stand-in.
public class RegistrationTests
{
    // A copy of Registration.exe whose config points at the given port, and a HOME of its own
    // whose Mono registry holds the product's RegistrationData values.
    static string Install(int port, string product, params string[] values)
    {
        string dir = Mono.TempDir();
        File.Copy(Path.Combine(Mono.Bin, "Registration.exe"), Path.Combine(dir, "Registration.exe"));
        string config = File.ReadAllText(Path.Combine(Mono.Bin, "Registration.exe.config"));
        // Only the port in the service address changes: each ':8731/' in the config becomes ':' +
        // port + '/', so each test's tool talks to its own port.
        File.WriteAllText(Path.Combine(dir, "Registration.exe.config"), config.Replace(":8731/", ":" + port + "/"));
        // The key folder embeds the product name in lowercase, so a product passed as 'Ab' lands
        // under 'ab'.
        string key = Path.Combine(dir, ".mono/registry/CurrentUser/software/act link for " + product.ToLower() + "/registrationdata");
        Directory.CreateDirectory(key);
        string xml = "<values>";
        // values alternate name, value, and an odd count throws at values[i + 1]. Both parts are
        // pasted into the XML unescaped, so callers must write entities such as &amp; themselves.
        for (int i = 0; i < values.Length; i += 2)
            xml += "<value name=\"" + values[i] + "\" type=\"string\">" + values[i + 1] + "</value>";
        File.WriteAllText(Path.Combine(key, "values.xml"), xml + "</values>");
        return dir;
    }

    static string Register(string dir, string args) => Mono.Run(Path.Combine(dir, "Registration.exe"), args, dir);

    [Fact]
    public void ConnectionTestPrintsSuccess()
    {
        string dir = Install(Mono.FreePort(), "Palm");
        // No service runs on the port here, yet the tool is still expected to answer success.
        Assert.Equal("success", Register(dir, "-ConnectionTest").Trim());
    }

    [Fact]
    public void RegistrationOfTheChosenProductReachesTheService()
    {
        int port = Mono.FreePort();
        // The company is stored as &amp;, which the tool is expected to print decoded as & and the
        // service to store re-escaped. 'device' is seeded, but the assertion expects the @Device
        // line to carry the product's fixed name instead.
        string dir = Install(port, "PocketPC", "company", "Acme &amp; Co", "first name", "Ann", "device", "ignored");
        string store = Path.Combine(dir, "store.xml");
        using (Process service = Mono.Start("ActRegService.exe", port + " \"" + store + "\"", dir))
        {
            try
            {
                // Waits for the service's first line of output before running the tool, so the
                // tool does not start ahead of the service.
                service.StandardOutput.ReadLine();
                string output = Register(dir, "-PPocketPC -V");
                Assert.Contains("Company = Acme & Co\n", output);
                Assert.Contains("FirstName = Ann\n", output);
                Assert.Contains("@Device = ACT! Link For Pocket PC 2.0\n", output);
                // No last name is seeded, yet the field is still printed, with an empty value.
                Assert.Contains("LastName = \n", output);
                Assert.DoesNotContain("Exception", output);
            }
            finally
            {
                service.Kill();
            }
        }
        // The store is read only after Kill and the end of the using block, so it holds whatever
        // the service wrote while the tool ran.
        string stored = File.ReadAllText(store);
        Assert.Contains("<Field Column=\"Company\">Acme &amp; Co</Field>", stored);
        Assert.Contains("<Field Column=\"FirstName\">Ann</Field>", stored);
    }

    [Fact]
    public void WithoutVerboseOrProductThePalmKeyIsSentQuietly()
    {
        int port = Mono.FreePort();
        string dir = Install(port, "Palm", "email", "ann@example.org");
        string store = Path.Combine(dir, "store.xml");
        using (Process service = Mono.Start("ActRegService.exe", port + " \"" + store + "\"", dir))
        {
            try
            {
                service.StandardOutput.ReadLine();
                // With no arguments the tool uses its default product and prints nothing. The
                // stored email checked below shows that the send still happened.
                Assert.Equal("", Register(dir, ""));
            }
            finally
            {
                service.Kill();
            }
        }
        Assert.Contains("<Field Column=\"Email\">ann@example.org</Field>", File.ReadAllText(store));
    }

    [Fact]
    public void AServiceThatRefusesIsReportedAndTheToolEndsNormally()
    {
        int port = Mono.FreePort();
        HttpListener refusing = new HttpListener();
        refusing.Prefixes.Add("http://127.0.0.1:" + port + "/");
        refusing.Start();
        // Serves exactly one request: whatever the tool posts gets a 500 status and a SOAP fault
        // whose faultstring the tool is expected to echo.
        Task answer = Task.Run(() =>
        {
            HttpListenerContext context = refusing.GetContext();
            byte[] fault = System.Text.Encoding.UTF8.GetBytes("<soap:Envelope xmlns:soap=\"http://schemas.xmlsoap.org/soap/envelope/\">"
                + "<soap:Body><soap:Fault><faultcode>soap:Server</faultcode><faultstring>Registration refused</faultstring>"
                + "</soap:Fault></soap:Body></soap:Envelope>");
            context.Response.StatusCode = 500;
            context.Response.ContentType = "text/xml; charset=utf-8";
            context.Response.OutputStream.Write(fault, 0, fault.Length);
            context.Response.Close();
        });
        try
        {
            Assert.Contains("Registration refused", Register(Install(port, "Palm"), ""));
        }
        finally
        {
            // Waits at most ten seconds, so a tool that never connects cannot hang the test. Stop
            // comes after the wait so a response being written is not cut off.
            answer.Wait(10000);
            refusing.Stop();
        }
    }

    [Fact]
    public void AnUnreachableServiceIsReportedAndTheToolEndsNormally()
    {
        // Nothing listens on the fresh port, so the connection fails; the test only requires that
        // some message be printed.
        string output = Register(Install(Mono.FreePort(), "Palm"), "");
        Assert.False(string.IsNullOrWhiteSpace(output));
    }
}
