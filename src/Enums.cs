/*
 * Enums shared by the core, its saved state, its defs and its modules.
 */
using System;

namespace DraviBex.SharedLogic
{
    public enum EloRatingGameResult
    {
        Win,
        Draw,
        Defeat,
        /// <summary>
        /// PlayerWin is an alias with the same value as Win. Because Win is 0, it is also the
        /// enum's default.
        /// </summary>
        PlayerWin = Win
    }

    public enum CampaignSection
    {
        Pve,
        Boss,
        Mp,
        Swap,
        PvpRevenge,
        Act
    }

    /// <summary>
    /// Values are consecutive: the campaign unlocks Tier + 1 after a boss, and the default value
    /// is the first tier.
    /// </summary>
    public enum CampaignTier
    {
        Campaign1,
        Campaign2,
        Campaign3,
        Campaign4,
        Campaign5,
        Campaign6,
        Campaign7,
        Campaign8,
        Campaign9,
        Campaign10,
        Campaign11,
        Campaign12,
        Campaign13,
        Campaign14,
        /// <summary>
        /// Battle follows Campaign14, so Campaign14 + 1 gives Battle.
        /// </summary>
        Battle
    }

    /// <summary>
    /// The PlayerSkillDef modifiers cover Regular, Sabre, OneTouch and InfiniteHits, and Regular,
    /// at 0, is the default.
    /// </summary>
    public enum CampaignEventType
    {
        Regular,
        Blocked,
        Bonus,
        Mixed,
        Sabre,
        OneTouch,
        OneTouchSabre,
        InfiniteHits,
        Boss,
        BossFight,
        CharacterTournament,
        Duel,
        DuelMp,
        Moskow,
        Paradise,
        Tournament,
        WorldSimulator,
        BossMp,
        Battle
    }

    public enum QuestClass
    {
        /// <summary>
        /// Daily is fixed at 0, so it is the default.
        /// </summary>
        Daily = 0,
        Achievement,
        Event
    }

    public enum QuestType
    {
        Wins,
        FacebookFightCount,
        FacebookWins,
        WinNoDefense,
        WinInFamilyWithoutDamage,
        UseActionByPlan,
        WinAfterLose,
        DungeonWin,
        StyleWin,
        ActWin,
        BossWin,
        RatingWin,
        WinOnEquipAll,
        WinWithNewStyle,
        LearnAllPartTutorial,
        BuyKnightEquipment,
        BuyStandard,
        UnlockColorCount,
        ClubTaskCount,
        FinishedTournamentCount,
        DoSuperFastAttack,
        RankUpStyle,
        ChangeCustomization,
        ChangeFractionColors,
        LevelUpProfile,
        CountFamilyUsedCount,
        FirstUsageInElo,
        IDailyCompleted,
        Blocks,
        BlocksInSpecificLevels,
        PerformNonStopAttacks,
        GetNewClubMate,
        ClubReachCount,
        QuestWithFocusCompleted
    }

    public enum PerkType
    {
        PercentMoneyAfterSpar,
        FlawlessVictoryBonus,
        AmountPvpRatingPerWin,
        PvpCompTPGain
    }

    /// <summary>
    /// The numeric values match TutorialActionFlags: None 0, Attack 1, Parry 2.
    /// </summary>
    public enum BattleActionType
    {
        None,
        Attack,
        Parry
    }

    /// <summary>
    /// Powers of two let one value hold several actions: Attack | Parry is 3.
    /// </summary>
    [Flags]
    public enum TutorialActionFlags
    {
        None = 0,
        Attack = 1,
        Parry = 2
    }
}
