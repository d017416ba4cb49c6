/*
 * Displays the bound minifigure's localized name, or an empty string when no minifigure is bound.
 */
using ZALVETIA.Essentials;
using UnityEngine;

public class MinifigureNameText : UIText
{
    [Injected] protected IBinding<Minifigure> Source;
    [SerializeField] private string SourceName;
    
    protected override void OnEnableEx()
    {
        base.OnEnableEx();
        // The source is looked up again on every enable using SourceName.
        Injection.Get(out Source,baseComponent: this, name: SourceName);
    }
    
    protected override string GetText()
    {
        if (!Source.IsBound) return "";
        
        return Source.Data.Name;
    }
}
