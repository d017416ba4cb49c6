// Stand-in for UnityEngine.EventSystems.EventSystem and ExecuteEvents: selection, event dispatch and raycasts through the
// enabled raycasters; no input modules.
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine.EventSystems
{
    public class EventSystem : UIBehaviour
    {
        private static readonly List<EventSystem> _systems = new List<EventSystem>();

        [SerializeField] private GameObject m_FirstSelected;

        private GameObject _currentSelected;
        private bool _selectionGuard;

        /// <summary>The first enabled EventSystem.</summary>
        public static EventSystem current
        {
            get { return _systems.Count > 0 ? _systems[0] : null; }
            set
            {
                // An EventSystem not in the list is ignored here; Unity logs an error for it.
                int index = _systems.IndexOf(value);
                if (index > 0)
                {
                    _systems.RemoveAt(index);
                    _systems.Insert(0, value);
                }
            }
        }

        public GameObject currentSelectedGameObject => _currentSelected;

        public bool alreadySelecting => _selectionGuard;

        protected override void OnEnable()
        {
            base.OnEnable();
            _systems.Add(this);
        }

        protected override void OnDisable()
        {
            _systems.Remove(this);
            base.OnDisable();
        }

        protected override void Start()
        {
            base.Start();
            if (m_FirstSelected != null && _currentSelected == null)
                SetSelectedGameObject(m_FirstSelected);
        }

        public void SetSelectedGameObject(GameObject selected)
        {
            SetSelectedGameObject(selected, new BaseEventData(this));
        }

        /// <summary>Sends OnDeselect to the old selection and OnSelect to the new one.</summary>
        public void SetSelectedGameObject(GameObject selected, BaseEventData pointer)
        {
            if (_selectionGuard)
            {
                Debug.LogError("Attempting to select " + selected + "while already selecting an object.");
                return;
            }

            _selectionGuard = true;
            try
            {
                if (selected == _currentSelected)
                    return;

                ExecuteEvents.Execute<IDeselectHandler>(_currentSelected, pointer, (h, d) => h.OnDeselect(d));
                _currentSelected = selected;
                ExecuteEvents.Execute<ISelectHandler>(_currentSelected, pointer, (h, d) => h.OnSelect(d));
            }
            finally
            {
                _selectionGuard = false;
            }
        }

        /// <summary>Clears the list and fills it with the hits of every enabled raycaster, topmost first: the canvas sorted
        /// highest, then the graphic drawn last.</summary>
        public void RaycastAll(PointerEventData eventData, List<RaycastResult> raycastResults)
        {
            raycastResults.Clear();
            foreach (var raycaster in BaseRaycaster.enabledRaycasters.ToArray())
                raycaster.Raycast(eventData, raycastResults);
            // Only canvas sortingOrder, then graphic depth, decide the order; Unity's comparer
            // also weighs camera depth, sorting layer and distance.
            var sorted = raycastResults.OrderByDescending(r => r.module.GetComponent<Canvas>()?.sortingOrder ?? 0).ThenByDescending(r => r.depth).ToList();
            raycastResults.Clear();
            raycastResults.AddRange(sorted);
        }

        public void UpdateModules() { }
    }

    public static class ExecuteEvents
    {
        public delegate void EventFunction<T1>(T1 handler, BaseEventData eventData);

        /// <summary>
        /// Returns null for data of another type, where Unity throws an ArgumentException.
        /// </summary>
        public static T ValidateEventData<T>(BaseEventData data) where T : class
        {
            return data as T;
        }

        /// <summary>Calls the function on every active handler component of the object; true if any handled it.</summary>
        public static bool Execute<T>(GameObject target, BaseEventData eventData, EventFunction<T> functor) where T : IEventSystemHandler
        {
            if (target == null)
                return false;

            var handled = false;
            foreach (var component in target.GetComponents<Component>())
            {
                if (!(component is T handler))
                    continue;
                if (component is Behaviour behaviour && !behaviour.isActiveAndEnabled)
                    continue;
                // A throwing handler ends the loop and its exception reaches the caller; Unity
                // catches and logs each handler's exception and calls the rest.
                functor(handler, eventData);
                handled = true;
            }
            return handled;
        }

        public static GameObject ExecuteHierarchy<T>(GameObject root, BaseEventData eventData, EventFunction<T> callbackFunction) where T : IEventSystemHandler
        {
            for (var t = root != null ? root.transform : null; t != null; t = t.parent)
            {
                if (Execute(t.gameObject, eventData, callbackFunction))
                    return t.gameObject;
            }
            return null;
        }

        public static bool CanHandleEvent<T>(GameObject go) where T : IEventSystemHandler
        {
            if (go == null)
                return false;
            foreach (var component in go.GetComponents<Component>())
            {
                if (component is T && (!(component is Behaviour behaviour) || behaviour.isActiveAndEnabled))
                    return true;
            }
            return false;
        }

        public static GameObject GetEventHandler<T>(GameObject root) where T : IEventSystemHandler
        {
            for (var t = root != null ? root.transform : null; t != null; t = t.parent)
            {
                if (CanHandleEvent<T>(t.gameObject))
                    return t.gameObject;
            }
            return null;
        }
    }
}
