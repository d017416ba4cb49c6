/*
 * Keeps a TextMeshPro font asset's fallback list matched to the current language. AwakeEx saves a
 * copy of the asset's starting list. Each service change writes the matching override's list, or
 * that copy, onto the asset, and OnDestroyEx writes the copy back.
 */
using ZALVETIA.Essentials;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using TMPro;
using UnityEngine;

[DefaultExecutionOrder(-300)]
public class LanguageFallbackFontOrder : InitializationBehaviour
{
    [SerializeField]
    TMP_FontAsset fontAsset = null;

    [Serializable]
    public class FallbackMapping
    {
        [SerializeField]
        Localizer.LanguageId _languageId;
        public Localizer.LanguageId LanguageId => _languageId;
        [SerializeField]
        List<TMP_FontAsset> fallbackOrder = null;

        public FallbackMapping() { }
        internal FallbackMapping(List<TMP_FontAsset> fallbackOrder)
        { 
            // The list is copied, so the saved default keeps its entries even if the list it came
            // from changes later.
            this.fallbackOrder = new List<TMP_FontAsset>(fallbackOrder);
        }

        public void SetOrder(TMP_FontAsset defaultAsset)
        {
            defaultAsset.fallbackFontAssetTable = fallbackOrder;
        }
    }
    [SerializeField]
    List<FallbackMapping> overrides = new List<FallbackMapping>();

    /// <summary>
    /// Stays null when no font asset was set at AwakeEx, which leaves the handlers below nothing to
    /// restore.
    /// </summary>
    FallbackMapping fallback;

    protected override IEnumerable AwakeEx()
    {
        LanguageSelector selector;
        yield return InitializationBehaviour.WaitAll(
            base.AwakeEx(),
            GetService(out selector, null, false, true, true));

        if (fontAsset != null)
        {
            fallback = new FallbackMapping(fontAsset.fallbackFontAssetTable);
        }
    }
    
    protected override void OnDestroyEx()
    {
        base.OnDestroyEx();
        if (fontAsset == null)
        {
            return;
        }

        if (fallback == null)
        {
            return;
        }

        fallback.SetOrder(fontAsset);
    }

    protected override void OnServiceChanged()
    {
        base.OnServiceChanged();
        if (fontAsset == null)
        {
            return;
        }

        // The first override for the current language wins, so later duplicates are ignored; with
        // no match, the saved starting order is restored.
        var mapping = overrides.FirstOrDefault(x => x.LanguageId == Localizer.instance.CurrentLanguage);
        if(mapping == null)
        {
            mapping = fallback;
        }
        if (mapping == null)
        {
            return;
        }

        mapping.SetOrder(fontAsset);
    }
}
