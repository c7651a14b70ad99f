using System;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Net.Sockets;
using Localization.Static;
using UnityEngine;
using Xunit;

// The tests share the engine's static state
[assembly: CollectionBehavior(DisableTestParallelization = true)]

public class AppTests
{
    const string PromoText = "Earn crypto just by staying active! Join me with my promo code";
    static readonly float[] Rates = { 92000, 79000, 69000, 74000, 650000, 14300000 };
    static readonly string server = StartServer();

    static string StartServer()
    {
        TcpListener listener = new TcpListener(IPAddress.Loopback, 0);
        listener.Start();
        int port = ((IPEndPoint)listener.LocalEndpoint).Port;
        listener.Stop();
        string address = "http://127.0.0.1:" + port + "/";
        Server.Start(address);
        return address;
    }

    // The scene of a device, as the example builds it; its frames run with Run
    static MainController Open(string device)
    {
        Environment.SetEnvironmentVariable("DEVICE_ID", device);
        Program.Build(server);
        return Program.main;
    }

    static void Run()
    {
        while (PlayerLoop.RunFrame()) { }
    }

    static void RunFor(double seconds)
    {
        Stopwatch clock = Stopwatch.StartNew();
        while (clock.Elapsed.TotalSeconds < seconds)
            PlayerLoop.RunFrame();
        Run();
    }

    static MainController Registered(string device)
    {
        MainController main = Open(device);
        Run();
        main.RegisterSimple();
        Run();
        return main;
    }

    [Fact]
    public void NewDeviceStartsAndFailsVerification()
    {
        string promo = Path.Combine(Application.persistentDataPath, "promo.jpg");
        File.Delete(promo);
        MainController main = Open("new device");
        bool failed = false;
        main.OnVerificationFailed.AddListener(() => failed = true);
        Run();
        Assert.True(File.Exists(promo));
        Assert.NotEmpty(main.GetHistoryData());
        Assert.True(failed);
    }

    [Fact]
    public void RegisterSimpleLogsIn()
    {
        MainController main = Registered("simple device");
        Assert.Equal(6, main.PromoCode.Value.Length);
        Assert.Equal(1, main.CurrencyModifier.Value);
    }

    [Fact]
    public void InvitationCountsForTheInviter()
    {
        string code = Registered("inviting device").PromoCode.Value;
        MainController invited = Open("invited device");
        Run();
        invited.SetInvitationPromoCode(code);
        invited.RegisterWithPromoCode();
        Run();
        Assert.Equal(6, invited.PromoCode.Value.Length);

        MainController inviter = Open("inviting device");
        Run();
        Assert.Equal(1, inviter.UsersInvited.Value);

        MainController stranger = Open("stranger device");
        Run();
        bool failed = false;
        stranger.OnRegisterFailed.AddListener(() => failed = true);
        stranger.SetInvitationPromoCode("NOBODY");
        stranger.RegisterWithPromoCode();
        Run();
        Assert.True(failed);
        Assert.Null(stranger.PromoCode.Value);
    }

    [Fact]
    public void EarnRaisesTheBalanceWhileOn()
    {
        MainController main = Registered("earning device");
        Program.Set(main, "activityDuration", 0.05f);
        main.Earn(true);
        Run();
        RunFor(0.3);
        main.Earn(false);
        Run();
        float balance = main.CurrencyEarned.Value;
        Assert.True(balance > 0.0002f);
        RunFor(0.2);
        Assert.Equal(balance, main.CurrencyEarned.Value);
    }

    [Fact]
    public void PaymentInfoIsSentAndReturnedAtLogin()
    {
        MainController main = Registered("paying device");
        main.SetPaymentInfo("WALLET-1");
        Assert.Equal(0, main.PaymentInfoSent.Value);
        main.SendPaymentInfo();
        Run();
        Assert.Equal(1, main.PaymentInfoSent.Value);

        main = Open("paying device");
        Run();
        Assert.Equal("WALLET-1", main.PaymentInfo.Value);
    }

    [Fact]
    public void SendPromoSharesMessageCodeAndStore()
    {
        MainController main = Registered("sharing device");
        TextWriter console = Console.Out;
        StringWriter output = new StringWriter();
        Console.SetOut(output);
        main.SendPromo();
        Console.SetOut(console);
        Assert.Contains("EXTRA_TEXT, " + PromoText + " " + main.PromoCode.Value + "\nhttps://play.google.com/store/apps/details?id=" + Application.identifier + ")", output.ToString());
    }

    [Fact]
    public void HistoryHoldsTheMarketDays()
    {
        MainController main = Open("history device");
        Run();
        Assert.Equal(7, main.GetHistoryData().Count);
        Assert.Equal(89400.5f, main.GetHistoryData()[0].close);
        Assert.Equal(DateTimeOffset.UtcNow.ToUnixTimeSeconds() / 86400 * 86400, (long)main.GetHistoryData()[6].time);
    }

    [Fact]
    public void ViewShowsRatesAndConvertedBalance()
    {
        MainController main = Registered("viewing device");
        main.Earn(true);
        Run();
        main.Earn(false);
        for (int i = 0; i < Rates.Length; i++)
        {
            Assert.Equal(Rates[i].ToString(), Program.exchangeTexts[i].text);
            Assert.Equal((main.CurrencyEarned.Value * Rates[i]).ToString("F"), Program.balanceTexts[i].text);
        }
        Assert.NotEqual("0.00", Program.balanceTexts[0].text);
    }

    [Fact]
    public void FailuresOfVerificationAndLogin()
    {
        Registered("failing device");
        MainController main = Open("failing device");
        Program.Set(Program.model, "serverVerificationURL", server + "missing");
        bool failed = false;
        main.OnVerificationFailed.AddListener(() => failed = true);
        Run();
        Assert.True(failed);
        Assert.Null(main.PromoCode.Value);

        // a failed login is tried again after a delay, until the controller stops listening
        main = Open("unknown device");
        Program.Set(main, "loginRetryDelay", 0.3f);
        Run();
        int failures = 0;
        main.OnLoginFailed.AddListener(() =>
        {
            failures++;
            main.enabled = false;
        });
        main.Login();
        Run();
        Assert.Equal(1, failures);
        RunFor(0.4);
        Assert.Equal(2, failures);
    }

    [Fact]
    public void GetTextGivesBackAMissingKey()
    {
        Assert.Equal(PromoText, LocalizationManager.GetText("promo_message"));
        Assert.Equal("no_such_key", LocalizationManager.GetText("no_such_key"));
    }
}
