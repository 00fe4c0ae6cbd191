/*
 * Counts the player's wins in the saved state.
 */
using System;

namespace DraviBex.SharedLogic.Modules
{
    public class WinStatisticsModule
    {
        /// <summary>
        /// Raised on the first win with a style group.
        /// </summary>
        public Action OnWinWithNewStyle = () => { };

        private readonly SharedLogicCore _sharedLogicCore;

        public WinStatisticsModule(SharedLogicCore sharedLogicCore)
        {
            _sharedLogicCore = sharedLogicCore;
        }

        /// <summary>
        /// Each Register method adds one to a single counter in the shared saved state, with no
        /// upper bound.
        /// </summary>
        public void RegisterWinPVP()
        {
            _sharedLogicCore.State.WinsPvp++;
        }

        public void RegisterWinPVE()
        {
            _sharedLogicCore.State.WinsPve++;
        }

        public void RegisterWinInTournament()
        {
            _sharedLogicCore.State.WinsInTournament++;
        }

        /// <summary>
        /// A style group counts only once. A repeat win with it returns early, so OnWinWithNewStyle
        /// fires only on the first win with each group.
        /// </summary>
        public void RegisterWinWithStyleGroup(int styleGroup)
        {
            if (_sharedLogicCore.State.StyleGroupsWon.Contains(styleGroup))
                return;

            // The group is stored before the event runs, so a subscriber already finds it in
            // StyleGroupsWon.
            _sharedLogicCore.State.StyleGroupsWon.Add(styleGroup);
            OnWinWithNewStyle();
        }
    }
}
