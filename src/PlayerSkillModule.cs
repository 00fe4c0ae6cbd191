/*
 * Resolves the player's PvP and PvE skill levels from the saved skill points.
 */
using System.Collections.Generic;
using DraviBex.SharedLogic.Defs;

namespace DraviBex.SharedLogic.Modules
{
    public class PlayerSkillModule
    {
        private readonly SharedLogicCore _sharedLogicCore;

        public PlayerSkillModule(SharedLogicCore sharedLogicCore)
        {
            _sharedLogicCore = sharedLogicCore;
        }

        public PlayerSkillDef CurrentPvpSkillDef => Skills[GetLevel(_sharedLogicCore.State.PvpSkillPoints)];

        public PlayerSkillDef CurrentPveSkillDef => Skills[CurrentPveSkillLevel];

        public int CurrentPveSkillLevel => GetLevel(_sharedLogicCore.State.DifficultySkillPoints);

        private List<PlayerSkillDef> Skills => _sharedLogicCore.Defs.PlayerSkills;

        /// <summary>
        /// The highest level whose MinPointsToActivate the points reach.
        /// </summary>
        private int GetLevel(float points)
        {
            var level = 0;
            for (var i = 0; i < Skills.Count; i++)
            {
                if (points >= Skills[i].MinPointsToActivate)
                {
                    level = i;
                }
            }

            return level;
        }
    }
}
