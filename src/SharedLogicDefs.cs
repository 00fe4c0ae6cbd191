/*
 * The game's tables, handed to SharedLogicCore and read through its Defs property.
 */
using System.Collections.Generic;

namespace DraviBex.SharedLogic.Defs
{
    public class SharedLogicDefs
    {
        public List<CampaignLevelDef> LevelDefs = new List<CampaignLevelDef>();
        public List<CampaignTierDef> LevelTiers = new List<CampaignTierDef>();
        public List<TournamentStepDef> TournamentSteps = new List<TournamentStepDef>();
        public List<RevenueDef> Revenues = new List<RevenueDef>();
        public List<LockerDef> LockerDefs = new List<LockerDef>();
        public List<CountryDef> Countries = new List<CountryDef>();
        public List<QuestDef> Quests = new List<QuestDef>();
        public List<WeaponDef> WeaponDefs = new List<WeaponDef>();
        public List<BannerDef> Banners = new List<BannerDef>();
        public List<CustomizationColorDef> CustomizationColors = new List<CustomizationColorDef>();
        public List<CustomizationDef> CustomizationDefs = new List<CustomizationDef>();
        public List<BattleActionDef> ActionDefs = new List<BattleActionDef>();
        public List<PerkDef> Perks = new List<PerkDef>();
        /// <summary>Skill levels in rising MinPointsToActivate, for PvP and PvE points alike.</summary>
        public List<PlayerSkillDef> PlayerSkills = new List<PlayerSkillDef>();
        /// <summary>Experience each profile level starts at, rising.</summary>
        public List<int> ExperienceLevels = new List<int>();
        /// <summary>Experience each style level starts at, rising; the last is the max level.</summary>
        public List<int> StyleLevels = new List<int>();
        public int MaxEnergy;
    }
}
