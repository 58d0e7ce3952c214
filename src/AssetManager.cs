/*
 * Keeps a name-to-hash index of asset files, stored as a binary file at __path with the files in
 * that file's folder, and keeps it in step with a remote index. LoadFrom fills an instance from a
 * URL, reading either the same binary format or an AssetBundle manifest's bundle hashes. The
 * instance Load coroutines compare those hashes with the local ones and download differing files
 * through Create, which writes the file and saves the index again. Separately, the static Load
 * methods open AssetBundles from Application.persistentDataPath and cache them by file name in a
 * dictionary shared by every instance.
 */
using System;
using System.IO;
using System.Net;
using System.Collections.Generic;

using UnityEngine;

public class AssetManager {
	/// <summary>
	/// One index entry; string equality on hash decides whether a file counts as changed.
	/// </summary>
	public struct Asset {
		public string hash;
		public Asset(string hash) {
			this.hash = hash;
		}
	}
	/// <summary>
	/// Shared bundle cache keyed by file name; a stored null, from a failed load or a destroyed
	/// bundle, counts as a miss and is loaded again.
	/// </summary>
	static Dictionary <string, AssetBundle> __assetBundles;
	/// <summary>
	/// Index file location; asset names are resolved against its directory, and LoadFrom overwrites
	/// it with the URL.
	/// </summary>
	string __path;
	Dictionary <string, Asset> __assets;
	public AssetManager() {

	}
	/// <summary>
	/// If no index file exists, __assets stays null and assetCount reads 0 until Create adds an
	/// entry.
	/// </summary>
	public AssetManager(string path) {
		__path = path;
		if (File.Exists(__path)) {
			using (FileStream stream = File.OpenRead(__path)) {
				__LoadFrom(stream);
			}
		}
	}
	
	/// <summary>
	/// If the bundle cannot be opened, onComplete is never called; if the asset request is null,
	/// onComplete still runs with a null target.
	/// </summary>
	public static System.Collections.IEnumerator Load <T>(string fileName, string assetName, Action <AssetBundle, T> onComplete) where T : UnityEngine.Object {
		AssetBundle assetBundle = null;
		yield return Load(fileName, (_assetBundle) => { assetBundle = _assetBundle; });
		if (assetBundle == null)
			yield break;
		T target = null;
		AssetBundleRequest request = assetBundle.LoadAssetAsync <T>(assetName);
		if (request != null) {
			yield return request;
			target = request.asset as T;
		}
		if (onComplete != null)
			onComplete(assetBundle, target);
	}
	public static System.Collections.IEnumerator Load(string fileName, Action <AssetBundle> onComplete) {
		AssetBundle assetBundle;
		if (__assetBundles == null || !__assetBundles.TryGetValue(fileName, out assetBundle) || assetBundle == null) {
			AssetBundleCreateRequest request = AssetBundle.LoadFromFileAsync(Path.Combine(Application.persistentDataPath, fileName));
			if (request == null)
				yield break;
			yield return request;
			assetBundle = request.assetBundle;
			if (__assetBundles == null)
				__assetBundles = new Dictionary <string, AssetBundle>();
			// A null result is cached as well, so the next call tries the file again.
			__assetBundles[fileName] = assetBundle;
		}
		if (assetBundle == null)
			yield break;
		if (onComplete != null)
			onComplete(assetBundle);
	}
	public static AssetBundle Load(string fileName) {
		AssetBundle assetBundle;
		if (__assetBundles != null && __assetBundles.TryGetValue(fileName, out assetBundle) && assetBundle != null)
			return assetBundle;
		// Synchronous counterpart of the coroutine; it may return and cache null.
		assetBundle = AssetBundle.LoadFromFile(Path.Combine(Application.persistentDataPath, fileName));
		if (__assetBundles == null)
			__assetBundles = new Dictionary <string, AssetBundle>();
		__assetBundles[fileName] = assetBundle;
		return assetBundle;
	}
	/// <summary>
	/// Creates missing ancestors first by recursing on the parent, then the folder itself.
	/// </summary>
	public static void CreateDirectory(string path) {
		string dirName = Path.GetDirectoryName(path);
		if (!Directory.Exists(dirName))
			CreateDirectory(dirName);
		if (!Directory.Exists(path))
			Directory.CreateDirectory(path);
	}
	/// <summary>
	/// Saves at once and overwrites any file at path; a duplicate key throws from Add before
	/// anything is written.
	/// </summary>
	public static AssetManager Create(string path, IEnumerable <KeyValuePair <string, Asset>> assets) {
		AssetManager am = new AssetManager();
		am.__path = path;
		if (assets != null) {
			am.__assets = new Dictionary <string, Asset>();
			foreach (var pair in assets)
				am.__assets.Add(pair.Key, pair.Value);
		}
		am.Save();
		return am;
	}
	public int assetCount { get { return __assets == null ? 0 : __assets.Count; } }
	public bool Get(string name, out Asset asset) {
		if (__assets == null) {
			asset = default(Asset);
			return false;
		}
		return __assets.TryGetValue(name, out asset);
	}
	/// <summary>
	/// Layout is an Int32 count, then per entry the name and the hash as length-prefixed strings,
	/// the order __LoadFrom reads back.
	/// </summary>
	public void Save() {
		using (FileStream stream = File.Open(__path, FileMode.Create, FileAccess.Write)) {
			if (stream == null)
				return;
			using (BinaryWriter writer = new BinaryWriter(stream)) {
				int count = __assets == null ? 0 : __assets.Count;
				writer.Write(count);
				if (count > 0) {
					foreach (var pair in __assets) {
						writer.Write(pair.Key);
						writer.Write(pair.Value.hash);
					}
				}
			}
		}
	}
	public bool Check(string name, string hash) {
		if (__assets == null)
			return false;
		Asset asset;
		if (!__assets.TryGetValue(name, out asset))
			return false;
		return asset.hash == hash;
	}
	/// <summary>
	/// The index is saved after every file, so each downloaded asset is recorded even if a later
	/// one fails.
	/// </summary>
	public void Create(string name, Asset asset, byte[] bytes, int offset, int count) {
		string dir = Path.GetDirectoryName(__path);
		string path = Path.Combine(dir, name);
		// Rejects names that resolve outside the index folder, such as "../x".
		if (!__IsInside(dir, path)) {
			Debug.LogError("Invalid asset name: " + name);
			return;
		}
		CreateDirectory(Path.GetDirectoryName(path));
		using (FileStream stream = File.Open(path, FileMode.Create)) {
			if (stream == null)
				return;
			stream.Write(bytes, offset, count);
		}
		if (__assets == null)
			__assets = new Dictionary <string, Asset>();
		__assets[name] = asset;
		Save();
	}
	/// <summary>
	/// Records an entry without writing any file.
	/// </summary>
	public void Create(string name, Asset asset) {
		if (__assets == null)
			__assets = new Dictionary <string, Asset>();
		__assets[name] = asset;
		Save();
	}
	public bool Delete(string name) {
		if (__assets == null)
			return false;
		// The entry is removed and saved even when its path falls outside the folder and the file
		// is left alone.
		if (__assets.Remove(name)) {
			string dir = Path.GetDirectoryName(__path);
			string path = Path.Combine(dir, name);
			if (__IsInside(dir, path))
				File.Delete(path);
			Save();
			return true;
		}
		return false;
	}
	/// <summary>
	/// The trailing separator stops "/d/ab" from matching root "/d/a/"; GetFullPath folds
	/// "/d/a/../b/x" into "/d/b/x", which then fails the check.
	/// </summary>
	static bool __IsInside(string dir, string path) {
		string root = Path.GetFullPath(string.IsNullOrEmpty(dir) ? "." : dir);
		root = root.TrimEnd(Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar) + Path.DirectorySeparatorChar;
		string full = Path.GetFullPath(path);
		return full.StartsWith(root, StringComparison.Ordinal);
	}
	public delegate void DownloadHandler(string name, float progress, int bytesDownload, int index, int count);
	/// <summary>
	/// Updates one named asset: nothing happens if the remote index lacks it or its hash matches
	/// the local entry.
	/// </summary>
	public System.Collections.IEnumerator Load(string url, string name, DownloadHandler handler, float timeout) {
		AssetManager newManager = new AssetManager();
		yield return newManager.LoadFrom(url, timeout);
		bool isChanged = false;
		string hash = string.Empty;
		Asset destination;
		if (newManager.__assets != null && newManager.__assets.TryGetValue(name, out destination)) {
			Asset source;
			isChanged = __assets == null || !__assets.TryGetValue(name, out source) || source.hash != destination.hash;
			hash = destination.hash;
		}
		if (!isChanged)
			yield break;
		url = url.Remove(url.LastIndexOf(Path.GetFileName(url)));
		using (var client = new WebClient()) {
			float progress = 0f;
			int bytesReceived = 0;
			client.Credentials = CredentialCache.DefaultCredentials;
			client.DownloadProgressChanged += (object sender, DownloadProgressChangedEventArgs e) => {
				if (e != null) {
					bytesReceived = (int)e.BytesReceived;
					progress = bytesReceived * 1f / e.TotalBytesToReceive;
				}
			};
			byte[] bytes = null;
			Exception error = null;
			client.DownloadDataCompleted += (object sender, DownloadDataCompletedEventArgs e) => {
				error = e == null ? null : e.Error;
				// A failure still sets bytes to a non-null empty array, so the polling loop below
				// ends.
				bytes = e == null || error != null ? new byte[0] : e.Result;
			};
			client.DownloadDataAsync(new Uri(url + name));
			// Polls once per frame until the completed event sets bytes, also when the download
			// failed; handler must not be null here.
			while (bytes == null) {
				handler(name, progress, bytesReceived, 0, 1);
				yield return null;
			}
			if (error != null) {
				Debug.LogError(error.Message);
				yield break;
			}
			bytesReceived = bytes.Length;
			handler(name, 1f, bytesReceived, 0, 1);
			Create(name, new Asset(hash), bytes, 0, bytesReceived);
		}
	}
	/// <summary>
	/// Full sync: local entries absent remotely are deleted, then every new or changed asset is
	/// downloaded in order.
	/// </summary>
	public System.Collections.IEnumerator Load(string url, DownloadHandler handler, float timeout) {
		AssetManager newManager = new AssetManager();
		yield return newManager.LoadFrom(url, timeout);
		if (newManager.__assets == null)
			yield break;
		if (__assets != null) {
			// Keys are copied first because Delete removes entries from __assets while the loop
			// runs.
			var names = new List <string>(__assets.Keys);
			foreach (var name in names) {
				if (newManager.__assets == null || !newManager.__assets.ContainsKey(name)) {
					Delete(name);
				}
			}
		}
		List <KeyValuePair <string, Asset> > assets = null;
		string assetName;
		foreach (var pair in newManager.__assets) {
			assetName = pair.Key;
			Asset destination = pair.Value;
			Asset source;
			if (__assets == null || !__assets.TryGetValue(assetName, out source) || source.hash != destination.hash) {
				if (assets == null)
					assets = new List <KeyValuePair <string, Asset> >();
				assets.Add(new KeyValuePair <string, Asset> (assetName, destination));
			}
		}
		int numAssets = assets == null ? 0 : assets.Count;
		if (numAssets < 1)
			yield break;
		url = url.Remove(url.LastIndexOf(Path.GetFileName(url)));
		for (int i = 0; i < numAssets; i++) {
			var entry = assets[i];
			assetName = entry.Key;
			var www = new WWW(url + assetName);
			// Without a handler the request is simply awaited; with one, progress is reported
			// after each frame as item i of numAssets.
			if (handler == null) {
				yield return www;
			} else {
				while (!www.isDone) {
					yield return null;
					handler(assetName, www.progress, www.bytesDownloaded, i, numAssets);
				}
			}
			string error = www.error;
			// The first failure stops the batch; files already written stay recorded, and the rest
			// keep old hashes, so a later call retries them.
			if (!string.IsNullOrEmpty(error)) {
				Debug.LogError(error);
				www.Dispose();
				yield break;
			}
			Create(assetName, entry.Value, www.bytes, 0, www.size);
			www.Dispose();
		}
	}
	/// <summary>
	/// Timeout is measured in seconds of Time.time; zero or less waits without limit.
	/// </summary>
	public System.Collections.IEnumerator LoadFrom(string url, float timeout) {
		__path = url;
		WWW www = new WWW(url);
		if (timeout > 0f) {
			float time = Time.time;
			while (!www.isDone) {
				yield return null;
				if (Time.time - time > timeout) {
					Debug.LogError("Timeout.");
					www.Dispose();
					yield break;
				}
			}
		} else {
			yield return www;
		}
		string error = www.error;
		if (!string.IsNullOrEmpty(error)) {
			Debug.LogError(error);
			yield break;
		}
		AssetBundle assetBundle = www.assetBundle;
		// Data that is not a bundle is parsed as the binary index format.
		if (assetBundle == null) {
			using (var memoryStream = new MemoryStream(www.bytes)) {
				__LoadFrom(memoryStream);
			}
			yield break;
		}
		AssetBundleManifest manifest = assetBundle.LoadAsset <AssetBundleManifest> ("assetBundleManifest");
		string[] assetBundleNames = manifest == null ? null : manifest.GetAllAssetBundles();
		if (assetBundleNames == null) {
			assetBundle.Unload(true);
			yield break;
		}
		foreach (var assetBundleName in assetBundleNames) {
			if (__assets == null)
				__assets = new Dictionary <string, Asset> ();
			// Add throws if a bundle name is already present, including one left from an earlier
			// call on this instance.
			__assets.Add(assetBundleName, new Asset(manifest.GetAssetBundleHash(assetBundleName).ToString()));
		}
		// Unload(true) also frees the manifest loaded from the bundle.
		assetBundle.Unload(true);
	}
	/// <summary>
	/// A count of zero or less leaves __assets as it was, null for a fresh instance.
	/// </summary>
	void __LoadFrom(Stream stream) {
		using (BinaryReader reader = new BinaryReader(stream)) {
			int count = reader.ReadInt32();
			if (count > 0) {
				__assets = new Dictionary <string, Asset>();
				for (int i = 0; i < count; i++)
					__assets.Add(reader.ReadString(), new Asset(reader.ReadString()));
			}
		}
	}
}
