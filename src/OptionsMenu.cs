/*
 * Static front end for a menu object that persists across scenes. Init needs the instance from
 * Awake; it keeps the object alive across scene loads, activates it, stores a click callback and
 * initializes the UI. SetState forwards states to the UI only after Init has succeeded. ShowPolicy
 * opens a policy page chosen by the active locale and then fires the callback.
 */
using UnityEngine;

public class OptionsMenu : MonoBehaviour
{
    public enum PlatformID
    {
        undef,
        ios,
        google,
        amazon,
        opera,
        samsung,
        windows,
        windowsPhone
    }

    /// <summary>
    /// Used when the active locale contains "de"; urlPolicy serves every other locale.
    /// </summary>
    static string urlPolicyDE = "http://www.publisher.example/de/datenschutz/";
    static string urlPolicy = "http://www.publisher.example/en/privacy-policy/";

    public OptionsMenuUI ui;
    public static bool initialized { get; protected set; }

    public enum State
    {
        hide,
        start,
        full
    }

    public delegate void StandardDelegate();

    static OptionsMenu instance;
    static StandardDelegate onButtonClickCallback;

    void Awake()
    {
        instance = this;
    }
 
    public static bool Init(StandardDelegate _onButtonClickCallback)
    { 
        if (instance == null)
        {
            Debug.LogError("Config - Init(): not instantiated!");
            // Calling Init before Awake fails and leaves initialized false, so later SetState
            // calls only warn.
            return false;
        }

        DontDestroyOnLoad(instance.gameObject);
        instance.gameObject.SetActive(true);
        onButtonClickCallback = _onButtonClickCallback;

        Debug.Log("Config - Init()!");

        if (instance.ui != null)
        {
            instance.ui.Init();
        }

        initialized = true;
        return true;    
    }

    public static void SetState(State _state)
    {
        if (!initialized)
        {
            Debug.LogWarning("Config: SetState() - Config not initialized!");
            return;
        }
        Debug.LogWarning("Config: SetState - " + _state.ToString());
        if (instance.ui != null)
        {
            instance.ui.SetState(_state);
        }
    }

    public static void ShowPolicy()
    {
        // A substring test: any locale containing "de", such as "de-DE", selects the first page.
        Application.OpenURL((LocaManager.activeLocale.Contains("de") ? urlPolicyDE : urlPolicy));

        if (onButtonClickCallback != null)
            onButtonClickCallback();
    }
}
