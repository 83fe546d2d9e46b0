/*
 * Detects device traits and loads safe-area settings for the UI. A lazily found or created
 * persistent singleton caches the screen aspect and model checks in nullable fields on first read.
 * Once PluginManager reports ready, it reads remote parameters to set allowed autorotation, the
 * status bar, and the padding and scale overrides. Readers such as SafeAreaCanvas and
 * SafeAreaStretch get an override when one parsed and the public default otherwise. They subscribe
 * to SafeAreaInitDoneEvent, which fires only when at least one padding or the multiplier parsed.
 */
using UnityEngine;
using System.Linq;
using System.Globalization;
using System.Collections.Generic;
using UnityEngine.Events;
using UnityEngine.UI;

public class SafeAreaController : MonoBehaviour
{
	public static SafeAreaController Instance
	{
		get
		{
			// Prefers a controller already in the scene, otherwise builds one that survives scene
			// loads, and later calls reuse the cached instance.
			if (instance == null)
			{
				instance = FindObjectOfType(typeof(SafeAreaController)) as SafeAreaController;
				if (instance == null)
				{
					GameObject obj = new GameObject("SafeAreaController");
					DontDestroyOnLoad(obj);
					instance = obj.AddComponent<SafeAreaController>();
				}
			}

			return instance;
		}
	}

	public float AspectRation
	{
		get {
			// The -1 sentinel marks the value as uncomputed. The value is the short side over the
			// long side whatever the orientation, so 1125x2436 gives about 0.462, and it is not
			// recomputed if the screen size changes later.
			if (aspectRation < 0) {
				if (Screen.width < Screen.height) {
					aspectRation = (float)Screen.width / Screen.height;
				} else {
					aspectRation = (float)Screen.height / Screen.width;
				}
			}
			return aspectRation;
		}
	}

	public bool IsPhoneWithEars
	{
		get
		{
			return IsOppoR15 || IsVivoX21 || IsVivoY85 || IsHuaweiP20;
		}
	}

	public bool IsWideDevice
	{
		get
		{
			if (!_IsWideDevice.HasValue)
			{
				// Below 0.56 counts as wide: 1080x1920 gives 0.5625 and is not wide, while
				// 1125x2436 gives about 0.462 and is.
				_IsWideDevice = AspectRation < 0.56f;
			}

			return _IsWideDevice.Value;
		}
	}

	public bool IsOppoR15
	{
		get
		{
			if (!_IsOppoR15.HasValue)
			{
                // Uses a case-insensitive substring match on the model name, cached after the
                // first read, and both the brand part and the model part must appear.
                _IsOppoR15 = SystemInfo.deviceModel.ToLower().Contains("oppo")
                    && (SystemInfo.deviceModel.ToLower().Contains("pacm00") || SystemInfo.deviceModel.ToLower().Contains("pact00"));
			}

			return _IsOppoR15.Value;
		}
	}

	public bool IsVivoX21
	{
		get
		{
			if (!_IsVivoX21.HasValue)
			{
                _IsVivoX21 = SystemInfo.deviceModel.ToLower().Contains("vivo") && SystemInfo.deviceModel.ToLower().Contains("x21");
			}

			return _IsVivoX21.Value;
		}
	}

	public bool IsVivoY85
	{
		get
		{
			if (!_IsVivoY85.HasValue)
			{
                _IsVivoY85 = SystemInfo.deviceModel.ToLower().Contains("vivo") && SystemInfo.deviceModel.ToLower().Contains("y85");
			}

			return _IsVivoY85.Value;
		}
	}

	public bool IsHuaweiP20
	{
		get
		{
			if (!_IsHuaweiP20.HasValue)
			{
                _IsHuaweiP20 = SystemInfo.deviceModel.ToLower().Contains("huawei") && SystemInfo.deviceModel.ToLower().Contains("p20");
			}

			return _IsHuaweiP20.Value;
		}
	}
    
    public bool IsIphone8
    {
        get
        {
            if (!_IsIphone8.HasValue)
            {
                // These checks compare the raw model identifier exactly, so case and spacing must
                // match.
                _IsIphone8 = SystemInfo.deviceModel == "iPhone10,1" || SystemInfo.deviceModel == "iPhone10,4";
            }

            return _IsIphone8.Value;
        }
    }
    
    public bool IsIphone8Plus
    {
        get
        {
            if (!_IsIphone8Plus.HasValue)
            {
                _IsIphone8Plus = SystemInfo.deviceModel == "iPhone10,2" || SystemInfo.deviceModel == "iPhone10,5";
            }

            return _IsIphone8Plus.Value;
        }
    }
    
    public bool IsIphoneX
    {
        get
        {
            if (!_IsIphoneX.HasValue)
            {
                _IsIphoneX = SystemInfo.deviceModel == "iPhone10,3" || SystemInfo.deviceModel == "iPhone10,6";
            }

            return _IsIphoneX.Value;
        }
    }
    
    public bool IsIphoneXS
    {
        get
        {
            if (!_IsIphoneXS.HasValue)
            {
                _IsIphoneXS = SystemInfo.deviceModel == "iPhone11,2";
            }

            return _IsIphoneXS.Value;
        }
    }

    public bool IsIphoneXSMax
    {
        get
        {
            if (!_IsIphoneXSMax.HasValue)
            {
                _IsIphoneXSMax = SystemInfo.deviceModel == "iPhone11,4" || SystemInfo.deviceModel == "iPhone11,6";
            }

            return _IsIphoneXSMax.Value;
        }
    }

    public bool IsIphoneXR
    {
        get
        {
            if (!_IsIphoneXR.HasValue)
            {
                _IsIphoneXR = SystemInfo.deviceModel == "iPhone11,8";
            }

            return _IsIphoneXR.Value;
        }
    }
    
	public Vector2 iPhoneXHorizontalPadding
	{
		get
		{
			// Returns the override parsed in Init if there is one, else the public default, which
			// can be set in the Inspector.
			if (_iPhoneXHorizontalPadding.HasValue)
			{
				return _iPhoneXHorizontalPadding.Value;
			}
			
			return iPhoneXHorizontalDefaultPadding;
		}
	}

	public Vector2 iPhoneXVerticalPadding
	{
		get
		{
			if (_iPhoneXVerticalPadding.HasValue)
			{
				return _iPhoneXVerticalPadding.Value;
			}

			return iPhoneXVerticalDefaultPadding;
		}
	}

	public float DownScaleMultiplier
	{
		get
		{
			if (_DownScaleMultiplier.HasValue)
			{
				return _DownScaleMultiplier.Value;
			}

			return defaultDownScaleMultiplier;
		}
	}

	private static SafeAreaController instance;

	// SafeArea
	public UnityEvent SafeAreaInitDoneEvent = new UnityEvent();
	/// <summary>
	/// Both separators are accepted for lists and padding pairs, so 0;44 and 0:44 parse the same.
	/// </summary>
	private char[] splitChars = { ';', ':' };
	public const string IPHONE_X_ORIENTATIONS = "GAME_IPHONE_X_ORIENTATIONS";
	public const string IPHONE_X_STATUSBAR = "GAME_IPHONE_X_STATUSBAR";
	
	private float aspectRation = -1;
	
	private bool? _IsWideDevice = null;
	
	private bool? _IsOppoR15 = null;
	private bool? _IsVivoX21 = null;
	private bool? _IsVivoY85 = null;
	private bool? _IsHuaweiP20 = null;
	
	private bool? _IsIphone8 = null;
	private bool? _IsIphone8Plus = null;
	private bool? _IsIphoneX = null;
    private bool? _IsIphoneXS = null;
    private bool? _IsIphoneXSMax = null;
    private bool? _IsIphoneXR = null;
	
	public const string IPHONE_X_HORIZONTAL_PADDING_KEY = "GAME_IPHONE_X_HORIZONTAL_PADDING";
	public Vector2 iPhoneXHorizontalDefaultPadding = new Vector2(0, 0);
	private Vector2? _iPhoneXHorizontalPadding = null;

	public const string IPHONE_X_VERTICAL_PADDING_KEY = "GAME_IPHONE_X_VERTICAL_PADDING";
	public Vector2 iPhoneXVerticalDefaultPadding = new Vector2(110, 55);
	private Vector2? _iPhoneXVerticalPadding = null;

	public const string IPHONE_X_DOWN_SCALE_MULTIPLIER_KEY = "GAME_IPHONE_X_DOWN_SCALE_MULTIPLIER";
	public float defaultDownScaleMultiplier = 1;
	private float? _DownScaleMultiplier = null;

	private void OnDestroy()
    {
        PluginManager.PluginManagerIsReadyEvent -= Init;
    }

    private void Awake()
    {
        // Init must wait for PluginManager's parameters. If they are already available it runs
        // now, otherwise it runs on the ready event, which Init then unsubscribes from so it runs
        // only once.
        if (PluginManager.IsPluginManagerReady)
        {
            Init();
        }
        else
        {
            PluginManager.PluginManagerIsReadyEvent += Init;
        }
    }
    
	private void Init() {
		PluginManager.PluginManagerIsReadyEvent -= Init;

		string src = PluginManager.GetParameter(IPHONE_X_ORIENTATIONS);
		if (!string.IsNullOrEmpty(src)) {
			List<string> list = new List<string>();
			// Tokens are lowercased and trimmed, and once this parameter is non-empty each of the
			// four autorotate flags is set to whether its token appears, so Portrait;
			// LandscapeLeft disables upside-down and landscape right.
			string[] arr = src.Split(splitChars);
			for (int i = 0; i < arr.Length; i++)
			{
				list.Add(arr[i].ToLower().Trim());
			}
			
			Screen.autorotateToPortrait = list.Contains("portrait");
			Screen.autorotateToPortraitUpsideDown = list.Contains("portraitupsidedown") || list.Contains("portraitud");
			Screen.autorotateToLandscapeLeft = list.Contains("landscapeleft");
			Screen.autorotateToLandscapeRight = list.Contains("landscaperight");
		}

		src = PluginManager.GetParameter(IPHONE_X_STATUSBAR);
		if (!string.IsNullOrEmpty(src)) {
			bool status = false;
			// bool.TryParse accepts true or false in any case, and other text leaves the status
			// bar untouched.
			if (bool.TryParse(src, out status)){
				StatusBarController.SetStatusBar(status);
			}
		}
        // Only the padding and multiplier overrides set this flag; orientation and status-bar
        // values never trigger the event.
        bool safeAreaResize = false;

        src = PluginManager.GetParameter(IPHONE_X_HORIZONTAL_PADDING_KEY);
        if (!string.IsNullOrEmpty(src)) {
            string[] paddings = src.Split(splitChars);
            // Exactly two parts are required and other counts are ignored; a parse failure clears
            // the override so the default is used.
            if (paddings.Length == 2) {
                try {
                    _iPhoneXHorizontalPadding = new Vector2(float.Parse(paddings[0].Trim(), CultureInfo.InvariantCulture), float.Parse(paddings[1].Trim(), CultureInfo.InvariantCulture));
                    safeAreaResize = true;
                } catch (System.Exception) {
                    _iPhoneXHorizontalPadding = null;
                }
            }
        }
        
        src = PluginManager.GetParameter(IPHONE_X_VERTICAL_PADDING_KEY);
        if (!string.IsNullOrEmpty(src)) {
            string[] paddings = src.Split(splitChars);
            if (paddings.Length == 2) {
                try {
                    // Follows the same two-part rule as the horizontal padding, and the canvas and
                    // stretch code read x as the top inset and y as the bottom.
                    _iPhoneXVerticalPadding = new Vector2(float.Parse(paddings[0], CultureInfo.InvariantCulture), float.Parse(paddings[1], CultureInfo.InvariantCulture));
                    safeAreaResize = true;
                } catch (System.Exception) {
                    _iPhoneXVerticalPadding = null;
                }
            }
        }

        src = PluginManager.GetParameter(IPHONE_X_DOWN_SCALE_MULTIPLIER_KEY);
		if (!string.IsNullOrEmpty(src)) {
			float zoom = 0;
			// Remote values use a dot decimal, whatever the device's locale.
			if (float.TryParse(src, NumberStyles.Float | NumberStyles.AllowThousands, CultureInfo.InvariantCulture, out zoom)) {
				// A value of 1.5 makes SafeAreaCanvas add one and a half times the doubled padding
				// sums to its reference resolution, and unparseable text clears any earlier
				// override.
				_DownScaleMultiplier = zoom;
                safeAreaResize = true;
            }
			else
			{
				_DownScaleMultiplier = null;
			}
		}

		// Listeners run only if something was parsed here, while components created after this
		// point read the values directly through the getters.
		if (safeAreaResize) {
			if (SafeAreaInitDoneEvent != null)
			{
				SafeAreaInitDoneEvent.Invoke();
			}
		}
	}
}
