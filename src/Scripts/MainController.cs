/*
 * Exposes MainModel's fields and events to views and forwards user actions to the model. It also
 * sequences the session: model initialization triggers verification, and verification or
 * registration success triggers login. A login failure schedules another login after
 * loginRetryDelay seconds, repeating until one succeeds. Earn starts or stops a periodic activity
 * report.
 */
using Evledex.MVC;
using System.Collections.Generic;
using UnityEngine;

public class MainController : ControllerBase<MainModel, MainData>
{
    public IViewField<string> PromoCode { get { return model.PromoCode; } }
    public IViewField<string> PaymentInfo { get { return model.PaymentInfo; } }

    public IViewField<int> UsersInvited { get { return model.UsersInvited; } }
    public IViewField<float> CurrencyEarned { get { return model.CurrencyEarned; } }
    public IViewField<float> CurrencyModifier { get { return model.CurrencyModifier; } }

    public IViewField<int> PaymentInfoSent { get { return model.PaymentInfoSent; } }

    public IViewEvent OnInitialized { get { return model.OnInitialized; } }

    public IViewEvent OnVerificationFailed { get { return model.OnVerificationFailed; } }
    public IViewEvent OnVerificationSuccess { get { return model.OnVerificationSuccess; } }

    public IViewEvent OnRegisterFailed { get { return model.OnRegisterFailed; } }
    public IViewEvent OnRegisterSuccess { get { return model.OnRegisterSuccess; } }

    public IViewEvent OnLoginFailed { get { return model.OnLoginFailed; } }
    public IViewEvent OnLoginSuccess { get { return model.OnLoginSuccess; } }

    public IViewEvent OnUpdateActivityFailed { get { return model.OnUpdateActivityFailed; } }
    public IViewEvent OnUpdateActivitySuccess { get { return model.OnUpdateActivitySuccess; } }

    [SerializeField]
    private float activityDuration = 60;
    [SerializeField]
    private float loginRetryDelay = 5;

    public void SetInvitationPromoCode(string val)
    {
        model.SetInvitationPromoCode(val);
    }

    public void SetPaymentInfo(string val)
    {
        model.SetPaymentInfo(val);
    }

    public void SendPaymentInfo()
    {
        model.SendPaymentInfo();
    }

    public List<CurrencyHistory.DayData> GetHistoryData()
    {
        return model.GetHistoryData();
    }

    void Verify()
    {
        model.VerifyUser();
    }

    public void RegisterWithPromoCode()
    {
        model.RegisterWithPromoCode();
    }

    public void Login()
    {
        model.Login();
    }

    public void Earn(bool val)
    {
        if (val)
        {
            // InvokeRepeating and CancelInvoke find the method by its name string, so renaming
            // UpdateActivity breaks them silently. Calling Earn(true) twice starts two schedules,
            // and Earn(false) cancels all of them.
            InvokeRepeating("UpdateActivity", 0, activityDuration);
        }
        else
        {
            CancelInvoke("UpdateActivity");
        }
    }

    public void SendPromo()
    {
        model.SendPromo();
    }

    void UpdateActivity()
    {
        model.UpdateActivity();
    }

    void RetryLogin()
    {
        // Login is also looked up by name. Each failure schedules one more attempt, so failures
        // keep retrying every loginRetryDelay seconds (5 by default).
        Invoke("Login", loginRetryDelay);
    }

    public void RegisterSimple()
    {
        model.RegisterSimple();
    }

    // Use this for initialization
    void Start()
    {
        // Keeps the device screen from dimming or sleeping while the app runs.
        Screen.sleepTimeout = SleepTimeout.NeverSleep;
    }

    void OnEnable()
    {
        // No listener is added for verification failure, so after one, login is not started here.
        // A registration success still leads to Login.
        model.OnInitialized.AddListener(Verify);

        model.OnVerificationSuccess.AddListener(Login);
        model.OnRegisterSuccess.AddListener(Login);
        model.OnLoginFailed.AddListener(RetryLogin);
    }

    void OnDisable()
    {
        model.OnInitialized.RemoveListener(Verify);

        model.OnVerificationSuccess.RemoveListener(Login);
        model.OnRegisterSuccess.RemoveListener(Login);
        model.OnLoginFailed.RemoveListener(RetryLogin);
    }
}
