/*
 * Makes a GameObject non-interactable while any registered component asks for it, driving a
 * Selectable if present and otherwise a CanvasGroup. Callers add themselves as disablers or remove
 * themselves. A disabler that is a MonoBehaviour counts only while active and enabled, and the
 * state is only recomputed from the whole list when SetInteractable runs.
 */
using ZALVETIA.Essentials;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;

public class InteractabilityHandler : MonoBehaviour
{
    private List<Component> interactabilityDisabler = new List<Component>();
    private Selectable selectable;
    private CanvasGroup canvasGroup;

    private bool initialized;
    private void Initialize()
    {
        if (initialized) return;
        initialized = true;
        selectable = GetComponent<Selectable>();
        if (selectable == null)
        {
            canvasGroup = GetComponent<CanvasGroup>();
            if (canvasGroup == null)
            {
                // With neither target present, the component turns itself off.
                enabled = false;
            }
        }
    }

    private void Awake()
    {
        Initialize();
    }

    public void SetInteractable(Component component, bool interactable)
    {
        Initialize();
        if (!interactable)
        {
            interactabilityDisabler.AddDistinct(component);
        }
        else
        {
            interactabilityDisabler.Remove(component);
        }
        if(selectable != null)
            selectable.interactable = interactabilityDisabler.Count(x => !(x is MonoBehaviour) || ((MonoBehaviour)x).isActiveAndEnabled) == 0;
        else if (canvasGroup != null) canvasGroup.interactable = interactabilityDisabler.Count(x => !(x is MonoBehaviour) || ((MonoBehaviour)x).isActiveAndEnabled) == 0;
    }
}
