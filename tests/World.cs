/*
 * Builds a small set of defs and a saved state for the tests, and the core over them.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using DraviBex.SharedLogic.Defs;
using static DraviBex.SharedLogic.CampaignSection;
using static DraviBex.SharedLogic.CampaignEventType;
using static DraviBex.SharedLogic.CampaignTier;

namespace DraviBex.SharedLogic.Tests
{
    /// <summary>
    /// Each test gets a fresh core from Create, and the extension methods below read and drive that
    /// core.
    /// </summary>
    public static class World
    {
        /// <summary>
        /// A fixed instant keeps cooldown and timestamp arithmetic repeatable.
        /// </summary>
        public static readonly DateTime Now = new DateTime(2026, 1, 1, 12, 0, 0);

        /// <summary>
        /// Tier 1 (e1 and boss1 open), tier 2 behind boss1 with the stage series cup1 and cup3 of
        /// "cup", tier 3 behind boss2; every level pays r_level, every quest r_quest, and each
        /// quest given starts in the state.
        /// </summary>
        public static SharedLogicCore Create(params QuestDef[] quests)
        {
            // r_level pays 75 ingame, 7 exp, 2 real and 30 rating. The skill bands start at 0 and
            // 40, the experience levels are 10 and 20, and the style levels are 0 and 50.
            var defs = new SharedLogicDefs
            {
                LevelTiers =
                {
                    Tier(Campaign1, null, "c1", "One"),
                    Tier(Campaign2, "boss1", "c2", "Two"),
                    Tier(Campaign3, "boss2", "c3", "Three"),
                },
                LevelDefs =
                {
                    Level("e1", Campaign1, Pve, Regular, true), Level("e2", Campaign1, Pve, Sabre),
                    Level("e3", Campaign1, Pve, OneTouch), Level("boss1", Campaign1, CampaignSection.Boss, BossFight),
                    Level("mp", Campaign1, Mp, DuelMp), Level("swap", Campaign1, Swap, Regular),
                    Level("revenge", Campaign1, PvpRevenge, Regular), Level("facebook_pvp_friend", Campaign1, PvpRevenge, Regular),
                    Level("f1", Campaign2, Pve, Regular, true), Level("f2", Campaign2, Pve, Sabre),
                    Level("f3", Campaign2, Pve, OneTouch), Level("blocked", Campaign2, Pve, Blocked),
                    Level("cup", Campaign2, Pve, Tournament), Level("cup1", Campaign2, Pve, Tournament),
                    Level("cup3", Campaign2, Pve, Tournament), Level("boss2", Campaign2, CampaignSection.Boss, BossFight),
                    Level("g1", Campaign3, Pve, Regular, true), Level("boss3", Campaign3, CampaignSection.Boss, BossFight),
                    Level("act", Campaign1, Act, Regular), Level("dungeon", CampaignTier.Battle, Pve, CampaignEventType.Battle),
                },
                Revenues =
                {
                    new RevenueDef { Id = "r_level", Ingame = 75, Exp = 7, Real = 2, PRating = 30 },
                    new RevenueDef { Id = "r_quest", Real = 1 },
                },
                Countries =
                {
                    new CountryDef { Id = "c1", SecondCountryId = "c3", ThirdCountryId = "c2" },
                    new CountryDef { Id = "c2" }, new CountryDef { Id = "c3" },
                },
                PlayerSkills =
                {
                    Skill(0, 4, -2), Skill(40, 2, -4),
                },
                ExperienceLevels = { 10, 20 },
                StyleLevels = { 0, 50 },
                Quests = quests.ToList(),
            };
            // "blocked" waits on boss1, and boss1 asks for a rating of 100.
            defs.LevelDefs.First(x => x.Id == "blocked").BlockerId = "boss1";
            defs.LevelDefs.First(x => x.Id == "boss1").MinRating = 100;
            // Every id starting with "cup" other than the parent becomes a stage of cup, numbered
            // by its fourth character ("cup1" gives 1, "cup3" gives 3). These stages are kept out
            // of the random events pool.
            foreach (var stage in defs.LevelDefs.Where(x => x.Id.StartsWith("cup") && x.Id != "cup"))
            {
                stage.ParentLevelId = "cup";
                stage.Stage = stage.Id[3] - '0';
                stage.IsInRandomEventsPool = false;
            }

            // The player starts in c1 with e1 and boss1 open and one zeroed state per quest, in
            // the order the quests were given.
            var state = new SharedLogicState
            {
                Country = "c1",
                Levels = { Open("e1"), Open("boss1") },
                QuestState = quests.Select(x => new QuestState { Id = x.Id }).ToList(),
            };
            return new SharedLogicCore(defs, state);
        }

        /// <summary>
        /// Quests default to achievements that need 5 and pay r_quest.
        /// </summary>
        public static QuestDef Quest(string id, QuestType type, QuestClass questClass = QuestClass.Achievement, int amount = 5)
        {
            return new QuestDef { Id = id, QuestType = type, QuestClass = questClass, Amount = amount, RevenueId = "r_quest" };
        }

        public static CampaignTierDef Tier(CampaignTier tier, string blockerId, string countryId, string name)
        {
            // Each tier holds two events and grants 20 style exp for a win and 5 otherwise.
            return new CampaignTierDef { Tier = tier, MaxEvents = 2, WinStyleExp = 20, LooseStyleExp = 5, BlockerId = blockerId, CountryId = countryId, Name = name };
        }

        public static CampaignLevelDef Level(string id, CampaignTier tier, CampaignSection section, CampaignEventType type, bool initial = false)
        {
            // Only Pve levels join the random events pool, and every level pays r_level.
            return new CampaignLevelDef { Id = id, Tier = tier, CampaignSection = section, EventType = type, RevenueId = "r_level", IsInitialEvent = initial, IsInRandomEventsPool = section == Pve };
        }

        public static PlayerSkillDef Skill(float minPoints, float perWin, float perDefeat)
        {
            // The event modifiers are 1 for Regular, 2 for Sabre, 3 for OneTouch and 4 for
            // InfiniteHits.
            return new PlayerSkillDef { MinPointsToActivate = minPoints, PointsPerWin = perWin, PointsPerDefeat = perDefeat, RegularEventModifier = 1, SabreEventModifier = 2, OneTouchEventModifier = 3, InfiniteHitsEventModifier = 4 };
        }

        public static CampaignLevelState Open(string id)
        {
            return new CampaignLevelState { Id = id };
        }

        public static CampaignLevelDef Def(this SharedLogicCore core, string id)
        {
            // First throws on an unknown id, whereas Saved returns null for a level with no state.
            return core.Defs.LevelDefs.First(x => x.Id == id);
        }

        public static CampaignLevelState Saved(this SharedLogicCore core, string id)
        {
            return core.State.Levels.FirstOrDefault(x => x.Id == id);
        }

        public static void Play(this SharedLogicCore core, string level, EloRatingGameResult result, int opponentHits = 0, DateTime? time = null)
        {
            // Opponent hits default to 0, so a plain win is flawless, and the time defaults to
            // Now.
            core.Execute(new CommandPvpProcessResults { CurrentLevel = level, Result = result, OpponentHits = opponentHits }, time ?? Now);
        }

        public static void OwnPerk(this SharedLogicCore core, PerkType type, float value)
        {
            // The perk's def and id are both named after its type, and the id is added to the
            // player's perks.
            core.Defs.Perks.Add(new PerkDef { Id = type.ToString(), Type = type, Value = value });
            core.State.Perks.Add(type.ToString());
        }

        public static int Completed(this SharedLogicCore core, string questId)
        {
            // First throws if the quest has no state.
            return core.State.QuestState.First(x => x.Id == questId).Completed;
        }

        public static List<string> OpenLevels(this SharedLogicCore core)
        {
            // Returns the ids of saved levels that are not locked, in state order.
            return core.State.Levels.Where(x => !x.IsLocked).Select(x => x.Id).ToList();
        }
    }
}
