/*
 * Reads a promotion list for the configured app, platform and language, keeps the banner images on
 * disk, and mirrors the banner set into an optional CrossPromoUI. Init first applies the saved
 * list from the save file and then starts LoadServerList. A server list is applied by ParseData
 * only if its version is newer, and DownloadImages then fetches the images that are missing.
 * ParseData, AddBanner and RemoveAndDeleteBanner share the static banners list, dataVersion and
 * savePathRaw. Every list ParseData accepts is written back by Save in the line layout that Init
 * reads. Update restarts LoadServerList at a fixed interval once loading has finished.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using UnityEngine;
 
namespace CrossPromo
{
    public partial class CrossPromo : MonoBehaviour
    {
        /// <summary>
        /// Optional: the list is read and the banners are downloaded without it; Show, OnBackButton,
        /// LoadSingleBanner and GetBannerData need it.
        /// </summary>
        public CrossPromoUI ui;

        /// <summary>
        /// Unity creates the component through this constructor, so instance points at the last one
        /// created; Init and the other static calls depend on it.
        /// </summary>
        public CrossPromo()
        {
            instance = this;
        }
        /// <summary>
        /// Null until Init or AddBanner creates it; it is sorted with BannerInfo.Compare after each
        /// accepted list.
        /// </summary>
        public static List<BannerInfo> banners { get; protected set; }
        public static bool initialized { get; protected set; }
        /// <summary>
        /// Counts the banners whose isNew flag was set when the last list was applied; the same
        /// value goes to onNewBannerCountChanged.
        /// </summary>
        public static int numNewBanner { get; protected set; } = 0;
        public static bool deactivated { get; protected set; } = false;
        public static bool parentalMode
        {
            get
            {
                // Requires Init to have stored options, which are null before that.
                return options.parentalMode;
            }
        }
 
        public static void Deactivate()
        {
            deactivated = true;
            // Deactivating the GameObject stops Update and any running coroutine; Init clears the
            // flag and reactivates it.
            instance.gameObject.SetActive(false);
        }
 
        /// <summary>
        /// Returns false without touching state when no component exists or options are null;
        /// otherwise it resets the list, version and state, so a second call starts again from an
        /// empty banner list.
        /// </summary>
        public static bool Init(Options _options)
        {
            if (instance == null) {
                Debug.LogError("CrossPromo - Init(): not instantiated!");
                return false;
            }
 
            if (_options == null) {
                Debug.LogError("CrossPromo - Init(): empty options!");
                return false;
            }
 
            options = _options;
            banners = new List<BannerInfo>();
            deactivated = false;
            updateCounter = options.refreshInterval + 1.0f;
            instance.gameObject.SetActive(true);
            state = LoadingState.init;
            // With the version at 0, a saved list with any version above zero is accepted by
            // ParseData.
            dataVersion = 0;
            languageRequested = options.language.ToLower();
            // Keeps the folder part including the last '/': "data/crosspromo.sav" gives "data/". A
            // path without '/' gives an empty prefix, because LastIndexOf returns -1 and -1 + 1 is
            // 0.
            savePathRaw = string.IsNullOrEmpty(options.pathSaveFile) ? string.Empty : options.pathSaveFile.Substring(0, options.pathSaveFile.LastIndexOf('/') + 1);
 
            if (instance.ui != null) {
                instance.ui.Init(options);
            }
 
            // The save file is read before the download starts, so saved banners whose image files
            // exist are available at once; the server list then applies only if its version is
            // higher.
            if (!string.IsNullOrEmpty(options.pathSaveFile) && File.Exists(options.pathSaveFile))
            {
                string content;
                // UTF-16, the same encoding Save writes with.
                using (StreamReader sr = new StreamReader(options.pathSaveFile, System.Text.Encoding.Unicode))
                {
                    content = sr.ReadToEnd();
                }
 
                ParseData(content, true);
            }
 
            instance.StartCoroutine(instance.LoadServerList());
            // initialized is set as soon as the coroutine has started; it does not wait for the
            // server list.
            initialized = true;
            return true;
        }
 
        /// <summary>
        /// Tries the requested language, then falls back step by step (e.g. "de-de", "de", "en");
        /// it stops at the first list it takes, or when fallback returns null.
        /// </summary>
        IEnumerator LoadServerList()
        {
            state = LoadingState.loadingServerList;
            Debug.Log("CrossPromo: LoadServerList");
            string language = options.language;
 
            // Each failed attempt moves to the next fallback language, so the loop ends after a
            // few passes (three for "de-de"), long before the bound.
            for (int i = 0; i < 9999; ++i) {
                // Polls every 2 seconds while the device reports no network, so nothing is
                // requested offline.
                while (Application.internetReachability == NetworkReachability.NotReachable) {
                    yield return new WaitForSeconds(2.0f);
                }
                string url = GetListUrl(options.id, options.platform, language);
                var www = new WWW(url);
                yield return www;
                // A list that is not newer than dataVersion also makes ParseData return false, so
                // it is handled like a failed download and the next fallback language is tried.
                if (string.IsNullOrEmpty(www.error) && ParseData(www.text, false)) {
                    languageUsed = language;
                    state = LoadingState.upToDate;
                    instance.StartCoroutine(DownloadImages());
                    break;
                } else {
                    language = GetFallbackLanguage(language);
                    if (string.IsNullOrEmpty(language)) {
                        // When the fallback chain ends, state still becomes upToDate, so Update
                        // keeps scheduling refreshes.
                        state = LoadingState.upToDate;
                        break;
                    }
                }
            }
        }
 
        IEnumerator DownloadImages()
        {
            state = LoadingState.loadingBanner;
            Debug.Log("CrossPromo: DownloadBanner");
            for (int i = 0; i < banners.Count; ++i) {
                while (Application.internetReachability == NetworkReachability.NotReachable) {
                    yield return new WaitForSeconds(2.0f);
                }
                // Images are stored under a version-prefixed name, so a file that already exists
                // means this banner version is present and is skipped.
                string filename = GetBannerSavePath(banners[i].name, banners[i].version);
                if (File.Exists(filename)) {
                    continue;
                }
                const int maxTries = 10;
                // Up to 10 tries per banner. If all of them fail, the banner stays in the list
                // without an image file and the loop moves on to the next one.
                for (int tries = 0; tries < maxTries; ++tries) {
                    while (Application.internetReachability == NetworkReachability.NotReachable) {
                        yield return new WaitForSeconds(2.0f);
                    }
                    var www = new WWW(banners[i].originalURL);
                    yield return www;
                    if (string.IsNullOrEmpty(www.error)) {
                        // The image is re-encoded as PNG whatever format was downloaded.
                        var bytes = www.texture.EncodeToPNG();
                        File.WriteAllBytes(filename, bytes);
                        // CrossPromoUI.AddBanner refused this banner while its file was missing,
                        // so the banner reaches the UI here.
                        if (ui != null) {
                            ui.AddBanner(banners[i].name, banners[i].link, filename, banners[i].index);
                        }
                        break;
                    }
                }
            }
            state = LoadingState.upToDate;
            yield return null;
        }
 
        static float updateCounter = 0.0f;
         
        void Update()
        {
            // refreshCounter only grows while no load is running, so the interval counts from the
            // end of the previous load; a refreshInterval of 0 or less disables refreshing. For
            // example, 300 restarts the list load after 300 idle seconds.
            if (state == LoadingState.upToDate && options != null && options.refreshInterval > 0) {
                refreshCounter += Time.deltaTime;
                if (refreshCounter > options.refreshInterval) {
                    instance.StartCoroutine(instance.LoadServerList());
                    refreshCounter = 0;
                }
            }
        }
 
        /// <summary>
        /// Expects a first line "version" or "version|language" followed by banner lines. It
        /// returns true only when the list was applied and saved.
        /// </summary>
        static bool ParseData(string _data, bool _local)
        {
            // Rejects anything under 5 characters or containing an html tag, so an HTML page
            // returned in place of the list is not parsed.
            if (string.IsNullOrEmpty(_data) || _data.Length < 5 || _data.Contains("<html>")) {
                Debug.LogWarning((_local ? "CrossPromo: local data empty" : "CrossPromo: server data empty"));
                return false;
            }
 
            // Carriage returns are removed so that CRLF and LF text split into the same lines.
            string[] strings = _data.Replace("\r", string.Empty).Split('\n');
            if (strings.Length < 2) {
                Debug.LogWarning((_local ? "CrossPromo: local data lines missing" : "CrossPromo: server data lines missing"));
                return false;
            }
 
            string[] firstLine = strings[0].Split('|');
            // A first field that is no number is rejected; the version must be strictly greater
            // than the current one to apply.
            long version;
            if (!long.TryParse(firstLine[0], out version) || version <= dataVersion) {
                return false;
            }
 
            // Only the save file supplies the language that was last used; server lists do not.
            if (_local) {
                if (firstLine.Length < 2) {
                    Debug.LogWarning("CrossPromo: language missing in savefile!");
                } else {
                    languageUsed = firstLine[1];
                }
            }
             
            // Mark step: every known banner is set to -1. AddBanner gives each banner that is
            // still listed its line number, and the loop further down removes the rest and deletes
            // their files.
            for (int i = 0; i < banners.Count; ++i) {
                banners[i].index = -1;
            }
             
            // The line number i, starting at 1, becomes the banner's index and its sibling
            // position in the UI.
            for (int i = 1; i < strings.Length; ++i) {
                if (string.IsNullOrEmpty(strings[i])) {
                    continue;
                }
                var lineData = strings[i].Trim().Split('|');
                // Lines with three or more fields use the save layout link|url|name|version and
                // are added as local, so they are kept only if their image file exists. Shorter
                // lines are link|url, and name and version come from the url.
                if (lineData.Length >= 3) {
                    AddBanner(lineData[2], lineData.Length >= 4 ? Convert.ToInt64(lineData[3]) : 0, lineData[0].Trim(), lineData[1], i, true);
                } else {
                    string name = string.Empty;
                    long bannerVersion = 0;
                    if (GetBannerDataFromPath(lineData[1], ref name, ref bannerVersion)) {
                        AddBanner(name, bannerVersion, lineData[0].Trim(), lineData[1], i, false);
                    }
                }
            }
             
            // Runs backwards because RemoveAndDeleteBanner shrinks the list.
            for (int i = banners.Count - 1; i >= 0; --i) {
                if (banners[i].index < 0) {
                    RemoveAndDeleteBanner(banners[i].name, banners[i].version);
                }
            }
             
            // dataVersion changes only after the list has been applied, so a rejected list leaves
            // it as it was.
            dataVersion = version;
 
            numNewBanner = 0;
            for (int i = 0; i < banners.Count; ++i) {
                if (banners[i].isNew) {
                    ++numNewBanner;
                }
            }
            // The sort affects only this list; the order in the UI comes from the sibling indices.
            banners.Sort(new Comparison<BannerInfo>(BannerInfo.Compare));
            // Fires on every accepted list, even when the count has not changed.
            onNewBannerCountChanged(numNewBanner);
 
            Save();
            return true;
        }
 
        static void AddBanner(string _name, long _version, string _link, string _originalUrl, int _index, bool _local)
        {
            // The name becomes part of a file path in GetBannerSavePath, so names with separators
            // or invalid characters are refused.
            if (!IsPlainFileName(_name)) {
                Debug.LogWarning("CrossPromo: invalid banner name: " + _name);
                return;
            }

            if (banners == null) {
                banners = new List<BannerInfo>();
            }
             
            bool isLocal = _local;
            // An existing entry with the same name and an equal or higher version is kept and only
            // receives the new index and link; its isNew flag then means its image file is still
            // missing.
            for (int i = 0; i < banners.Count; ++i) {
                if (string.Equals(banners[i].name, _name)) {
                    if (banners[i].version >= _version) {
                        banners[i].index = _index;
                        banners[i].link = _link;
                        if (instance.ui != null) {
                            instance.ui.SetIndex(_name, _index, _link);
                        }
                        banners[i].isNew = !File.Exists(GetBannerSavePath(_name, banners[i].version));
                        return;
                    } else {
                        // An older version is removed together with its image file; the newer
                        // version is added below but is not marked new, because isLocal becomes
                        // true.
                        RemoveAndDeleteBanner(_name, banners[i].version);
                        isLocal = true;
                        break;
                    }
                }
            }
             
            // A local entry whose image file is missing is dropped rather than added.
            if (_local && !File.Exists(GetBannerSavePath(_name, _version))) {
                return;
            }
            // isNew is true only for banners first seen in a server list.
            banners.Add(new BannerInfo(_name, _version, _link, _originalUrl, _index, !isLocal));
            if (instance.ui != null) {
                // The UI refuses the banner until its image exists, so a newly listed banner is
                // added to the UI later by DownloadImages.
                instance.ui.AddBanner(_name, _link, GetBannerSavePath(_name, _version), _index);
            }
        }
 
        /// <summary>
        /// Removes only the first entry with that name. Both callers pass that entry's own version,
        /// so its image file is the one deleted.
        /// </summary>
        static void RemoveAndDeleteBanner(string _name, long _version)
        {
            for (int i = 0; i < banners.Count; ++i) {
                if (string.Equals(banners[i].name, _name)) {
                    if (instance.ui != null) {
                        instance.ui.RemoveBanner(_name);
                    }
                    var filename = GetBannerSavePath(_name, _version);
                    if (File.Exists(filename)) {
                        File.Delete(filename);
                    }
                    banners.RemoveAt(i);
                    break;
                }
            }
        }
 
        /// <summary>
        /// Rewrites the whole file: the first line is dataVersion|language, followed by one
        /// link|originalURL|name|version line per banner in sorted order, which is the layout
        /// ParseData reads back as local lines.
        /// </summary>
        static void Save()
        {
            if (string.IsNullOrEmpty(options.pathSaveFile)) {
                return;
            }
            File.Delete(options.pathSaveFile);
            using (var sw = new StreamWriter(options.pathSaveFile, false, System.Text.Encoding.Unicode))
            {
                sw.Write(dataVersion.ToString() + "|" + options.language + "\n");
                for (int i = 0; i < banners.Count; ++i) {
                    sw.Write(banners[i].link + "|" + banners[i].originalURL + "|" + banners[i].name + "|" + banners[i].version.ToString() + "\n");
                }
            }
        }
 
        static string GetFallbackLanguage(string _language)
        {
            if (string.IsNullOrEmpty(_language) || string.Equals(_language, "en")) {
                return null;
            }
             
            // "pt-br" gives "pt", a tag without '-' gives "en", and "en" itself gives null, which
            // ends the chain.
            int minusIndex = _language.IndexOf('-');
            string newLanguage = string.Empty;
            if (minusIndex < 0) {
                newLanguage = "en";
            } else {
                newLanguage = _language.Substring(0, minusIndex);
            }
             
            Debug.Log("CrossPromo: GetFallbackLanguage(" + _language + "): " + newLanguage);
            return newLanguage;
        }
         
        static string GetListUrl(string _appid, PlatformID _platform, string _language)
        {
            if (_platform == PlatformID.undef) {
                return string.Empty;
            } else {
                // An empty options.serverURL falls back to the default. For example, id "app1",
                // language "de" and google give the base followed by "app1_de_googleplay.txt"; an
                // unmatched platform returns empty.
                string url = (string.IsNullOrEmpty(options.serverURL) ? serverURL : options.serverURL) + _appid + "_" + _language;
                switch (_platform) {
                    case PlatformID.ios: return url + "_apple_appstore.txt";
                    case PlatformID.google: return url + "_googleplay.txt";
                    case PlatformID.amazon: return url + "_amazon_app_store.txt";
                    case PlatformID.opera: return url + "_opera.txt";
                    case PlatformID.samsung: return url + "_samsung.txt";
                    case PlatformID.windows: return url + "_windows.txt";
                    case PlatformID.windowsPhone: return url + "_windows_phone.txt";
                }
            }
            return string.Empty;
        }
 
        static bool GetBannerDataFromPath(string _url, ref string _name, ref long _version)
        {
            if (string.IsNullOrEmpty(_url)) {
                Debug.Log("CrossPromo: empty banner url!");
                return false;
            }
            // Every "png" becomes "jpg", so "a/b/ad.png?12" gives the name "ad.jpg" and the
            // version 12.
            _url = _url.Replace("png", "jpg");                  //ignore datatype
            int sp = _url.LastIndexOf('/');
            int qm = _url.LastIndexOf('?');
            // Both '/' and '?' must be present, otherwise the line yields no banner.
            if (sp < 0 || qm < 0) {
                return false;
            }
            _name = _url.Substring(sp + 1, qm - sp - 1);        //get filename
            _version = Convert.ToInt64(_url.Substring(qm + 1)); //get version
            return true;
        }
 
        static bool IsPlainFileName(string _name)
        {
            // Accepts only a single non-empty path segment: "ad.jpg" passes, while "img/ad.jpg"
            // fails, as do names with characters that are invalid on the current OS.
            return !string.IsNullOrEmpty(_name)
                && _name.IndexOfAny(Path.GetInvalidFileNameChars()) < 0
                && _name.IndexOf('/') < 0
                && _name.IndexOf('\\') < 0
                && !string.Equals(Path.GetFileName(_name), string.Empty)
                && string.Equals(Path.GetFileName(_name), _name);
        }

        static string GetBannerSavePath(string _name, long _version)
        {
            // For example, "data/" + "12" + "_" + "ad.jpg" gives "data/12_ad.jpg"; a new version
            // therefore gets a separate file.
            return savePathRaw + _version.ToString() + "_" + _name;
        }
 
        public static void OnFacebook()
        {
            Debug.Log("loading facebook link directly in browser on android");
            // Requires Init; opens the browser URL from the options.
            Application.OpenURL(options.urlFacebookBrowser); 
        }
 
        public static void Show(bool _show)
        {
            if (!initialized) {
                Debug.LogWarning("CrossPromo: Show() - CrossPromo not initialized!");
                return;
            }
            instance.ui.Show(_show);
        }
 
        /// <summary>
        /// Returns true when the panel took the back press, and false when not initialized or when
        /// the panel is hidden.
        /// </summary>
        public static bool OnBackButton()
        {
            if (!initialized) {
                Debug.LogWarning("CrossPromo: Show() - CrossPromo not initialized!");
                return false;
            }
            return instance.ui.OnBackButton();
        }
 
        public static RetVal LoadSingleBanner(ref Texture2D _texture, ref string _link, ref string _name)
        {
            if (!initialized) {
                return RetVal.notInitialized;
            } else {
                // CrossPromoUI picks a random banner and fills in its link and name.
                return instance.ui.LoadSingleBanner(ref _texture, ref _link, ref _name);
            }
        }
         
        public static RetVal LoadSingleBanner(ref Sprite _sprite, ref string _link, ref string _name)
        {
            if (!initialized) {
                return RetVal.notInitialized;
            }
            Texture2D texture = null;
            RetVal retVal = instance.ui.LoadSingleBanner(ref texture, ref _link, ref _name);
            // A failed load passes its code through and leaves _sprite unchanged; on success the
            // sprite covers the whole texture and has a centered pivot.
            if (retVal != RetVal.success || texture == null) {
                return retVal;
            } 
            _sprite = Sprite.Create(texture, new Rect(0, 0, texture.width, texture.height), new Vector2(0.5f, 0.5f));
            return (_sprite == null ? RetVal.unityError : RetVal.success);
        }
 
        //load all banner example
        public static BannerData[] GetBannerData()
        {
            // Returns null before Init. Each element's sprite stays null if its image fails to
            // load, and isNew is cleared on every banner, so a later call reports none as new.
            if (banners == null) {
                return null;
            }
            var bannerData = new BannerData[banners.Count];
            for (int i = 0; i < banners.Count; i++) {
                bannerData[i] = new BannerData(banners[i].name, null, banners[i].link, banners[i].isNew);
                instance.ui.LoadSprite(ref bannerData[i].sprite, GetBannerSavePath(banners[i].name, banners[i].version));
                banners[i].isNew = false;
            }
            return bannerData;
        }
    }
}
