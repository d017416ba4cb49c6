// Stands in for Unity's UnityEngine.LowLevel (PlayerLoop, PlayerLoopSystem) and the phase marker types
// of UnityEngine.PlayerLoop. The host's frame walks the current loop: injected systems run in their phase.
using System;
using System.Linq;

namespace UnityEngine.LowLevel
{
    public struct PlayerLoopSystem
    {
        public delegate void UpdateFunction();

        public Type type;
        public PlayerLoopSystem[] subSystemList;
        public UpdateFunction updateDelegate;

        public override string ToString() => type?.Name;
    }

    public static class PlayerLoop
    {
        internal static PlayerLoopSystem _current = GetDefaultPlayerLoop();

        public static PlayerLoopSystem GetDefaultPlayerLoop()
        {
            // Each phase here holds only the few system types listed below, and none has an update
            // delegate, while Unity's default loop has many more systems in each phase, PreUpdate
            // included; code that looks a system up by type finds only these.
            return new PlayerLoopSystem
            {
                subSystemList = new[]
                {
                    Phase(typeof(UnityEngine.PlayerLoop.Initialization), typeof(UnityEngine.PlayerLoop.Initialization.ProfilerStartFrame), typeof(UnityEngine.PlayerLoop.Initialization.SynchronizeState), typeof(UnityEngine.PlayerLoop.Initialization.SynchronizeInputs)),
                    Phase(typeof(UnityEngine.PlayerLoop.EarlyUpdate), typeof(UnityEngine.PlayerLoop.EarlyUpdate.UpdatePreloading), typeof(UnityEngine.PlayerLoop.EarlyUpdate.ScriptRunDelayedStartupFrame)),
                    Phase(typeof(UnityEngine.PlayerLoop.FixedUpdate), typeof(UnityEngine.PlayerLoop.FixedUpdate.ScriptRunBehaviourFixedUpdate), typeof(UnityEngine.PlayerLoop.FixedUpdate.ScriptRunDelayedFixedFrameRate)),
                    Phase(typeof(UnityEngine.PlayerLoop.PreUpdate)),
                    Phase(typeof(UnityEngine.PlayerLoop.Update), typeof(UnityEngine.PlayerLoop.Update.ScriptRunBehaviourUpdate), typeof(UnityEngine.PlayerLoop.Update.ScriptRunDelayedDynamicFrameRate)),
                    Phase(typeof(UnityEngine.PlayerLoop.PreLateUpdate), typeof(UnityEngine.PlayerLoop.PreLateUpdate.ScriptRunBehaviourLateUpdate)),
                    Phase(typeof(UnityEngine.PlayerLoop.PostLateUpdate), typeof(UnityEngine.PlayerLoop.PostLateUpdate.PlayerUpdateCanvases), typeof(UnityEngine.PlayerLoop.PostLateUpdate.FinishFrameRendering)),
                }
            };
        }

        private static PlayerLoopSystem Phase(Type phase, params Type[] systems)
        {
            return new PlayerLoopSystem
            {
                type = phase,
                subSystemList = systems.Select(t => new PlayerLoopSystem { type = t }).ToArray()
            };
        }

        public static PlayerLoopSystem GetCurrentPlayerLoop() => Copy(_current);

        public static void SetPlayerLoop(PlayerLoopSystem loop) => _current = Copy(loop);

        internal static void Reset() => _current = GetDefaultPlayerLoop();

        private static PlayerLoopSystem Copy(PlayerLoopSystem system)
        {
            system.subSystemList = system.subSystemList?.Select(Copy).ToArray();
            return system;
        }
    }
}

namespace UnityEngine.PlayerLoop
{
    public struct Initialization
    {
        public struct ProfilerStartFrame { }
        public struct SynchronizeState { }
        public struct SynchronizeInputs { }
    }

    public struct EarlyUpdate
    {
        public struct UpdatePreloading { }
        public struct ScriptRunDelayedStartupFrame { }
    }

    public struct FixedUpdate
    {
        public struct ScriptRunBehaviourFixedUpdate { }
        public struct ScriptRunDelayedFixedFrameRate { }
    }

    public struct PreUpdate
    {
    }

    public struct Update
    {
        public struct ScriptRunBehaviourUpdate { }
        public struct ScriptRunDelayedDynamicFrameRate { }
    }

    public struct PreLateUpdate
    {
        public struct ScriptRunBehaviourLateUpdate { }
    }

    public struct PostLateUpdate
    {
        public struct PlayerUpdateCanvases { }
        public struct FinishFrameRendering { }
    }
}
