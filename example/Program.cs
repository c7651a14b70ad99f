// Plays the scene's part: creates the components, sets their serialized fields,
// and turns typed lines into the calls of the scene's buttons and input fields.
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Threading;
using Evledex.MVC;
using UnityEngine;
using UnityEngine.UI;

public class Program
{
    public static MainModel model;
    public static MainController main;
    public static Text[] exchangeTexts;
    public static Text[] balanceTexts;

    public static void Main(string[] args)
    {
        Build(args.Length > 0 ? args[0] : "http://127.0.0.1:5080/");
        foreach (PropertyInfo property in typeof(MainController).GetProperties(BindingFlags.Public | BindingFlags.Instance | BindingFlags.DeclaredOnly))
            Show(property.Name, property.GetValue(main));

        BlockingCollection<string> lines = new BlockingCollection<string>();
        new Thread(() =>
        {
            string line;
            while ((line = Console.ReadLine()) != null)
                lines.Add(line);
            lines.CompleteAdding();
        }) { IsBackground = true }.Start();

        string shown = Texts();
        while (true)
        {
            bool running = PlayerLoop.RunFrame();
            string texts = Texts();
            if (texts != shown)
            {
                shown = texts;
                Console.WriteLine(shown);
            }
            if (running)
                continue;
            if (lines.IsCompleted)
                break;
            string line;
            if (lines.TryTake(out line))
                Call(line);
        }
    }

    // What the scene sets up: the components, their serialized fields, enabled
    public static void Build(string server)
    {
        model = new MainModel();
        Set(model, "serverVerificationURL", server + "verify");
        Set(model, "serverRegisterURL", server + "register");
        Set(model, "serverLoginURL", server + "login");
        Set(model, "serverActivityURL", server + "activity");
        Set(model, "serverWalletURL", server + "wallet");
        Set(model, "currencyHistoryURL", server + "data/histoday?fsym=BTC&tsym=USD&limit=6");
        Set(model, "promoMessage", "promo_message");
        Set(model, "currencyID", "btc");

        main = new MainController();
        Set(main, "model", model);

        CurrencyController currency = new CurrencyController();
        Set(currency, "main", main);
        currency.currencyID = "btc";
        Set(currency, "exchangeURL", server + "data/price");

        CurrencyView view = new CurrencyView();
        exchangeTexts = Enumerable.Range(0, 6).Select(i => new Text()).ToArray();
        balanceTexts = Enumerable.Range(0, 6).Select(i => new Text()).ToArray();
        Set(view, "controller", currency);
        Set(view, "exchangeTexts", exchangeTexts);
        Set(view, "balanceTexts", balanceTexts);

        // The view converts a balance with the rates: they are asked for first
        currency.enabled = true;
        view.enabled = true;
        model.enabled = true;
        main.enabled = true;
    }

    public static void Set(object component, string field, object value)
    {
        component.GetType().GetField(field, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic).SetValue(component, value);
    }

    // A line "Method [argument]" calls that method of MainController
    static void Call(string line)
    {
        string[] words = line.Trim().Split(' ');
        MethodInfo method = typeof(MainController).GetMethod(words[0]);
        if (method == null)
        {
            Console.WriteLine("no such method: " + words[0]);
            return;
        }
        ParameterInfo[] parameters = method.GetParameters();
        object[] arguments = new object[parameters.Length];
        for (int i = 0; i < parameters.Length; i++)
            arguments[i] = Convert.ChangeType(words[i + 1], parameters[i].ParameterType);
        List<CurrencyHistory.DayData> days = method.Invoke(main, arguments) as List<CurrencyHistory.DayData>;
        if (days != null)
        {
            foreach (CurrencyHistory.DayData day in days)
                Console.WriteLine((long)day.time + " " + day.close);
        }
    }

    static void Show(string name, object viewMember)
    {
        IViewEvent viewEvent = viewMember as IViewEvent;
        if (viewEvent != null)
            viewEvent.AddListener(() => Console.WriteLine(name));
        else
            ShowField(name, (dynamic)viewMember);
    }

    static void ShowField<T>(string name, IViewField<T> field)
    {
        field.OnValueChanged.AddListener(value => Console.WriteLine(name + ": " + value));
    }

    static string Texts()
    {
        return "rates: " + string.Join(" ", exchangeTexts.Select(t => t.text)) + " | balance: " + string.Join(" ", balanceTexts.Select(t => t.text));
    }
}
