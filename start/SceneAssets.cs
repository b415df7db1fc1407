// The assets play loads by address and through AssetData: the plainest data each job needs, and no art.
using System;
using System.Collections.Generic;
using Data.Repositories.AbilityRepository.Abilities;
using Data.Repositories.AbilityRepository.Abilities.Casting;
using Data.Repositories.AbilityRepository.Abilities.DamageZone;
using Data.Repositories.BoosterRepository.Boosters;
using Data.Repositories.EffectRepository.Effects.Records;
using Pawns.Attributes;
using Rennotra.Achievements;
using TMPro;
using UnityEngine;
using UnityEngine.AddressableAssets;
using VALLALIO.Achievements;
using VALLALIO.Achievements.Updaters;

namespace Start
{
    public static partial class Boot
    {
        /// <summary>A 1x1 sprite registered under its address, and a reference to it.</summary>
        static AssetReferenceT<Sprite> BlankSprite(string address)
        {
            var sprite = Sprite.Create(new Texture2D(1, 1), new Rect(0, 0, 1, 1), Vector2.zero);
            sprite.name = address;
            Addressables.Register(address, sprite);
            return new AssetReferenceT<Sprite>(address);
        }

        /// <summary>
        /// One ResourceData per ResourceType at "LevelResources/ResourceData{Type}.asset", with its icon, its map and
        /// overlay sprite sheets, the gib it drops and its sounds; AssetData's UI data for each; and its product under
        /// its key (the type's name) in the folder AssetData.GetType derives, listed in AssetData's product resources.
        /// </summary>
        static void ResourceAssets(AssetData data)
        {
            var pickup = new AssetReference("ResourcePickup");
            Addressables.Register(pickup, Prefab("ResourcePickup", typeof(PickupObject)));
            var sound = Asset<ResourceSound>();
            foreach (var slot in new[] { "breakSound", "lastBreakSound", "gibSound", "gibStackSound" })
            {
                var soundData = Asset<SoundData>(slot);
                soundData._clips.Add(new AudioClip { name = slot });
                Set(sound, slot, soundData);
            }
            var uiDatas = new List<AssetData.ResourceUIData>();
            var productResources = new List<object>();
            var productResourceType = typeof(AssetData).GetNestedType("ProductDataResources", System.Reflection.BindingFlags.NonPublic);
            foreach (ResourceType type in Enum.GetValues(typeof(ResourceType)))
            {
                var resource = Asset<ResourceData>($"ResourceData{type}");
                Set(resource, "type", type);
                Set(resource, "spriteAsset", type.ToString());
                Set(resource, "spriteReference", BlankSprite($"LevelResources/{type}.png"));
                Set(resource, "pickupReference", pickup);
                Set(resource, "assignedSound", sound);
                Addressables.Register($"LevelResources/ResourceData{type}.asset", resource);
                foreach (var sheet in new[] { $"{type}", $"{type}Overlay" })
                    Addressables.Register($"SpriteAssets/LevelResources/{sheet}.asset", Asset<TMP_SpriteAsset>(sheet));
                uiDatas.Add(new AssetData.ResourceUIData(resource));
                Set(Product(resource.Key), "resourceData", resource);
                productResources.Add(Activator.CreateInstance(productResourceType, resource.Key, type));
            }
            Set(data, "resourceUIDatas", uiDatas.ToArray());
            var productResourceArray = Array.CreateInstance(productResourceType, productResources.Count);
            for (var i = 0; i < productResources.Count; i++) productResourceArray.SetValue(productResources[i], i);
            Set(data, "productDataResources", productResourceArray);
        }

        /// <summary>A product registered under its key, at "{AssetData.GetType(key)}/{key}.asset".</summary>
        static ProductData Product(string key)
        {
            var product = Asset<ProductData>(key);
            Addressables.Register(global::AssetData.GetType(key) + $"/{key}.asset", product);
            return product;
        }

        /// <summary>The resource panel's slots, one per count it can show, each with its icon, label and pivot.</summary>
        static void ResourcePanelElements(ResourcePanel panel)
        {
            var layoutParent = (RectTransform)Get(Get(panel, "_horizontalLayoutData"), "_layoutParent");
            var elements = new ResourcePanelElement[6];
            var pivots = new RectTransform[elements.Length];
            for (var i = 0; i < elements.Length; i++)
            {
                elements[i] = Component<ResourcePanelElement>(new GameObject($"Resource{i}", typeof(RectTransform)));
                elements[i].transform.SetParent(layoutParent, false);
                Link(Wire(elements[i], "_resourceIcon", "_resourceText"), "_rectTransform");
                pivots[i] = (RectTransform)new GameObject($"Pivot{i}", typeof(RectTransform)).transform;
                pivots[i].SetParent(layoutParent, false);
                pivots[i].anchoredPosition = new Vector2(100 * i, 0);
            }
            Set(panel, "_resourcePanelElements", elements);
            Set(panel, "_horizontalLayoutData._layoutPivots", pivots);
        }

        /// <summary>
        /// The player's pawn data: gang and type Player, a base damage (10: a swing with any tool gathers a unit) and ability
        /// damage (20, which its ability's hits add to it), its regeneration (a hundredth of its health a frame, after the
        /// delay), its skin, its movement in water, underwater and on vehicles' floors (the types its ground step switches
        /// to), and its ability.
        /// </summary>
        static void PlayerAssets(PawnData player)
        {
            Set(player, "type", PawnType.Player);
            Set(player, "gang", Gang.Player);
            Set(player, "healthRegenerationRate", 100);
            Set(player, "pawnSkinPrefabReference", new AssetReference(PlayerSkinKey));
            foreach (var movement in new[] { "water", "underwater", "vehicle", "vehiclePuzzle" })
                Set(player, $"movementDatas.{movement}", Asset<MovementData>(char.ToUpper(movement[0]) + movement.Substring(1)));
            player.BaseAttributes.Damage = new BaseAttribute(10f);
            player.BaseAttributes.AbilityDamage = new BaseAttribute(20f);
            PlayerAbility(player);
        }

        /// <summary>
        /// The player's ability at "AbilityRecords/{id}.asset": a smash, the record whose ability is cast (ButtonDown held
        /// casts it for half a second, its release uses it, as the tutorial's cast step needs), whose one damage zone, a
        /// sphere of radius 2 a metre ahead of the player's skin (not put to the ground, which lies in level scenes), hits
        /// once at the smash's impact.
        /// </summary>
        static void PlayerAbility(PawnData player)
        {
            var casting = Asset<AbilityCastingRecord>("PlayerSmashCasting");
            Set(casting, "duration", 0.5f);
            Set(casting, "animationId", 1);
            var zone = Deserialize(new DamageZoneRecord());
            Set(zone, "radius", 2f);
            Set(zone, "offset", Vector3.forward);
            Set(zone, "options", DamageZoneOptions.NotGrounded);
            var zones = Asset<DamageZonesRecord>("PlayerSmashZones");
            zones.Zones.Add(zone);
            var ability = Asset<SmashAbilityRecord>("PlayerSmash");
            Set(ability, "animationId", 1);
            Set(ability, "casting", casting);
            Set(ability, "damageZones", new[] { zones });
            Addressables.Register($"AbilityRecords/{ability.Id}.asset", ability);
            player.Abilities.Add(ability);
        }

        /// <summary>The highest level of each tool, which the debug panel's scene sets as its max levels too.</summary>
        public const int MaxToolLevel = 2;

        /// <summary>
        /// The player's tools, an axe, sword and pickaxe at each level from 0 (its default tools) to MaxToolLevel, each
        /// at "{Type}s/ToolData{Type}{level}.asset" with its refinery, icon, text sprite sheet and its type's prefab (the
        /// tool, its animator, handle and end); above level 0, each tool's product under the key "{Type}{level}", as
        /// the tool refineries make it.
        /// </summary>
        static void PlayerTools(PawnData player)
        {
            var tools = new List<ToolData>();
            foreach (var type in PlayerInventory.toolRotation)
            {
                var sprite = BlankSprite($"Tools/{type}.png");
                var prefab = Link(Prefab($"Tool{type}", typeof(Tool)).GetComponent<Tool>(), "animator");
                Wire(prefab, "handle", "end.value");
                Addressables.Register(prefab.name, prefab.gameObject);
                for (var level = 0; level <= MaxToolLevel; level++)
                {
                    var tool = Asset<ToolData>($"ToolData{type}{level}");
                    Set(tool, "type", type);
                    Set(tool, "refineryType", Enum.Parse<RefineryType>(type.ToString()));
                    Set(tool, "level", level);
                    Set(tool, "spriteReference", sprite);
                    Set(tool, "spriteAssetReference", new AssetReferenceT<TMP_SpriteAsset>($"SpriteAssets/Tools/{tool.name}.asset"));
                    Addressables.Register($"SpriteAssets/Tools/{tool.name}.asset", Asset<TMP_SpriteAsset>(tool.name));
                    Set(tool, "_toolPrefabReference", new AssetReference(prefab.name));
                    Addressables.Register($"{type}s/{tool.name}.asset", tool);
                    if (level == 0) tools.Add(tool);
                    else Set(Product($"{type}{level}"), "toolData", tool);
                }
            }
            Set(player, "toolsDefault", tools.ToArray());
        }

        /// <summary>The highest level of each armour, which the debug panel's scene sets as its max levels too.</summary>
        public const int MaxArmorLevel = 1;

        /// <summary>
        /// The player's armour: a chestplate and a helmet at each level from 0 to MaxArmorLevel, each at
        /// "Armors/ArmorData{Type}{level}.asset" with its icon, sprite sheet name, its type's prefab (the piece and its
        /// animator) and (level + 1) x 10 health; the helmet above level 0 makes its wearer immune to fire. Above level 0, each
        /// piece's product under the key "{Type}{level}", as the tailors make it.
        /// </summary>
        static void PlayerArmors()
        {
            var fireImmunity = Asset<ImmunityEffectRecord>("FireImmunity");
            Set(fireImmunity, "ImmunityType", Data.PawnDebuffType.Fire);
            Addressables.Register($"EffectRecords/{fireImmunity.Id}.asset", fireImmunity);
            foreach (var type in new[] { ArmorType.Chestplate, ArmorType.Helmet })
            {
                var sprite = BlankSprite($"Armors/{type}.png");
                var prefab = Link(Prefab($"Armor{type}", typeof(Armor)).GetComponent<Armor>(), "animator");
                Addressables.Register(prefab.name, prefab.gameObject);
                for (var level = 0; level <= MaxArmorLevel; level++)
                {
                    var armor = Asset<ArmorData>($"ArmorData{type}{level}");
                    Set(armor, "type", type);
                    Set(armor, "level", level);
                    Set(armor, "spriteReference", sprite);
                    Set(armor, "spriteAsset", armor.name);
                    Set(armor, "_armorPrefabReference", new AssetReference(prefab.name));
                    Set(armor, "attributeModifiers", new[] { new AttributeModifier(AttributeModifierType.Health, Core.ValueType.Flat, 10f * (level + 1)) });
                    if (type == ArmorType.Helmet && level > 0) Set(armor, "effects", new EffectRecord[] { fireImmunity });
                    Addressables.Register($"Armors/{armor.name}.asset", armor);
                    if (level > 0) Set(Product($"{type}{level}"), "armorData", armor);
                }
            }
        }

        /// <summary>
        /// What fishing spots hand over and list: the fishing rod at "FishingRods/ToolDataFishingRod0.asset" with its prefab
        /// (the rod, its animator, handle, end, line, pivot and hook), the cod at "FishRecords/Cod.asset", a fish of
        /// weight 200 and 5 fish oil whose keys come each half second at 200, dropping the resource pickup, and the shark at
        /// "FishRecords/Shark.asset", whose catch is saved and switches the level's sharks off, of weight 500 and 10 fish oil.
        /// </summary>
        static void FishingAssets()
        {
            var rod = Link(Prefab("ToolFishingRod", typeof(FishingRodTool)).GetComponent<FishingRodTool>(), "animator");
            Wire(rod, "handle", "end.value", "lineRenderer", "pivot", "hookStartPosition", "hookTransform");
            Set(rod, "throwAnimationCurve", AnimationCurve.Linear(0, 0, 1, 1));
            Set(rod, "baseGradient", new Gradient());
            Set(rod, "hiddenGradient", new Gradient());
            Addressables.Register(rod.name, rod.gameObject);
            var tool = Asset<ToolData>("ToolDataFishingRod0");
            Set(tool, "type", ToolType.FishingRod);
            Set(tool, "_toolPrefabReference", new AssetReference(rod.name));
            Addressables.Register($"FishingRods/{tool.name}.asset", tool);

            void Fish(Data.Repositories.FishRepository.FishingRecord fish, int weight, int amount, string german)
            {
                Set(fish, "title", fish.name);
                Term($"Fishes/{fish.name}", fish.name, german);
                Set(fish, "keyDelay", new RangeF(0.5f));
                Set(fish, "keySpeed", 200f);
                Set(fish, "weight", new RangeI(weight, weight));
                Set(fish, "amount", amount);
                Set(fish, "randomizerWeight", 1);
                Set(fish, "perfectValue", 50);
                Set(fish, "goodValue", 25);
                Set(fish, "fishGibReference", new AssetReference("ResourcePickup"));
                Addressables.Register($"FishRecords/{fish.name}.asset", fish);
            }
            Fish(Asset<Data.Repositories.FishRepository.FishingRecord>("Cod"), 200, 5, "Kabeljau");
            Fish(Asset<Data.Repositories.FishRepository.SharkRecord>("Shark"), 500, 10, "Hai");
        }

        /// <summary>
        /// The boosters a level-up offers from level 1 on: three that raise the player's health, each at
        /// "BoosterRecords/{id}.asset" with its effect at "EffectRecords/{id}Effect.asset".
        /// </summary>
        static void LevelBoosters(Data.PlayerLevelProgression progression)
        {
            var levelBoosters = Asset<PlayerLevelBoostersRecord>("PlayerLevelBoosters");
            var pool = new List<BoosterRecord>();
            foreach (var (rarityName, color, health) in new[] { ("Common", Color.white, 10), ("Rare", new Color(0f, 0.5f, 1f), 20), ("Epic", new Color(0.6f, 0f, 1f), 30) })
            {
                var effect = Asset<AttributeModifiersEffectRecord>($"Health{health}Effect");
                Set(effect, "attributeModifiers", new[] { new AttributeModifier(AttributeModifierType.Health, Core.ValueType.Flat, health) });
                Addressables.Register($"EffectRecords/{effect.Id}.asset", effect);
                var rarity = Asset<BoosterRarityRecord>(rarityName);
                Set(rarity, "Color", color);
                var booster = Asset<EffectBoosterRecord>($"Health{health}");
                Set(booster, "EffectRecord", effect);
                Set(booster, "Rarity", rarity);
                Set(booster, "Title", booster.Id);
                Set(booster, "Description", "HealthDescription");
                Term($"BoosterCards/{booster.Id}", $"Health +{health}", $"Leben +{health}");
                Set(booster, "Sprite", BlankSprite($"BoosterRecords/{booster.Id}.png"));
                Addressables.Register($"BoosterRecords/{booster.Id}.asset", booster);
                pool.Add(booster);
            }
            levelBoosters.Boosters.Add(1, pool);
            Set(progression, "levelBoosters", levelBoosters);
        }

        /// <summary>The challenge: the pickup of this element index in the first level, counted by its Steam stat.</summary>
        public const string ChallengeStat = "Challenge1";
        public const int ChallengePickupIndex = 1;

        /// <summary>
        /// The achievements and their updaters, run on each save once Steam's stats are in: "GatherWood" unlocks
        /// with the first wood gathered, the stat "ResourcesGathered" counts every resource gathered, and
        /// "AllChallengesCompleted" unlocks once the one challenge (taking its pickup) is completed.
        /// </summary>
        static void Achievements(AchievementManager manager)
        {
            SteamAchievementRecord Record(string id, float maxValue, bool stat, AchievementUpdater updater)
            {
                var record = Asset<SteamAchievementRecord>(id);
                record.Id = id;
                record.MaxValue = maxValue;
                Set(record, "stat", stat);
                Set(record, "statId", stat ? id : "");
                Set(updater, "record", record);
                return record;
            }
            var wood = Component<ResourceGatheredTotalAchievementUpdater>(manager.gameObject);
            Set(wood, "type", ResourceType.Wood);
            var challenges = Component<AllChallengesCompletedAchievementUpdater>(manager.gameObject);
            var challenge = new ChallengeAchievementData();
            Set(challenge, "StatId", ChallengeStat);
            Set(challenge, "LevelIndex", 1);
            Set(challenge, "PickupIndex", ChallengePickupIndex);
            Set(challenges, "datas", new[] { challenge });
            var data = Asset<AchievementData>();
            Set(data, "Records", new AchievementRecord[]
            {
                Record("GatherWood", 1, false, wood),
                Record("ResourcesGathered", 1000000, true, Component<AllResourcesGatheredTotalAchievementUpdater>(manager.gameObject)),
                Record("AllChallengesCompleted", 1, false, challenges),
            });
            Set(manager, "data", data);
            Set(manager, "updaters", manager.GetComponents<AchievementUpdater>());
        }
    }
}
