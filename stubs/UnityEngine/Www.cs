// Stand-in for Unity's WWW and WWWForm: the request completes at once, in the constructor (see README).
using System;
using System.Collections.Generic;
using System.IO;
using System.Net.Http;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading.Tasks;

namespace UnityEngine
{
    public class WWWForm
    {
        internal readonly List<KeyValuePair<string, string>> fields = new List<KeyValuePair<string, string>>();
        public void AddField(string fieldName, string value) { fields.Add(new KeyValuePair<string, string>(fieldName, value ?? "")); }
        public void AddField(string fieldName, int i) { AddField(fieldName, i.ToString(System.Globalization.CultureInfo.InvariantCulture)); }
    }

    public class WWW
    {
        static readonly HttpClient client = new HttpClient(new HttpClientHandler { UseProxy = false }) { Timeout = TimeSpan.FromSeconds(10) };

        readonly string url;
        public bool isDone { get; private set; }
        public float progress { get { return isDone ? 1f : 0f; } }
        public string error { get; private set; }
        public byte[] bytes { get; private set; } = new byte[0];
        public string text { get { return Encoding.UTF8.GetString(bytes); } }

        Texture2D tex;
        AudioClip clip;
        public Texture2D texture
        {
            get
            {
                if (tex == null && (tex = Texture2D.FromPng(bytes)) != null) tex.name = FileName();
                return tex;
            }
        }
        public AudioClip audioClip
        {
            get
            {
                if (clip == null && (clip = AudioClip.FromMp3(bytes)) != null) clip.name = FileName();
                return clip;
            }
        }

        public WWW(string url) : this(url, null) { }

        public WWW(string url, WWWForm form)
        {
            this.url = url;
            try
            {
                if (url.StartsWith("file://", StringComparison.OrdinalIgnoreCase)) ReadFile(url.Substring(7));
                else Request(Redirect(url), form);
            }
            catch (Exception e)
            {
                error = e.Message;
            }
            isDone = true;
        }

        // The game's server addresses (https://<host>:8443/...) go to RT_SERVER, the path kept.
        static string Redirect(string url)
        {
            string server = Environment.GetEnvironmentVariable("RT_SERVER");
            if (string.IsNullOrEmpty(server)) server = "http://127.0.0.1:8443";
            return Regex.Replace(url, @"^https://[^/:]+:8443(?=/|$)", server.TrimEnd('/'));
        }

        void ReadFile(string path)
        {
            if (File.Exists(path)) bytes = File.ReadAllBytes(path);
            else error = "Couldn't open file " + path;
        }

        void Request(string target, WWWForm form)
        {
            var req = new HttpRequestMessage(form == null ? HttpMethod.Get : HttpMethod.Post, target);
            if (form != null) req.Content = new FormUrlEncodedContent(form.fields);
            Task.Run(async () =>
            {
                using (var resp = await client.SendAsync(req).ConfigureAwait(false))
                {
                    bytes = await resp.Content.ReadAsByteArrayAsync().ConfigureAwait(false);
                    if (!resp.IsSuccessStatusCode) error = (int)resp.StatusCode + " " + resp.ReasonPhrase;
                }
            }).GetAwaiter().GetResult();
        }

        string FileName()
        {
            string path = url.Split('?')[0].TrimEnd('/');
            string file = path.Substring(path.LastIndexOf('/') + 1);
            return file.Length == 0 || file.Contains(":") ? "www" : file;
        }
    }
}
