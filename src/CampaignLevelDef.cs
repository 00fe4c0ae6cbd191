/*
 * A campaign level. Levels that name one ParentLevelId form a stage series of that parent.
 */
using System.Linq;

namespace DraviBex.SharedLogic.Defs
{
    /// <summary>
    /// One row of the level table. Stages of a series are grouped by a shared ParentLevelId and
    /// ordered by Stage.
    /// </summary>
    public class CampaignLevelDef
    {
        public string Id;
        public CampaignTier Tier;
        public int LadderStep;
        public CampaignSection CampaignSection;
        public CampaignEventType EventType;
        public string RevenueId;
        /// <summary>
        /// This field defaults to "none", while CampaignTierDef.BlockerId defaults to null.
        /// </summary>
        public string BlockerId = "none";
        public int Stage;
        public bool IsInitialEvent;
        public bool IsInRandomEventsPool;
        public int MinRating;
        public string ParentLevelId;

        /// <summary>
        /// The defs argument is not read, and a null or empty ParentLevelId means a single-stage
        /// level.
        /// </summary>
        public bool IsMultiStaged(SharedLogicDefs defs)
        {
            return !string.IsNullOrEmpty(ParentLevelId);
        }

        /// <summary>
        /// The group is every level with an equal ParentLevelId, and the group's highest Stage
        /// wins: with stages 1, 2 and 3, only stage 3 returns true. Max throws on an empty group,
        /// so this def must be in defs.LevelDefs or share a parent with one.
        /// </summary>
        public bool IsLastStage(SharedLogicDefs defs)
        {
            return Stage == defs.LevelDefs.Where(x => x.ParentLevelId == ParentLevelId).Max(x => x.Stage);
        }

        /// <summary>
        /// First throws when no level has the Id ParentLevelId names.
        /// </summary>
        public CampaignLevelDef GetParentLevelDef(SharedLogicDefs defs)
        {
            return defs.LevelDefs.First(x => x.Id == ParentLevelId);
        }
    }
}
