using Microsoft.AspNetCore.Builder;
using PririDor.Phone;
using Rg.Plugins.Popup.Services;
using Xamarin.Forms;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace PririDor.Tests;

/// <summary>
/// Starts the server stand-in on a free loopback port and the phone stand-in's platform on the
/// test's thread, then drives the app's own pages through the phone's screen and commands.
/// </summary>
public abstract class AppTest : IDisposable
{
    readonly WebApplication server;
    protected readonly string Store = Path.GetTempFileName();
    protected readonly string Photo = Path.GetTempFileName();
    protected PlatformServices Platform;
    protected readonly string Url;

    protected AppTest()
    {
        server = PririDor.Server.Program.Build(new[] { "--urls", "http://127.0.0.1:0" });
        server.StartAsync().Wait();
        Url = server.Urls.First() + "/";
        File.WriteAllBytes(Photo, new byte[] { 0xFF, 0xD8, 0xFF, 0xE0, 1, 2, 3 });
        while (PopupNavigation.PopupStack.Count > 0)
            PopupNavigation.PopAsync();
    }

    public void Dispose()
    {
        StopServer();
        File.Delete(Store);
        File.Delete(Photo);
    }

    protected void StopServer() => Task.Run(() => server.StopAsync()).Wait();

    protected static IDictionary<string, object> Properties => Application.Current.Properties;

    protected static Page Top => Screen.Top(out _, out _);

    protected static string Shown => Screen.Draw();

    protected static void Do(string command)
    {
        Screen.Draw();
        Assert.Null(Screen.Do(command));
        Settle();
    }

    /// <summary>The first item of the current screen whose text holds the given text.</summary>
    protected static Item Find(string text)
    {
        Screen.Draw();
        return Screen.Items.FirstOrDefault(i => i.Text.Contains(text)) ?? throw new Xunit.Sdk.XunitException($"no \"{text}\" on\n{Screen.Draw()}");
    }

    protected static void Tap(string text)
    {
        Do($"tap {Find(text).Number}");
    }

    /// <summary>Taps the list row that shows the text.</summary>
    protected static void TapRow(string text)
    {
        var shown = Find(text);
        Do($"tap {Screen.Items.Take(shown.Number).Last(i => i.Text == "row").Number}");
    }

    protected static void Type(string name, string text)
    {
        Do($"type {Find($"entry {name} ").Number} {text}");
    }

    /// <summary>Starts the app; the first start also starts the phone on the test's thread.</summary>
    protected void Start()
    {
        Platform ??= PhoneHost.Start(Url, Store, Photo);
        new App();
        Settle();
    }

    protected static void Settle() => Assert.True(PhoneHost.Loop.RunUntilIdle(Screen.WaitsOnPerson, 10000), "the app stayed busy");

    protected string Post(string path, params string[] fields)
    {
        var form = new Dictionary<string, string>();
        for (var i = 0; i < fields.Length; i += 2)
            form[fields[i]] = fields[i + 1];
        using var client = new HttpClient();
        return client.PostAsync(Url + path, new FormUrlEncodedContent(form)).Result.Content.ReadAsStringAsync().Result;
    }

    protected void SignUpOnServer(string name) => Post("functionAPI/index.php", "Action", "signupuser", "CustName", name, "CustPhone", "90000" + name.Length, "CustEmail", name + "@mail.test", "CustPassword", "pw");

    protected void BookOnServer(string service) => Post("functionAPI/index.php", "Action", "custnewbooking", "Cust_ID", "1", "CustName", "ann", "CustPhone", "900003",
        "Service_ID", service, "Subservice_Name", " Tap Repair,", "BookingDate", "1/2/2027", "BookingTime", "10:00:00", "CustPincode", "600001");

    /// <summary>A customer "ann" (id 1) who has seen the tour and signs in through Login, landing on Home.</summary>
    protected void SignedIn(string pincode = "")
    {
        SignUpOnServer("ann");
        Post("functionAPI/index.php", "Action", "updateuserinfo", "Cust_ID", "1", "CustPincode", pincode);
        File.WriteAllText(Store, "{\"EndStartPage\":\"Yes\"}");
        Start();
        Type("CustomerLogin", "ann");
        Type("CustomerPassword", "pw");
        Tap("button \"Login\"");
    }

    /// <summary>From Home, ticks the sub-services of Plumbing and adds them to an order.</summary>
    protected static void OpenPayment(params string[] subservices)
    {
        TapRow("Plumbing");
        foreach (var subservice in subservices)
            Tap("[ ] " + subservice);
        Tap("Add To Order");
    }
}
