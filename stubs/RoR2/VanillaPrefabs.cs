// Stand-in for the game's own prefabs that SatoruGojo loads by key: Commando's body, display and
// monster master, built in code (not live).
using EntityStates;
using UnityEngine;

namespace RoR2
{
    public static class VanillaPrefabs
    {
        /// <summary>
        /// Only these three keys resolve in this stub, and every call builds a new object in code.
        /// In the game, Addressables serves its actual prefab assets for any valid key.
        /// </summary>
        public static GameObject Load(string key)
        {
            switch (key)
            {
                case "RoR2/Base/Commando/CommandoBody.prefab": return CommandoBody();
                case "RoR2/Base/Commando/CommandoDisplay.prefab": return Model(new GameObject("CommandoDisplay", false).transform).transform.parent.gameObject;
                case "RoR2/Base/Commando/CommandoMonsterMaster.prefab":
                    var master = new GameObject("CommandoMonsterMaster", false);
                    master.AddComponent<CharacterMaster>();
                    return master;
            }
            return null;
        }

        private static GameObject CommandoBody()
        {
            var go = new GameObject("CommandoBody", false);
            var body = go.AddComponent<CharacterBody>();
            body.baseNameToken = "COMMANDO_BODY_NAME";
            body.baseMaxHealth = 110f;
            body.baseDamage = 12f;
            body.baseMoveSpeed = 7f;
            go.AddComponent<CharacterMotor>();
            go.AddComponent<CharacterDirection>();
            go.AddComponent<InputBankTest>();
            var health = go.AddComponent<HealthComponent>();
            go.AddComponent<TeamComponent>();
            var skills = go.AddComponent<SkillLocator>();
            skills.primary = go.AddComponent<GenericSkill>();
            skills.secondary = go.AddComponent<GenericSkill>();
            skills.utility = go.AddComponent<GenericSkill>();
            skills.special = go.AddComponent<GenericSkill>();
            var main = go.AddComponent<EntityStateMachine>();
            main.customName = "Body";
            main.initialStateType = main.mainStateType = new SerializableEntityStateType(typeof(GenericCharacterMain));
            var weapon = go.AddComponent<EntityStateMachine>();
            weapon.customName = "Weapon";
            weapon.initialStateType = weapon.mainStateType = new SerializableEntityStateType(typeof(Idle));
            go.AddComponent<SetStateOnHurt>();
            var model = Model(go.transform);
            go.AddComponent<ModelLocator>().modelTransform = model.transform;
            var hurtBox = new GameObject("HurtBox", false) { layer = LayerIndex.entityPrecise.intVal };
            hurtBox.transform.SetParent(model.transform, false);
            hurtBox.transform.localPosition = Vector3.up;
            hurtBox.AddComponent<SphereCollider>().radius = 0.6f;
            hurtBox.AddComponent<HurtBox>().healthComponent = health;
            return go;
        }

        // mdlCommandoDualies: a CharacterModel with its one renderer
        private static GameObject Model(Transform parent)
        {
            var model = new GameObject("mdlCommandoDualies", false);
            model.transform.SetParent(parent, false);
            var mesh = new GameObject("CommandoMesh", false);
            mesh.transform.SetParent(model.transform, false);
            var renderer = mesh.AddComponent<SkinnedMeshRenderer>();
            // The material is made from a name alone, unlike the game's textured Commando
            // material.
            renderer.sharedMaterial = new Material("matCommandoDualies");
            model.AddComponent<CharacterModel>().baseRendererInfos = new[]
            {
                new CharacterModel.RendererInfo { renderer = renderer, defaultMaterial = renderer.sharedMaterial }
            };
            return model;
        }
    }
}
