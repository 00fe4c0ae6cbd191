/*
 * Keeps the properties the player owns in the saved state.
 */
using System;

namespace DraviBex.SharedLogic.Modules
{
    public class PropertyModule
    {
        /// <summary>
        /// Raised when a property becomes owned.
        /// </summary>
        public Action<string> OnGotProperty = propertyId => { };
        /// <summary>
        /// Raised by the game's shop when the player buys a property.
        /// </summary>
        public Action<string, bool> OnBuyProperty = (propertyId, isReal) => { };

        private readonly SharedLogicCore _sharedLogicCore;

        public PropertyModule(SharedLogicCore sharedLogicCore)
        {
            _sharedLogicCore = sharedLogicCore;
        }

        public bool IsPropertyOwned(string propertyId)
        {
            return _sharedLogicCore.State.Properties.Contains(propertyId);
        }

        public void SetPropertyAsOwned(string propertyId)
        {
            if (IsPropertyOwned(propertyId))
                return;

            _sharedLogicCore.State.Properties.Add(propertyId);
            OnGotProperty(propertyId);
        }
    }
}
