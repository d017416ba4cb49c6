// Stands in for Unity's UnityEngine.ParticleSystem (Shuriken) with the modules and types the code uses:
// Particle, EmitParams, MainModule, ShapeModule, ColorOverLifetimeModule, MinMaxCurve, MinMaxGradient.
// Holds what is set; Emit adds particles to a plain list that Get/SetParticles read and write. No
// simulation and no rendering.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public enum ParticleSystemCurveMode
    {
        Constant = 0,
        Curve = 1,
        TwoCurves = 2,
        TwoConstants = 3
    }

    public enum ParticleSystemGradientMode
    {
        Color = 0,
        Gradient = 1,
        TwoColors = 2,
        TwoGradients = 3,
        RandomColor = 4
    }

    public sealed class ParticleSystem : Component
    {
        private readonly List<Particle> _particles = new List<Particle>();
        private bool _playing;
        private MinMaxCurve _startSpeed = new MinMaxCurve(5f);
        private Vector3 _shapePosition;
        private MinMaxGradient _colorOverLifetime = new MinMaxGradient(new Gradient());

        public struct Particle
        {
            public Vector3 position { get; set; }
            public Vector3 velocity { get; set; }
            public Vector3 rotation3D { get; set; }
            public float rotation
            {
                get => rotation3D.z;
                set => rotation3D = new Vector3(0f, 0f, value);
            }
            public Vector3 angularVelocity3D { get; set; }
            public float startLifetime { get; set; }
            public float remainingLifetime { get; set; }
            public Color32 startColor { get; set; }
        }

        public struct EmitParams
        {
            internal bool _hasPosition, _hasRotation, _hasColor;
            private Vector3 _position, _rotation3D;
            private Color32 _startColor;

            public Vector3 position
            {
                get => _position;
                set { _position = value; _hasPosition = true; }
            }

            public Vector3 rotation3D
            {
                get => _rotation3D;
                set { _rotation3D = value; _hasRotation = true; }
            }

            public Color32 startColor
            {
                get => _startColor;
                set { _startColor = value; _hasColor = true; }
            }

            public int meshIndex { get; set; }
        }

        public struct MinMaxCurve
        {
            public ParticleSystemCurveMode mode { get; set; }
            public float constant { get; set; }
            public float constantMin { get; set; }
            public float constantMax { get; set; }

            public MinMaxCurve(float constant)
            {
                mode = ParticleSystemCurveMode.Constant;
                this.constant = constant;
                constantMin = constant;
                constantMax = constant;
            }

            /// <summary>
            /// No curves are held, so Curve and TwoCurves modes give the constant, where Unity
            /// would evaluate the curve at the time; TwoConstants gives the midpoint, for example
            /// constantMin 2 and constantMax 6 give 4.
            /// </summary>
            public float Evaluate(float time) => mode == ParticleSystemCurveMode.TwoConstants ? Mathf.Lerp(constantMin, constantMax, 0.5f) : constant;

            public static implicit operator MinMaxCurve(float constant) => new MinMaxCurve(constant);
        }

        public struct MinMaxGradient
        {
            public ParticleSystemGradientMode mode { get; set; }
            public Gradient gradient { get; set; }
            public Color color { get; set; }

            public MinMaxGradient(Gradient gradient)
            {
                mode = ParticleSystemGradientMode.Gradient;
                this.gradient = gradient;
                color = Color.white;
            }

            public MinMaxGradient(Color color)
            {
                mode = ParticleSystemGradientMode.Color;
                gradient = null;
                this.color = color;
            }

            public static implicit operator MinMaxGradient(Gradient gradient) => new MinMaxGradient(gradient);

            public static implicit operator MinMaxGradient(Color color) => new MinMaxGradient(color);
        }

        public struct MainModule
        {
            private readonly ParticleSystem _system;

            internal MainModule(ParticleSystem system)
            {
                _system = system;
            }

            public MinMaxCurve startSpeed
            {
                get => _system._startSpeed;
                set => _system._startSpeed = value;
            }
        }

        public struct ShapeModule
        {
            private readonly ParticleSystem _system;

            internal ShapeModule(ParticleSystem system)
            {
                _system = system;
            }

            public Vector3 position
            {
                get => _system._shapePosition;
                set => _system._shapePosition = value;
            }
        }

        public struct ColorOverLifetimeModule
        {
            private readonly ParticleSystem _system;

            internal ColorOverLifetimeModule(ParticleSystem system)
            {
                _system = system;
            }

            public MinMaxGradient color
            {
                get => _system._colorOverLifetime;
                set => _system._colorOverLifetime = value;
            }
        }

        public MainModule main => new MainModule(this);

        public ShapeModule shape => new ShapeModule(this);

        public ColorOverLifetimeModule colorOverLifetime => new ColorOverLifetimeModule(this);

        public int particleCount => _particles.Count;

        public bool isPlaying => _playing;

        public void Emit(EmitParams emitParams, int count)
        {
            for (int i = 0; i < count; i++)
            {
                // Lifetime is fixed at 5 and each particle moves along +Z at startSpeed, where
                // Unity takes lifetime from the main module and position and direction from the
                // shape module; shape.position and meshIndex are not read here.
                _particles.Add(new Particle
                {
                    position = emitParams._hasPosition ? emitParams.position : Vector3.zero,
                    rotation3D = emitParams._hasRotation ? emitParams.rotation3D : Vector3.zero,
                    startColor = emitParams._hasColor ? emitParams.startColor : (Color32)Color.white,
                    startLifetime = 5f,
                    remainingLifetime = 5f,
                    velocity = Vector3.forward * _startSpeed.Evaluate(0f)
                });
            }
        }

        public int GetParticles(Particle[] particles, int size, int offset)
        {
            int count = 0;
            for (int i = offset; i >= 0 && i < _particles.Count && count < size && count < particles.Length; i++)
            {
                particles[count++] = _particles[i];
            }
            return count;
        }

        public int GetParticles(Particle[] particles) => GetParticles(particles, particles.Length, 0);

        public void SetParticles(Particle[] particles, int size)
        {
            _particles.Clear();
            for (int i = 0; i < size && i < particles.Length; i++)
            {
                _particles.Add(particles[i]);
            }
        }

        public void SetParticles(Particle[] particles) => SetParticles(particles, particles.Length);

        public bool IsAlive(bool withChildren)
        {
            // Particles are never aged or removed, so once emitted they keep IsAlive true after
            // Stop until Clear, unlike Unity, where they die when their lifetime runs out.
            if (_playing || _particles.Count > 0)
            {
                return true;
            }
            if (withChildren)
            {
                foreach (ParticleSystem child in GetComponentsInChildren<ParticleSystem>())
                {
                    if (child != this && (child._playing || child._particles.Count > 0))
                    {
                        return true;
                    }
                }
            }
            return false;
        }

        public bool IsAlive() => IsAlive(true);

        public void Play(bool withChildren) => ForSystems(withChildren, s => s._playing = true);

        public void Play() => Play(true);

        public void Stop(bool withChildren) => ForSystems(withChildren, s => s._playing = false);

        public void Stop() => Stop(true);

        public void Clear(bool withChildren) => ForSystems(withChildren, s => s._particles.Clear());

        public void Clear() => Clear(true);

        private void ForSystems(bool withChildren, Action<ParticleSystem> action)
        {
            if (!withChildren)
            {
                action(this);
                return;
            }
            foreach (ParticleSystem system in GetComponentsInChildren<ParticleSystem>(true))
            {
                action(system);
            }
        }
    }
}
