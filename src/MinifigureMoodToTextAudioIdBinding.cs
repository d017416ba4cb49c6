/*
 * Chooses the talking audio loop id for a minifigure based on its current mood, preferring the
 * minifigure's own override over a default.
 */
using System.Collections;
using ZALVETIA.Essentials;
using UnityEngine;

public class MinifigureMoodToTextAudioIdBinding : Binding<string>
{
    [Injected] private IBinding<Minifigure> minifigureBinding;
    [SerializeField] private string minifigureBindingName;
    
    [Injected] private IBinding<int> minifigureMoodBinding;
    [SerializeField] private string minifigureMoodBindingName;

    [SerializeField] private GenericDictionary<Minifigure.Moods, string> defaultMoods = new GenericDictionary<Minifigure.Moods, string>();

    protected override IEnumerable AwakeEx()
    {
        yield return WaitAll(base.AwakeEx(),
            GetService(out minifigureBinding, minifigureBindingName), 
            GetService(out minifigureMoodBinding, minifigureMoodBindingName));
    }
    
    protected override string GetData()
    {
        // The mood binding holds an int that is cast to Moods. If the binding is unbound, the mood
        // is Neutral.
        var mood = minifigureMoodBinding.IsBound ? (Minifigure.Moods)minifigureMoodBinding.Data : Minifigure.Moods.Neutral;

        if (minifigureBinding.IsBound)
        {
            if (minifigureBinding.Data.MoodsSettings.TryGetValue(mood, out var moodSetting))
            {
                // An override that is empty or only whitespace counts as unset and falls through
                // to the defaults.
                if (!string.IsNullOrWhiteSpace(moodSetting.TalkingAudioLoopOverride))
                {
                    return moodSetting.TalkingAudioLoopOverride;
                }
            }
        }

        // The fallback reads the Neutral entry of defaultMoods, and the method returns null when
        // that entry is absent.
        if (defaultMoods.TryGetValue(Minifigure.Moods.Neutral, out var neutralTextMood))
        {
            return neutralTextMood;
        }

        return null;
    }
}
