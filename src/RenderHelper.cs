/*
 * Chooses and applies a desktop window resolution whose aspect ratio lies between 4:3 and 16:9; on
 * mobile it does nothing. Full screen uses the largest listed resolution that fits the system
 * display, and windowed mode uses three quarters of that in each dimension. It also estimates the
 * physical screen diagonal in inches from the pixel size and dpi.
 */
using UnityEngine;
using System.Collections.Generic;

public class RenderHelper
{
    private static readonly Vector2Int MinAspectRatio = new Vector2Int(4, 3);
    private static readonly Vector2Int MaxAspectRatio = new Vector2Int(16, 9);

    public static void refreshResolution(bool fullScreen)
    {
        if (!PlatformHelper.isMobile())
        {
            Resolution res = fullScreen ? getFullScreenResolution() : getNotFullScreenResolution();
            if (isGood(res))
            {
                Debug.Log(string.Format("SET RESOLUTION: resolution {0}x{1}  (fullscreen = {2})", res.width, res.height, fullScreen));
                Screen.SetResolution(res.width, res.height, fullScreen);
            }
            else
            {
                Debug.Log("SET RESOLUTION: Apropriate resolution not found");
            }
        }
    }

    /// <summary>
    /// Falls back to the system display size when fewer than two listed resolutions both fit and
    /// pass the aspect test. Otherwise it returns the one with the largest pixel area.
    /// </summary>
    private static Resolution getFullScreenResolution()
    {
        Resolution result = new Resolution();
        result.width = Display.main.systemWidth;
        result.height = Display.main.systemHeight;

        List<Resolution> resolutions = new List<Resolution>();
        foreach(Resolution res in Screen.resolutions)
        {
            if (res.width > result.width || res.height > result.height) { continue; }
            if (!isGood(res)) { continue; }
            resolutions.Add(res);
        }

        if (resolutions.Count <= 1) { return result; }
        resolutions.Sort((a, b)=>
        {
            return (a.width*a.height).CompareTo(b.width*b.height); 
        });

        return resolutions[resolutions.Count-1];
    }
    
    private static Resolution getNotFullScreenResolution()
    {
        Resolution result = getFullScreenResolution();
        // A result outside the aspect range is returned unscaled, and refreshResolution then
        // rejects it.
        if (!isGood(result)) { return result; }

        // For example, 1920x1080 becomes 1440x810, which keeps the aspect ratio and so still
        // passes isGood.
        result.width    = (int)(0.75f*result.width);
        result.height   = (int)(0.75f*result.height);

        return result;
    }

    private static bool isGood(Resolution resolution)
    {
        float minAspectRatio = ((float) MinAspectRatio.x)/((float) MinAspectRatio.y);
        float maxAspectRatio = ((float) MaxAspectRatio.x)/((float) MaxAspectRatio.y);
        float surfaceAspectRatio = ((float) resolution.width)/((float) resolution.height);
        // Both bounds are inclusive: 4:3 is about 1.333 and 16:9 about 1.778. 16:10 at 1.6 passes,
        // while 21:9 at about 2.33 fails.
        return (minAspectRatio <= surfaceAspectRatio) && (surfaceAspectRatio <= maxAspectRatio);
    }

    public static float getScreenDiagonal()
    {
        float w = Screen.width/Screen.dpi;
        float h = Screen.height/Screen.dpi;
        return Mathf.Sqrt(w*w + h*h);
    }

    public static bool isSmallScreen()
    {
        // Treats a diagonal of at most 7 inches as small.
        return getScreenDiagonal() <= 7;
    }
}
