/*
 * Vetoes casting a configured hover skill unless the player stands on ground covered by a freshly
 * built hover nav mesh. The component adds its predicate to the skill handler while enabled. The
 * handler passes in each skill being cast, and any other skill is allowed at once. For the hover
 * skill, the predicate moves the surface to the player, builds the nav mesh, samples it near the
 * player and disables the surface again.
 */
using Cinemachine;
using UnityEngine;
using ZALVETIA.Essentials;
using ZALVETIA.Essentials.Math;
using UnityEngine.AI;

namespace TelroDex {
    namespace Skills {
        public class SkillCastPredicatePlayerHoverAgent : InitializationBehaviour {
            [SerializeField]
            private SkillConfig hoverSkillConfig;
            [SerializeField]
            private float heightOffset = 40f;

            [Injected]
            private SkillHandler skillHandler;

            [SerializeField]
            private Transform playerTransform;
            
            [SerializeField]
            private NavMeshSurface hoverSurface;
            
            protected override System.Collections.IEnumerable AwakeEx() {
                yield return WaitAll(
                    base.AwakeEx(),
                    GetService(out skillHandler)
                );
            }

            protected override void OnEnableEx() {
                base.OnEnableEx();
                skillHandler.SkillCastPredicate += SkillHandler_SkillCastPredicate;
            }

            protected override void OnDisableEx() {
                base.OnDisableEx();
                skillHandler.SkillCastPredicate -= SkillHandler_SkillCastPredicate;
            }

            private bool SkillHandler_SkillCastPredicate(SkillConfig skillConfig) {
                if(skillConfig != hoverSkillConfig) {
                    return true;
                }
                try {
                    hoverSurface.transform.position = playerTransform.position;
                    hoverSurface.enabled = true;
                    
                    NavMeshBuildSettings settings = new NavMeshBuildSettings();
                    
                    if(heightOffset != 0f) {
                        settings = hoverSurface.GetBuildSettings();
                        settings.agentHeight += heightOffset;
                    }
                    
                    
                    hoverSurface.BuildNavMesh(settings);

                    // Searches within 20 units of the player using the area mask computed from the
                    // Jump area; no hit denies the cast.
                    if(!NavMesh.SamplePosition(playerTransform.position, out var hit, 20f, -NavMesh.GetAreaFromName("Jump"))) {
                        return false;
                    }

                    // Height is ignored: the nearest nav mesh point must lie within 0.01 units of
                    // the player horizontally, so a hit 0.5 units to the side denies the cast.
                    return Vector2.Distance(hit.position.XZ(), playerTransform.position.XZ()) < 0.01f;
                } finally {
                    // Disables the surface on every exit path, including an early false.
                    hoverSurface.enabled = false;
                }
            }
        }
    }
}
