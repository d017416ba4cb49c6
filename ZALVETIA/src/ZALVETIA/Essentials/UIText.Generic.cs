/*
 * Base for labels whose text comes from GetText: after awake it binds its TextMeshPro component,
 * and on each service change it pushes the text through the serialized updater, or through a
 * shared default that only unescapes and assigns it.
 */
using System.Collections;
using TMPro;
using UnityEngine;

namespace ZALVETIA.Essentials
{
    public abstract class UIText : InitializationBehaviour
    {
        private static readonly UITextUpdaterDefault defaultUpdater = new UITextUpdaterDefault();
        protected TextMeshProUGUI uiText;
        [SerializeField] protected AUITextUpdater textUpdater = null;

        private IUITextUpdater TextUpdater
        {
            get => textUpdater != null ? textUpdater : (IUITextUpdater) defaultUpdater;
        }

        protected override IEnumerable AwakeEx()
        {
            yield return base.AwakeEx();

            uiText = GetComponent<TextMeshProUGUI>();
            if (textUpdater != null)
                Initializer.StartInitialization(textUpdater, false);
        }

        protected override void OnServiceChanged()
        {
            base.OnServiceChanged();
            UpdateText();
        }

        protected abstract string GetText();

        protected void UpdateText()
        {
            TextUpdater?.HandleTextUpdate(uiText, GetText());
        }
    }
}
