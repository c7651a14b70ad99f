// Stand-in for the Unity engine: WWWForm and UnityWebRequest over HttpClient, done at once.
using System.Collections.Generic;
using System.Net.Http;

namespace UnityEngine
{
    public class WWWForm
    {
        internal readonly List<KeyValuePair<string, string>> fields = new List<KeyValuePair<string, string>>();

        public void AddField(string fieldName, string value)
        {
            fields.Add(new KeyValuePair<string, string>(fieldName, value));
        }
    }
}

namespace UnityEngine.Networking
{
    public class DownloadHandler
    {
        public string text = string.Empty;
    }

    public class UnityWebRequest
    {
        static readonly HttpClient client = new HttpClient();

        readonly HttpRequestMessage request;
        public bool isNetworkError;
        public bool isHttpError;
        public readonly DownloadHandler downloadHandler = new DownloadHandler();

        UnityWebRequest(HttpRequestMessage request)
        {
            this.request = request;
        }

        public static UnityWebRequest Get(string uri)
        {
            return new UnityWebRequest(new HttpRequestMessage(HttpMethod.Get, uri));
        }

        public static UnityWebRequest Post(string uri, WWWForm form)
        {
            HttpRequestMessage request = new HttpRequestMessage(HttpMethod.Post, uri);
            request.Content = new FormUrlEncodedContent(form.fields);
            return new UnityWebRequest(request);
        }

        public AsyncOperation Send()
        {
            try
            {
                HttpResponseMessage response = client.Send(request);
                isHttpError = (int)response.StatusCode >= 400;
                downloadHandler.text = response.Content.ReadAsStringAsync().Result;
            }
            catch (HttpRequestException e)
            {
                isNetworkError = true;
                downloadHandler.text = e.Message;
            }
            return new AsyncOperation();
        }
    }
}
