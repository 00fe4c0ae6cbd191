/*
 * Commands the game hands to SharedLogicCore.Execute.
 */
namespace DraviBex.SharedLogic
{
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

    public class CommandResetCampaignStep
    {
        public CampaignTier Tier;
        public int Step;
    }
}
