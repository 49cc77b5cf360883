// Stand-in for the outside servers that androidcctv reaches: the relay (cctv-relay.example), the ad
// service (vendor.example), the image host (https://images.example, self-signed certificate written
// to /tmp/images.example.pem) and the CCTV PC server program (TCP). /etc/hosts points the names here.
// Arguments: EMAIL PORT FRAMES_FOLDER AD_TEXT (link-bannerimage).
using System;
using System.Collections.Concurrent;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using System.Text;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Hosting;
using Microsoft.AspNetCore.Http;
using Microsoft.Extensions.Hosting;

public static class Servers
{
    static readonly ConcurrentDictionary<string, int> registered = new ConcurrentDictionary<string, int>();

    public static void Main(string[] args) => Start(args).WaitForShutdown();

    public static WebApplication Start(string[] args)
    {
        string email = args[0], frames = args[2], ad = args[3];
        int port = int.Parse(args[1]);

        using var key = RSA.Create(2048);
        var request = new CertificateRequest("CN=images.example", key, HashAlgorithmName.SHA256, RSASignaturePadding.Pkcs1);
        var names = new SubjectAlternativeNameBuilder();
        names.AddDnsName("images.example");
        request.CertificateExtensions.Add(names.Build());
        var certificate = request.CreateSelfSigned(DateTimeOffset.Now.AddDays(-1), DateTimeOffset.Now.AddYears(1));
        File.WriteAllText(Path.Combine(Path.GetTempPath(), "images.example.pem"), certificate.ExportCertificatePem());

        var builder = WebApplication.CreateBuilder();
        builder.WebHost.ConfigureKestrel(k =>
        {
            k.Listen(IPAddress.Loopback, 80);
            k.Listen(IPAddress.Loopback, 443, l => l.UseHttps(certificate));
        });
        var app = builder.Build();
        app.MapGet("/ip/index.php", (string email, string side) =>
            registered.TryGetValue(email ?? "", out int p) ? $"{email}:127.0.0.1:{p}" : "no server for this email");
        app.MapGet("/ip/ads", () => ad);
        app.MapGet("/sample/{name}", (string name) => Results.File(Path.GetFullPath(Path.Combine(frames, Path.GetFileName(name))), "image/jpeg"));
        app.Start();

        var listener = new TcpListener(IPAddress.Loopback, port);
        listener.Start();
        registered[email] = port;
        Task.Run(async () =>
        {
            while (true)
                _ = Stream(await listener.AcceptTcpClientAsync(), Directory.GetFiles(frames, "*.jpg").OrderBy(f => f).ToArray());
        });
        Console.WriteLine($"servers up; PC server for {email} on port {port}");
        return app;
    }

    /// <summary>The PC server program: for cameras 1..4 in turn, base64 of a frame then base64 of "efigN", until the client goes.</summary>
    static async Task Stream(TcpClient client, string[] files)
    {
        using (client)
        {
            try
            {
                var stream = client.GetStream();
                for (int k = 0; ; k++)
                {
                    // Files and camera numbers cycle independently; with three frame files, k = 4
                    // sends the second file (4 % 3 = 1) as camera 1 (4 % 4 + 1).
                    string text = Convert.ToBase64String(File.ReadAllBytes(files[k % files.Length]))
                        + Convert.ToBase64String(Encoding.UTF8.GetBytes("efig" + (k % 4 + 1)));
                    await stream.WriteAsync(Encoding.ASCII.GetBytes(text));
                    await Task.Delay(250);
                }
            }
            catch (IOException) { }
        }
    }
}
