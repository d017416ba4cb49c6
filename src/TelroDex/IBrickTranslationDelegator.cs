using System.Collections.Generic;

namespace TelroDex
{
    /// <summary>
    /// Reports bricks being translated and the end of a translation.
    /// </summary>
    public interface IBrickTranslationDelegator
    {
        delegate void TranslateUpdatedCallback(IEnumerable<Brick> bricks, bool wasPlaceable, bool isPlaceable);
        delegate void TranslateEndedCallback(IEnumerable<Brick> bricks, bool cancelled);

        event TranslateUpdatedCallback TranslateUpdated;
        event TranslateEndedCallback TranslateEnded;
    }
}
