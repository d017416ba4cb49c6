/*
 * Replays a tree of brick particles that break apart in stages. Each config is one brick, and its
 * _depth picks both its level in the tree and the child ParticleSystem that shows it. ResetAll
 * zeroes the death times so every brick is due to spawn. Each LateUpdate walks the configs in list
 * order: it emits roots, reads live particles back, and when a brick's death time passes it kills
 * the brick and spawns the next depth from that brick's state. It then moves dead particles to the
 * end and writes every list back to its system.
 */
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using ZALVETIA.Essentials;
using UnityEngine;
using UnityEngine.Serialization;

using Debug = UnityEngine.Debug;

public class ParticleController : InitializationBehaviour, IEditorCallbackReceiver
{
    /// <summary>
    /// One brick of the tree: its offset and rotation relative to the parent brick, its brick and
    /// colour configurations, the mesh index passed to Emit, and its depth.
    /// </summary>
    [System.Serializable]
    public class ParticleConfigContainer
    {
        public bool Valid => _depth >= 0;
        /// <summary>
        /// Falls back to white when no colour configuration is set, so Emit always gets a start
        /// colour.
        /// </summary>
        public Color Color => _brickColor != null ? _brickColor.Color : Color.white;

        [SerializeField] internal Vector3 _position;
        [SerializeField] internal Quaternion _rotation;
        [SerializeField] internal TelroDex.BrickConfiguration _brickConfig;
        [SerializeField] internal TelroDex.BrickColorConfiguration _brickColor;
        [SerializeField] internal int _meshIdx;
        [SerializeField] internal int _depth;
        [SerializeField] internal int _childCnt;
    }
    
    [SerializeField] private List<ParticleConfigContainer> particlesConfigs;
    /// <summary>
    /// Half-width, in degrees, of the random Euler rotation applied to each launch direction.
    /// </summary>
    [SerializeField] private float spreadConeRadius = 10f;
    /// <summary>
    /// Weight of the outward push added to the parent's unit velocity direction before the sum is
    /// rescaled to the parent's speed.
    /// </summary>
    [SerializeField] private float explosion = 0.2f;
    [SerializeField] private int rootParticlesCnt;
    /// <summary>
    /// When set, CenterPosition also adds the pivot's y; otherwise it adds only x and z.
    /// </summary>
    [SerializeField] private bool useBrickCenterNotPivot;
    
    [SerializeField] private bool run;
    /// <summary>
    /// Set on the first simulated frame, so that turning run off resets the systems only once.
    /// </summary>
    private bool ran;
    
    private ParticleSystem[] systems;
    private List<ParticleSystem.Particle>[] particlesLists;
    /// <summary>
    /// Single-slot buffer that GetParticles reuses to read one particle at a time.
    /// </summary>
    private readonly ParticleSystem.Particle[] tmp = new ParticleSystem.Particle[1];
    /// <summary>
    /// Per depth, one entry for each config at that depth in list order: 0 means not yet spawned,
    /// -1 means already burst, and any other value is the Time.time when the particle is due to
    /// burst.
    /// </summary>
    private float[][] deathTimes;
    /// <summary>
    /// Per depth, how many configs of that depth UpdateParticles has passed this frame; this count
    /// is the index into deathTimes.
    /// </summary>
    private int[] indices;
    /// <summary>
    /// Per depth, the next particle index that UpdateParticle reads from the system.
    /// </summary>
    private int[] accessIdx;
    private int SystemCount => systems.Length;

    protected override IEnumerable AwakeEx()
    {
        yield return WaitAll(base.AwakeEx());
        
        // Systems, lists and death-time tables are indexed by depth, so every depth reached in
        // UpdateParticles needs a system here.
        systems = GetComponentsInChildren<ParticleSystem>();
        
        particlesLists = new List<ParticleSystem.Particle>[SystemCount];
        for(int i = 0; i < SystemCount; i++)
            particlesLists[i] = new List<ParticleSystem.Particle>(particlesConfigs.Count(x => x._depth == i));
        
        deathTimes = new float[SystemCount][];
        for(int i = 0; i < deathTimes.Length; i++)
            deathTimes[i] = new float[particlesConfigs.Count(x => x._depth == i)];
        
        indices = new int[SystemCount];
        accessIdx = new int[SystemCount];
        
        ResetAll();
    }

    protected override void OnEnableEx()
    {
        base.OnEnableEx();
        // Re-enabling restarts the sequence from the roots and starts simulating.
        ResetAll();
        run = true;
    }

    private void LateUpdate()
    {
        if(!run)
        {
            if(ran)
                ResetAll();
            return;
        }
        
        ran = true;
        
        // Order matters: particles are read and updated first, dead ones are then moved to the
        // end, and each system gets a single SetParticles call.
        UpdateParticles();
        MoveDeadParticlesToEndOfList();
        WriteParticlesToSystem();
    }

    private void UpdateParticles()
    {
        var handleDepth = 0;
        // All per-depth counters and lists are rebuilt from scratch every frame.
        for(var i = 0; i < indices.Length; i++)
            indices[i] = 0;
        for(var i = 0; i < accessIdx.Length; i++)
            accessIdx[i] = 0;
        for(var i = 0; i < particlesLists.Length; i++)
            particlesLists[i].Clear();
        
        // State of the most recently burst parent, passed by reference so that its children spawn
        // from it; the default value means the origin with no rotation or velocity.
        var lastParticle = new Particle();
        for(var i = 0; i < particlesConfigs.Count; i++)
        {
            var config = particlesConfigs[i];
            try
            {
                // A deeper config is reached only after its parent has burst, which raises
                // handleDepth; until then its subtree is skipped.
                if(config._depth > handleDepth)
                    continue;
                
                // Stepping back to a shallower depth leaves the previous branch, so that branch's
                // parent state must not carry over.
                if(config._depth < handleDepth)
                {
                    lastParticle.position = default;
                    lastParticle.rotation = default;
                    lastParticle.velocity = default;
                    lastParticle.angularVelocity = default;
                }

                handleDepth = config._depth;
                var depth = handleDepth;
                
                var idx = indices[depth];
                var timeToDie = deathTimes[depth][idx];
                
                var system = systems[depth];
                var particles = particlesLists[depth];

                // Already burst: handleDepth rises so that the following configs one level deeper
                // are processed.
                if(timeToDie == -1f)
                {
                    handleDepth++;
                    continue;
                }
                
                if(timeToDie == 0f)
                {
                    SpawnParticle(ref lastParticle, config, depth, idx, system, particles);
                    continue;
                }
                
                UpdateParticle(ref lastParticle, ref handleDepth, config, depth, idx, timeToDie, system, particles);
            }
            finally
            {
                // Runs on every path, including skips and continue, so indices keeps matching each
                // config's position among the configs of its depth.
                indices[config._depth]++;
            }
        }
    }

    private void SpawnParticle(ref Particle inheritedParticle,
                               ParticleConfigContainer config,
                               int depth, int idx,
                               ParticleSystem system,
                               List<ParticleSystem.Particle> particles)
    {
        // Euler angles are added, and the config offset is turned by the parent's rotation before
        // being added to the parent's position.
        var rotationOffset = inheritedParticle.rotation + config._rotation.eulerAngles;
        var emitPosition = inheritedParticle.position + 
                           Quaternion.Euler(inheritedParticle.rotation) * config._position;
        
        system.Emit(new ParticleSystem.EmitParams() {
            position = emitPosition,
            rotation3D = rotationOffset,
            startColor = config.Color,
            meshIndex = config._meshIdx
        }, 1);
        // The just-emitted particle is read back from the last slot so that its velocity and
        // lifetime can be edited before it goes into the list.
        if(system.GetParticles(tmp, 1, system.particleCount - 1) == 0)
            CSDebug.LogWarning("Unable to fetch particle from system", this);
        
        var newParticle = tmp[0];
        
        if(depth > 0)
        {
            // Explosion!
            var centerPos = CenterPosition(config._brickConfig.CenterPivot, emitPosition);
            // The direction runs from the parent's position shifted by its pivot's x and z to this
            // brick's centre, so bricks fly apart from the parent's middle.
            var dir = centerPos - (inheritedParticle.position + 
                                   new Vector3(inheritedParticle.centerPivotPosition.x, 0f, inheritedParticle.centerPivotPosition.z));
            dir.Normalize();
            // Normalize leaves a zero vector when the two points coincide, so straight up is used
            // instead.
            if(dir == Vector3.zero)
                dir = Vector3.up;
            
            dir = RandomizedDirection(dir);
            
            var mag = inheritedParticle.velocity.magnitude;
            // Keeps the parent's speed but bends its heading outward: with explosion 0.2, parent
            // velocity (0,0,10) and dir (1,0,0), the sum (0.2,0,1) normalizes to about
            // (0.196,0,0.981) and scales to about (1.96,0,9.81).
            newParticle.velocity = (inheritedParticle.velocity.normalized + dir.normalized * explosion).normalized *
                                   mag;
            newParticle.angularVelocity3D = inheritedParticle.angularVelocity;
            DrawLine(centerPos, dir);
        }
        else
        {
            var centerPos = CenterPosition(config._brickConfig.CenterPivot, emitPosition);
            
            // Roots launch away from the local origin toward their centre position, at the
            // system's start speed sampled at 0.
            var dir = centerPos.normalized;
            if(dir == Vector3.zero)
                dir = Vector3.up;
            
            dir = RandomizedDirection(dir);
            
            var main = system.main;
            newParticle.velocity = dir * main.startSpeed.Evaluate(0);
            DrawLine(centerPos, dir);
        }
        
        // The burst time is fixed from the lifetime the system gave the emitted particle.
        deathTimes[depth][idx] = Time.time + newParticle.remainingLifetime;
        
        // The extra second keeps the particle alive in the system past its burst time, so
        // UpdateParticle can read its last state and end it by zeroing remainingLifetime.
        newParticle.startLifetime += 1;
        newParticle.remainingLifetime += 1;
        particles.Add(newParticle);
    }

    private void UpdateParticle(ref Particle inheritedParticle,
                                ref int handleDepth,
                                ParticleConfigContainer config,
                                int depth, int idx, float timeToDie, 
                                ParticleSystem system,
                                List<ParticleSystem.Particle> particles)
    {
        // Reads this depth's particles one after another, relying on the order in which the lists
        // were written back the previous frame.
        if(system.GetParticles(tmp, 1, accessIdx[depth]++) == 0)
            CSDebug.LogWarning("Unable to fetch particle from system", this);
        
        var particle = tmp[0];
        
        // Burst time reached: the particle's final state becomes the inherited state, its entry
        // becomes -1, and handleDepth rises so its children spawn later in this same pass.
        if(Time.time >= timeToDie)
        {
            inheritedParticle.position = particle.position;
            inheritedParticle.rotation = particle.rotation3D;
            inheritedParticle.velocity = particle.velocity;
            inheritedParticle.angularVelocity = particle.angularVelocity3D;
            inheritedParticle.centerPivotPosition = config._brickConfig.CenterPivot;

            deathTimes[depth][idx] = -1f;
            handleDepth++;
            
            // A zero remaining lifetime is what MoveDeadParticlesToEndOfList looks for.
            particle.remainingLifetime = 0;
        }

        particles.Add(particle);
    }

    /// <summary>
    /// Example: pivot (2,3,4) at position (1,0,1) gives (3,0,5), or (3,3,5) with
    /// useBrickCenterNotPivot set.
    /// </summary>
    private Vector3 CenterPosition(Vector3Int centerPivot, Vector3 position) =>
        position + new Vector3(centerPivot.x, useBrickCenterNotPivot ? centerPivot.y : 0, centerPivot.z);

    /// <summary>
    /// Rotates by a random angle in [-spreadConeRadius, spreadConeRadius] degrees about each axis;
    /// with the default of 10, each axis tilts by up to 10 degrees.
    /// </summary>
    private Vector3 RandomizedDirection(Vector3 direction) => 
        Quaternion.Euler(
            Random.Range(-spreadConeRadius, spreadConeRadius),
            Random.Range(-spreadConeRadius, spreadConeRadius),
            Random.Range(-spreadConeRadius, spreadConeRadius)) * 
        direction;

    private void DrawLine(Vector3 centerPosition, Vector3 direction)
    {
        Debug.DrawLine(transform.position + centerPosition, transform.position + centerPosition + direction * 40f, Color.red, 3f);
    }
    
    private void MoveDeadParticlesToEndOfList()
    {
        for(int i = 0; i < particlesLists.Length; i++)
        {
            List<ParticleSystem.Particle> particles = particlesLists[i];
            // Each dead particle moves to the end. j steps back to check the element that slid
            // into its place, and l shrinks the scanned range so moved ones are not seen again.
            // Example: [A dead, B, C] becomes [B, C, A] with l = 1.
            for(int j = 0, l = 0; j < particles.Count - l; j++)
            {
                var particle = particles[j];
                if(particle.remainingLifetime == 0f)
                {
                    particles.RemoveAt(j);
                    particles.Add(particle);
                    j--;
                    l++;
                }
            }
        }
    }

    private void WriteParticlesToSystem()
    {
        for(int i = 0; i < SystemCount; i++)
            systems[i].SetParticles(particlesLists[i].ToArray(), systems[i].particleCount);
    }
    
    private void ResetAll()
    {
        ran = false;
        for(int i = 0; i < deathTimes.Length; i++)
        {
            var deathTimesDepth = deathTimes[i];
            for(int j = 0; j < deathTimesDepth.Length; j++)
                deathTimesDepth[j] = 0;
        }
        for(int i = 0; i < systems.Length; i++)
            systems[i].Clear();
    }

    /// <summary>
    /// State a burst parent hands to its children: position, Euler rotation, velocity, angular
    /// velocity and the parent's brick pivot.
    /// </summary>
    public struct Particle
    {
        public Vector3 position;
        public Vector3 rotation;
        public Vector3 velocity;
        public Vector3 angularVelocity;
        public Vector3 centerPivotPosition;
    }
}
