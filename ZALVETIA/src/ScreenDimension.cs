/*
 * Converts screen pixels into physical centimeters. GetDotsPerCentimeter reads the real DPI only
 * on iOS and Android, uses GetDefaultDPI whenever that value is zero, and divides by 2.54.
 * GetScreenWidthInCm divides the pixel width by that density.
 */
#region

using UnityEngine;
using UtilityEssentials = ZALVETIA.Essentials.PlatformHelper;

#endregion

public static class ScreenDimension
{
    // constants
    private const float centimetersPerInch = 2.54f;
    
    private const float defaultDPiAssumption_Standalone = 175f;
    private const float defaultDPiAssumption_TV = 175f;
    private const float defaultDPiAssumption_TOUCH = 320f;

    public static float GetDotsPerCentimeter()
    {
        float dpi = 0;

        UtilityEssentials.Platform platform = UtilityEssentials.GetPlatform();
        switch (platform)
        {
            case UtilityEssentials.Platform.Ios:
            case UtilityEssentials.Platform.Android:
                dpi = Screen.dpi;
                break;
        }

        // Screen.dpi is zero when the density is unknown, and dpi stays zero on all other
        // platforms, so both cases use the fallback.
        if (dpi == 0f)
        {
            // Assume a default value.
            dpi = GetDefaultDPI();
        }

        // Example: 320 dpi gives 320 / 2.54 ≈ 126 dots per centimeter.
        return dpi / centimetersPerInch;
    }

    public static float GetScreenWidthInCm()
    {
        return Screen.width / GetDotsPerCentimeter();
    }

    public static float GetDefaultDPI()
    {

        UtilityEssentials.Platform platform = UtilityEssentials.GetPlatform();
        switch (platform)
        {
            case UtilityEssentials.Platform.Ios:
            case UtilityEssentials.Platform.Android:

                // Scaling by width fixes the computed width: 1080 px gives 180 dpi, so
                // GetScreenWidthInCm yields about 15.24 cm at any resolution.
                return 0.16666667f * Screen.width;

            case UtilityEssentials.Platform.Editor:
            case UtilityEssentials.Platform.Windows:
            case UtilityEssentials.Platform.Mac:
            case UtilityEssentials.Platform.Linux:
            case UtilityEssentials.Platform.WSA:

                // 1920 px gives 175 dpi, so the computed width is about 27.9 cm whatever the
                // resolution.
                return 0.091145836f * Screen.width;

            case UtilityEssentials.Platform.XBoxOne:
            case UtilityEssentials.Platform.PS4:

                return 0.091145836f * Screen.width;
        }

        // Platforms not listed above get a fixed 320 dpi.
        return defaultDPiAssumption_TOUCH;
    }
}
