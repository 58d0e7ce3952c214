// Stand-in for Unity's WWW and WWWForm: real GET and form POST over http://, reads of file:// and of plain
// paths (the player's streamingAssetsPath, which Unity's WWW reads on the game's platform), none of them
// blocking the frame.
using System;
using System.Collections.Generic;
using System.IO;
using System.Net.Http;
using System.Text;
using System.Threading.Tasks;

namespace UnityEngine
{
    public class WWWForm
    {
        readonly List<KeyValuePair<string, string>> __fields = new List<KeyValuePair<string, string>>();

        public void AddField(string fieldName, string value)
        {
            __fields.Add(new KeyValuePair<string, string>(fieldName, value ?? ""));
        }

        public void AddField(string fieldName, int i)
        {
            AddField(fieldName, i.ToString());
        }

        public byte[] data
        {
            get
            {
                StringBuilder sb = new StringBuilder();
                foreach (KeyValuePair<string, string> f in __fields)
                {
                    if (sb.Length > 0)
                    {
                        sb.Append('&');
                    }
                    sb.Append(Uri.EscapeDataString(f.Key)).Append('=').Append(Uri.EscapeDataString(f.Value));
                }
                return Encoding.UTF8.GetBytes(sb.ToString());
            }
        }
    }

    public class WWW : CustomYieldInstruction, IDisposable
    {
        static readonly HttpClient __http = new HttpClient { Timeout = TimeSpan.FromSeconds(30) };
        readonly Task<byte[]> __task;
        AssetBundle __assetBundle;

        public WWW(string url) : this(url, (WWWForm)null)
        {
        }

        public WWW(string url, WWWForm form)
        {
            this.url = url;
            __task = __Fetch(url, form);
        }

        static async Task<byte[]> __Fetch(string url, WWWForm form)
        {
            if (url.StartsWith("file://", StringComparison.OrdinalIgnoreCase))
            {
                return await File.ReadAllBytesAsync(new Uri(url).LocalPath).ConfigureAwait(false);
            }
            if (!url.Contains("://"))
            {
                return await File.ReadAllBytesAsync(url).ConfigureAwait(false);
            }
            HttpResponseMessage response;
            if (form == null)
            {
                response = await __http.GetAsync(url).ConfigureAwait(false);
            }
            else
            {
                ByteArrayContent content = new ByteArrayContent(form.data);
                content.Headers.ContentType = new System.Net.Http.Headers.MediaTypeHeaderValue("application/x-www-form-urlencoded");
                response = await __http.PostAsync(url, content).ConfigureAwait(false);
            }
            using (response)
            {
                if (!response.IsSuccessStatusCode)
                {
                    throw new IOException((int)response.StatusCode + " " + response.ReasonPhrase);
                }
                return await response.Content.ReadAsByteArrayAsync().ConfigureAwait(false);
            }
        }

        public string url { get; }

        public bool isDone
        {
            get { return __task.IsCompleted; }
        }

        public override bool keepWaiting
        {
            get { return !__task.IsCompleted; }
        }

        public float progress
        {
            // Only 0 or 1 here; Unity's WWW reports fractional progress while a download runs.
            get { return isDone ? 1f : 0f; }
        }

        public int bytesDownloaded
        {
            get { return isDone && __task.IsCompletedSuccessfully ? __task.Result.Length : 0; }
        }

        public int size
        {
            get { return bytesDownloaded; }
        }

        public string error
        {
            get
            {
                if (!isDone)
                {
                    return null;
                }
                return __task.IsCompletedSuccessfully ? null : (__task.Exception?.GetBaseException().Message ?? "canceled");
            }
        }

        public byte[] bytes
        {
            get { return isDone && __task.IsCompletedSuccessfully ? __task.Result : new byte[0]; }
        }

        public AssetBundle assetBundle
        {
            get
            {
                if (__assetBundle == null && bytes.Length > 0)
                {
                    __assetBundle = AssetBundle.__FromBytes(bytes, Path.GetFileNameWithoutExtension(url.Contains("://") ? new Uri(url).LocalPath : url));
                }
                return __assetBundle;
            }
        }

        /// <summary>
        /// Empty here: Unity's Dispose aborts a running request, while this fetch keeps running to
        /// its end.
        /// </summary>
        public void Dispose()
        {
        }
    }
}
