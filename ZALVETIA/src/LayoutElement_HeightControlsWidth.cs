using UnityEngine;
using UnityEngine.Events;
using UnityEngine.EventSystems;
using UnityEngine.Serialization;
using UnityEngine.Assertions;
using UnityEngine.UI;

 [RequireComponent(typeof(RectTransform)), ExecuteAlways, DefaultExecutionOrder(32000)]
    /// <summary>
    /// Layout element that reports a preferred width derived from the height of its RectTransform and the configured aspect.
    /// </summary>
    public class LayoutElement_HeightControlsWidth : UIBehaviour, ILayoutElement
    {
        public enum WidthMode
        {
            Override,
            Min,
            Max
        }
        [SerializeField]
        WidthMode widthMode;
        /// <summary>
        /// Returning -1 leaves every other layout value to other layout elements.
        /// </summary>
        public float minWidth => -1;
        public float flexibleWidth => -1;

        public float minHeight => -1;

        /// <summary>
        /// The preferred width to use in layout calculation, derived from the height and the aspect.
        /// </summary>
        public float preferredWidth { get; private set; } = -1;

        public float preferredHeight => -1;

        public float flexibleHeight => -1;

        /// <summary>
        /// The layout priority of this component.
        /// </summary>
        public int layoutPriority => 1;

        /// <summary>
        /// The horizontal pass only marks the element dirty; the width is computed later in
        /// RebuildBaseGroup, before canvases render.
        /// </summary>
        public virtual void CalculateLayoutInputHorizontal()
        {
            SetDirty();
        }

        public virtual void CalculateLayoutInputVertical()
        {
        }

        [SerializeField] float aspect = 1f;

        protected LayoutElement_HeightControlsWidth()
        { }

        protected override void OnEnable()
        {
            base.OnEnable();

            preferredWidth = -1;

            Canvas.willRenderCanvases += RebuildBaseGroup;

            // Removing before adding keeps one subscription to the static check even when OnEnable
            // runs more than once.
            Canvas.willRenderCanvases -= CheckOnEndOfWillRenderCanvases;
            Canvas.willRenderCanvases += CheckOnEndOfWillRenderCanvases;
            SetDirty();
        }

        protected override void OnDisable()
        {
            Canvas.willRenderCanvases -= RebuildBaseGroup;

            dirty = false;

            base.OnDisable();
        }

    protected override void OnTransformParentChanged()
    {
        SetDirty();
    }

    protected override void OnDidApplyAnimationProperties()
    {
        SetDirty();
    }

    protected override void OnBeforeTransformParentChanged()
    {
       SetDirty();
    }

    protected override void OnCanvasGroupChanged()
    {
        SetDirty();
    }

    protected override void OnRectTransformDimensionsChange()
    {
        SetDirty();
    }

    protected override void OnCanvasHierarchyChanged()
    {
        SetDirty();
    }

    protected void SetDirty()
        {
            if (!IsActive())
                return;

        // During Layout Attempt, we ignore any external attempts to set us dirty, because it is
        // almost only our own changes that might cause a problem.
        if (forceUpdateState != ForceUpdateState.Idle)
            return;
            // If we are the reason for our own recalculation (if we have invalidated our calculated size), 
            // we just clear it, which allows the layout system to trigger recalculation eventually.
            if (widthMode != WidthMode.Override)
            {
                preferredWidth = -1;
            }

        dirty = true;
    }

        private void RebuildBaseGroup()
        {
        if (!dirty)
            return;
        dirty = false;

            float height, width;
            height = (transform as RectTransform).rect.height;
            width = (transform as RectTransform).rect.width;

            switch (widthMode)
            {
                case WidthMode.Min:
                    // Min with height 100, aspect 2 and width 150 gives 150; Max gives 200.
                    preferredWidth = Mathf.Min(height * aspect, width);
                    break;
                case WidthMode.Max:
                    preferredWidth = Mathf.Max(height * aspect, width);
                    break;
                default:
                case WidthMode.Override:
                    preferredWidth = height * aspect;
                    break;
            }

            // After marking for rebuild, one forced canvas update is scheduled at the end of
            // willRenderCanvases so the new width applies in the same frame.
            LayoutRebuilder.MarkLayoutForRebuild(transform as RectTransform);

        // During this LayoutRebuilder update canvas, post-apply events will also occur, we need to ignore them to avoid infinite loop.
        forceUpdateState = ForceUpdateState.UpdatePending;
        }

    enum ForceUpdateState { Idle, UpdatePending, Updating }
    /// <summary>
    /// Shared by all instances, so one forced update serves every element that rebuilt this frame.
    /// </summary>
    static ForceUpdateState forceUpdateState;
    bool dirty;

    /// <summary>
    /// Registered after RebuildBaseGroup, so it runs once all instances have rebuilt; Updating
    /// blocks SetDirty during the forced update.
    /// </summary>
    static void CheckOnEndOfWillRenderCanvases()
    {
        if (forceUpdateState != ForceUpdateState.UpdatePending)
            return;

        forceUpdateState = ForceUpdateState.Updating;
        Canvas.ForceUpdateCanvases();
        forceUpdateState = ForceUpdateState.Idle;
    }
    }
