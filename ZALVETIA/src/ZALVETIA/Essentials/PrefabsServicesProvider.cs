/*
 * Top-down provider that instantiates a list of prefabs as its children when first enabled, so
 * their components become services found below it. InstantiatePrefabs does its work once per
 * instance; before its own items it runs the same step on every other provider in the scene with a
 * lower order, so those prefabs exist first. Items whose instance name matches an existing
 * GameObject are skipped. AwakeEx also waits for the listed sync behaviours, and logDebug logs
 * per-item and total times.
 */
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using UnityEngine;

namespace ZALVETIA.Essentials
{
    [DefaultExecutionOrder(-700)]
    public class PrefabsServicesProvider : ATopDownServicesProvider, IEditorCallbackReceiver, IPlatformDependentObjectReferences
    {
        [SerializeField]
        private List<PrefabsServicesProviderItem> providerItems = new List<PrefabsServicesProviderItem>();

        /// <summary>
        /// Waited for one after another, in list order, at the end of AwakeEx.
        /// </summary>
        [SerializeField]
        private List<SyncInitializationBehaviour> servicesToWaitFor = new List<SyncInitializationBehaviour>();

        [SerializeField]
        private bool logDebug = false;

        /// <summary>
        /// Lower values instantiate earlier: a provider with order 5 first makes a provider with
        /// order 0 instantiate its prefabs.
        /// </summary>
        [SerializeField]
        private int order = 0;
        
        /// <summary>
        /// Set once instantiation starts, which also stops the recursion through other providers
        /// from repeating this provider's work.
        /// </summary>
        private bool instantiated;

        private double time;

        protected override IEnumerable AwakeEx()
        {
            yield return base.AwakeEx();

            yield return WaitForOtherServices();
        }

        protected override void OnEnableEx()
        {
            base.OnEnableEx();
            InstantiatePrefabs();
        }
        
        private IEnumerable WaitForOtherServices()
        {
            for (var i = 0; i < servicesToWaitFor.Count; i++)
            {
                yield return WaitForServiceSync(servicesToWaitFor[i]);
            }
        }
        
        protected void InstantiatePrefabs()
        {
            if (this.instantiated)
            {
                return;
            }

            // Registration comes before any prefab is created, so the provider is already in the
            // list while its prefabs are instantiated.
            Injection.AddProvider(this);

            double tAll = SystemTime.timeSinceLaunch;

            // instantiate the prefabs of providers with a lower order first
            var otherProviders = GameObject.FindObjectsOfType<PrefabsServicesProvider>();
            for (var i = 0; i < otherProviders.Length; i++)
            {
                var otherProvider = otherProviders[i];
                if (otherProvider.order < this.order)
                {
                    // The strictly lower order means two providers cannot call each other, and
                    // each called provider in turn handles its own lower-order ones.
                    otherProvider.InstantiatePrefabs();
                }
            }

            // Set before the item loop, so a call made again during instantiation returns at once.
            this.instantiated = true;

            using (Initializer.Lock())
            {
                for (var i = 0; i < providerItems.Count; i++)
                {
                    PrefabsServicesProviderItem item = providerItems[i];
                    if (item == null || item.ObjectReference == null)
                    {
                        continue;
                    }

                    string instanceName = (item.ObjectReference as GameObject).GetInstanceName();
                    // GameObject.Find only sees active objects, so an inactive object with the
                    // same name does not block instantiation.
                    if (GameObject.Find(instanceName) != null)
                    {
                        if (logDebug)
                        {
                            CSDebug.Log($"ignoring {instanceName} because an object with the same name already exists", this);
                        }

                        continue;
                    }

                    if (logDebug)
                    {
                        time = SystemTime.timeSinceLaunch;
                    }

                    // The instance is parented under this provider and activated even if the
                    // prefab asset was saved inactive.
                    GameObject instance = (item.ObjectReference as GameObject).Instantiate(transform);
                    instance.SetActive(true);
                    if (logDebug)
                    {
                        CSDebug.Log($"({((SystemTime.timeSinceLaunch - time) * 1000).ToString("0.00", CultureInfo.InvariantCulture)} ms) ___ Instantiated item {item.ObjectReference.name.Quoted()}",
                            this);
                    }
                }

                if (logDebug)
                {
                    CSDebug.Log(
                        $"All items initialized in {((SystemTime.timeSinceLaunch - tAll) * 1000).ToString("0.00", CultureInfo.InvariantCulture)} ms",
                        this);
                }
            }
        }

        /// <summary>
        /// When edit-mode delegates are sorted with IOrderAttributeDelegateComparer, this one sorts
        /// far ahead of untagged methods at order 0.
        /// </summary>
        [IOrder(-99999)]
        public override void InitializeEditMode()
        {
            base.InitializeEditMode();
        }

        /// <summary>
        /// The opposite order puts deinitialization after untagged methods when sorted by the same
        /// comparer.
        /// </summary>
        [IOrder(99999)]
        public override void DeInitializeEditMode()
        {
            base.DeInitializeEditMode();
        }
    }
}
