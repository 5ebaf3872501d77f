// Stand-in for Unity's ParticleSystem: its modules' settings and whether it is alive. A looping system
// is alive until stopped; a stopped or finished one stays alive for its startLifetime, then not.
namespace UnityEngine
{
    /// <summary>
    /// Play and Stop record Time.time, and isEmitting and IsAlive are worked out from it; the
    /// modules write through to the system's fields.
    /// </summary>
    public enum ParticleSystemStopBehavior { StopEmittingAndClear, StopEmitting }

    public struct MinMaxCurve
    {
        public float constant;
        public static implicit operator MinMaxCurve(float value) => new MinMaxCurve { constant = value };
    }

    public class ParticleSystem : Component
    {
        public bool loop;
        public float duration = 1f;
        public float startLifetime = 0.5f;
        public int burstCount = 1;
        public float rateOverTime;
        private float playedAt = float.NaN, stoppedAt = float.NaN;

        public struct MainModule
        {
            internal ParticleSystem system;
            public bool loop { get => system.loop; set => system.loop = value; }
            public float duration { get => system.duration; set => system.duration = value; }
            public MinMaxCurve startLifetime { get => system.startLifetime; set => system.startLifetime = value.constant; }
        }

        public struct EmissionModule
        {
            internal ParticleSystem system;
            public int burstCount => system.burstCount;
            public MinMaxCurve rateOverTime { get => system.rateOverTime; set => system.rateOverTime = value.constant; }
        }

        public MainModule main => new MainModule { system = this };
        public EmissionModule emission => new EmissionModule { system = this };

        // plays on awake
        private void Awake() => Play();

        public void Play()
        {
            playedAt = Time.time;
            stoppedAt = float.NaN;
        }

        public void Stop(bool withChildren = true, ParticleSystemStopBehavior stopBehavior = ParticleSystemStopBehavior.StopEmitting)
        {
            // stopBehavior is ignored, so clearing does not end IsAlive at once as it does in
            // Unity.
            if (float.IsNaN(stoppedAt)) stoppedAt = Time.time;
        }

        public bool isEmitting => !float.IsNaN(playedAt) && float.IsNaN(stoppedAt) && (loop || Time.time < playedAt + duration);

        public bool IsAlive(bool withChildren = true)
        {
            if (float.IsNaN(playedAt)) return false;
            if (!float.IsNaN(stoppedAt)) return Time.time < stoppedAt + startLifetime;
            return loop || Time.time < playedAt + duration + startLifetime;
        }
    }
}
