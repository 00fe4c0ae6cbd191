/*
 * Keeps the lockers the player has unlocked.
 */
using System;

namespace DraviBex.SharedLogic.Modules
{
    public class LockerModule
    {
        /// <summary>
        /// Raised when a locker is unlocked for the first time.
        /// </summary>
        public Action<string> OnLockerUnlocked = lockerId => { };

        private readonly SharedLogicCore _sharedLogicCore;

        public LockerModule(SharedLogicCore sharedLogicCore)
        {
            _sharedLogicCore = sharedLogicCore;
        }

        public void UnlockLocker(string lockerId)
        {
            if (_sharedLogicCore.State.Lockers.Contains(lockerId))
                return;

            _sharedLogicCore.State.Lockers.Add(lockerId);
            OnLockerUnlocked(lockerId);
        }
    }
}
