using System.Collections.Generic;
using System.IO;
using GojoMod.Components;
using RoR2;
using UnityEngine;

namespace GojoMod.Cinematics
{
    /// <summary>
    /// The Unlimited Void as a rendered cutscene, played from the camera and effect timeline
    /// in cutscene/domain_cut.json.
    /// </summary>
    public class DomainCinematic : MonoBehaviour, ICameraStateProvider
    {
        /// <summary>
        /// The timeline's lists are walked by cursors that only advance, so each list has to be
        /// sorted by its start time (effects by t, props by t0, sounds by t). An entry earlier than
        /// the one before it waits behind that one.
        /// </summary>
        [System.Serializable] public class Cutscene
        {
            public List<Effect> effects;
            public List<Cue> sounds;
            public List<Prop> props;
        }
        // A mesh effect: a scenery object the prefabs don't carry, worn in its own moving cage.
        [System.Serializable] public class Prop
        {
            public string mesh;
            public float t0, t1;
            public int a;
            public List<PropFrame> frames;
        }
        [System.Serializable] public class PropFrame
        {
            public float t;
            public float[] p, f, u, s;
        }
        [System.Serializable] public class Effect
        {
            public float t, t1; public string fx; public float[] p, f, u;
            public float s; public int a; public List<Param> @params;
        }
        // One of the effect's own reconstructed animation channels, as recorded by remate --
        // Dissolve, VATTime (the fight's clip, frame index / 30), Alpha, WavePosition. Played
        // back over `t`, so an effect's dissolve or trail tracks the cut instead of running as
        // an unshaped loop.
        [System.Serializable] public class Param
        {
            public string name; public float[] t, v;
            /// <summary>
            /// Linear interpolation between keys, held flat past either end. An absent or empty
            /// track returns 1, which leaves the multiplied alpha unchanged. With t={0,2} and
            /// v={0,1}, time 0.5 gives 0.25. v needs at least as many entries as t.
            /// </summary>
            internal float At(float time)
            {
                if (t == null || t.Length == 0) return 1f;
                if (time <= t[0]) return v[0];
                for (int i = 1; i < t.Length; i++)
                    if (time <= t[i])
                        return Mathf.Lerp(v[i - 1], v[i], (time - t[i - 1]) / Mathf.Max(0.0001f, t[i] - t[i - 1]));
                return v[v.Length - 1];
            }
        }
        [System.Serializable] public class Cue { public float t; public string id; }

        private class LiveEffect
        {
            internal Effect e;
            internal GameObject go;
            internal Renderer[] renderers;
            internal bool particles;
        }

        internal static CameraTrack track;
        internal static Cutscene cutscene;
        internal static float Length => track == null ? 0f : track.Length;

        /// <summary>Loads the timeline once per run; a missing file leaves the cutscene off.</summary>
        internal static void Init(string pluginFolder)
        {
            string path = Path.Combine(pluginFolder, "cutscene", "domain_cut.json");
            track = CameraTrack.Load(path);
            // The cutscene file is read a second time for its effects, props and sounds, and only
            // when the camera track loaded.
            if (track != null) cutscene = JsonUtility.FromJson<Cutscene>(File.ReadAllText(path));
            GojoPlugin.Log.LogInfo($"[Cutscene] Unlimited Void: {(track == null ? "missing" : $"{track.frames.Count} frames, {track.Length:0.0}s, {cutscene?.effects?.Count ?? 0} effects")}");
        }

        internal static void Begin(CharacterBody body, HurtBox target)
        {
            if (track == null || !body) return;
            var visual = body.modelLocator && body.modelLocator.modelTransform
                ? body.modelLocator.modelTransform.Find(GojoModel.VisualName) : null;
            if (!visual) return;                                 // a body the staging cannot move
            var c = body.gameObject.AddComponent<DomainCinematic>();
            c.body = body;
            c.gojo = visual;
            c.opponent = OpponentAnchor(body, target);
            // Even as an override cam the rig renders the world HUD and the reticle, and would
            // run Gojo's (now private) skill input: every user gets the cut.
            foreach (var r in CameraRigController.readOnlyInstancesList)
                if (r && r.localUserViewer != null)
                {
                    c.rigs.Add(r);
                    r.SetOverrideCam(c, 0f);
                }
        }

        // The timeline is authored in game units but parented to the opponent's stage, while the
        // opponent's own transform carries the body's 1.2 view scale. One compensating node.
        private static Transform OpponentAnchor(CharacterBody body, HurtBox target)
        {
            var go = new GameObject("GojoDomainOpponentAnchor");
            var anchor = go.transform;
            // With no target, the stage is set 6 units ahead of the body.
            Vector3 point = target
                ? target.healthComponent.body.footPosition
                : body.footPosition + body.transform.forward * 6f;
            Vector3 away = body.footPosition - point; away.y = 0f;
            // When the opponent stands within 0.1 units of the body horizontally, the direction is
            // too short for LookRotation, so the anchor faces against the body's forward instead.
            // Otherwise it faces back toward the body.
            anchor.SetPositionAndRotation(point, Quaternion.LookRotation(away.sqrMagnitude > 0.01f ? away : -body.transform.forward));
            anchor.localScale = Vector3.one * GojoModel.GameScale;
            return anchor;
        }

        private CharacterBody body;
        private Transform gojo;
        private Transform opponent;
        private float age;
        private int nextShot;
        private int nextEffect;
        private int nextSound;
        private int nextVoice;
        private int nextProp;
        private bool uncovered;   // the closed strip's pupils/eyes restore at uncoverAt
        private const string LineEndFx = "FX_CP_050_60511";
        private const float vatFrames = 30f;   // the recorded VATTime runs frame / 30
        private const float maxBackdropScale = 300f;
        private MaterialPropertyBlock block;
        private readonly List<LiveEffect> liveEffects = new List<LiveEffect>();
        private readonly List<CameraRigController> rigs = new List<CameraRigController>();
        private readonly List<(Prop, GameObject)> liveProps = new List<(Prop, GameObject)>();
        private const float uncoverAt = 1.6f;
        private const float voidAt = 130f / 30f;   // the void opens behind Gojo as he greets it
        private VoidBackdrop backdrop;

        private static readonly (float at, string clip, float length)[] shots = {
            (0f, "Domain1", 40f / 30f), // 0.0  Gojo flicks his glasses into his hand
            (40f / 30f, "Domain2", 90f / 30f), // 1.33 puts them on
            (130f / 30f, "Domain3", 40f / 30f), // 4.33 greets the void
            (170f / 30f, "Domain4", 70f / 30f), // 5.67 talks
            (240f / 30f, "Domain4", 160f / 30f), // 8 talks (continues)
            (400f / 30f, "Domain6", 75f / 30f), // 13.33 domain close
        };
        // The cut's own Gojo lines, each fired at its time in the cut.
        private static readonly (float at, string id)[] voices = {
            (1.15f, "VoBtl_CP_050_SpAtk_1_011010"),
            (129f / 30f, "VoBtl_CP_050_SpAtk_1_012010"),
            (243f / 30f, "VoBtl_CP_050_SpAtk_1_013010"),
            (10.3f, "VoBtl_CP_050_SpAtk_1_014010"),
            (372f / 30f, "VoBtl_CP_050_SpAtk_1_015010"),
        };

        void Update()
        {
            age += Time.deltaTime;
            // track is never null here, because Begin returns before adding the component.
            // Destroying the component runs OnDestroy, which hands the cameras back and tears down
            // the effects. Losing the visual ends the cut early the same way.
            if (age >= track.Length || !gojo) { Destroy(this); return; }
            if (!uncovered && age >= uncoverAt)
            {
                uncovered = true;
                GojoController.Of(gameObject)?.UncoverEyes();
            }
            // Created once; the reference then stays set for the rest of the cut.
            if (!backdrop && age >= voidAt) backdrop = VoidBackdrop.Create(rigs);
            // A while rather than an if, so that every entry falling due within one long frame
            // fires in list order.
            while (nextShot < shots.Length && age >= shots[nextShot].at)
            {
                var shot = shots[nextShot++];
                GojoAnimator.Play(gameObject, shot.clip, shot.length);
            }
            while (cutscene?.effects != null && nextEffect < cutscene.effects.Count && age >= cutscene.effects[nextEffect].t)
                SpawnEffect(cutscene.effects[nextEffect++]);
            UpdateEffects();
            while (cutscene?.props != null && nextProp < cutscene.props.Count && age >= cutscene.props[nextProp].t0)
                SpawnProp(cutscene.props[nextProp++]);
            // Backwards, so that RemoveAt does not skip the next entry.
            for (int i = liveProps.Count - 1; i >= 0; i--)
            {
                var prop = liveProps[i].Item1;
                var go = liveProps[i].Item2;
                if (!go || age >= prop.t1)
                {
                    if (go) Destroy(go);
                    liveProps.RemoveAt(i);
                    continue;
                }
                PlaceProp(prop, go);
            }
            while (cutscene?.sounds != null && nextSound < cutscene.sounds.Count && age >= cutscene.sounds[nextSound].t)
                GojoSounds.PlayClip(gameObject, cutscene.sounds[nextSound++].id);
            // The voiced lines run on their own timetable beside the timeline's sounds.
            while (nextVoice < voices.Length && age >= voices[nextVoice].at)
                GojoSounds.PlayClip(gameObject, voices[nextVoice++].id, true);
        }

        private void SpawnEffect(Effect e)
        {
            Transform anchor = e.a == 1 ? opponent : gojo;
            if (!anchor) return;
            var position = anchor.TransformPoint(V(e.p));
            var rotation = Quaternion.LookRotation(anchor.TransformDirection(V(e.f)), anchor.TransformDirection(V(e.u)));
            // Held below the backdrop's size and carried to the body's 1.2 view scale.
            float scale = Mathf.Min(e.s > 0.01f ? e.s : 1f, maxBackdropScale) * GojoModel.GameScale;
            GameObject go = null;
            // The line's end is a bundled prefab of its own; otherwise the effect comes from the pool.
            if (e.fx == LineEndFx && GojoBundle.bundle)
            {
                var line = GojoBundle.bundle.LoadAsset<GameObject>("Domain_LineEnd");
                if (line != null) { go = Instantiate(line, position, rotation); go.transform.localScale = Vector3.one * scale; }
            }
            if (go == null)
                go = e.t1 > e.t ? GojoFx.SpawnLooping(e.fx, position, rotation, null, scale) : GojoFx.Spawn(e.fx, position, rotation, null, scale);
            if (!go) return;
            // The effect's own renderers and its own reconstructed channels: kills the loop /
            // static-hex that chopped the seam, and lets the charge and trail carry the cut.
            var le = new LiveEffect { e = e, go = go, renderers = go.GetComponentsInChildren<Renderer>(), particles = go.GetComponentInChildren<ParticleSystem>() };
            liveEffects.Add(le);
            Apply(le);
        }

        private void UpdateEffects()
        {
            for (int i = liveEffects.Count - 1; i >= 0; i--)
            {
                var live = liveEffects[i];
                // A one-shot (no later end) is left to its own lifetime.
                if (!live.go || (live.e.t1 > live.e.t && age >= live.e.t1))
                {
                    End(live);
                    liveEffects.RemoveAt(i);
                    continue;
                }
                Apply(live);
            }
        }

        // A particle effect loops, so it ends by draining its pool; a mesh effect is destroyed.
        private static void End(LiveEffect live)
        {
            if (!live.go) return;
            if (live.particles) GojoFx.Release(live.go);
            else Destroy(live.go);
        }

        // The recorded channels, written straight onto the effect's renderers.
        private void Apply(LiveEffect live)
        {
            if (live.e.@params == null || live.e.@params.Count == 0) return;
            // noise stays at -1 when the effect has no VATTime channel, and then _VATFrame is left
            // untouched.
            float alpha = 1f, wave = 0f, noise = -1f;
            foreach (var p in live.e.@params)
            {
                float v = p.At(age);
                switch (p.name)
                {
                    // The fading channels multiply: Alpha 0.5 with Dissolve 0.4 writes 0.2.
                    case "Alpha": case "Dissolve": case "NoiseDissolve": alpha *= v; break;
                    case "WavePosition": wave = v; break;
                    case "VATTime": noise = v; break;
                }
            }
            if (block == null) block = new MaterialPropertyBlock();
            foreach (var rend in live.renderers)
            {
                if (!rend) continue;
                // _SeqAlpha clipped the whole sphere to the sheet's bloom: while it sits at zero
                // the opaque pass writes nothing and the background colour shows through, which
                // read as one more discrete piece in the film.
                rend.GetPropertyBlock(block);
                block.SetFloat("_SeqAlpha", Mathf.Max(0f, alpha));
                block.SetVector("_DynOffset", new Vector4(0f, wave, 0f, 0f));
                // A VATTime of 0.5 writes frame 15.
                if (noise >= 0f) block.SetFloat("_VATFrame", noise * vatFrames);
                rend.SetPropertyBlock(block);
            }
        }

        /// <summary>
        /// Which bundled prefab wears a recorded mesh effect -- the sphere is the hole, a circle
        /// the ring; null otherwise.
        /// </summary>
        internal static string PropPrefab(string mesh)
        {
            if (mesh == "Sphere") return "Domain_Hole";
            if (mesh != null && mesh.Contains("Circle")) return "Domain_Ring";
            return null;
        }

        // A prop is re-placed every frame from its own track, in its anchor's coordinates.
        private void SpawnProp(Prop prop)
        {
            string prefabName = PropPrefab(prop.mesh);
            var prefab = prefabName != null && GojoBundle.bundle ? GojoBundle.bundle.LoadAsset<GameObject>(prefabName) : null;
            // A prop with no prefab or no frames is never tracked, so PlaceProp can always rely on
            // frames[0].
            if (!prefab || prop.frames == null || prop.frames.Count == 0) return;
            var go = Instantiate(prefab);
            liveProps.Add((prop, go));
            PlaceProp(prop, go);
        }

        private void PlaceProp(Prop prop, GameObject go)
        {
            Transform anchor = prop.a == 1 ? opponent : gojo;
            if (!anchor) return;
            // Props step from key to key with no interpolation. The pose is the last frame whose t
            // has passed, and frames[0] is used before the first key. This assumes frames are in
            // time order.
            var f = prop.frames[0];
            foreach (var frame in prop.frames)
                if (frame.t <= age) f = frame;
            go.transform.SetPositionAndRotation(anchor.TransformPoint(V(f.p)),
                Quaternion.LookRotation(anchor.TransformDirection(V(f.f)), anchor.TransformDirection(V(f.u))));
            go.transform.localScale = V(f.s) * GojoModel.GameScale;
        }

        /// <summary>
        /// A null or short array reads as forward, which keeps LookRotation away from a zero
        /// vector.
        /// </summary>
        private static Vector3 V(float[] v) { return v == null || v.Length < 3 ? Vector3.forward : new Vector3(v[0], v[1], v[2]); }

        private void OnDestroy()
        {
            foreach (CameraRigController r in rigs)
                if (r && r.IsOverrideCam(this)) r.SetOverrideCam(null, 0.5f);
            if (opponent)
                Destroy(opponent.gameObject);
            foreach (var live in liveEffects)
                End(live);
            foreach (var p in liveProps)
                if (p.Item2) Destroy(p.Item2);
            // The strip ends onto the closed void, so the dome stays beyond the body while the
            // close plays out.
            if (backdrop && body)
                backdrop.Hold(body.footPosition, body.transform.rotation, GojoStaticValues.domainBindTime);
            else if (backdrop)
                Destroy(backdrop.gameObject);
        }

        // ICameraStateProvider: the recorded per-frame anchor, replayed onto the stage ------

        public void GetCameraState(CameraRigController cameraRigController, ref CameraState cameraState)
        {
            // The recorded anchor falls back to Gojo once the opponent's anchor is gone.
            var anchor = track.AnchorAt(age) == 1 && opponent ? opponent : gojo;
            if (!anchor) return;
            track.Sample(age, out var pos, out var rot, out var fov);
            cameraState.position = anchor.TransformPoint(pos);
            cameraState.rotation = anchor.rotation * rot;   // recorded in the stage's frame
            cameraState.fov = fov;
        }

        /// <summary>
        /// Look, movement and HUD are refused for the whole cut.
        /// </summary>
        public bool IsUserLookAllowed(CameraRigController cameraRigController) => false;
        public bool IsUserControlAllowed(CameraRigController cameraRigController) => false;
        public bool IsHudAllowed(CameraRigController cameraRigController) => false;
    }
}
