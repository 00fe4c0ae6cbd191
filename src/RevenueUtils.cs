/*
 * Hands a revenue row's rewards to the modules that keep them.
 */
using System;
using DraviBex.SharedLogic.Defs;

namespace DraviBex.SharedLogic.Utils
{
    public static class RevenueUtils
    {
        /// <summary>
        /// Money and experience come first, so OnLevelUp can fire before the property is given. The
        /// callbacks have no null check, so every caller must pass all three. onPropertyOwned runs
        /// even when the property was already owned.
        /// </summary>
        public static void GiveRevenue(SharedLogicCore core, RevenueDef revenue, DateTime time,
            Action<RevenueDef> onPropertyOwned, Action<RevenueDef> onLockerUnlocked, Action<RevenueDef> onRatingGiven)
        {
            var context = core.Context;
            context.MoneyModule.AddIngame(revenue.Ingame);
            context.MoneyModule.AddReal(revenue.Real);
            context.ExperienceModule.AddExperience(revenue.Exp, time);

            if (!string.IsNullOrEmpty(revenue.PropertyId))
            {
                context.PropertyModule.SetPropertyAsOwned(revenue.PropertyId);
                onPropertyOwned(revenue);
            }

            // No locker is unlocked here. The id reaches LockerModule only through whatever
            // onLockerUnlocked does.
            if (!string.IsNullOrEmpty(revenue.LockerId))
            {
                onLockerUnlocked(revenue);
            }

            if (revenue.PRating != 0)
            {
                context.PvpModule.AddTournamentRating(revenue.PRating, time);
                onRatingGiven(revenue);
            }
        }
    }
}
