/*
 * Adds profile experience and raises OnLevelUp for every experience level it crosses.
 */
using System;

namespace DraviBex.SharedLogic.Modules
{
    public class ExperienceModule
    {
        /// <summary>
        /// The no-op default keeps the call safe with no subscribers. The event is raised once per
        /// level threshold crossed.
        /// </summary>
        public Action<DateTime> OnLevelUp = time => { };

        private readonly SharedLogicCore _sharedLogicCore;

        public ExperienceModule(SharedLogicCore sharedLogicCore)
        {
            _sharedLogicCore = sharedLogicCore;
        }

        public int Exp => _sharedLogicCore.State.Exp;

        /// <summary>
        /// Each threshold is checked on its own, so one large gain raises several level-ups. With
        /// levels 25 and 60, going from 12 to 72 raises OnLevelUp twice. A zero or negative amount
        /// never raises it.
        /// </summary>
        public void AddExperience(int exp, DateTime time)
        {
            var oldExp = Exp;
            _sharedLogicCore.State.Exp += exp;
            foreach (var levelExp in _sharedLogicCore.Defs.ExperienceLevels)
            {
                if (oldExp < levelExp && Exp >= levelExp)
                {
                    OnLevelUp(time);
                }
            }
        }
    }
}
