/*
 * Credits the player's ingame and real money balances in the saved state.
 */
namespace DraviBex.SharedLogic.Modules
{
    public class MoneyModule
    {
        private readonly SharedLogicCore _sharedLogicCore;

        public MoneyModule(SharedLogicCore sharedLogicCore)
        {
            _sharedLogicCore = sharedLogicCore;
        }

        public void AddIngame(int amount)
        {
            _sharedLogicCore.State.Ingame += amount;
        }

        public void AddReal(int amount)
        {
            _sharedLogicCore.State.Real += amount;
        }
    }
}
