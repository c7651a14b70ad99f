/*
 * Fetches exchange rates for one currency and relays balance changes to views. Start sends a GET
 * request, and its success event fires onExchangeReceived. A listener added in OnEnable copies
 * each result into exchangeRates, and views subscribe through OnExchangeReceived and
 * OnBalanceUpdated. Unity runs OnEnable before Start, so the storing listener is in place before
 * the request goes out.
 */
using Evledex.MVC;
using System.Collections;
using UnityEngine;
using UnityEngine.Networking;

public class CurrencyController : MonoBehaviour
{
    [SerializeField]
    MainController main;

    /// <summary>
    /// Uppercased into the fsym query parameter. For "btc" the query becomes
    /// "?fsym=BTC&amp;tsyms=USD,EUR,GBP,CHF,CNY,JPY".
    /// </summary>
    public string currencyID;   

    [SerializeField]
    string exchangeURL = "https://min-api.cryptocompare.com/data/price";

    [HideInInspector]
    public ExchangeRates exchangeRates;

    ModelEvent<ExchangeRates> onExchangeReceived = new ModelEvent<ExchangeRates>();
    public IViewEvent<ExchangeRates> OnExchangeReceived { get { return onExchangeReceived; } }

    /// <summary>
    /// Passes through the value-changed event of MainController's earned-currency field, so balance
    /// listeners need only this controller.
    /// </summary>
    public IViewEvent<float> OnBalanceUpdated { get { return main.CurrencyEarned.OnValueChanged; } }

    void Start()
    {
        ClientRequest<ExchangeRates> exchangeRequest = new ClientRequest<ExchangeRates>();
        // Only success is wired here. An HTTP error raises OnResponseError with no listener, which
        // leaves exchangeRates unchanged.
        exchangeRequest.OnResponseSuccess.AddListener(onExchangeReceived.Call);
        StartCoroutine(exchangeRequest.Get(exchangeURL + "?fsym=" + currencyID.ToUpper() + "&tsyms=USD,EUR,GBP,CHF,CNY,JPY"));
    }

    void OnEnable()
    {
        onExchangeReceived.AddListener(obj => { exchangeRates = obj; });
    }

    void OnDisable()
    {
        onExchangeReceived.RemoveListener(obj => { exchangeRates = obj; });
    }

    [System.Serializable]
    public class ExchangeRates
    {
        public float USD;
        public float EUR;
        public float GBP;
        public float CHF;
        public float CNY;
        public float JPY;
    }

    class ClientRequest<T>
    {
        const int RESEND_FREQUENCY = 5;

        public readonly WWWForm form;

        public ClientRequest()
        {
            form = new WWWForm();
        }

        ModelEvent<T> onResponseSuccess = new ModelEvent<T>();
        public IViewEvent<T> OnResponseSuccess { get { return onResponseSuccess; } }

        ModelEvent onResponseError = new ModelEvent();
        public IViewEvent OnResponseError { get { return onResponseError; } }

        public IEnumerator Post(string address)
        {
            UnityWebRequest www = UnityWebRequest.Post(address, form);
            yield return www.Send();

            // Network-level failures are retried without limit, RESEND_FREQUENCY seconds apart.
            // Each retry builds a new request object, because a UnityWebRequest can be sent only
            // once.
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
                // A body that is not valid JSON for T makes FromJson throw, which ends the
                // coroutine without raising either event.
                T serverData = JsonUtility.FromJson<T>(www.downloadHandler.text);
                onResponseSuccess.Call(serverData);
            }
        }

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
}
