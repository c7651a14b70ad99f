/*
 * Runs the client side of the backend session: verification, registration, login, periodic
 * activity reports, payment-info submission and currency history. Each action builds a request
 * object whose form carries the device identity and product name, attaches response handlers and
 * runs the request as a coroutine. The handlers copy the reply into data fields and then raise the
 * matching success or failure event. Init saves a bundled promo image to persistent storage and
 * fetches the history. SendPromo shares the user's promo code through an Android send intent.
 */
using Evledex.MVC;
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using UnityEngine;
using UnityEngine.Networking;
using Localization.Static;

public class MainModel : ModelBase<MainData>
{
    /// <summary>
    /// Endpoint URLs are set in the Inspector. Verification, register, login, activity and wallet
    /// requests go by POST; history goes by GET.
    /// </summary>
    [SerializeField]
    private string serverVerificationURL;
    [SerializeField]
    private string serverRegisterURL;
    [SerializeField]
    private string serverLoginURL;
    [SerializeField]
    private string serverActivityURL;
    [SerializeField]
    private string currencyHistoryURL;    
    [SerializeField]
    private string serverWalletURL;
    [SerializeField]
    private string promoMessage;
    /// <summary>
    /// Sent as the "cur" form field on registration.
    /// </summary>
    [SerializeField]
    private string currencyID;

    public IViewField<string> PromoCode { get { return data.promoCode; } }
    public IViewField<string> PaymentInfo { get { return data.paymentInfo; } }

    public IViewField<float> CurrencyEarned { get { return data.currencyEarned; } }
    public IViewField<float> CurrencyModifier { get { return data.currencyModifier; } }
    public IViewField<int> UsersInvited { get { return data.usersInvited; } }

    public IViewField<int> PaymentInfoSent { get { return data.paymentInfoSent; } }

    public IViewEvent OnVerificationFailed { get { return data.onVerificationFailed; } }
    public IViewEvent OnVerificationSuccess { get { return data.onVerificationSuccess; } }

    public IViewEvent OnRegisterFailed { get { return data.onRegisterFailed; } }
    public IViewEvent OnRegisterSuccess { get { return data.onRegisterSuccess; } }

    public IViewEvent OnLoginFailed { get { return data.onLoginFailed; } }
    public IViewEvent OnLoginSuccess { get { return data.onLoginSuccess; } }

    public IViewEvent OnUpdateActivityFailed { get { return data.onUpdateActivityFailed; } }
    public IViewEvent OnUpdateActivitySuccess { get { return data.onUpdateActivitySuccess; } }

    protected override IEnumerator Init()
    {
        data.paymentInfo.Init();
        // Re-encodes the "promo" texture from Resources as JPEG on each Init, overwriting the
        // file. EncodeToJPG needs the texture to be readable.
        File.WriteAllBytes(Path.Combine(Application.persistentDataPath, "promo.jpg"), Resources.Load<Texture2D>("promo").EncodeToJPG());
        data.promoImagePath.SetValue(Path.Combine(Application.persistentDataPath, "promo.jpg"));
        // Waits for the history request, including its network retries, before Init completes.
        yield return UserGetHistory();
    }

    #region ClientRequest

    /// <summary>
    /// Every instance starts with three form fields: the device id, its hash and the product name.
    /// Subclasses add their fields after base() returns. Each request object serves one call, so
    /// its listeners are never removed.
    /// </summary>
    class ClientRequest<T>
    {
        const int RESEND_FREQUENCY = 5;

        public readonly WWWForm form;

        public ClientRequest()
        {
            form = new WWWForm();
            form.AddField("x", new DeviceIdentity().GetDeviceId());
            form.AddField("y", new DeviceIdentity().GetDeviceIdHash());
            form.AddField("an", Application.productName);
        }

        ModelEvent<T> onResponseSuccess = new ModelEvent<T>();
        public IViewEvent<T> OnResponseSuccess { get { return onResponseSuccess; } }

        ModelEvent onResponseError = new ModelEvent();
        public IViewEvent OnResponseError { get { return onResponseError; } }

        public IEnumerator Post(string address)
        {
            UnityWebRequest www = UnityWebRequest.Post(address, form);
            yield return www.Send();

            // Only network failures retry, forever and RESEND_FREQUENCY (5) seconds apart, each
            // time with a fresh UnityWebRequest built from the same form. HTTP status errors go
            // straight to onResponseError.
            while (www.isNetworkError)
            {
                Debug.Log(string.Format("network error: {0}, http error: {1}, error: {2}", www.isNetworkError, www.isHttpError, www.downloadHandler.text));
                yield return new WaitForSeconds(RESEND_FREQUENCY);
                www = UnityWebRequest.Post(address, form);
                yield return www.Send();
            }

            if (www.isHttpError)
            {
                Debug.Log(string.Format("network error: {0}, http error: {1}, error: {2}", www.isNetworkError, www.isHttpError, www.downloadHandler.text));
                onResponseError.Call();
            }
            else
            {
                // A body that is not valid JSON for T makes FromJson throw, so the coroutine ends
                // and neither event is raised.
                T serverData = JsonUtility.FromJson<T>(www.downloadHandler.text);
                onResponseSuccess.Call(serverData);
            }
        }

        /// <summary>
        /// GET sends no form, so the identity fields added in the constructor are not transmitted.
        /// Otherwise it behaves like Post.
        /// </summary>
        public IEnumerator Get(string address)
        {
            UnityWebRequest www = UnityWebRequest.Get(address);
            yield return www.Send();

            while (www.isNetworkError)
            {
                Debug.Log(string.Format("network error: {0}, http error: {1}, error: {2}", www.isNetworkError, www.isHttpError, www.downloadHandler.text));
                yield return new WaitForSeconds(RESEND_FREQUENCY);
                www = UnityWebRequest.Get(address);
                yield return www.Send();
            }

            if (www.isHttpError)
            {
                Debug.Log(string.Format("network error: {0}, http error: {1}, error: {2}", www.isNetworkError, www.isHttpError, www.downloadHandler.text));
                onResponseError.Call();
            }
            else
            {
                T serverData = JsonUtility.FromJson<T>(www.downloadHandler.text);
                onResponseSuccess.Call(serverData);
            }
        }
    }

    /// <summary>
    /// These subclasses fix the response type T and add request-specific form fields.
    /// </summary>
    class ClientSimpleRequest : ClientRequest<ServerData>
    {
        public ClientSimpleRequest() : base() { }
    }

    class ClientRegisterRequest : ClientRequest<ServerData>
    {
        public ClientRegisterRequest(string currencyID, string promo = "") : base()
        {
            // A null or empty promo sends no "pc" field at all, which is how RegisterSimple
            // differs from RegisterWithPromoCode.
            if (!string.IsNullOrEmpty(promo))
                form.AddField("pc", promo);
            form.AddField("cur", currencyID);
        }
    }

    class ClientLoginRequest : ClientRequest<ServerLoginData>
    {
        public ClientLoginRequest() : base() { }
    }

    class ClientActivityRequest : ClientRequest<ServerActivityData>
    {
        public ClientActivityRequest() : base() { }
    }

    class ClientPaymentInfoRequest : ClientRequest<ServerData>
    {
        public ClientPaymentInfoRequest(string info) : base()
        {
            form.AddField("w", info);
        }
    }

    class ClientHistoryRequest : ClientRequest<CurrencyHistory>
    {
        public ClientHistoryRequest() : base() { }
    }
    #endregion
    #region ServerResponse

    /// <summary>
    /// JsonUtility reads these response shapes, so JSON keys must match the field names exactly,
    /// such as balanse and refs_сount. Absent keys leave the defaults: false, 0 or an empty string.
    /// </summary>
    [Serializable]
    class ServerData
    {
        /// <summary>
        /// The handlers treat a reply with result false the same as an HTTP error: both raise the
        /// failure event.
        /// </summary>
        public bool result;

    }

    [Serializable]
    class ServerLoginData : ServerData
    {
        public int refs_сount;
        public float modifier;
        public float balanse;
        public string promo_code = string.Empty;
        public string promoImage = string.Empty;
        public string wallet = string.Empty;
    }

    [Serializable]
    class ServerActivityData : ServerData
    {
        public int refs_сount;
        public float modifier;
        public float balanse;
    }

    #endregion

    public void SetInvitationPromoCode(string val)
    {
        data.invitationPromoCode.SetValue(val);
    }

    public void SetPaymentInfo(string val)
    {
        Debug.Log("set payment info");
        // Resetting the flag before storing the new value marks the wallet as edited but unsent
        // until SendPaymentInfo succeeds.
        data.paymentInfoSent.SetValue(0);
        data.paymentInfo.SetValue(val);
    }

    #region Register

    void OnRegisterResponse(ServerData response)
    {
        if (response.result)
            data.onRegisterSuccess.Call();
        else
            data.onRegisterFailed.Call();
    }

    void OnRegisterError()
    {
        data.onRegisterFailed.Call();
    }

    IEnumerator RegisterRequest(string code = "")
    {
        ClientRegisterRequest request = new ClientRegisterRequest(currencyID, code);
        request.OnResponseSuccess.AddListener(OnRegisterResponse);
        request.OnResponseError.AddListener(OnRegisterError);
        yield return request.Post(serverRegisterURL);
    }

    public void RegisterWithPromoCode()
    {
        // Uses whatever SetInvitationPromoCode last stored. The initial empty value sends no promo
        // field.
        StartCoroutine(RegisterRequest(data.invitationPromoCode.Value));
    }

    public void RegisterSimple()
    {
        StartCoroutine(RegisterRequest(string.Empty));
    }
    #endregion

    #region Verification

    void OnVerificationResponse(ServerData response)
    {
        if (response.result)
            data.onVerificationSuccess.Call();
        else
            data.onVerificationFailed.Call();
    }

    void OnVerificationError()
    {
        data.onVerificationFailed.Call();
    }

    IEnumerator UserVerify()
    {
        ClientSimpleRequest request = new ClientSimpleRequest();
        request.OnResponseSuccess.AddListener(OnVerificationResponse);
        request.OnResponseError.AddListener(OnVerificationError);
        yield return request.Post(serverVerificationURL);
    }

    public void VerifyUser()
    {
        StartCoroutine(UserVerify());
    }
    #endregion

    #region Login

    void OnLoginResponse(ServerLoginData response)
    {
        if (response.result)
        {
            // All fields are written before onLoginSuccess is raised, so its listeners read the
            // new values.
            data.promoCode.SetValue(response.promo_code);
            data.usersInvited.SetValue(response.refs_сount);
            data.currencyEarned.SetValue(response.balanse);
            data.currencyModifier.SetValue(response.modifier);

            data.paymentInfo.SetValue(response.wallet);
            // The wallet returned by the server counts as already sent, so the flag becomes 1 even
            // when the wallet is empty.
            data.paymentInfoSent.SetValue(1);

            data.onLoginSuccess.Call();
        }
        else
            data.onLoginFailed.Call();
    }

    void OnLoginError()
    {
        data.onLoginFailed.Call();
    }

    IEnumerator UserLogin()
    {
        ClientLoginRequest request = new ClientLoginRequest();
        request.OnResponseSuccess.AddListener(OnLoginResponse);
        request.OnResponseError.AddListener(OnLoginError);
        yield return request.Post(serverLoginURL);
    }

    public void Login()
    {
        StartCoroutine(UserLogin());
    }
    #endregion

    #region Activity

    /// <summary>
    /// Unlike login, activity replies update only the invite count, balance and modifier. The promo
    /// code and wallet stay as they were.
    /// </summary>
    void OnActivityResponse(ServerActivityData response)
    {
        if (response.result)
        {
            data.usersInvited.SetValue(response.refs_сount);
            data.currencyEarned.SetValue(response.balanse);
            data.currencyModifier.SetValue(response.modifier);
            data.onUpdateActivitySuccess.Call();
        }
        else
            data.onUpdateActivityFailed.Call();
    }

    void OnActivityError()
    {
        data.onUpdateActivityFailed.Call();
    }

    IEnumerator UserUpdateActivity()
    {
        ClientActivityRequest request = new ClientActivityRequest();
        request.OnResponseSuccess.AddListener(OnActivityResponse);
        request.OnResponseError.AddListener(OnActivityError);
        yield return request.Post(serverActivityURL);
    }

    public void UpdateActivity()
    {
        StartCoroutine(UserUpdateActivity());
    }
    #endregion

    public void SendPromo()
    {
        // With promo code "AB12", the message is the localized promoMessage text, a space, "AB12",
        // a newline, and then the Google Play page link for Application.identifier.
        string shareMessage = LocalizationManager.GetText(promoMessage) + " " + data.promoCode.Value + '\n' + 
                              "https://play.google.com/store/apps/details?id=" + Application.identifier;
        // No image path is passed, so File.Exists("") is false and the share goes out as plain
        // text.
        ShareMessage(shareMessage);
    }

    /// <summary>
    /// Android-only: builds an ACTION_SEND intent through the Java bridge and starts it from
    /// Unity's current activity.
    /// </summary>
    void ShareMessage(string message, string imagePath = "")
    {
        //Create intent for action send
        AndroidJavaClass intentClass = new AndroidJavaClass("android.content.Intent");
        AndroidJavaObject intentObject = new AndroidJavaObject("android.content.Intent");
        intentObject.Call<AndroidJavaObject>("setAction", intentClass.GetStatic<string>("ACTION_SEND"));

        //Create image URI to add in intent
        if (File.Exists(imagePath))
        {
            AndroidJavaClass uriClass = new AndroidJavaClass("android.net.Uri");
            AndroidJavaObject uriObject = uriClass.CallStatic<AndroidJavaObject>("parse", "file://" + imagePath);

            //Add data to the intent
            intentObject.Call<AndroidJavaObject>("setType", "image/*");
            intentObject.Call<AndroidJavaObject>("putExtra", intentClass.GetStatic<string>("EXTRA_STREAM"), uriObject);
        }
        else
        {
            //Add data to the intent
            intentObject.Call<AndroidJavaObject>("setType", "text/plain");
        }

        intentObject.Call<AndroidJavaObject>("putExtra", intentClass.GetStatic<string>("EXTRA_TEXT"), message);

        AndroidJavaClass unity = new AndroidJavaClass("com.unity3d.player.UnityPlayer");

        AndroidJavaObject currentActivity = unity.GetStatic<AndroidJavaObject>("currentActivity");

        currentActivity.Call("startActivity", intentObject);

    }

    #region currencyHistory

    void OnHistoryResponse(CurrencyHistory response)
    {
        // UserGetHistory attaches only a success listener, so an HTTP error leaves the previous
        // history in place.
        data.currencyHistory = response;
    }

    IEnumerator UserGetHistory()
    {
        ClientHistoryRequest request = new ClientHistoryRequest();
        request.OnResponseSuccess.AddListener(OnHistoryResponse);
        yield return request.Get(currencyHistoryURL);
    }

    /// <summary>
    /// Returns the stored list itself, not a copy, or null when no history object is held.
    /// </summary>
    public List<CurrencyHistory.DayData> GetHistoryData()
    {
        if (data.currencyHistory == null)
            return null;
        return data.currencyHistory.Data;
    }
    #endregion

    #region Payment info

    void OnPaymentInfoResponse(ServerData response)
    {
        if (response.result)
        {
            // Only a reply with result true sets the flag. An HTTP error has no listener here and
            // is only logged by the request.
            data.paymentInfoSent.SetValue(1);
            data.onSendPaymentInfoSuccess.Call();
        }
        else
            data.onSendPaymentInfoFailed.Call();
    }

    IEnumerator UserSendPaymentInfo(string info)
    {
        ClientPaymentInfoRequest request = new ClientPaymentInfoRequest(info);
        request.OnResponseSuccess.AddListener(OnPaymentInfoResponse);
        yield return request.Post(serverWalletURL);
    }

    public void SendPaymentInfo()
    {
        // Sends the value current at call time. A later SetPaymentInfo call does not change a
        // request that is already built.
        StartCoroutine(UserSendPaymentInfo(data.paymentInfo.Value));
    }
    #endregion
}
