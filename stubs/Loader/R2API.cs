// Stand-in for R2API, the modding library: prefab copies, language tokens and content registration,
// which the host can read.
using System;
using System.Collections.Generic;
using RoR2;
using RoR2.Skills;
using UnityEngine;

namespace R2API
{
    public static class PrefabAPI
    {
        // a copy that is a prefab: not live
        public static GameObject InstantiateClone(GameObject original, string name, bool registerNetwork = true)
        {
            // registerNetwork is ignored in this stub; R2API registers the clone for networking
            // when it is set.
            var copy = (GameObject)Engine.CloneTree(original, null, false)[original];
            copy.name = name;
            return copy;
        }
    }

    public static class LanguageAPI
    {
        public static void Add(string key, string value) => Language.english[key] = value;
    }

    public static class ContentAddition
    {
        public static readonly List<GameObject> Bodies = new List<GameObject>();
        public static readonly List<GameObject> Effects = new List<GameObject>();
        public static readonly List<SkillDef> SkillDefs = new List<SkillDef>();
        public static readonly List<SkillFamily> SkillFamilies = new List<SkillFamily>();
        public static readonly List<Type> EntityStates = new List<Type>();
        public static readonly List<SurvivorDef> Survivors = new List<SurvivorDef>();

        static ContentAddition() => Engine.Resetting += () =>
        {
            Bodies.Clear(); Effects.Clear(); SkillDefs.Clear(); SkillFamilies.Clear(); EntityStates.Clear(); Survivors.Clear();
        };

        public static bool AddBody(GameObject body) { Bodies.Add(body); return true; }
        public static bool AddEffect(GameObject effect) { Effects.Add(effect); return true; }
        public static bool AddSkillDef(SkillDef def) { SkillDefs.Add(def); return true; }
        public static bool AddSkillFamily(SkillFamily family) { SkillFamilies.Add(family); return true; }
        public static bool AddSurvivorDef(SurvivorDef survivor) { Survivors.Add(survivor); return true; }

        public static bool AddEntityState(Type state, out bool wasAdded)
        {
            wasAdded = !EntityStates.Contains(state);
            if (wasAdded) EntityStates.Add(state);
            return wasAdded;
        }
    }
}
