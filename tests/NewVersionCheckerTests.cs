/*
 * Tests the update checker by putting a local TCP listener in as HttpClient's default proxy, which
 * answers every request with the XML the current test put in _xml. Each test sets that XML through
 * Check and then reads the checker's static results. The constructor starts the listener before
 * any check runs, and Dispose stops it.
 */
using System;
using System.Net;
using System.Net.Http;
using System.Net.Sockets;
using System.Text;
using System.Threading.Tasks;
using ASCOM.PyxisLE_ASCOM;
using Xunit;

// One class, so that xunit runs these tests one at a time over the checker's static state.
public class NewVersionCheckerTests : IDisposable
{
    /// <summary>
    /// Port 0 lets the system pick a free port, which is known only after Start and is then read
    /// from LocalEndpoint.
    /// </summary>
    private readonly TcpListener _listener = new TcpListener(IPAddress.Loopback, 0);
    private string _xml = "";

    private const string UpdateFile =
        "<?xml version=\"1.0\"?><versionGetter>" +
        "<PyxisLE><version>2.1.0</version><url>http://example.test/pyxisle</url></PyxisLE>" +
        "<OtherProduct><version>9.9</version><url>http://example.test/other</url></OtherProduct>" +
        "</versionGetter>";

    // Answers every request with _xml, as a proxy in front of the vendor's host would.
    public NewVersionCheckerTests()
    {
        _listener.Start();
        // This must come after Start, because before that the endpoint still reports port 0.
        HttpClient.DefaultProxy = new WebProxy("http://127.0.0.1:" + ((IPEndPoint)_listener.LocalEndpoint).Port);
        Task.Run(async () =>
        {
            while (true)
            {
                using var client = await _listener.AcceptTcpClientAsync();
                var stream = client.GetStream();
                var request = new StringBuilder();
                var buffer = new byte[4096];
                // Reads only until the blank line that ends the request headers, and any request
                // body is ignored.
                while (!request.ToString().Contains("\r\n\r\n"))
                    request.Append(Encoding.ASCII.GetString(buffer, 0, await stream.ReadAsync(buffer)));
                var body = Encoding.UTF8.GetBytes(_xml);
                // Content-Length counts the UTF-8 bytes, not the characters. Connection: close
                // matches the way each client is disposed after one reply.
                var head = "HTTP/1.1 200 OK\r\nContent-Type: text/xml\r\nContent-Length: " + body.Length + "\r\nConnection: close\r\n\r\n";
                await stream.WriteAsync(Encoding.ASCII.GetBytes(head));
                await stream.WriteAsync(body);
            }
        });
    }

    public void Dispose() => _listener.Stop();

    private bool Check(string xml)
    {
        _xml = xml;
        return NewVersionChecker.CheckLatestVerisonNumber(NewVersionChecker.ProductType.PyxisLE);
    }

    [Fact]
    public void CheckReadsVersionAndUrlOfTheProduct()
    {
        Assert.True(Check(UpdateFile));
        Assert.Equal("2.1.0", NewVersionChecker.NewerVersionNumber);
        Assert.Equal("http://example.test/pyxisle", NewVersionChecker.NewerVersionURL);
    }

    [Fact]
    public void CompareFlagsOnlyAnOlderVersion()
    {
        Assert.True(Check(UpdateFile));
        NewVersionChecker.CompareToLatestVersion(new Version("2.1.0"));
        Assert.False(NewVersionChecker.NewerVersionAvailable);
        // 2.0.9 is below 2.1.0, so the flag turns true, while the equal version above left it
        // false.
        NewVersionChecker.CompareToLatestVersion(new Version("2.0.9"));
        Assert.True(NewVersionChecker.NewerVersionAvailable);
    }

    /// <summary>
    /// The first case lacks the versionGetter root, and the second lacks the PyxisLE element.
    /// </summary>
    [Theory]
    [InlineData("<otherRoot><PyxisLE><version>2.1.0</version><url>u</url></PyxisLE></otherRoot>")]
    [InlineData("<versionGetter><OtherProduct><version>2.1.0</version><url>u</url></OtherProduct></versionGetter>")]
    public void CheckAnswersFalseWithoutRootOrProduct(string xml)
    {
        Assert.False(Check(xml));
    }

    [Fact]
    public void BadVersionTextReachesTheCaller()
    {
        // "1.x" cannot be parsed as a version, and the exception leaves the check instead of it
        // returning false.
        Assert.Throws<FormatException>(() => Check("<versionGetter><PyxisLE><version>1.x</version><url>u</url></PyxisLE></versionGetter>"));
    }
}
