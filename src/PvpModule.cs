/*
 * Keeps the player's rating in the current tournament.
 */
using System;

namespace DraviBex.SharedLogic.Modules
{
    public class PvpModule
    {
        /// <summary>
        /// Raised when the rating reaches the tournament's highest step.
        /// </summary>
        public Action<DateTime> OnCompleteTournament = time => { };

        private readonly SharedLogicCore _sharedLogicCore;

        public PvpModule(SharedLogicCore sharedLogicCore)
        {
            _sharedLogicCore = sharedLogicCore;
        }

        public void AddTournamentRating(int rating, DateTime time)
        {
            var state = _sharedLogicCore.State;
            var maxRating = _sharedLogicCore.Context.CampaignModule.GetMaxTournamentRating(state.CurrentTournament);
            var oldRating = state.TournamentRating;
            state.TournamentRating += rating;
            if (oldRating < maxRating && state.TournamentRating >= maxRating)
            {
                OnCompleteTournament(time);
            }
        }
    }
}
