// Stand-in for the Unity engine: UnityEngine.Networking.UnityWebRequest, for the file:// reads the game makes.
// SendWebRequest reads the file at once; the operation it returns is already done.
using System;
using System.IO;

namespace UnityEngine.Networking
{
    public class UnityWebRequest : IDisposable
    {
        public string url { get; set; }
        public string error { get; private set; }
        public DownloadHandler downloadHandler { get; set; }

        public UnityWebRequest(string url) => this.url = url;

        public static UnityWebRequest Get(string uri) => new UnityWebRequest(uri) { downloadHandler = new DownloadHandlerBuffer() };

        public UnityWebRequestAsyncOperation SendWebRequest()
        {
            try
            {
                byte[] data = File.ReadAllBytes(LocalPath(url));
                if (downloadHandler != null) downloadHandler.data = data;
            }
            catch (Exception e) when (e is IOException || e is UnauthorizedAccessException || e is ArgumentException || e is NotSupportedException)
            {
                error = "Cannot connect to destination host";
            }
            return new UnityWebRequestAsyncOperation(this);
        }

        /// The file a file:// address names ("file:///" + an absolute path may carry extra slashes).
        static string LocalPath(string address)
        {
            // Other schemes throw here and end as SendWebRequest's error, while Unity would fetch
            // http and https addresses over the network.
            if (!address.StartsWith("file:", StringComparison.OrdinalIgnoreCase)) throw new NotSupportedException(address);
            string path = Uri.UnescapeDataString(address.Substring("file:".Length)).TrimStart('/', '\\');
            bool drive = path.Length >= 2 && path[1] == ':';
            return drive ? path : "/" + path;
        }

        /// <summary>
        /// Empty here, while Unity's Dispose releases the request's native resources.
        /// </summary>
        public void Dispose() { }
    }

    public class UnityWebRequestAsyncOperation : AsyncOperation
    {
        internal UnityWebRequestAsyncOperation(UnityWebRequest request)
        {
            webRequest = request;
            Complete();
        }

        public UnityWebRequest webRequest { get; }
    }

    public abstract class DownloadHandler : IDisposable
    {
        public byte[] data { get; internal set; }
        public void Dispose() { }
    }

    public sealed class DownloadHandlerBuffer : DownloadHandler { }
}
