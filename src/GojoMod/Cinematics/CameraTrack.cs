using System.Collections.Generic;
using System.IO;
using UnityEngine;

namespace GojoMod.Cinematics
{
    // recorded camera flight, loaded from a JSON file
    [System.Serializable]
    public class CameraTrack
    {
        [System.Serializable]
        public class Frame
        {
            public float[] p;   // world position
            public float[] f;   // forward
            public float[] u;   // up
            public float fov;
            public int a;       // anchor
        }

        public string name;
        public float fps;
        public List<Frame> frames;

        public float Length => frames.Count / fps;

        // two frames farther apart than this, or with a different anchor, are
        // a cut between shots - blending across one smears through mid-air
        const float cutDistance = 0.8f;

        internal static CameraTrack Load(string path)
        {
            if (!File.Exists(path)) return null;

            CameraTrack track = JsonUtility.FromJson<CameraTrack>(File.ReadAllText(path));
            if (track == null || track.frames == null || track.frames.Count <= 1 || !(track.fps > 0f)) return null;

            return track;
        }

        internal int AnchorAt(float time)
        {
            int i = Mathf.Clamp((int)(time * fps), 0, frames.Count - 1);
            return frames[i].a;
        }

        // blends between neighbouring frames, holding the earlier one across a cut
        internal void Sample(float time, out Vector3 position, out Quaternion rotation, out float fov)
        {
            float t = Mathf.Clamp(time * fps, 0f, frames.Count - 1);
            int i = Mathf.Min((int)t, frames.Count - 2);
            float blend = t - i;

            Frame a = frames[i];
            Frame b = frames[i + 1];

            Vector3 pa = V(a.p);
            Vector3 pb = V(b.p);

            if ((pb - pa).magnitude > cutDistance || a.a != b.a) blend = 0f;

            position = Vector3.Lerp(pa, pb, blend);

            Quaternion qa = Quaternion.LookRotation(V(a.f), V(a.u));
            Quaternion qb = Quaternion.LookRotation(V(b.f), V(b.u));
            rotation = Quaternion.Slerp(qa, qb, blend);

            fov = Mathf.Lerp(a.fov, b.fov, blend);
        }

        static Vector3 V(float[] v) => new Vector3(v[0], v[1], v[2]);
    }
}
