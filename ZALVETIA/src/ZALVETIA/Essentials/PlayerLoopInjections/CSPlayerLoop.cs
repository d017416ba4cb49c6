/*
 * Adds three custom stages to Unity's player loop during subsystem registration and exposes each
 * one as a static event. Init copies the current loop, places each stage with InjectSubSystem by
 * following a path of named subsystems, then writes the loop back. Each frame, a stage's update
 * delegate raises its event. PostLateUpdate subscribers are first passed through OrderDelegate
 * with the shared comparer, but only after the subscriber list has changed, which a dirty flag set
 * by the event accessors tracks.
 */
using System;
using System.Linq;

using UnityEngine;
using UnityEngine.LowLevel;


namespace ZALVETIA.Essentials.PlayerLoopInjections
{
	public static class CSPlayerLoop
	{
		public static event Action PostLateUpdate
		{
			add
			{
				_postLateUpdate += value;
				// Marks the ordering stale, so the next PostLateUpdate tick reorders before it
				// invokes.
				postLateUpdateCallbackDirty = true;
			}
			remove
			{
				_postLateUpdate -= value;
				postLateUpdateCallbackDirty = true;
			}
		}

		private static Action _postLateUpdate;

		private static bool postLateUpdateCallbackDirty = false;
		private static readonly ClassExecutionOrderDelegateComparer delegateComparer = new ClassExecutionOrderDelegateComparer();

		public static event Action PreviousFrameEndUpdate;
		public static event Action FrameStartUpdate;


		[RuntimeInitializeOnLoadMethod(RuntimeInitializeLoadType.SubsystemRegistration)]
		public static void Init()
		{
			PlayerLoopSystem playerLoop = PlayerLoop.GetCurrentPlayerLoop();

			InjectSubSystem(ref playerLoop, CSPostLateUpdateSystem.GetSystem(), preceedingSystemName: "", path: new string[] { "PostLateUpdate" });
			// An empty path targets the root, and an empty preceding name gives index 0, so this
			// stage runs before every other top-level system.
			InjectSubSystem(ref playerLoop, CSPreviousFrameEndUpdateSystem.GetSystem(), preceedingSystemName: "", path: new string[] { });
			// Placed right after ProfilerStartFrame inside Initialization; for example, if that
			// entry sits at index 1, this stage goes to index 2.
			InjectSubSystem(ref playerLoop, CSFrameStartUpdateSystem.GetSystem(), preceedingSystemName: "ProfilerStartFrame", path: new string[] { "Initialization" });

			// PlayerLoopSystem is a struct, so all the edits above touch only the local copy until
			// it is set back here.
			PlayerLoop.SetPlayerLoop(playerLoop);
		}

		private static string GetPlayerLoopDebugLog( PlayerLoopSystem playerLoop, int indentationLevel, string message = "" )
		{
			string indentation = new string( '\t', indentationLevel );

			foreach (PlayerLoopSystem playerLoopSystem in playerLoop.subSystemList)
			{
				message = $"{ message }{ indentation }\t{ playerLoopSystem.type.Name }\n";

				if (playerLoopSystem.subSystemList != null && playerLoopSystem.subSystemList.Length > 0)
				{
					// Recurses into nested subsystem lists, adding one tab per level.
					message = GetPlayerLoopDebugLog( playerLoopSystem, indentationLevel + 1, message );
				}
			}
			return message;
		}

		private static void InjectSubSystem( ref PlayerLoopSystem playerLoop, PlayerLoopSystem injectSystem, string preceedingSystemName, string[] path, int pathIdx = 0 )
		{
			// Once every path segment is consumed, playerLoop is the target list to insert into.
			if (pathIdx >= path.Length)
			{
				var systemsAsList = playerLoop.subSystemList.ToList();
				int injectIndex = 0;

				if (!string.IsNullOrWhiteSpace( preceedingSystemName ))
				{
					// When the name is found at index k, injectIndex becomes k+1. When it is never
					// found, the loop exits with injectIndex equal to the length and the stage is
					// appended.
					for (int numSubSystems = playerLoop.subSystemList.Length; injectIndex < numSubSystems; injectIndex++)
					{
						if (playerLoop.subSystemList[ injectIndex ].ToString() == preceedingSystemName)
						{
							injectIndex++;
							break;
						}
					}
				}

				if (injectIndex >= systemsAsList.Count)
				{
					systemsAsList.Add( injectSystem );
				}
				else
				{
					systemsAsList.Insert( injectIndex, injectSystem );
				}

				playerLoop.subSystemList = systemsAsList.ToArray();
				return;
			}

			string key = path[ pathIdx ];

			int length = playerLoop.subSystemList.Length;
			for (int i = 0; i < length; i++)
			{
				if (playerLoop.subSystemList[ i ].ToString() == key)
				{
					// The array element is passed by ref so the nested struct is changed in place;
					// ++pathIdx moves on to the next segment.
					InjectSubSystem( ref playerLoop.subSystemList[ i ], injectSystem, preceedingSystemName, path, ++pathIdx );
					return;
				}
			}

			// When a segment is missing the loop stays unchanged for this stage, and the other
			// stages are still injected.
			CSDebug.LogError( "Unable to inject CSApplication_OnPreRender into PlayerLoopSystem. Cant find the following part of the path \"" + key + "\"" );
		}

		internal static class CSPostLateUpdateSystem
		{
			private static PlayerLoopSystem _system;

			internal static PlayerLoopSystem GetSystem()
			{
				// A default struct has a null type, which marks the system as not yet built, so it
				// is created once and then reused.
				if (_system.type == null)
				{
					_system = new PlayerLoopSystem()
					{
						type = typeof(CSPostLateUpdateSystem),
						updateDelegate = Invoke_PostLateUpdate,
					};
				}
				return _system;
			}

			private static void Invoke_PostLateUpdate()
			{
				if (postLateUpdateCallbackDirty)
				{
					// The flag is cleared before reordering, so the reorder runs once per batch of
					// subscription changes.
					postLateUpdateCallbackDirty = false;
					_postLateUpdate?.OrderDelegate( delegateComparer );
				}
				_postLateUpdate?.InvokeProfiled();
			}
		}

		internal static class CSFrameStartUpdateSystem
		{
			private static PlayerLoopSystem _system;

			internal static PlayerLoopSystem GetSystem()
			{
				if (_system.type == null)
				{
					_system = new PlayerLoopSystem()
					{
						type = typeof(CSFrameStartUpdateSystem),
						updateDelegate = Invoke_FrameStartUpdate,
					};
				}
				return _system;
			}

			private static void Invoke_FrameStartUpdate() => FrameStartUpdate?.Invoke();
		}

		internal static class CSPreviousFrameEndUpdateSystem
		{
			private static PlayerLoopSystem _system;

			internal static PlayerLoopSystem GetSystem()
			{
				if (_system.type == null)
				{
					_system = new PlayerLoopSystem()
					{
						type = typeof(CSPreviousFrameEndUpdateSystem),
						updateDelegate = Invoke_FrameEndUpdate,
					};
				}
				return _system;
			}

			private static void Invoke_FrameEndUpdate() => PreviousFrameEndUpdate?.Invoke();
		}
	}
}
