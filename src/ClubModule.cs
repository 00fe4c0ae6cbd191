/*
 * The club's hook into the shared logic.
 */
using System;

namespace DraviBex.SharedLogic.Modules
{
    public class ClubModule
    {
        /// <summary>
        /// Raised by the game's club when the player completes a club mission.
        /// </summary>
        public Action<string> OnMissionCompleted = missionId => { };
    }
}
