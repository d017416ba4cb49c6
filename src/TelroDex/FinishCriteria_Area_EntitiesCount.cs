/*
 * Decides an area goal by counting the bodies in the area whose layer is in entitiesLayerMask and
 * comparing that count with _entitiesCnt, either normally or inverted. The result is recomputed in
 * OnServiceChanged after the base handling. When the UI prefab instance is fetched, a sprite is
 * looked up using the same mask and pushed into the instance's sprite binding.
 */
namespace TelroDex
{
    using System.Linq;
    using System.Collections.Generic;
    using System;
    using UnityEngine;
    using ZALVETIA.Essentials;
    
    public class FinishCriteria_Area_EntitiesCount : AFinishCriteria_Area, ILevelFinishCriteriaWithCount
    {
        [SerializeField]
        private List<LayerTargetUISpriteMapping> uiTargetSpriteMapping = new List<LayerTargetUISpriteMapping>();

        [SerializeField] 
        private LayerMask entitiesLayerMask;

        [SerializeField] 
        private int _entitiesCnt = 1;

        [SerializeField, Tooltip("inverted: Goal is achieved if a minimum of one entity is not in the area")]
        private bool invert;
        
        public int AllCount => _entitiesCnt;

        /// <summary>
        /// Bodies on layers outside the mask are ignored, even though they are inside the area.
        /// </summary>
        public int DoneCount =>
            IntersectingBodies.Count(x => entitiesLayerMask.ContainsLayer(x.gameObject.layer));

        /// <summary>
        /// This can go negative: with a target of 2 and 3 matching bodies, 2 - 3 = -1.
        /// </summary>
        public int RemainingCount => AllCount - DoneCount;

        protected override void OnServiceChanged()
        {
            base.OnServiceChanged();
            // With a target of 1, an inverted goal holds at 0 matching bodies because 0 < 1. A
            // normal goal with a target of 3 holds at 3 or more.
            if (invert)
            {
                Achieved = DoneCount < _entitiesCnt;
            }
            else
            {
                Achieved = DoneCount >= _entitiesCnt;
            }
        }

        public override GameObject UiPrefabInstance
        {
            get
            {
                using (Initializer.Lock())
                {
                    GameObject uiPrefabInstance = base.UiPrefabInstance;
                    // The entry's mask must equal entitiesLayerMask exactly; overlapping masks do
                    // not match. If no entry matches, a null sprite is set.
                    var renderSpriteTargetMapping = uiTargetSpriteMapping.FirstOrDefault(x =>
                        x.layerMask == entitiesLayerMask);
                    uiPrefabInstance.GetComponent<RootBinding<Sprite>>()?.SetImmediate(
                        renderSpriteTargetMapping?.targetUISprite);
                    return uiPrefabInstance;
                }
            }
        }
        
        #region nested types

        [Serializable]
        public class LayerTargetUISpriteMapping
        {
            public LayerMask layerMask;
            public Sprite targetUISprite;
        }

        #endregion
    }
}
