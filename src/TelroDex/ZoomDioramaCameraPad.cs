/*
 * Declares ZoomDioramaCameraPad as a plain class that holds no members.
 */
using ZALVETIA.Essentials;

namespace TelroDex
{
    public class ZoomDioramaCameraPad
    {
        
    }
}
