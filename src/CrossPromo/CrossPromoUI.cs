/*
 * Shows downloaded banners as copies of a prefab under bannerGroup and handles clicks, the back
 * button and the parental popup through the animator bools "show" and "popup". CrossPromo calls
 * AddBanner, SetIndex and RemoveBanner to keep the uiBanner list in step with its own list.
 * Textures are read from the saved files only while the panel is shown and are cleared when it is
 * hidden. LoadTexture also serves the single-banner and sprite calls.
 */
using System;
using System.Collections.Generic;
using System.IO;
using UnityEngine;
using UnityEngine.UI;
 
namespace CrossPromo
{
    /// <summary>
    /// Per banner: the created object, its CrossPromoBanner, the image path, the link, and whether
    /// its sprite is loaded.
    /// </summary>
    public class uiBanner
    {
        public string name;
        public GameObject obj;
        public CrossPromoBanner banner;
        public string path;
        public string link;
        public bool loaded;
 
        public uiBanner(string _name, string _link, string _path)
        {
            name = _name;
            link = _link;
            path = _path;
        }
    }
     
    public class CrossPromoUI : MonoBehaviour
    {
        public Text textTitleBanner;
        public CrossPromoPopup popup;
        public Animator animator;
        public GameObject objBtnFacebook;
        public GameObject objBtnExit;
        public Transform bannerGroup;
        public GameObject bannerPrefab;

        List<uiBanner> banners = new List<uiBanner>();
        string selectedLink = null;
        Options options = null;
  
        public void Init(Options _options)
        {
            options = _options;
            // The prefab stays hidden as a template; each copy is activated in AddBanner.
            bannerPrefab.SetActive(false);

            popup.Init(_options);
            // Closing the popup clears only the "popup" bool and leaves the panel shown.
            popup.onCloseButton += OnClosePopup;
            textTitleBanner.font = _options.fontTitleBanner;
            textTitleBanner.text = _options.textTitleBanner;
        }
         
        public bool AddBanner(string _name, string _link, string _path, int _index)
        {
            // Refuses the banner until its image file exists; CrossPromo calls again once the
            // download has finished.
            if (!File.Exists(_path)) {
                return false;
            }
            var uibanner = new uiBanner(_name, _link, _path);
            uibanner.obj = Instantiate(bannerPrefab);
            uibanner.banner = uibanner.obj.GetComponent<CrossPromoBanner>();
            uibanner.banner.link = _link;
            uibanner.obj.SetActive(true);
            // Passing false keeps the prefab's local layout inside the group.
            uibanner.obj.transform.SetParent(bannerGroup, false);
            uibanner.obj.name = _name;
            // The sibling position is the banner's line number in the list.
            uibanner.obj.transform.SetSiblingIndex(_index);
            banners.Add(uibanner);

            // While the panel is visible, the new banner's texture is loaded at once.
            if (animator.GetBool("show")) {
                LoadBanner();
            }
            return true;
        }

        public void SetIndex(string _name, int _index, string _link)
        {
            for (int i = 0; i < banners.Count; ++i) {
                if (string.Equals(_name, banners[i].name)) {
                    banners[i].link = _link;
                    banners[i].banner.link = _link;
                    banners[i].obj.transform.SetSiblingIndex(_index);
                    break;
                }
            }
        }
         
        public void RemoveBanner(string _name)
        {
            for (int i = 0; i < banners.Count; ++i) {
                if (string.Equals(_name, banners[i].name)) {
                    Destroy(banners[i].obj);
                    banners.RemoveAt(i);
                    break;
                }
            }
        }
         
        public bool OnBackButton()
        {
            if (!animator.GetBool("show")) {
                return false;
            }
            // An open popup is closed first; only a second press hides the panel.
            if (animator.GetBool("popup")) {
                animator.SetBool("popup", false);
            } else {
                animator.SetBool("show", false);
            }
            return true;
        }

        public void OnClosePopup()
        {
            animator.SetBool("popup", false);
        }

        public void OnClick(GameObject _obj) {
            if (_obj == objBtnExit) {
                animator.SetBool("show", false);
            } else if (_obj == objBtnFacebook) {
                // In parental mode the Facebook page is reached through the popup with an empty
                // link.
                if (options.parentalMode) {
                    animator.SetBool("popup", true);
                    popup.SetLink(string.Empty);
                } else {
                    CrossPromo.OnFacebook();
                }
            } else {
                var bannerScript = _obj.GetComponent<CrossPromoBanner>();
                if (bannerScript != null) {
                    selectedLink = bannerScript.link;
                    if (options.parentalMode) {
                        animator.SetBool("popup", true);
                        popup.SetLink(selectedLink);
                    } else {
                        if (string.IsNullOrEmpty(selectedLink)) {
                            CrossPromo.OnFacebook();
                        } else {
                            Application.OpenURL(selectedLink);
                        }
                    }
                }
            }
            // Fires on every click, including Exit and clicks on objects without a banner.
            CrossPromo.onButtonClick();
        }

        public void Show(bool _show)
        {
            if (_show) {
                LoadBanner();
            } else {
                UnloadBanner();
            }
             
            animator.SetBool("show", _show);
        }

        /// <summary>
        /// The Texture2D is created empty first; LoadTexture replaces it only when the file reads
        /// without error, and the replaced one is destroyed.
        /// </summary>
        public void LoadBanner()
        {
            for (int i = 0; i < banners.Count; ++i) {
                if (banners[i].loaded) {
                    continue;
                }
                Texture2D placeholder = new Texture2D(2, 2, TextureFormat.ARGB32, false);
                Texture2D texture = placeholder;
                LoadTexture(ref texture, banners[i].path);
                // If the file is missing or unreadable, the 2x2 placeholder itself becomes the
                // sprite.
                if (texture != placeholder) {
                    Destroy(placeholder);
                }
                banners[i].banner.imgBanner.sprite = Sprite.Create(texture, new Rect(0, 0, texture.width, texture.height), new Vector2(0.5f, 0.5f));
                banners[i].loaded = true;
            }
        }

        public void UnloadBanner()
        {
            for (int i = 0; i < banners.Count; ++i) {
                banners[i].banner.imgBanner.sprite = null;
                banners[i].loaded = false;
                Resources.UnloadUnusedAssets();
            }
        }

        public RetVal LoadSingleBanner(ref Texture2D _texture, ref string _link, ref string _name)
        {
            if (banners.Count < 1) {
                return RetVal.noBannersAvailable;
            }
            // The upper bound is exclusive for ints, so the index runs from 0 to Count - 1.
            int i = UnityEngine.Random.Range(0, banners.Count);
            _link = banners[i].link;
            _name = banners[i].name;
            return LoadTexture(ref _texture, banners[i].path);
        }

        RetVal LoadTexture(ref Texture2D _texture, string _path)
        {
            if (!File.Exists(_path)) {
                return RetVal.fileNotFound;
            }

            byte[] textureBytes;
            try {
                textureBytes = File.ReadAllBytes(_path);
            } catch (Exception e) {
                Debug.LogError("CrossPromoUI.LoadTexture(): exception: " + e);
                return RetVal.loadTextureError;
            }

            if (textureBytes == null || textureBytes.Length < 0) {
                return RetVal.loadTextureError;
            }
             
            // LoadImage resizes this 2x2 texture to the image's size; when decoding fails, the new
            // texture has still replaced the caller's.
            _texture = new Texture2D(2, 2, TextureFormat.ARGB32, false);
            return (_texture.LoadImage(textureBytes) ? RetVal.success : RetVal.loadTextureFailed);
        }

        public RetVal LoadSprite(ref Sprite _sprite, string _path)
        {
            Texture2D texture = null;
            RetVal retval = LoadTexture(ref texture, _path);
            if (retval != RetVal.success) {
                return retval;
            }
            _sprite = Sprite.Create(texture, new Rect(0, 0, texture.width, texture.height), new Vector2(0.5f, 0.5f));
            return (_sprite == null ? RetVal.unityError : RetVal.success);
        }
    }
}
