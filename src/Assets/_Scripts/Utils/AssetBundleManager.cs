/*
 * Maps asset names to the bundles that hold them and loads those bundles, with their dependencies,
 * from files packed with the application or from URLs in server-supplied state, keeping loaded
 * objects in a per-asset cache. A request that finds its asset neither in Resources nor already
 * loaded adds a QueueItem to a priority-ordered queue and returns null, so callers must ask again
 * later. The LoadAssets coroutine, started when an item enters an empty queue, waits until
 * SetAssetBundles has supplied bundle state. It then downloads each needed bundle with retries,
 * loads the matching assets and unloads every bundle not flagged as fully loaded. GetAssetProgress
 * and the download loop share the progress-tracking fields, which ClearProgressTracking resets.
 */
using UnityEngine;

using System;
using System.IO;
using System.Collections;
using System.Collections.Generic;
using Boomlagoon.JSON;
using Object = UnityEngine.Object;

public class AssetBundleManager : MonoBehaviour
{
	#region Data
	/// <summary>
	/// Declaration order matters: the loader and GetBundledAsset compare types with "&gt;" and only
	/// ever raise an asset's stored type, so later members win. ForgetAssets spares Preload assets,
	/// and spares Sticky ones unless asked otherwise.
	/// </summary>
	public enum AssetType
	{
		Download,
		Cache,
		QuickCache,
		Silent,
		Normal,
		Sticky,
		Preload
	}

	/// <summary>
	/// UnloadAllBundles keeps a bundle only while allAssetsLoaded is set, and the loader sets it
	/// only for whole-bundle Preload requests.
	/// </summary>
	public class LoadedAssetBundle
	{
		public AssetBundle assetBundle;
		public string bundleName;
		public bool allAssetsLoaded;
	}

	/// <summary>
	/// An assetIndex of 0 or more points into m_bundleNames/m_assetNames for a single asset. An
	/// index of -1 marks a whole-bundle request from CacheBundles, identified by bundleName
	/// instead.
	/// </summary>
	public class QueueItem
	{
		public int assetIndex;
		public string bundleName;
		public string variant;
		public AssetType assetType;
		public string[] dependencies;

		public QueueItem(int idx, string name, string @var, AssetType type, string[] deps = null)
		{
			assetIndex = idx;
			bundleName = name;
			variant = @var;
			assetType = type;
			dependencies = deps;
		}

		/// <summary>
		/// Cache and Silent items load through LoadAssetAsync, and GetAssetProgress leaves them
		/// out.
		/// </summary>
		public bool IsAsync()
		{
			return assetType == AssetType.Cache || assetType == AssetType.Silent;
		}
	}

	// BundledAssets
	public string[] m_bundleNames = new string[0];
	/// <summary>
	/// m_bundleNames[i] names the bundle that contains m_assetNames[i]; Awake asserts the two
	/// lengths match.
	/// </summary>
	public string[] m_assetNames = new string[0];

	// BundleNames
	public string[] m_assetBundles = new string[0];
	/// <summary>
	/// Parallel to m_assetBundles: semicolon-separated dependency names, then type, tag and size
	/// per bundle. Sizes drive byte-based progress.
	/// </summary>
	public string[] m_assetBundleDependencies = new string[0];
	public string[] m_assetBundleTypes = new string[0];
	public string[] m_assetBundleTags = new string[0];
	public int[] m_assetBundleSizes = new int[0];

	/// <summary>
	/// Per-asset runtime state, sized in Awake and indexed like m_assetNames.
	/// </summary>
	private AssetType[] m_assetTypes;
	private string[] m_assetNamesLowercase;
	private Object[] m_loadedObjects;
	/// <summary>
	/// Version handed to the cache when bundles come from the packaged files.
	/// </summary>
	public  int m_assetBundleLocalVersion;

	private List<QueueItem> m_loadQueue = new List<QueueItem>();
	private List<LoadedAssetBundle> m_loadedAssetBundles = new List<LoadedAssetBundle>();

	/// <summary>
	/// The download in flight; GetCurrentDownloadProgress reads it for partial bytes.
	/// </summary>
	private WWW m_download;
	private string m_downloadBundleName;
	/// <summary>
	/// Progress bookkeeping: bundles counted so far, which of them were not cached, and their byte
	/// totals.
	/// </summary>
	private List<string> m_trackedBundles = new List<string>();
	private List<string> m_nonCachedBundles = new List<string>();
	private long m_trackedSize;
	private long m_ncTrackedSize;
	private long m_loadedSize;
	private long m_ncLoadedSize;
	/// <summary>
	/// Once set, stays set: after one local bundle file is found missing, later loaders use server
	/// URLs.
	/// </summary>
	private bool m_serverMode;
	/// <summary>
	/// Null until SetAssetBundles runs; LoadAssets polls until then.
	/// </summary>
	private List<StateAssetBundle> m_stateAssetBundles;
	#endregion

	#region Monobehaviour
	/// <summary>
	/// Lowercased names let every lookup ignore case. DontDestroyOnLoad keeps the queue and loaded
	/// objects across scene loads.
	/// </summary>
	protected void Awake()
	{
		DebugUtils.Assert(m_bundleNames.Length == m_assetNames.Length, "AssetBundleManager: Lengths?");
		DebugUtils.Assert(m_assetBundles.Length == m_assetBundleDependencies.Length && m_assetBundles.Length == m_assetBundleSizes.Length, "AssetBundleManager: Lengths??");

		m_loadedObjects = new Object[m_bundleNames.Length];
		m_assetTypes = new AssetType[m_assetNames.Length];
		m_assetNamesLowercase = new string[m_assetNames.Length];
		for(int i= 0; i < m_assetNamesLowercase.Length; i++)
		{
			m_assetNamesLowercase[i] = m_assetNames[i].ToLower();
		}
		DontDestroyOnLoad(this);
	}
	#endregion

	#region public methods
	/// <summary>
	/// Resources come first. Only instances built from bundled prefabs get the material-linking
	/// fix. A null return can mean the asset was just queued, so retrying later may succeed.
	/// </summary>
	public GameObject InstantiateBundledAsset(string prefabName, Vector3 position, Quaternion rotation, string variant, AssetType assetType = AssetType.Normal)
	{	
		GameObject prefab = GetResource(prefabName) as GameObject;
		if (prefab != null)
		{
			GameObject go = Instantiate(prefab, position, rotation) as GameObject;
			DebugUtils.DevAssert (go != null, "InstantiateBundledPrefab failed");
			return go;
		}
		else
		{
			prefab = GetBundledAsset(prefabName, variant, assetType) as GameObject;
			if (prefab != null)
			{
				GameObject go = Instantiate(prefab, position, rotation) as GameObject;
				DebugUtils.DevAssert (go != null, "InstantiateBundledPrefab failed");
				if (go != null)
				{
					Utilities.FixUnityMaterialLinkingBug(go);
				}
				return go;
			}
		}
		return null;
	}
	
	/// <summary>
	/// The explicit cast throws if the bundled object is not a GameObject, whereas a null result
	/// passes through.
	/// </summary>
	public GameObject GetBundledPrefab(string prefabName, string variant, AssetType assetType = AssetType.Normal)
	{
		GameObject asGO = GetResource(prefabName) as GameObject;
		if (asGO != null)
		{
			return asGO;
		}
		else
		{
			return (GameObject)GetBundledAsset(prefabName, variant, assetType);
		}
	}

	/// <summary>
	/// The variant gains the platform prefix: "hd" becomes "android_hd", an empty variant becomes
	/// "android". A loaded asset has its stored type raised if the requested type ranks later, and
	/// is returned. Otherwise the asset is queued and null is returned.
	/// </summary>
	public Object GetBundledAsset(string assetName, string variant, AssetType assetType = AssetType.Normal)
	{
		Object res = GetResource(assetName) as GameObject;
		if (res != null)
		{
			return res;
		}

		variant = GetVariantPrefix() + (variant.Length > 0 ? "_" + variant : string.Empty);
		var idx = Array.IndexOf(m_assetNamesLowercase, assetName.ToLower());
		DebugUtils.Assert(idx != -1, "GetBundledAsset failed, asset not in any bundle: '" + assetName + "', variant: " + variant);
		if (m_loadedObjects[idx] != null)
		{
			if (assetType > m_assetTypes[idx])
			{
				m_assetTypes[idx] = assetType;
			}
			return m_loadedObjects[idx];
		}

		AddAssetToQueue(idx, assetType, variant);
		return null;
	}

	/// <summary>
	/// Turns a project path into a Resources path, e.g. "Assets/Prefabs/Tree.prefab" becomes
	/// "Prefabs/Tree".
	/// </summary>
	public Object GetResource(string assetName)
	{
		const string streamingAssetsPath = "Assets/";

		if (assetName.StartsWith(streamingAssetsPath))
		{
			assetName = assetName.ReplaceAt(0, streamingAssetsPath.Length, string.Empty);
		}

		var idx = assetName.LastIndexOf('.');
		if (idx != -1)
		{
			assetName = assetName.Substring(0, idx);
		}

		return Resources.Load(assetName);
	}

	public bool IsBundledAsset(string assetName)
	{
		return Array.IndexOf(m_assetNamesLowercase, assetName.ToLower()) != -1;
	}

	/// <summary>
	/// The packaged file path uses the already-prefixed variant, e.g. "Tree.android_hd". If the
	/// queue was empty, the item is added and a loader is started in file mode unless server mode
	/// is on. Otherwise an existing Cache/QuickCache entry for the same asset is replaced, so it is
	/// re-placed at the new priority; any other existing entry makes this call a no-op.
	/// </summary>
	public void AddAssetToQueue(int ai, AssetType assetType, string variant)
	{
		var path = Application.dataPath + "/StreamingAssets/Bundles/" + m_bundleNames[ai] + "." + variant;
		var bn = m_bundleNames[ai];

		var bIdx = Array.IndexOf(m_assetBundles, bn);
		string[] deps = null;
		if (bIdx != -1 && !string.IsNullOrEmpty(m_assetBundleDependencies[bIdx]))
		{
			deps = m_assetBundleDependencies[bIdx].Split(';');
		}

		if (m_serverMode || !File.Exists(path))
		{
			m_serverMode = true;
		}

		if (m_loadQueue.Count == 0)
		{
			AddQueueItem(new QueueItem(ai, null, variant, assetType, deps));
			StartLoader(!m_serverMode);
		}
		else
		{
			var existing = m_loadQueue.Find(i => i.assetIndex == ai);
			if (existing != null)
			{
				if (existing.assetType == AssetType.Cache || existing.assetType == AssetType.QuickCache)
				{
					m_loadQueue.Remove(existing);
					existing = null;
				}
			}

			if (existing == null)
 			{
				AddQueueItem(new QueueItem(ai, null, variant, assetType, deps));
 			}
		}
	}

	/// <summary>
	/// Non-Cache items go just before the first Cache item, so background caching yields to real
	/// requests: [A, CacheB, CacheC] plus D gives [A, D, CacheB, CacheC]. A Cache item goes to the
	/// front when the queue holds more than one item and is headed by a Cache item, e.g. [CacheB,
	/// CacheC] plus CacheD gives [CacheD, CacheB, CacheC]. Otherwise it is appended.
	/// </summary>
	private void AddQueueItem(QueueItem queueItem)
	{
		var cacheIdx = queueItem.assetType == AssetType.Cache ? -1 : m_loadQueue.FindIndex(i => i.assetType == AssetType.Cache);
		if (cacheIdx == -1)
		{
			if (m_loadQueue.Count > 1 && m_loadQueue[0].assetType == AssetType.Cache)
			{
				m_loadQueue.Insert(0, queueItem);
			}
			else
			{
				m_loadQueue.Add(queueItem);
			}
		}
		else
		{
			m_loadQueue.Insert(cacheIdx, queueItem);
		}
	}

	private void StartLoader(bool fileMode)
	{
		StartCoroutine(LoadAssets(fileMode));
	}

	public IEnumerator LoadAssets(bool fileMode)
	{
		bool active = true, loadAssets = false, loadedAsync = false;

		while (m_stateAssetBundles == null) 
		{ 	// wait for good state information before downloading anything
			yield return new WaitForSeconds(0.5f);
		}
		
		while (m_loadQueue.Count > 0 && active)
		{

			// Whole-bundle requests other than Cache/QuickCache are served first. A whole-bundle
			// item at the head is taken next, and otherwise the head asset's bundle is loaded.
			int plIdx = m_loadQueue.FindIndex(item => item.assetIndex < 0 && item.assetType != AssetType.Cache && item.assetType != AssetType.QuickCache);

			if (plIdx == -1 && m_loadQueue[0].assetIndex == -1)
			{
				plIdx = 0;
			}

			QueueItem queItem;
			string bn;
			bool plMode;
			
			if (plIdx != -1)
			{
				queItem = m_loadQueue[plIdx];
				bn = queItem.bundleName;
				plMode = true;
			}
			else
			{
				queItem = m_loadQueue[0];
				bn = m_bundleNames[queItem.assetIndex];
				plMode = false;
			}
			
			AssetBundleManager.LoadedAssetBundle bundle = null;
			
			int idx = Array.IndexOf(m_assetBundles, bn);
			string[] deps = new string[0];
			if (idx != -1 && !string.IsNullOrEmpty(m_assetBundleDependencies[idx]))
			{
				deps = m_assetBundleDependencies[idx].Split(';');
			}
			// Dependencies are fetched before the requested bundle, which is last, so the loop
			// ends with bundle referring to it when it is kept.
			string[] allBundles = deps.Concat(new string[] { bn });
			
			foreach (var bni in allBundles)
			{
				string bnb = bni;
				bundle = m_loadedAssetBundles.Find(b => b.bundleName == bnb);
				if (bundle != null)
				{
					continue;
				}
			
				string url;
				int assetVersion;
				// With no URL, the item is dropped and a fresh loader takes over any remaining
				// items while this one ends.
				if (!GetBundleURLAndVersion(fileMode, bnb, queItem.variant, out url, out assetVersion))
				{
					m_loadQueue.Remove(queItem);
					if (m_loadQueue.Count > 0)
					{
						StartLoader(fileMode);
					}
					yield break;
				}
			
				bool downloadSuccess = false;
				// Up to three attempts, waiting 5 seconds after each failure except the last; if
				// all three fail, the item is dropped as above.
				int dlCounter = 3;
				do
				{
					dlCounter--;
					// With caching off, a plain download is used. Otherwise, after waiting for the
					// cache, LoadFromCacheOrDownload reuses a stored copy matching url and
					// version.
					if (!Caching.enabled)
					{
						m_download = new WWW(url);
					}
					else
					{
						while (!Caching.ready)
						{
							yield return null;
						}

						m_downloadBundleName = bnb;
						m_download = WWW.LoadFromCacheOrDownload(url, assetVersion);
					}
					yield return m_download;

					if (m_download.error == null)
					{
						downloadSuccess = true;
						break;
					}
					DebugUtils.Assert(false, "AssetBundleManager: AB download error: " + m_download.error + " / URL: " + url);
					m_download.Dispose();
					m_download = null;
					if (dlCounter > 0)
					{
						yield return new WaitForSeconds(5.0f);
					}
				}
				while (dlCounter > 0);
				if (!downloadSuccess)
				{
					m_loadQueue.Remove(queItem);
					if (m_loadQueue.Count > 0)
					{
						StartLoader(fileMode);
					}
					yield break;
				}
				
				{ // remove from non-cached bundle tracking
					// A finished non-cached bundle counts its full size as loaded.
					int ncIdx = m_nonCachedBundles.FindIndex(b => b == bnb);
					if (ncIdx != -1)
					{
						int aIdx = Array.IndexOf(m_assetBundles, bnb);
						m_ncLoadedSize += m_assetBundleSizes[aIdx];
						m_nonCachedBundles.RemoveAt(ncIdx);
					}
				}
			
				AssetBundle assetBundle = m_download.assetBundle;

				m_download.Dispose();
				m_download = null;
			
				///  Preload & Async
				if (plMode && queItem.assetType == AssetType.Download)
				{
					assetBundle.Unload(false);
					m_loadQueue.Remove(queItem);
				}
				else
				{
					bundle = new AssetBundleManager.LoadedAssetBundle();
					bundle.assetBundle = assetBundle;
					bundle.bundleName = bnb;
					// Only Preload bundle requests keep their bundle resident through
					// UnloadAllBundles.
					bundle.allAssetsLoaded = plMode && queItem.assetType == AssetType.Preload ? true:false;
					m_loadedAssetBundles.Add(bundle);
				}
			
				// For whole-bundle requests of these types, every not-yet-loaded asset in the
				// bundle is loaded. Cache and QuickCache are recorded as Normal so ForgetAssets
				// can drop them later.
				loadAssets = queItem.assetType == AssetType.Preload || queItem.assetType == AssetType.Sticky || queItem.assetType == AssetType.Cache || queItem.assetType == AssetType.QuickCache;
				
				if (plMode && loadAssets)
				{
					for (int i = 0; i < m_bundleNames.Length; ++i)
					{
						if (m_bundleNames[i] == bnb && m_loadedObjects[i] == null)
						{
							if (queItem.IsAsync())
							{
								AssetBundleRequest aReq = bundle.assetBundle.LoadAssetAsync(m_assetNames[i]);
								yield return aReq;
								m_loadedObjects[i] = aReq.asset;
							}
							else
							{
								m_loadedObjects[i] = bundle.assetBundle.LoadAsset(m_assetNames[i]);
							}

							AssetType at = queItem.assetType;
							if (at == AssetType.Cache || at == AssetType.QuickCache)
							{
								at = AssetType.Normal;
							}

							if (at > m_assetTypes[i])
							{
								m_assetTypes[i] = at;
							}
							DebugUtils.Assert(m_loadedObjects[i] != null, "Asset did not load: " + m_assetNames[i]);
							
							if (queItem.assetType != AssetType.Cache && queItem.assetType != AssetType.QuickCache)
							{
								loadedAsync = true;
							}
						}
					}
				}
			}
			
			// A bundle opened only to extract its assets is unloaded right away, while Preload
			// bundles stay. An emptied queue ends the outer loop.
			if (plMode && bundle != null)
			{
				if (loadAssets && !bundle.allAssetsLoaded)
				{
					int bidx = m_loadedAssetBundles.FindIndex(i => i == bundle);
					m_loadedAssetBundles[bidx].assetBundle.Unload(false);
					m_loadedAssetBundles.RemoveAt(bidx);
				}

				bundle = null;
				m_loadQueue.Remove(queItem);

				if (m_loadQueue.Count == 0)
				{
					active = false;
				}
			}
			
			// Remaining per-asset items whose bundle is the one just loaded are served from it in
			// one pass. After a removal qi stays put, because the next item shifts into that slot.
			// Whole-bundle passes set bundle to null, which skips this loop.
			bool removedItemFromQueue = false;
		    int qi = 0;
			while(qi < m_loadQueue.Count && bundle != null)
		    {
				removedItemFromQueue = false;
		       	queItem = m_loadQueue[qi];
				
				if (queItem.assetIndex >= 0)
				{
					int i = queItem.assetIndex;
					if (m_bundleNames[i] == bn)
					{
						if (m_loadedObjects[i] == null)
						{
							if (queItem.IsAsync())
							{
								AssetBundleRequest aReq = bundle.assetBundle.LoadAssetAsync(m_assetNames[i]);
								yield return aReq;
								m_loadedObjects[i] = aReq.asset;
							}
							else
							{
								m_loadedObjects[i] = bundle.assetBundle.LoadAsset(m_assetNames[i]);
							}

							AssetType at = queItem.assetType;
							if (at == AssetType.Cache || at == AssetType.QuickCache)
							{
								at = AssetType.Normal;
							}

							if (at > m_assetTypes[i])
							{
								m_assetTypes[i] = at;
							}
							DebugUtils.Assert(m_loadedObjects[i] != null, "Asset did not load: " + m_assetNames[i]);

						}
						if (m_loadQueue.Count > 1 && (m_loadQueue[0].assetType != AssetType.Cache && m_loadQueue[0].assetType != AssetType.QuickCache))
						{
							loadedAsync = true;
						}

						// Spaces out successive background cache loads by 0.2 seconds.
						if (queItem.assetType == AssetType.Cache && m_loadQueue.Count > 1 && m_loadQueue[0].assetType == AssetType.Cache)
						{
							yield return new WaitForSeconds(0.2f);
						}
						m_loadQueue.Remove(queItem);
						removedItemFromQueue = true;
					}
				}

				// A Cache item met while the head is no longer Cache stops the pass, so newly
				// queued higher-priority work is handled in the next outer iteration.
				if (queItem.assetType == AssetType.Cache && m_loadQueue.Count > 1 
				    && m_loadQueue[0].assetType != AssetType.Cache)
				{
					break;
				}
				qi = removedItemFromQueue ? qi : qi + 1;
		    }

			// Unload(false) releases bundles not flagged allAssetsLoaded while leaving objects
			// already taken from them usable in m_loadedObjects.
			UnloadAllBundles();
			if (m_loadQueue.Count == 0)
			{
				ClearProgressTracking();
				active = false;
			}

			// The map UI is told only when a non-cache asset was loaded or the queue has drained.
			if (SingletonMono<UIMap>.Created)
			{
				if (loadedAsync || m_loadQueue.Count == 0)
				{
					UIMapEvents.NotifyAssetBundleLoaded();
				}
			}
		}
	}

	/// <summary>
	/// The name and variant are joined, e.g. "Tree" and "android_hd" give "Tree.android_hd". File
	/// mode builds a jar:file URL into the application data with the local version. Server mode
	/// looks the name up in the state list; since SetAssetBundles sorts it by descending
	/// AssetVersion, duplicate names resolve to the highest version. Returns false when the name is
	/// unknown or no state has arrived.
	/// </summary>
	private bool GetBundleURLAndVersion(bool fileMode, string bn, string variant, out string completeUrl, out int version) 
	{
		completeUrl = string.Empty;
		version = 0;
        bn = bn + "." + variant;
		string url = "jar:file://" + Application.dataPath + "!/assets/Bundles/" + bn;
		if (fileMode)
		{
			completeUrl = url;
			version = m_assetBundleLocalVersion;
		}
		else if(m_stateAssetBundles != null)
		{
			var CDNBundle = m_stateAssetBundles.Find(b => b.Name == bn);
			if (CDNBundle == null)
			{
				DebugUtils.Assert(false, "AssetBundleManager: Asset bundle not found: " + bn);
				return false;
			}

			completeUrl = CDNBundle.URL;
			version = CDNBundle.AssetVersion;
		}
		else
		{
			return false;
		}

		return true;
	}

	private string GetVariantPrefix()
	{
		return "android";
	}

	public void UnloadAllBundles()
	{
		for(int i= m_loadedAssetBundles.Count - 1; i>= 0; i--)
		{
			if (!m_loadedAssetBundles[i].allAssetsLoaded)
			{
				m_loadedAssetBundles[i].assetBundle.Unload (false);
				m_loadedAssetBundles.RemoveAt(i);
			}
		}
	}

	/// <summary>
	/// With ignoreCaching, the manager is idle when every queued item is Cache; QuickCache items
	/// still count as busy.
	/// </summary>
	public bool IsIdle(bool ignoreCaching = false)
	{
		if (ignoreCaching)
		{
			for (int i = 0;i<m_loadQueue.Count;i++)
			{
				if(m_loadQueue[i].assetType != AssetType.Cache)
				{
					return false;
				}
			}
			return true;
		}
		else
		{
			return m_loadQueue.Count == 0;
		}
	}

	/// <summary>
	/// Bundles already queued as whole-bundle items of the same type are skipped. Cache requests
	/// are split into per-asset items and leave the count at 0. Other types add one whole-bundle
	/// item per bundle not already queued under that name, and the number added is returned. The
	/// variant gets the same platform prefix as in GetBundledAsset.
	/// </summary>
	public int CacheBundles(string[] requestedBundles, AssetType assetType, string variant)
	{
		int count = 0;

		variant = GetVariantPrefix() + (variant.Length > 0 ? "_" + variant : string.Empty);
		var reqbs = new List<string>();
		foreach (var bn in requestedBundles)
		{
			string bnb = bn;
			if (m_loadQueue.Find(i => i.bundleName == bnb && i.assetIndex == -1 && i.assetType == assetType) == null)
			{
				reqbs.Add(bnb);
			}
		}

		if (assetType == AssetType.Cache)
		{
			for(int i = 0; i < m_assetNames.Length; i++)
			{
				if (reqbs.Contains(m_bundleNames[i]))
				{
					AddAssetToQueue(i, assetType, variant);
				}
			}
		}
		else
		{
			foreach (var bn in reqbs)
			{
				string bnb = bn;
				
				var path = Application.dataPath + "/StreamingAssets/Bundles/" + bnb + "." + variant;
				if (m_serverMode || !File.Exists(path))
				{
					m_serverMode = true;
				}
				
				if (m_loadQueue.Count == 0)
				{
					AddQueueItem(new QueueItem(-1, bnb, variant, assetType, null));
					count++;
					StartLoader(!m_serverMode);
				}
				else if (m_loadQueue.Find(i => i.bundleName == bnb) == null)
				{
					AddQueueItem(new QueueItem(-1, bnb, variant, assetType, null));
					count++;
				}
			}
		}

		return count;
	}
	
	/// <summary>
	/// Names to keep are compared case-insensitively, and Preload assets are never dropped. With
	/// forgetSticky false, Sticky assets survive. Stored types are left unchanged, so an asset
	/// keeps its raised type if reloaded.
	/// </summary>
	public void ForgetAssets(List<string> assetsToKeep, bool forgetSticky)
	{
		var akl = new List<string>(assetsToKeep);
		for (int i = 0;i < akl.Count; i++)
		{
			akl[i] = akl[i].ToLower();
		}
		for (int i = 0;i < m_assetNamesLowercase.Length; i++)
		{
			if (m_assetTypes[i] != AssetType.Preload && !akl.Contains(m_assetNamesLowercase[i]))
			{
				if (forgetSticky || (m_assetTypes[i] != AssetType.Sticky && m_loadedObjects[i] != null))
				{
					m_loadedObjects[i] = null;
				}
			}
		}
	}

	/// <summary>
	/// Only drops the references; the stored types stay Sticky.
	/// </summary>
	public void ForgetStickyAssets()
	{
		for (int i = 0;i < m_assetNamesLowercase.Length; i++)
		{
			if (m_assetTypes[i] == AssetType.Sticky)
			{
				m_loadedObjects[i] = null;
			}
		}
	}

	/// <summary>
	/// Unlike the loader, this overwrites the type outright and can lower it.
	/// </summary>
	public void SetAssetType(string assetName, AssetType assetType)
	{
		var lcname = assetName.ToLower();
		var idx = Array.IndexOf(m_assetNamesLowercase, lcname);
		DebugUtils.Assert(idx != -1, "AssetBundleManager: SetAssetType: Not found: " + assetName);
		m_assetTypes[idx] = assetType;
	}

	/// <summary>
	/// Returns -1 when there is nothing to track, otherwise a fraction of bytes. The set of bundles
	/// still needed by non-async items, plus their unloaded dependencies, is compared with
	/// m_trackedBundles: new bundles add their sizes to the totals, and bundles no longer needed
	/// count as loaded.
	/// </summary>
	public float GetAssetProgress()
	{
		float progress = -1;
		if (m_loadQueue.Count != 0 && m_stateAssetBundles != null)
		{
			var realLoadQueue = m_loadQueue.FindAll(i => !i.IsAsync());
			
			var currentBundles = new List<string>();
			var variants = new List<string>();
			for (int i = 0; i < realLoadQueue.Count; i++)
			{
				string bn;
				if (realLoadQueue[i].assetIndex == -1)
				{
					bn = realLoadQueue[i].bundleName;
				}
				else
				{
					bn = m_bundleNames[realLoadQueue[i].assetIndex];
				}

				if (!currentBundles.Contains(bn) && m_loadedAssetBundles.Find(b => b.bundleName == bn) == null)
				{
					currentBundles.Add(bn);
					variants.Add(realLoadQueue[i].variant);
				}
			}
			
			// Dependencies appended here lie past the index being walked, so only the dependencies
			// listed for queued bundles are added. Each inherits the variant of the bundle that
			// needs it.
			for (int i = currentBundles.Count - 1; i >= 0; i--)
			{
				var idx = Array.IndexOf(m_assetBundles, currentBundles[i]);
				if (idx != -1 && !string.IsNullOrEmpty(m_assetBundleDependencies[idx]))
				{
					var deps = m_assetBundleDependencies[idx].Split(';');
					foreach (var dep in deps)
					{
						if (!currentBundles.Contains(dep) && m_loadedAssetBundles.Find(b => b.bundleName == dep) == null)
						{
							currentBundles.Add(dep);
							variants.Add(variants[i]);
						}
					}
				}
			}

			List<string> newlyAdded = new List<string>();
			List<string> newlyAddedVariants = new List<string>();
			// Splits the needed bundles into newly seen ones and ones already tracked.
			for (int i = currentBundles.Count - 1; i >= 0; i--)
			{
				if (!m_trackedBundles.Contains(currentBundles[i]))
				{
					newlyAdded.Add(currentBundles[i]);
					newlyAddedVariants.Add(variants[i]);
					currentBundles.RemoveAt (i);
					variants.RemoveAt(i);
				}
			}

			var removedBundles = new List<string>();
			for (int i = m_trackedBundles.Count - 1; i >= 0; i--)
			{
				if (!currentBundles.Contains(m_trackedBundles[i]))
				{
					removedBundles.Add (m_trackedBundles[i]);
					m_trackedBundles.RemoveAt (i);
				}
			}

			m_trackedBundles.AddRange(newlyAdded);

			// A bundle that left the needed set counts as loaded in full.
			for (int i = 0; i < removedBundles.Count; i++)
			{
				var idx = Array.IndexOf(m_assetBundles, removedBundles[i]);
				m_loadedSize += m_assetBundleSizes[idx];
			}

			for (int i = 0; i < newlyAdded.Count; i++)
			{
				var idx = Array.IndexOf(m_assetBundles, newlyAdded[i]);
				string url; int version;
				GetBundleURLAndVersion(!m_serverMode, newlyAdded[i], newlyAddedVariants[i], out url, out version);
				// Bundles that still need a download also feed the non-cached totals that dominate
				// the ratio.
				var cached = Caching.IsVersionCached(url, version);

				m_trackedSize += m_assetBundleSizes[idx];
				if (!cached)
				{
					m_ncTrackedSize += m_assetBundleSizes[idx];
					m_nonCachedBundles.Add(newlyAdded[i]);
				}
			}
			
			long cdlp, cdltot;
			GetProgressInBytes(out cdlp, out cdltot);
			// Cached bytes are weighted at a quarter. Example: one uncached 4000-byte bundle half
			// downloaded gives (0 + 2000) / (1000 + 4000) = 0.4.
			progress = m_trackedBundles.Count == 0 ? -1 :
				(float) (m_loadedSize / 4 + cdlp) / (float) (m_trackedSize / 4 + cdltot);
		}

		if (progress < 0)
		{
			ClearProgressTracking();
		}

		return progress;
	}

	/// <summary>
	/// Transforms z-value bundle level progress to actual byte values
	/// </summary>
	public void GetProgressInBytes(out long loadedSize, out long trackedSize)
	{
		// Non-cached bytes already finished plus the partial bytes of the current download, if it
		// is a non-cached bundle.
		long dlProgress = GetCurrentDownloadProgress(true);

		loadedSize = m_ncLoadedSize + dlProgress;
		trackedSize = m_ncTrackedSize;
	}

	/// <summary>
	/// Progress fraction times the bundle's size: 0.25 of an 8000-byte bundle gives 2000. With
	/// ncOnly set, bundles outside the non-cached list give 0.
	/// </summary>
	private long GetCurrentDownloadProgress(bool ncOnly)
	{
		long dlp = 0;
		if (m_download != null && String.IsNullOrEmpty(m_download.error))
		{
			int ncIdx = m_nonCachedBundles.FindIndex(b => b == m_downloadBundleName);
			if (!ncOnly || ncIdx != -1)
			{
				int idx = Array.IndexOf(m_assetBundles, m_downloadBundleName);
				if (idx != -1)
				{	// bytes
					dlp = (long) (m_download.progress * m_assetBundleSizes[idx]);
				}
			}
		}
		return dlp;
	}

	/// <summary>
	/// Parses the bundle state and sorts it by descending AssetVersion, so lookups by name find the
	/// newest entry. Setting the list also releases a waiting LoadAssets.
	/// </summary>
	public void SetAssetBundles(JSONArray jarray)
	{
		object list = null;
		SimpleObjectStream.ReadList(ref list, typeof(List<StateAssetBundle>), jarray);
		m_stateAssetBundles = (List<StateAssetBundle>)list;

		m_stateAssetBundles.Sort(
			delegate(StateAssetBundle a, StateAssetBundle b)
			{
				if (a.AssetVersion < b.AssetVersion)
				{
					return 1;
				}
				if (a.AssetVersion > b.AssetVersion)
				{
					return -1;
				}
				return 0;
			});
	}

	/// <summary>
	/// "*" matches every bundle.
	/// </summary>
	public string[] GetBundlesOfType(string type)
	{
		var list = new List<string>();
		for (int i = 0;i < m_assetBundles.Length;i++)
		{
			if (type == "*" || m_assetBundleTypes[i].Equals(type))
			{
				list.Add(m_assetBundles[i]);
			}
		}
		return list.ToArray();
	}

	public string[] GetBundlesWithTag(string tag)
	{
		var list = new List<string>();
		for (int i = 0;i < m_assetBundles.Length;i++)
		{
			if (m_assetBundleTags[i].Equals(tag))
			{
				list.Add(m_assetBundles[i]);
			}
		}
		return list.ToArray();
	}

	/// <summary>
	/// Resets all progress totals; GetAssetProgress calls it whenever it reports -1.
	/// </summary>
	public void ClearProgressTracking()
	{
		m_trackedBundles.Clear();
		m_nonCachedBundles.Clear();
		m_trackedSize = 0;
		m_ncTrackedSize = 0;
		m_loadedSize = 0;
		m_ncLoadedSize = 0;

		m_downloadBundleName = null;
	}
	
	/// <summary>
	/// Drops only Cache items. A loader already running finishes the item in hand.
	/// </summary>
	public void StopCaching()
	{
		for (int i = m_loadQueue.Count-1; i>=0; i--)
		{
			if (m_loadQueue[i].assetType == AssetType.Cache)
			{
				m_loadQueue.RemoveAt(i);
			}
		}
	}
	
	/// <summary>
	/// Expects the full variant string, e.g. "android_hd", and returns false until SetAssetBundles
	/// has run.
	/// </summary>
	public bool IsValidBundle(string bn, string variant)
	{
        bn = bn + "." + variant;
        if(m_stateAssetBundles != null)
		{
			var CDNBundle = m_stateAssetBundles.Find(b => b.Name == bn);
			return CDNBundle != null;
		}
		return false;
	}

	#endregion
}
