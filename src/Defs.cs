/*
 * Rows of the game's tables.
 */
namespace DraviBex.SharedLogic.Defs
{
    /// <summary>
    /// One row per tier, giving its events, style experience, country and blocker.
    /// </summary>
    public class CampaignTierDef
    {
        public CampaignTier Tier;
        public bool Hidden;
        public int MaxEvents;
        public int WinStyleExp;
        public int LooseStyleExp;
        /// <summary>
        /// This field defaults to null, unlike CampaignLevelDef.BlockerId, which defaults to
        /// "none".
        /// </summary>
        public string BlockerId;
        public string CountryId;
        public string Name;
    }

    /// <summary>
    /// In GiveRevenue, Ingame, Real and Exp are always passed on, even when zero. A non-empty
    /// PropertyId is set owned, and a non-empty LockerId is only handed to a callback. A PRating
    /// other than 0, negative included, is added to the tournament rating. QuestId is not read
    /// there.
    /// </summary>
    public class RevenueDef
    {
        public string Id;
        public int Exp;
        public int Ingame;
        public int Real;
        public int PRating;
        public string PropertyId;
        public string LockerId;
        public string QuestId;
    }

    /// <summary>
    /// The second and third ids name other rows in this table, as "fr" names "it".
    /// </summary>
    public class CountryDef
    {
        public string Id;
        public string SecondCountryId;
        public string ThirdCountryId;
    }

    public class LockerDef
    {
        public string Id;
        public string MissionId;
    }

    public class TournamentStepDef
    {
        public string TournamentId;
        public int MaxRating;
    }

    public class QuestDef
    {
        public string Id;
        public QuestClass QuestClass;
        public QuestType QuestType;
        public int Amount;
        public string RevenueId;
        public bool AutoRevenue;
        public int BattleActionFamily;
        public int StyleGroup;
    }

    public class BattleActionDef
    {
        public BattleActionType Type;
        public int Family;
    }

    /// <summary>
    /// CustomizationModule groups worn parts by GroupId. Every worn part's Id needs a row here, or
    /// First throws.
    /// </summary>
    public class CustomizationDef
    {
        public string Id;
        public int GroupId;
    }

    public class WeaponDef
    {
        public string LockerId;
        public string PropertyId;
    }

    public class BannerDef
    {
        public string PropertyId;
    }

    public class CustomizationColorDef
    {
        public string PropertyId;
    }

    /// <summary>
    /// PerkModule.GetPercCoeff returns Value from the first owned perk of the asked Type.
    /// </summary>
    public class PerkDef
    {
        public string Id;
        public PerkType Type;
        public float Value;
    }

    /// <summary>
    /// PlayerSkillModule takes the last row whose MinPointsToActivate the points reach. With rows
    /// at 0 and 50, 49 points gives level 0 and 50 points gives level 1.
    /// </summary>
    public class PlayerSkillDef
    {
        public float MinPointsToActivate;
        public float PointsPerWin;
        public float PointsPerDefeat;
        public float RegularEventModifier;
        public float SabreEventModifier;
        public float OneTouchEventModifier;
        public float InfiniteHitsEventModifier;
    }
}
