/*
 * Reads the customization parts the player wears.
 */
using System.Linq;

namespace DraviBex.SharedLogic.Modules
{
    public class CustomizationModule
    {
        private readonly SharedLogicCore _sharedLogicCore;

        public CustomizationModule(SharedLogicCore sharedLogicCore)
        {
            _sharedLogicCore = sharedLogicCore;
        }

        /// <summary>
        /// The most worn parts that share one customization group.
        /// </summary>
        public int SameGroupCustomization => _sharedLogicCore.State.Customization
            .GroupBy(part => _sharedLogicCore.Defs.CustomizationDefs.First(x => x.Id == part.Id).GroupId)
            .Select(group => group.Count())
            .DefaultIfEmpty(0)
            .Max();
    }
}
