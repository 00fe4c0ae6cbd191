/*
 * Reads the perks the player owns.
 */
using System.Linq;

namespace DraviBex.SharedLogic.Modules
{
    public class PerkModule
    {
        private readonly SharedLogicCore _sharedLogicCore;

        public PerkModule(SharedLogicCore sharedLogicCore)
        {
            _sharedLogicCore = sharedLogicCore;
        }

        /// <summary>
        /// The value of an owned perk of this type, or null when the player owns none.
        /// </summary>
        public float? GetPercCoeff(PerkType perkType)
        {
            var perk = _sharedLogicCore.Defs.Perks.FirstOrDefault(x => x.Type == perkType && _sharedLogicCore.State.Perks.Contains(x.Id));
            return perk?.Value;
        }
    }
}
