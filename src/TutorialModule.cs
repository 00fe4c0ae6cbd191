/*
 * Keeps the tutorial actions the player has learned.
 */
using System;
using System.Linq;

namespace DraviBex.SharedLogic.Modules
{
    public class TutorialModule
    {
        /// <summary>
        /// Raised by the game's tutorial when the player learns an action; the action is recorded
        /// before any subscriber runs.
        /// </summary>
        public Action<TutorialActionFlags> OnActionLearned;

        private readonly SharedLogicCore _sharedLogicCore;

        public TutorialModule(SharedLogicCore sharedLogicCore)
        {
            _sharedLogicCore = sharedLogicCore;
            OnActionLearned = action => _sharedLogicCore.State.LearnedActions |= action;
        }

        public bool IsAllActionLearned
        {
            get
            {
                var all = Enum.GetValues<TutorialActionFlags>().Aggregate((a, b) => a | b);
                return (_sharedLogicCore.State.LearnedActions & all) == all;
            }
        }
    }
}
