/*
 * Keeps a NavMeshSurface rebuilt as the construction changes, in build mode, at simulation start
 * or on every physics step, depending on the Context flags. Brick graph updates, validity changes
 * of the manipulated brick and transitions of the ConstructionSpot state layer only set a dirty
 * flag. In build mode, LateUpdate starts one async loop that checks that flag repeatedly and
 * builds or updates the nav mesh when it is set. For simulation, it registers as a consistent
 * service whose init and before-physics callbacks collect sources under the global entity
 * instantiator and build or update the data directly. Disabling cancels the loop and undoes the
 * listener, service and event registrations.
 */
namespace TelroDex
{
    using System;
    using System.Collections;
    using System.Collections.Generic;
    using System.Threading;
    using System.Threading.Tasks;
    using ZALVETIA.Essentials;
    using ZALVETIA.Essentials.States;
    using ZALVETIA.GameSDK;
    using ZALVETIA.GameSDK.ConsistentPhysics;
    using ZALVETIA.MRBPhysics;
    using UnityEngine;
    using UnityEngine.AI;

    public class FinishCriteria_NavMeshUpdater : InitializationBehaviour, IConsistentService
    {
        [SerializeField]
        private string manipulatedBrickMetaBindingName = "ManipulatedBrickMeta";

        /// <summary>
        /// The flags can be combined: BuildMode is 1, SimulateMode 2 and SimulateModeContinous 4.
        /// </summary>
        [Flags]
        public enum Context
        {
            BuildMode = 1,
            SimulateMode = 1 << 1,
            SimulateModeContinous = 1 << 2,
        }

        [SerializeField]
        private NavMeshSurface navMeshSurface;
        [SerializeField]
        private Context context = Context.BuildMode;
        /// <summary>
        /// When true, the surface's center and size are copied from the construction spot bounds
        /// each time this is enabled.
        /// </summary>
        [SerializeField]
        private bool surfaceBoundsMatchBuildBounds = true;

        [Injected]
        private ConstructionSpot constructionSpot;

        [Injected]
        private StateManager stateManager;

        [Injected]
        private IBinding<BrickHandlerMeta> manipulatedBrickMetaBinding;
        [Injected]
        private ConstructionChangedEventHandler constructionChangedEventHandler;

        private bool dirty = false;

        /// <summary>
        /// This is non-null while a build-mode loop runs, and LateUpdate uses it to start at most
        /// one loop.
        /// </summary>
        private CancellationTokenSource cts;

        #region veneer properties
        
        /// <summary>
        /// Raised only after build-mode builds or updates, not after simulation-mode rebuilds.
        /// </summary>
        public event Action NavMeshBuildModeChanged;

        public NavMeshSurface NavMeshSurface => navMeshSurface;

        #endregion

        protected override IEnumerable AwakeEx()
        {
            yield return InitializationBehaviour.WaitAll(
                base.AwakeEx(),
                GetService(out constructionChangedEventHandler),
                GetService(out constructionSpot),
                GetService(out stateManager),
                GetService(out manipulatedBrickMetaBinding, manipulatedBrickMetaBindingName)
            );
        }

        protected override void OnEnableEx()
        {
            base.OnEnableEx();

            // Listens only to the ConstructionSpot state layer, and any transition there marks the
            // nav mesh dirty.
            StateManager.AddListener(StateManager_LayerStateChanged, "ConstructionSpot".Yield(), stateManager);

            if (surfaceBoundsMatchBuildBounds)
            {
                MatchConstructionSpotBounds(constructionSpot);
            }

            ConsistentServicesStepper.RegisterConsistentService(this);

            constructionChangedEventHandler.AfterBrickGraphUpdated += ConstructionChangedEventHandler_AfterBrickGraphUpdated;
            manipulatedBrickMetaBinding.DataChanged += ManipulatedBrickMetaBinding_DataChanged;
        }

        protected override void OnDisableEx()
        {
            base.OnDisableEx();

            StateManager.RemoveListener(StateManager_LayerStateChanged);

            // Drops any pending rebuild request before the loop is stopped.
            dirty = false;

            // Cancelling ends the loop at its next check of the token. Clearing cts lets
            // LateUpdate start a fresh loop after re-enabling.
            if (cts != null)
            {
                cts.Cancel();
            }
            cts = null;

            ConsistentServicesStepper.UnRegisterConsistentService(this);

            if (constructionChangedEventHandler != null)
            {
                constructionChangedEventHandler.AfterBrickGraphUpdated -= ConstructionChangedEventHandler_AfterBrickGraphUpdated;
            }
            manipulatedBrickMetaBinding.DataChanged -= ManipulatedBrickMetaBinding_DataChanged;
        }

        #region event handler

        private void ManipulatedBrickMetaBinding_DataChanged(BrickHandlerMeta before, BrickHandlerMeta after)
        {
            if (before.Valid != after.Valid) dirty = true;
        }

        private void ConstructionChangedEventHandler_AfterBrickGraphUpdated(ConstructionSpot constructionSpot)
        {
            dirty = true;
        }

        #endregion

        private void MatchConstructionSpotBounds(ConstructionSpot spot)
        {
            var b = spot.Bounds.ConstructionSpotBounds;
            navMeshSurface.center = b.center;
            navMeshSurface.size = b.size;
        }

        #region lifecycle methods

        private void LateUpdate()
        {
            // Without BuildMode no loop runs, so the dirty flag is set but never consumed.
            if (!context.HasFlag(Context.BuildMode))
            {
                return;
            }

            if (cts != null)
            {
                return;
            }

            cts = new CancellationTokenSource();
            UpdateNavMeshBuildMode(cts.Token);
        }

        #endregion

        #region custom methods

        /// <summary>
        /// As async void, LateUpdate starts this and does not wait for it. It loops until the token
        /// is cancelled, and only OperationCanceledException is caught.
        /// </summary>
        private async void UpdateNavMeshBuildMode(CancellationToken token)
        {
            try
            {
                while (!token.IsCancellationRequested)
                {
                    // discard any changes during a started game
                    if (ConsistentServicesStepper.SimulationStarted)
                    {
                        dirty = false;
                    }

                    if (dirty)
                    {
                        dirty = false;

                        // During a valid manipulation the flag is consumed and no rebuild happens;
                        // the next change, such as Valid flipping back, marks it dirty again. The
                        // continue skips Task.Yield, but the following pass finds the flag false
                        // and yields then.
                        if (manipulatedBrickMetaBinding.IsBound && manipulatedBrickMetaBinding.Data.Valid)
                        {
                            continue;
                        }

                        // The first build creates the data directly. Later changes await
                        // UpdateNavMesh, so no second update starts until the current one has
                        // finished.
                        if (navMeshSurface.navMeshData == null)
                        {
                            navMeshSurface.BuildNavMesh();
                        }
                        else
                        {
                            await navMeshSurface.UpdateNavMesh(navMeshSurface.navMeshData);
                        }

                        NavMeshBuildModeChanged?.Invoke();
                    }

                    await Task.Yield();
                }
            }
            catch (OperationCanceledException)
            {
                // ignore
            }
        }

        #region StateManager

        private void StateManager_LayerStateChanged(StateManager manager, LayerStateTransition transition)
        {
            dirty = true;
        }

        #endregion

        #region IConsistentService

        public int Order => 24;

        /// <summary>
        /// Only the init and before-physics hooks are supplied; UpdateConsistent returns null, so
        /// no callback is given there.
        /// </summary>
        public Action InitializeSimulation => UpdateNavMeshSimulateModeInit;

        public Action BeforePhysics2D => UpdateNavMeshSimulateModeContinous;

        public Action UpdateConsistent => null; // ignore update

        private void UpdateNavMeshSimulateModeContinous()
        {
            if (!context.HasFlag(Context.SimulateModeContinous))
            {
                return;
            }

            UpdateNavMeshSimulateMode();
        }

        private void UpdateNavMeshSimulateModeInit()
        {
            if (!context.HasFlag(Context.SimulateMode))
            {
                return;
            }

            // With context set to SimulateMode | SimulateModeContinous (2 + 4 = 6), init returns
            // here, because the before-physics hook already rebuilds on every step.
            if (context.HasFlag(Context.SimulateModeContinous))
            {
                return;
            }

            UpdateNavMeshSimulateMode();
        }

        /// <summary>
        /// These buffers are reused between rebuilds, and sources is cleared before each
        /// collection.
        /// </summary>
        private List<NavMeshBuildMarkup> markups = new List<NavMeshBuildMarkup>();
        private List<NavMeshBuildSource> sources = new List<NavMeshBuildSource>();

        private void UpdateNavMeshSimulateMode()
        {
            // While the construction is broken, the existing nav mesh is left as it was.
            if (SingletonInitializationBehaviour<BrickClusterManager>.instance.ConstructionBroken)
            {
                return;
            }

            sources.Clear();
            // Sources come from the hierarchy under the global entity instantiator, filtered by
            // the surface's layer mask, geometry setting and default area.
            UnityEngine.AI.NavMeshBuilder.CollectSources(
                SingletonMonoBehaviour<GlobalEntityInstantiator>.Instance.transform,
                navMeshSurface.layerMask,
                navMeshSurface.useGeometry,
                navMeshSurface.defaultArea,
                markups,
                sources
            );
            // Abs keeps the box valid for negative sizes: for example, a size of (-4, 2, 3)
            // becomes (4, 2, 3).
            Bounds bounds = new Bounds(navMeshSurface.center, Abs(navMeshSurface.size));

            // For All or Children, the bounds are recalculated from the collected sources instead
            // of using the surface's box.
            if (navMeshSurface.collectObjects == CollectObjects.All ||
                navMeshSurface.collectObjects == CollectObjects.Children)
            {
                bounds = navMeshSurface.CalculateWorldBounds(sources);
            }

            // On the first build, the new data is created at this transform's pose and replaces
            // whatever data the surface holds. It is registered only while this component is
            // active and enabled.
            if (navMeshSurface.navMeshData == null)
            {
                var navMeshSurfaceData = UnityEngine.AI.NavMeshBuilder.BuildNavMeshData(
                    navMeshSurface.GetBuildSettings(),
                    sources,
                    bounds,
                    transform.position,
                    transform.rotation
                );

                if (navMeshSurfaceData != null)
                {
                    navMeshSurfaceData.name = gameObject.name;
                    navMeshSurface.RemoveData();
                    navMeshSurface.navMeshData = navMeshSurfaceData;

                    if (isActiveAndEnabled)
                    {
                        navMeshSurface.AddData();
                    }
                }
            }
            else
            {
                // Later rebuilds update the existing data in place with the new sources and
                // bounds.
                UnityEngine.AI.NavMeshBuilder.UpdateNavMeshData(
                    navMeshSurface.navMeshData,
                    navMeshSurface.GetBuildSettings(),
                    sources,
                    bounds
                );
            }
        }

        #region helper

        private static Vector3 Abs(Vector3 v)
        {
            return new Vector3(Mathf.Abs(v.x), Mathf.Abs(v.y), Mathf.Abs(v.z));
        }

        #endregion

        #endregion

        #endregion
    }
}
