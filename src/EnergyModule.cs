/*
 * Keeps the player's energy in the saved state.
 */
using System;

namespace DraviBex.SharedLogic.Modules
{
    public class EnergyModule
    {
        private readonly SharedLogicCore _sharedLogicCore;

        public EnergyModule(SharedLogicCore sharedLogicCore)
        {
            _sharedLogicCore = sharedLogicCore;
        }

        /// <summary>
        /// Energy is refilled to Defs.MaxEnergy, which is 0 when the defs leave it unset. The time
        /// is stored as DateTime ticks in a long.
        /// </summary>
        public void SetFullEnergy(DateTime timestamp)
        {
            _sharedLogicCore.State.Energy = _sharedLogicCore.Defs.MaxEnergy;
            _sharedLogicCore.State.EnergyTimestamp = timestamp.Ticks;
        }
    }
}
