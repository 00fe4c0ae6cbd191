/*
 * The player's saved profile: everything the core and its modules change.
 */
using System.Collections.Generic;

namespace DraviBex.SharedLogic
{
    /// <summary>
    /// The lists start empty rather than null.
    /// </summary>
    public class SharedLogicState
    {
        /// <summary>
        /// Entries are matched to LevelDefs by Id, and a state may hold entries for only some of
        /// the levels.
        /// </summary>
        public List<CampaignLevelState> Levels = new List<CampaignLevelState>();
        public bool IsUnlockTierSequenceActive;
        public float PvpSkillPoints;
        public float DifficultySkillPoints;
        public List<CampaignEventWeight> CampaignEventWeights = new List<CampaignEventWeight>();
        public string Country;
        public List<CampaignEventType> EventTypes = new List<CampaignEventType>();
        /// <summary>
        /// Completed is read against the matching QuestDef.Amount, and the Id must name a QuestDef.
        /// </summary>
        public List<QuestState> QuestState = new List<QuestState>();
        public QuestLogicData QuestLogicData = new QuestLogicData();
        /// <summary>
        /// This list is replaced whole by Execute(CommandChangeCustomization). Each part's Id must
        /// name a CustomizationDef.
        /// </summary>
        public List<CustomizationPartState> Customization = new List<CustomizationPartState>();

        public int Ingame;
        public int Real;
        public int Exp;
        /// <summary>
        /// SetPropertyAsOwned adds each id once.
        /// </summary>
        public List<string> Properties = new List<string>();
        /// <summary>
        /// UnlockLocker adds each id once.
        /// </summary>
        public List<string> Lockers = new List<string>();
        /// <summary>
        /// The owned perk ids are matched against PerkDef.Id by GetPercCoeff.
        /// </summary>
        public List<string> Perks = new List<string>();
        public int WinsPvp;
        public int WinsPve;
        public int WinsInTournament;
        public List<int> StyleGroupsWon = new List<int>();
        public int CurrentStyleGroup;
        public Dictionary<int, int> StyleExp = new Dictionary<int, int>();
        /// <summary>
        /// The id is handed to CampaignModule.GetMaxTournamentRating to find the rating cap.
        /// </summary>
        public string CurrentTournament;
        /// <summary>
        /// AddTournamentRating raises OnCompleteTournament only on the call that moves the rating
        /// from below the cap to at or above it.
        /// </summary>
        public int TournamentRating;
        public TutorialActionFlags LearnedActions;
        public int Energy;
        /// <summary>
        /// The value is a DateTime.Ticks value written by SetFullEnergy.
        /// </summary>
        public long EnergyTimestamp;
    }

    public class CampaignLevelState
    {
        public string Id;
        public bool IsLocked;
        public bool Passed;
        public string OldId;
    }

    public class CampaignEventWeight
    {
        public CampaignEventType EventType;
        public float Weight;
    }

    public class QuestState
    {
        public string Id;
        public int Completed;
        public long Timestamp;
        public bool CompleteRegistred;
        public bool RevenueUsed;
    }

    /// <summary>
    /// Defaults are LastUsedAction None and LastGameResult Win, both 0.
    /// </summary>
    public class QuestLogicData
    {
        public BattleActionType LastUsedAction;
        public EloRatingGameResult LastGameResult;
    }

    public class CustomizationPartState
    {
        public string Id;
    }
}
