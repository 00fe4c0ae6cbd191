/*
 * Keeps experience per style group; the player fights with the current group.
 */
using System;
using System.Linq;

namespace DraviBex.SharedLogic.Modules
{
    public class StyleModule
    {
        /// <summary>
        /// Raised when the current group's experience reaches the last style level.
        /// </summary>
        public Action OnStyleReachMaxLevel = () => { };

        private readonly SharedLogicCore _sharedLogicCore;

        public StyleModule(SharedLogicCore sharedLogicCore)
        {
            _sharedLogicCore = sharedLogicCore;
        }

        public int CurrentStyleGroup => _sharedLogicCore.State.CurrentStyleGroup;

        public void AddExpToCurrentStyleGroup(int exp)
        {
            var styleExp = _sharedLogicCore.State.StyleExp;
            styleExp.TryGetValue(CurrentStyleGroup, out var oldExp);
            styleExp[CurrentStyleGroup] = oldExp + exp;

            var maxLevelExp = _sharedLogicCore.Defs.StyleLevels.Last();
            if (oldExp < maxLevelExp && oldExp + exp >= maxLevelExp)
            {
                OnStyleReachMaxLevel();
            }
        }
    }
}
