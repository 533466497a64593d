// Stand-in for Unity's download side (WWW, Caching, AssetBundle, Ping). A WWW is done when it is made:
// http through HttpClient, file:// from disk. The stand-in's bundle file is a JSON array of
// {"type": full type name, "name": ..., <public string field>: ...}, one object an entry.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Text.Json;

namespace UnityEngine
{
    public static class Caching
    {
        /// <summary>
        /// The cache lives in memory only, unlike Unity's disk cache, so nothing survives a
        /// restart, and Engine.Reset empties it.
        /// </summary>
        static readonly Dictionary<string, (int version, byte[] bytes)> s_Cache = new Dictionary<string, (int, byte[])>();

        public static bool enabled = true;
        public static bool ready = true;
        public static long maximumAvailableDiskSpace = 4L << 30;
        public static long spaceOccupied => s_Cache.Values.Sum(v => (long)v.bytes.Length);
        public static long spaceFree => maximumAvailableDiskSpace - spaceOccupied;

        public static bool CleanCache()
        {
            s_Cache.Clear();
            return true;
        }

        public static bool IsVersionCached(string url, int version) => s_Cache.TryGetValue(url, out var v) && v.version == version;

        internal static byte[] Get(string url) => s_Cache[url].bytes;

        internal static void Put(string url, int version, byte[] bytes) => s_Cache[url] = (version, bytes);
    }

    public class WWW
    {
        static readonly HttpClient s_Http = new HttpClient();
        AssetBundle m_AssetBundle;

        public readonly string url;
        public readonly string error;
        public readonly byte[] bytes = new byte[0];
        public bool isDone => true;

        WWW(string url, byte[] bytes)
        {
            this.url = url;
            this.bytes = bytes;
        }

        public WWW(string url)
        {
            this.url = url;
            try
            {
                if (url.StartsWith("file://"))
                {
                    bytes = File.ReadAllBytes(url.Substring("file://".Length));
                    return;
                }
                HttpResponseMessage response = s_Http.GetAsync(url).Result;
                if (response.IsSuccessStatusCode)
                    bytes = response.Content.ReadAsByteArrayAsync().Result;
                else
                    error = (int)response.StatusCode + " " + response.ReasonPhrase;
            }
            catch (Exception e)
            {
                error = e.GetBaseException().Message;
            }
        }

        public AssetBundle assetBundle => m_AssetBundle ??= error == null ? AssetBundle.FromBytes(bytes) : null;

        /// <summary>
        /// The crc argument is not checked here; Unity verifies a bundle against a nonzero crc and
        /// fails the load on a mismatch.
        /// </summary>
        public static WWW LoadFromCacheOrDownload(string url, int version, uint crc)
        {
            if (Caching.IsVersionCached(url, version))
                return new WWW(url, Caching.Get(url));
            WWW www = new WWW(url);
            if (www.error == null)
                Caching.Put(url, version, www.bytes);
            return www;
        }
    }

    public class AssetBundle : Object
    {
        JsonElement[] m_Entries;

        internal static AssetBundle FromBytes(byte[] bytes)
        {
            try
            {
                return new AssetBundle { m_Entries = JsonSerializer.Deserialize<JsonElement[]>(bytes) };
            }
            catch (JsonException)
            {
                return null;
            }
        }

        public static AssetBundle CreateFromFile(string path) => File.Exists(path) ? FromBytes(File.ReadAllBytes(path)) : null;

        public Object[] LoadAll() => m_Entries.Select(entry =>
        {
            Type type = Engine.FindType(entry.GetProperty("type").GetString());
            Object obj = (Object)Activator.CreateInstance(type);
            foreach (JsonProperty p in entry.EnumerateObject().Where(p => p.Name != "type"))
            {
                if (type.GetField(p.Name) is { } field)
                    field.SetValue(obj, p.Value.GetString());
                else
                    type.GetProperty(p.Name).SetValue(obj, p.Value.GetString());
            }
            return obj;
        }).ToArray();

        // Loaded objects stay as they are; the entries go with the bundle.
        public void Unload(bool unloadAllLoadedObjects)
        {
            // unloadAllLoadedObjects is ignored; in Unity, true also destroys the objects already
            // loaded from the bundle.
            m_Entries = new JsonElement[0];
        }
    }

    public class Ping
    {
        public readonly bool isDone = true;
        public readonly int time = -1;

        public Ping(string address)
        {
            try
            {
                var reply = new System.Net.NetworkInformation.Ping().Send(address, 1000);
                if (reply.Status == System.Net.NetworkInformation.IPStatus.Success)
                    time = (int)reply.RoundtripTime;
            }
            catch (Exception)
            {
            }
        }

        // The reply is in: nothing is left open.
        public void DestroyPing()
        {
        }
    }
}
