// Stand-in for the Unity engine: the services the scripts call (log, application, device, resources, JSON, Android).
using System;
using System.IO;
using System.Reflection;
using System.Text.Json;

namespace UnityEngine
{
    public static class Debug
    {
        public static void Log(object message)
        {
            Console.WriteLine(message);
        }
    }

    public static class Application
    {
        public static string productName { get { return Assembly.GetEntryAssembly().GetName().Name; } }
        public static string identifier { get { return "com.DefaultCompany." + productName; } }
        public static string persistentDataPath { get { return Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), productName)).FullName; } }
    }

    public static class SystemInfo
    {
        // DEVICE_ID lets two devices run on one machine
        public static string deviceUniqueIdentifier { get { return Environment.GetEnvironmentVariable("DEVICE_ID") ?? Environment.MachineName; } }
    }

    public static class Screen
    {
        public static int sleepTimeout;
    }

    public static class SleepTimeout
    {
        public const int NeverSleep = -1;
    }

    public class Texture2D
    {
        readonly byte[] bytes;

        internal Texture2D(byte[] bytes)
        {
            this.bytes = bytes;
        }

        // The placeholder art is a JPEG already
        public byte[] EncodeToJPG()
        {
            return bytes;
        }
    }

    public class TextAsset
    {
        public readonly string text;

        public TextAsset(string text)
        {
            this.text = text;
        }
    }

    public static class Resources
    {
        // Resources/<path>.<any extension> in the output folder
        public static T Load<T>(string path) where T : class
        {
            string[] files = Directory.GetFiles(Path.Combine(AppContext.BaseDirectory, "Resources"), path + ".*");
            if (files.Length == 0)
                return null;
            if (typeof(T) == typeof(TextAsset))
                return new TextAsset(File.ReadAllText(files[0])) as T;
            return new Texture2D(File.ReadAllBytes(files[0])) as T;
        }
    }

    public static class JsonUtility
    {
        static readonly JsonSerializerOptions options = new JsonSerializerOptions { IncludeFields = true };

        public static T FromJson<T>(string json)
        {
            return JsonSerializer.Deserialize<T>(json, options);
        }
    }

    // No Android device here: calls are printed
    public class AndroidJavaObject
    {
        readonly string className;

        public AndroidJavaObject(string className)
        {
            this.className = className;
        }

        public void Call(string methodName, params object[] args)
        {
            Debug.Log(className + "." + methodName + "(" + string.Join(", ", args) + ")");
        }

        public T Call<T>(string methodName, params object[] args)
        {
            Call(methodName, args);
            return default(T);
        }

        public T CallStatic<T>(string methodName, params object[] args)
        {
            Call(methodName, args);
            return default(T);
        }

        public T GetStatic<T>(string fieldName)
        {
            string name = className + "." + fieldName;
            if (typeof(T) == typeof(string))
                return (T)(object)name;
            return (T)(object)new AndroidJavaObject(name);
        }

        public override string ToString()
        {
            return className;
        }
    }

    public class AndroidJavaClass : AndroidJavaObject
    {
        public AndroidJavaClass(string className) : base(className) { }
    }
}
