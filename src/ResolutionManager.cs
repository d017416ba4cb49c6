/*
 * Keeps the list of resolutions the game offers and keeps the window at one of them. The list is
 * built from the display's resolutions, filtered by minimum size and aspect ratio, and sorted
 * largest first. At startup, and whenever the full-screen mode changes, UpdateFullscreenModeChange
 * rebuilds the list for that mode and snaps the window to the largest entry that fits. A mode
 * change can come through the FullScreenMode setter or be detected in Update. SetResolution
 * applies a size, waits a frame, then raises ResolutionChanged and SetChanged so listeners can
 * refresh.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using ZALVETIA.Essentials;
using ZALVETIA.Essentials.CheatGui;
using UnityEngine;

public class ResolutionManager : SingletonInitializationBehaviour<ResolutionManager>
{
	/// <summary>
	/// Rebuilt by CreateSupportedResolutionsList and never left empty after a rebuild;
	/// SupportedResolutions hands out copies.
	/// </summary>
	List<Resolution> supportedResolutions = new List<Resolution>();
	public int minResX = 1024;
	public int minResY = 768;
	/// <summary>
	/// Aspect bounds are checked with a 0.001 tolerance; for example, 1920x1080 gives 1.778, which
	/// lies between 1.333 and 2.4.
	/// </summary>
	public float minRatio = 1024.0f / 768.0f;
	public float maxRatio = 2.4f;

    /// <summary>
    /// The mode the list was last built for; Update compares the live mode against it to spot
    /// changes made elsewhere.
    /// </summary>
    private FullScreenMode lastFullScreenMode;
    /// <summary>
    /// True while DelayExternalChangeCheck waits, so Update does not start another check on every
    /// frame.
    /// </summary>
    private bool externalCheck = false;

    public event Action ResolutionChanged;

    [CheatGuiDisplayable(false, true, true)]
	public Resolution CurrentAppResolution
	{
		get
		{
			// Width and height come from the window, not the display, so windowed mode reports the
			// window size; only the refresh rate comes from the display.
			return new Resolution()
			{
				width = Screen.width,
				height = Screen.height,
				refreshRate = Screen.currentResolution.refreshRate
			};
		}
		// Keeps the current full-screen mode; only the size and refresh rate change.
		set { SetResolution(value, FullScreenMode); }
	}

    [CheatGuiDisplayable(false, true, true)]
    public string SupportedResolutionsDebug => GetResolutionsDebug(SupportedResolutions);
    [CheatGuiDisplayable(false, true, true)]
    public string AllResolutionsDebug => GetResolutionsDebug(Screen.resolutions);

    /// <summary>
    /// Entries are joined with newlines; an empty input gives "NONE".
    /// </summary>
    private string GetResolutionsDebug(IEnumerable<Resolution> resolutions)
    {
	    IEnumerable<string> names = resolutions.Select(x => x.ToString());
	    if (names.Count() == 0)
		    return "NONE";
	    if (names.Count() == 1)
		    return names.First();
	    return names.Aggregate((s1, s2) => s1 + "\n" + s2);
    }

    [CheatGuiDisplayable(false, true, true)]
	internal FullScreenMode FullScreenMode
	{
		get => Screen.fullScreenMode;
		set
		{
			// Setting the same mode does nothing, so the list is not rebuilt.
			if (value == Screen.fullScreenMode)
				return;
			this.Log($"Setting FullScreenMode to {value}");
			UpdateFullscreenModeChange(value);
		}
	}

	[CheatGuiDisplayable(false, true, true)]
	public Vector2 ScreenSize => new Vector2(Screen.currentResolution.width, Screen.currentResolution.height);

	[CheatGuiDisplayable(false, true, true)]
	public float Aspect => Screen.width / (float) Screen.height;

	[CheatGuiDisplayable(false, true, true)]
	public Vector2 DisplaySize => new Vector2(Display.main.renderingWidth, Display.main.renderingHeight);

	[CheatGuiDisplayable(false, true, true)]
	public bool Fullscreen => Screen.fullScreen;


	public List<Resolution> SupportedResolutions => new List<Resolution>(supportedResolutions);

    protected override IEnumerable AwakeEx()
    {
	    yield return InitializationBehaviour.WaitAll(base.AwakeEx());

	    // Recorded before the list is built, so Update does not treat the starting mode as an
	    // outside change.
	    lastFullScreenMode = FullScreenMode;
	    CreateSupportedResolutionsList(Screen.fullScreenMode);
	    EnforceSupportedResolution(Screen.fullScreenMode);
    }

	private void EnforceSupportedResolution(FullScreenMode mode)
	{
		// Only standalone players outside the editor are forced to a listed size.
		if (!PlatformHelper.IsStandalonePlatform() || Application.isEditor)
			return;

		// Because the list is sorted largest first, this picks the largest entry that fits in the
		// window; a 1600x900 window with [1920x1080, 1366x768, 1280x800] picks 1366x768.
		var res = supportedResolutions.FirstOrDefault(x => x.width <= Screen.width && x.height <= Screen.height);
		// A default Resolution with zero size means nothing fits, so the last and smallest entry
		// is used instead.
		if (res.height == 0 || res.width == 0)
			res = supportedResolutions.Last();

		SetResolution(res, mode);
	}

    private void Update()
    {
	    if (externalCheck)
		    return;

	    if (FullScreenMode != lastFullScreenMode)
	    {
		    DelayExternalChangeCheck();
	    }
    }

    private async void DelayExternalChangeCheck()
    {
	    externalCheck = true;
	    try
	    {
		    // need to wait some frames, to make sure that fullscreenMode got updated in native side
		    int frame = Time.frameCount;
		    while (Time.frameCount <= frame)
			    await Task.Yield();

		    if (FullScreenMode == lastFullScreenMode)
			    return;
		    this.Log($"Detected external fullscreenMode change [{lastFullScreenMode}] -> [{FullScreenMode}]");
		    UpdateFullscreenModeChange(FullScreenMode);
	    }
	    finally
	    {
		    externalCheck = false;
	    }
    }
    /// <summary>
    /// Shared path for requested and detected mode changes; the mode is recorded first so Update
    /// does not detect it again.
    /// </summary>
    private void UpdateFullscreenModeChange(FullScreenMode mode)
    {
	    lastFullScreenMode = mode;
	    CreateSupportedResolutionsList(mode);
	    EnforceSupportedResolution(mode);
    }
    /// <summary>
    /// async void, so callers such as the CurrentAppResolution setter return before
    /// ResolutionChanged fires.
    /// </summary>
    private async void SetResolution(Resolution res, FullScreenMode mode)
	{
		this.Log($"Setting resolution to {res} - {mode}");
        Screen.SetResolution(res.width, res.height, mode, res.refreshRate);

        // wait some frames for UnityImpl initialization
        int frame = Time.frameCount;
        while (Time.frameCount <= frame)
            await Task.Yield();

        if ((mode == FullScreenMode.Windowed || mode == FullScreenMode.MaximizedWindow) && Screen.fullScreen)
        {
            // unity bug: somehow fullscreen is still true, set it false manually
            this.Log("Setting fullscreen to false");
            Screen.fullScreen = false;
        }

        // Raised after the wait so handlers read the new Screen values.
        ResolutionChanged?.Invoke();

        SetChanged();
	}

    private void CreateSupportedResolutionsList(FullScreenMode mode)
    {
        supportedResolutions.Clear();

        var epsilon = 0.001f;
        supportedResolutions = Screen.resolutions.ToList();
        // Outside exclusive full screen, refresh rates are zeroed so that sizes differing only in
        // rate merge in Distinct; for example, 1920x1080@60 and 1920x1080@144 become one entry
        // with rate 0.
        if (mode != FullScreenMode.ExclusiveFullScreen)
        {
	        for (int i = 0; i < supportedResolutions.Count; i++)
	        {
		        var res = supportedResolutions[i];
		        res.refreshRate = 0;
		        supportedResolutions[i] = res;
	        }
        }

        supportedResolutions = supportedResolutions
	        .Distinct()
	        .Where(x => x.width >= minResX
                        && x.height >= minResY
	                    && ((float) x.width / (float) x.height >= (minRatio - epsilon))
	                    && ((float) x.width / (float) x.height <= (maxRatio + epsilon)))
	        .ToList();
        // Sorts in descending order by width, then height, then refresh rate, so index 0 is the
        // largest.
        supportedResolutions.Sort((x, y) =>
        {
	        if (x.width < y.width)
		        return 1;
	        else if (x.width > y.width)
		        return -1;

	        if (x.height < y.height)
		        return 1;
	        else if (x.height > y.height)
		        return -1;

	        if (x.refreshRate < y.refreshRate)
		        return 1;
	        else if (x.refreshRate > y.refreshRate)
		        return -1;
	        else
		        return 0;
        });

        // Falls back to the window's own size, even if it breaks the limits, so the enforcement
        // step always has an entry.
        if (supportedResolutions.Count == 0)
        {
	        supportedResolutions.Add(CurrentAppResolution);
        }

    }

}
