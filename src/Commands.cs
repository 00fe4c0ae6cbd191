/*
 * Commands the game hands to SharedLogicCore.Execute.
 */
using System.Collections.Generic;

namespace DraviBex.SharedLogic
{
    /// <summary>
    /// One result of a fought level. It is used for PvE, boss and multiplayer levels alike, and its
    /// CurrentLevel holds a level Id such as "arena".
    /// </summary>
    public class CommandPvpProcessResults
    {
        public string CurrentLevel;
        public EloRatingGameResult Result;
        public int OpponentHits;
        public int OpponentPoints;
        public int PlayerHits;
        public bool DefendActionUsed;
    }

    public class CommandReplacePveEvent
    {
        public string CurrentLevel;
    }

    public class CommandSetEventTypePlayed
    {
        public string CurrentLevel;
    }

    /// <summary>
    /// SharedLogicCore.Execute passes this command whole to CampaignModule.ResetCampaignStep and
    /// takes no timestamp.
    /// </summary>
    public class CommandResetCampaignStep
    {
        public CampaignTier Tier;
        public int Step;
    }

    /// <summary>
    /// This command has no fields. Only its type selects the Execute overload, and that overload
    /// ignores the command object.
    /// </summary>
    public class CommandRefreshEvents
    {
    }

    /// <summary>
    /// Action and IsFirst are handed unchanged to QuestModule.RegisterBattleAction.
    /// </summary>
    public class CommandRegisterBattleAction
    {
        public string CurrentLevel;
        public BattleActionType Action;
        public bool IsFirst;
    }

    public class CommandRegisterBlock
    {
        public string CurrentLevel;
    }

    public class CommandSuperFastAttack
    {
    }

    public class CommandNonStopAttack
    {
    }

    public class CommandInviteFriendToClub
    {
    }

    /// <summary>
    /// FriendCount is handed unchanged to QuestModule.CheckClubFriendsCount.
    /// </summary>
    public class CommandCheckClubFriendsCount
    {
        public int FriendCount;
    }

    public class CommandCompleteQuestUseFocus
    {
    }

    public class CommandChangeCustomization
    {
        /// <summary>
        /// Execute stores this list object itself as State.Customization, so later edits to it
        /// change the state.
        /// </summary>
        public List<CustomizationPartState> Customization = new List<CustomizationPartState>();
    }

    public class CommandGetQuestRevenue
    {
        public string QuestId;
    }

    public class CommandIncreaseCompletedNumber
    {
        public string QuestId;
        public int Delta;
    }

    public class CommandDebugRerollQuests
    {
    }
}
