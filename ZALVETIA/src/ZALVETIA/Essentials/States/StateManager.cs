/*
 * Keeps per-layer states for a component and routes state changes to listeners through static
 * lookup tables shared by all instances. Each instance builds a layer-name cache from its
 * serialized definitions in AwakeEx, joins Registry on enable and, when under an
 * ATopDownServicesProvider, a list ordered by that provider's injection position, and resets its
 * layers on disable. Queries and listeners resolve a layer by starting at an origin manager,
 * walking up through ancestor managers, then scanning the ordered list; a null origin goes
 * straight to the scan. Set notifies only listeners whose resolution lands on the changing
 * manager, in ascending callback order, while enable and disable notify listeners whose visible
 * state may shift.
 */
using ZALVETIA.Essentials.States;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

using UnityEngine;

namespace ZALVETIA.Essentials.States
{
    /// <summary>
    /// One per GameObject; DefaultExecutionOrder makes Unity run its event functions after
    /// components with a lower order value.
    /// </summary>
    [DisallowMultipleComponent]
    [DefaultExecutionOrder(32000)]
    public class StateManager : InitializationBehaviour
    {
        [SerializeField]
        private List<LayerDefinition> layerDefinitions;

        internal List<LayerDefinition> LayerDefinitions
        {
            get
            {
                return layerDefinitions;
            }
        }

        protected override IEnumerable AwakeEx()
        {
            yield return base.AwakeEx();

            // GroupBy keeps list order inside each group, so the cache below keeps the first
            // definition of a repeated layer.
            var layerDefinitionGroups = layerDefinitions.GroupBy((LayerDefinition x) => x.Layer);
            foreach( var group in layerDefinitionGroups.Where((x) => x.Count() > 1))
            {
                CSDebug.LogError("Duplicate LayerDefinition for layer "+group.Key+" found! Subsequent definitions will be ignored");
            }

            // Init runs on every definition, duplicates included, though only the first of each
            // layer is reachable through the cache.
            foreach (var layerDefinition in layerDefinitions)
                layerDefinition.Init();
            layerDefinitionsCache = layerDefinitionGroups.Select(x => x.First()).ToDictionary(x => x.Layer);
        }

        protected override void OnDestroyEx()
        {
            base.OnDestroyEx();
            // Listener entries bound to this manager are folded away only on destroy, so they
            // survive a plain disable.
            RemoveStateManager(this);
        }

        protected override void OnEnableEx()
        {
            base.OnEnableEx();
            Registry<StateManager>.AddDistinct(this);

            // Only managers under an ATopDownServicesProvider join the ordered list used when a
            // layer search finds no ancestor manager; TryAdd avoids a second insertion.
            var services = GetComponentInParent<ATopDownServicesProvider>();
            if (services != null)
            {
                if (HierarchyStateManagersProviders.TryAdd(this, services))
                {
                    InjectionSortedHierarchyStateManagers.Add(this);
                    // Orders the list by each manager's provider position in
                    // Injection.RegisteredServiceProviders, which decides which manager wins a
                    // hierarchy-wide search.
                    InjectionSortedHierarchyStateManagers.StableBubbleSort(CompareATopDownServicesProviderByInjectionOrder);
                }
            }
            
            // Prepared after joining Registry so layers can resolve to this manager; each listener
            // runs once with an empty transition.
            var callback = PrepareLayerRegistrationsChangedCallback(this, StateManagerChangedCode.Enabled);
            callback?.Invoke(this, new LayerStateTransition());
        }

        protected override void OnDisableEx()
        {
            base.OnDisableEx();

            // Prepared before leaving Registry because the propagation test must still resolve
            // layers to this manager; the reset below happens before listeners run, and their
            // lookups then resolve past this manager.
            var callback = PrepareLayerRegistrationsChangedCallback(this, StateManagerChangedCode.Disabled);
            Registry<StateManager>.Remove(this);
            HierarchyStateManagersProviders.Remove(this);
            InjectionSortedHierarchyStateManagers.Remove(this);
            foreach (var layerDefinition in layerDefinitions)
                layerDefinition.Reset();

            callback?.Invoke(this, new LayerStateTransition());
        }

        public void Set(LayerState state, bool oldLayerToStack = false)
        {
            Set(state.Layer, state.State, oldLayerToStack);
        }

        public void SetFromStack(string layer)
        {
            if (!GetLayerDefinition(layer, out var layerDefinition))
                return;

            if (!layerDefinition.SetFromStack(out var transition))
                return;
            InvokeLayerStateChanged(this, layer, transition);
            
            SetChanged();
        }

        public void Set(string layer, string state, bool oldStateToStack = false)
        {

            if (!GetLayerDefinition(layer, out var layerDefinition))
                return;

            // A false result, such as a repeated or disallowed state, fires no listeners and skips
            // SetChanged.
            if (!layerDefinition.SetState(state, oldStateToStack, out var transition))
                return;

            InvokeLayerStateChanged(this, layer, transition);
            
            SetChanged();
        }
        internal bool _HasLayer(string layer)
        {
            return layerDefinitionsCache.ContainsKey(layer);
        }

        internal string _GetState(string layer)
        {
            if (!GetLayerDefinition(layer, out var layerDefinition))
                return "";
            return layerDefinition.State;
        }

        internal string _GetPreviousStateFromStack(string layer)
        {
            if (!GetLayerDefinition(layer, out var layerDefinition))
                return "";

            if (layerDefinition.Stack.Count == 0)
                return "";

            return layerDefinition.Stack.Peek();
        }

        /// <summary>
        /// Logs an error for an unknown layer; the static IsSet and GetState reach this only after
        /// resolution has checked _HasLayer.
        /// </summary>
        private bool GetLayerDefinition(string layer, out LayerDefinition layerDefinition)
        {
            if( !layerDefinitionsCache.TryGetValue(layer,out layerDefinition))
            {
                CSDebug.LogError("Tried to get state of layer " + StringHelper.Quoted(layer) + " which is not defined!", this);
                return false;
            }
            return true;
        }

        #region Backwards compatibility for existing usages
        [Obsolete("Only for backwards compatibility. Use static StateManager.GetState instead")]
        public string GetState(string layer)
        {
            // Returns null, not an empty string, when no manager for the layer is found from this
            // one.
            if (GetState(layer, out var state, this))
                return state;
            return null;
        }

        [Obsolete("Only for backwards compatibility. Use static StateManager.GetPreviousState instead")]
        public string GetPreviousState(string layer)
        {
            if (GetPreviousStateFromStack(layer, out var state, this))
                return state;
            return null;
        }

        [Obsolete("Only for backwards compatibility. Use static StateManager.IsSet instead")]
        public bool IsSet(LayerState layerState)
        {
            return IsSet(layerState, this);
        }

        [Obsolete("Only for backwards compatibility. Use static StateManager.IsSet instead")]
        public bool IsSet(string layer, string state)
        {
            return IsSet(layer, state,this);
        }

        [Obsolete("Only for backwards compatibility. Use static StateManager.IsSet instead")]
        public bool IsSet(LayerState layerState, out bool wasError)
        {
            return IsSet(layerState, out wasError, this);
        }

        [Obsolete("Only for backwards compatibility. Use static StateManager.IsSet instead")]
        public bool IsSet(string layer, string state, out bool wasError)
        {
            return IsSet(layer, state, out wasError, this);
        }
        #endregion

        #region StaticWork here
        private static int CompareATopDownServicesProviderByInjectionOrder(StateManager manager1,StateManager manager2)
        {
            // Both managers are in HierarchyStateManagersProviders, since only managers added
            // there are in the list being sorted.
            var provider1 = HierarchyStateManagersProviders[manager1];
            var provider2 = HierarchyStateManagersProviders[manager2];
            var index1 = Injection.RegisteredServiceProviders.IndexOf((x) => x == provider1);
            var index2 = Injection.RegisteredServiceProviders.IndexOf((x) => x == provider2);

            return index1.CompareTo(index2);
        }
        
        private static uint LayerOrderCallbacksLookupCounter = 0;
        private static uint DelegateLookupCounter = 0;
        /// <summary>
        /// Layer name to callback order to an order-group ID; the sorted keys give ascending
        /// invocation order, and each layer and order pair gets its own group ID.
        /// </summary>
        private static readonly Dictionary<string, SortedDictionary<int, uint>> LayerCallbacksLookup = new Dictionary<string, SortedDictionary<int, uint>>();
        /// <summary>
        /// Order-group ID to manager key to delegate ID; key 0 holds listeners bound to no manager.
        /// </summary>
        private static readonly Dictionary<uint, Dictionary<int, uint>> LayerOrderCallbacksLookup = new Dictionary<uint, Dictionary<int, uint>>();
        /// <summary>
        /// Reverse of the inner map above, from delegate ID back to its order group, used by
        /// RemoveDelegate.
        /// </summary>
        private static readonly Dictionary<uint, uint> DelegateLookupID_LayerOrderCallbacksLookup = new Dictionary<uint, uint>();

        private static readonly Dictionary<int, StateManager> StateManagersByInstanceId = new Dictionary<int, StateManager>();
        /// <summary>
        /// Order groups that each manager key has entries in, so RemoveStateManager can find them
        /// without scanning every group.
        /// </summary>
        private static readonly Dictionary<int, List<uint>> StateManagerInstanceId_LayerOrderCallbacksLookup = new Dictionary<int, List<uint>>();

        /// <summary>
        /// One combined delegate per manager entry of a group; e.g. a callback added for layers A
        /// and B with one manager ends up under two separate delegate IDs.
        /// </summary>
        private static readonly Dictionary<uint, OnLayerStateChanged> DelegateLookup = new Dictionary<uint, OnLayerStateChanged>();

        /// <summary>
        /// Filled and emptied together in OnEnableEx and OnDisableEx; the list is the fallback
        /// search order.
        /// </summary>
        private static Dictionary<StateManager, IServicesProvider> HierarchyStateManagersProviders = new Dictionary<StateManager, IServicesProvider>();
        private static List<StateManager> InjectionSortedHierarchyStateManagers = new List<StateManager>();

        private Dictionary<string, LayerDefinition> layerDefinitionsCache;
 



        private static int GetStateManagerKey(StateManager manager)
        {
            // A null or destroyed manager maps to 0, the key for unbound listeners.
            return manager ? manager.GetInstanceID() : default;
        }

        public static void AddListener(OnLayerStateChanged layersCallback, IEnumerable<string> layers, StateManager stateManager)
        {       
            if (layersCallback == null || layers == null)
                return;
            var callbackOrder = 0;
            // The order is read only here; a target not implementing ILayerStateCallbackOrder uses
            // 0.
            if ( layersCallback.Target is ILayerStateCallbackOrder callbackOrderProvider)
                callbackOrder = callbackOrderProvider.LayerStateCallbackOrder;

            foreach (var layer in layers.Distinct())
            {
                // Blank layer names are skipped, and Distinct keeps one registration per layer for
                // this call.
                if (string.IsNullOrWhiteSpace(layer))
                    continue;

                if (!LayerCallbacksLookup.TryGetValue(layer, out var callbackLookup))
                    LayerCallbacksLookup.Add(layer, callbackLookup = new SortedDictionary<int, uint>());
                if (!callbackLookup.TryGetValue(callbackOrder, out var layerOrderCallbacksID))
                    callbackLookup.Add(callbackOrder, layerOrderCallbacksID = LayerOrderCallbacksLookupCounter++);

                AddOrAppendCallbackToOrderGroupForStateManager(layersCallback, layerOrderCallbacksID, stateManager);
            }
            
        }
        private static void AddOrAppendCallbackToOrderGroupForStateManager(OnLayerStateChanged layersCallback,uint orderGroupID,StateManager stateManager )
        {
            var stateManagerKey = GetStateManagerKey(stateManager);
            // Records the manager, or null under key 0, so propagation checks can start resolution
            // from it.
            StateManagersByInstanceId[stateManagerKey] = stateManager;
            
            if (!LayerOrderCallbacksLookup.TryGetValue(orderGroupID, out var layerOrderCallbacks))
                LayerOrderCallbacksLookup.Add(orderGroupID, layerOrderCallbacks = new Dictionary<int, uint>());
            // A new manager entry gets a fresh delegate ID and is indexed both per manager and in
            // reverse, keeping RemoveDelegate and RemoveStateManager consistent.
            if (!layerOrderCallbacks.TryGetValue(stateManagerKey, out var delegateLookupID))
            {
                layerOrderCallbacks.Add(stateManagerKey, delegateLookupID = DelegateLookupCounter++);

                if (!StateManagerInstanceId_LayerOrderCallbacksLookup.TryGetValue(stateManagerKey, out var stateManagerInstanceIDLookup))
                    StateManagerInstanceId_LayerOrderCallbacksLookup.Add(stateManagerKey, stateManagerInstanceIDLookup = new List<uint>());
                stateManagerInstanceIDLookup.Add(orderGroupID);
                
                DelegateLookupID_LayerOrderCallbacksLookup[delegateLookupID] = orderGroupID;
            }

            if (!DelegateLookup.TryGetValue(delegateLookupID, out var delegates))
            {
                DelegateLookup.Add(delegateLookupID, layersCallback);
                return;
            }

            // Removing before adding keeps a callback in the combined delegate only once, moved to
            // the end, even when AddListener runs again.
            delegates -= layersCallback;
            delegates += layersCallback;
            DelegateLookup[delegateLookupID] = delegates;
        }

        public static void RemoveListener(OnLayerStateChanged callback)
        {
            if (callback == null)
                return;
            
            // Keys are copied because RemoveDelegate edits DelegateLookup during the loop, and the
            // callback leaves every group and manager it was in; delegates for the same method and
            // target compare equal, so a fresh method group still removes the stored one.
            foreach (var delegateLookupID in new List<uint>(DelegateLookup.Keys))
            {
                var delegates = DelegateLookup[delegateLookupID];
                delegates -= callback;
                if(delegates == null)
                    RemoveDelegate(delegateLookupID);
                else
                    DelegateLookup[delegateLookupID] = delegates;

            }
        }

        private static void RemoveDelegate(uint key)
        {
            DelegateLookup.Remove(key);
            var orderGroupID = DelegateLookupID_LayerOrderCallbacksLookup[key];
            var layerOrderCallbacks = LayerOrderCallbacksLookup[orderGroupID];
            DelegateLookupID_LayerOrderCallbacksLookup.Remove(key);
            // Shared scratch list, since the group's map cannot change while it is being
            // enumerated.
            KeysRemoveHelperInt.Clear();
            foreach (var keyValuePair in layerOrderCallbacks)
            {
                if (keyValuePair.Value == key)
                    KeysRemoveHelperInt.Add(keyValuePair.Key);
            }
            foreach (var keyi in KeysRemoveHelperInt)
            {
                layerOrderCallbacks.Remove(keyi);
                StateManagerInstanceId_LayerOrderCallbacksLookup[keyi].Remove(orderGroupID);
            }
            
        }
        /// <summary>
        /// Called on destroy; each group's entry for this manager is folded into that group's key-0
        /// entry, so its listeners stay registered but resolve with no origin manager from then on.
        /// </summary>
        private static void RemoveStateManager(StateManager stateManager)
        {
            var key = GetStateManagerKey(stateManager);

            StateManagersByInstanceId.Remove(key);

            if (!StateManagerInstanceId_LayerOrderCallbacksLookup.TryGetValue(key, out var stateManagerOrderGroups))
                return;

            //remove everything bound to this statemanager
            StateManagerInstanceId_LayerOrderCallbacksLookup.Remove(key);
            for ( int i = 0; i < stateManagerOrderGroups.Count;i++)
            {
                var orderGroupKey = stateManagerOrderGroups[i];
                var orderLookup = LayerOrderCallbacksLookup[orderGroupKey];
                var delegateLookupKey = orderLookup[key];
                orderLookup.Remove(key);
                var restDelegate = DelegateLookup[delegateLookupKey];
                
                DelegateLookup.Remove(delegateLookupKey);
                DelegateLookupID_LayerOrderCallbacksLookup.Remove(delegateLookupKey);
                AddOrAppendCallbackToOrderGroupForStateManager(restDelegate, orderGroupKey, null);
            }
        }

        

        public delegate void OnLayerStateChanged(StateManager stateManager,LayerStateTransition layerTransition);
        private enum StateManagerChangedCode
        {
            Enabled = 1,
            Disabled = 2,
            StateChanged = 4,
        }

        /// <summary>
        /// Decides whether the listener stored under stateManagerKey for this layer hears of a
        /// change on changedStateManager.
        /// </summary>
        private static bool IsChangedEventPropagatedToListenersOfTarget(string layer, int stateManagerKey, StateManager changedStateManager, StateManagerChangedCode changedCode)
        {
            using var dispose = TordeRelProfiling.Profile();
            StateManagersByInstanceId.TryGetValue(stateManagerKey, out var stateManagerInQuestion);

            // For a state change, only listeners whose resolution lands exactly on the changed
            // manager are told.
            if( changedCode == StateManagerChangedCode.StateChanged)
                return GetManagerForLayer(layer, ref stateManagerInQuestion) && stateManagerInQuestion == changedStateManager;

            var currentStateManager = stateManagerInQuestion;
            if (!GetManagerForLayer(layer, ref currentStateManager))
                return false;

            if (currentStateManager != changedStateManager)
                return false;

            var nextStateManager = stateManagerInQuestion;
            // Searches again as if changedStateManager were absent, giving the manager that owns
            // the layer for this listener before enable or after disable; with none, a disable
            // notifies nobody.
            if (!GetManagerForLayer(layer, ref nextStateManager, changedStateManager))
                return changedCode == StateManagerChangedCode.Enabled;//No other StateManager has this layer. With Enabled all listeners need to be invoked

            // Listeners fire only when the visible state differs; e.g. with parent and child both
            // at Open, enabling or disabling the child notifies nobody bound to it.
            return changedStateManager._GetState(layer) != nextStateManager._GetState(layer);
        }

        private static void InvokeLayerStateChanged(StateManager stateManager, string layer, LayerStateTransition layerTransition)
        {
            if (!LayerCallbacksLookup.TryGetValue(layer, out var callbackLookup))
                return;

            OnLayerStateChanged changedCallback = null;
            // Groups come in ascending callback order, so the combined delegate calls lower orders
            // first, and the whole chain runs once with the transition.
            foreach (var orderGrouplookupKeyValue in callbackLookup)
                foreach(var keyValue in LayerOrderCallbacksLookup[orderGrouplookupKeyValue.Value]
                    .Where((x) => IsChangedEventPropagatedToListenersOfTarget(layer, x.Key, stateManager, StateManagerChangedCode.StateChanged)))
                        changedCallback += DelegateLookup[keyValue.Value];
                        
            changedCallback?.Invoke(stateManager, layerTransition);
        }

        private static OnLayerStateChanged PrepareLayerRegistrationsChangedCallback(StateManager stateManager,StateManagerChangedCode changedCode)
        {
            OnLayerStateChanged result = null;
            foreach (var layerDef in stateManager.LayerDefinitions)
            {
                var layer = layerDef.Layer;
                if (!LayerCallbacksLookup.TryGetValue(layer, out var callbackLookup))
                    continue;

                // Unlike InvokeLayerStateChanged, each callback is removed before being added, so
                // a listener of several of this manager's layers runs only once.
                foreach (var orderGrouplookupKeyValue in callbackLookup)
                    foreach (var keyValue in LayerOrderCallbacksLookup[orderGrouplookupKeyValue.Value].Where((x) => IsChangedEventPropagatedToListenersOfTarget(layer, x.Key, stateManager, changedCode)))
                    {
                        var callback = DelegateLookup[keyValue.Value];
                        result -= callback;
                        result += callback;
                    }
            }

            return result;
        }

        public static bool GetManagerForLayer(string layer, ref StateManager manager)
        {
            // A non-null origin first checks itself and its ancestors; a null origin goes straight
            // to the ordered hierarchy list.
            return GetManagerForLayerRec(layer, manager, ref manager, (bool)manager, null);
        }

        private static bool GetManagerForLayer(string layer, ref StateManager manager, StateManager except)
        {
            return GetManagerForLayerRec(layer, manager, ref manager, (bool)manager, except);
        }


        /// <summary>
        /// On true, stateManager holds the resolving manager; on false it may hold the last
        /// candidate tried. A candidate counts only if it is not except, is in Registry and has the
        /// layer.
        /// </summary>
        private static bool GetManagerForLayerRec(string layer, StateManager originalManager, ref StateManager stateManager, bool searchParents, StateManager except)
        {
            if (!stateManager)
            {
                // Hierarchy-wide fallback in injection order, skipping the origin and everything
                // below it; each candidate is tested on its own, without its ancestors.
                for ( int i = 0; i < InjectionSortedHierarchyStateManagers.Count;i++)
                {
                    stateManager = InjectionSortedHierarchyStateManagers[i];
                    if( stateManager == originalManager)
                        continue;

                    if (originalManager)
                        if (stateManager.transform.IsChildOf(originalManager.transform))
                            continue;



                    if (GetManagerForLayerRec(layer, originalManager, ref stateManager, false, except))
                        return true;
                }
                return false;
            }

            if (stateManager != except && Registry<StateManager>.Elements.Contains(stateManager) && stateManager._HasLayer(layer))
                return true;
            else if (!searchParents)
                return false;
            // Starting GetComponentInParent from the parent skips this object's own manager; with
            // no manager above, the null value triggers the list search above.
            stateManager = stateManager.transform.parent == null ? null : stateManager.transform.parent.GetComponentInParent<StateManager>();

            return GetManagerForLayerRec(layer, originalManager, ref stateManager, true, except);
        }

        public static bool HasAllLayers(IEnumerable<string> layers, StateManager originStateManager)
        {
            return layers.Distinct().All(x => HasLayer(x, originStateManager, out _));
        }

        public static bool HasLayer(string layer, StateManager originStateManager, out bool inherited)
        {
            var requestedManager = originStateManager;
            if (GetManagerForLayer(layer, ref originStateManager))
            {
                // Inherited means the layer resolved to a manager other than the origin; with a
                // null origin any hit counts as inherited.
                inherited = requestedManager != originStateManager;
                return true;
            }
            inherited = false;
            return false;
        }

        public static bool GetState(string layer, out string state, StateManager originStateManager = null)
        {
            if (GetManagerForLayer(layer, ref originStateManager))
            {
                state = originStateManager._GetState(layer);
                return true;
            }

            state = null;
            return false;
        }

        public static bool GetPreviousStateFromStack(string layer, out string state, StateManager originStateManager = null)
        {
            if (GetManagerForLayer(layer, ref originStateManager))
            {
                state = originStateManager._GetPreviousStateFromStack(layer);
                return true;
            }
            state = null;
            return false;
        }

        public static bool IsSet(LayerState layerState, StateManager originStateManager)
        {
            return IsSet(layerState, out _, originStateManager);
        }
        public static bool IsSet(string layer, string state, StateManager originStateManager)
        {
            return IsSet(layer, state, out _, originStateManager);
        }
        public static bool IsSet(LayerState layerState, out bool wasError, StateManager originStateManager)
        {
            return IsSet(layerState.Layer, layerState.State, out wasError, originStateManager);
        }
        public static bool IsSet(string layer, string state, out bool wasError, StateManager originStateManager)
        {
            // An unresolved layer is not an error; wasError stays true only for a missing
            // definition or a state outside the allowed list, e.g. "Opne" against allowed Open and
            // Closed logs a warning and returns false with wasError true.
            wasError = false;
            if (!GetManagerForLayer(layer, ref originStateManager))
                return false;

            wasError = true;
            if (!originStateManager.GetLayerDefinition(layer, out var layerDefinition))
                return false;

            if (!layerDefinition.CheckIfStateIsAllowed(state))
                return false;

            wasError = false;
            return layerDefinition.State == state;
        }

        /// <summary>
        /// Scratch list reused by RemoveDelegate and cleared at the start of each use.
        /// </summary>
        private static readonly List<int> KeysRemoveHelperInt = new List<int>();
        #endregion
    }
}
