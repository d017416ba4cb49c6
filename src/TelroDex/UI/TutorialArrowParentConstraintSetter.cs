/*
 * Points a tutorial arrow at the highlightable whose object name is held in a string binding. Each
 * LateUpdate either keeps or swaps the parent constraint's first source, then shows or hides the
 * arrow through a CanvasGroup's alpha.
 */
using System.Linq;
using ZALVETIA.Essentials;
using UnityEngine;


namespace TelroDex.UI {
    public class TutorialArrowParentConstraintSetter : InitializationBehaviour<IBinding<string>> {
        private UnityEngine.Animations.ParentConstraint parentConstraint;
        private CanvasGroup group;
        
        protected override System.Collections.IEnumerable AwakeEx() {
            yield return WaitAll(base.AwakeEx());

            parentConstraint = GetComponent<UnityEngine.Animations.ParentConstraint>();

            // A CanvasGroup is added if missing, so the alpha write in LateUpdate always has a
            // target.
            group = GetComponent<CanvasGroup>();
            if(group == null) {
                group = gameObject.AddComponent<CanvasGroup>();
            }
        }

        private void LateUpdate() {
            bool isArrowVisible = false;
            try {
                if(!source.IsBound) {
                    return;
                }
                Transform transform = parentConstraint.GetSource(0).sourceTransform;
                // Already attached to the named target: visibility follows whether that target is
                // active, and the scale stays as it was set when the source was swapped.
                if(transform != null && transform.name == source.Data) {
                    isArrowVisible = transform.gameObject.activeInHierarchy;
                    return;
                }

                // First registered highlightable with the bound name; if none is found, the source
                // is cleared and the arrow is hidden.
                TutorialHighlightable t = Registry<TutorialHighlightable>.Elements.FirstOrDefault(x => x.name == source.Data);
                transform = t == null ? null : t.transform;

                parentConstraint.SetSource(0, new UnityEngine.Animations.ConstraintSource() { sourceTransform = transform, weight = 1f});

                if(transform == null) {
                    return;
                }

                isArrowVisible = true;
                var screenPosition_SS = ZALVETIA.GameSDK.TransformHelpers.GetPosition_SS(transform, Camera.main);
                Vector3 viewport = Camera.main.ScreenToViewportPoint(screenPosition_SS);
                // Flips the arrow by screen quadrant, so a target at viewport (0.8, 0.2) gives
                // scale (1, -1, 1); Mathf.Sign of zero is 1.
                base.transform.localScale = new Vector3(Mathf.Sign(viewport.x - .5f), Mathf.Sign(viewport.y - .5f), 1f);
            } finally {
                // Runs on every exit, so an unbound source or a missing target leaves alpha at 0.
                group.alpha = isArrowVisible ? 1 : 0;
            }
        }
    }
}
