/*
 * The shared logic's entry point: holds the game's tables and the player's saved state, creates
 * the context with every module, and runs the commands the game sends.
 */
using System;
using DraviBex.SharedLogic.Defs;

namespace DraviBex.SharedLogic
{
    public class SharedLogicCore
    {
        public Action<string> OnLog = message => { };

        public SharedLogicDefs Defs { get; }
        public SharedLogicState State { get; }
        public SharedLogicContext Context { get; }

        public SharedLogicCore(SharedLogicDefs defs, SharedLogicState state)
        {
            Defs = defs;
            State = state;
            Context = new SharedLogicContext(this);
        }

        public void Log(string message)
        {
            OnLog(message);
        }

        public void Execute(CommandPvpProcessResults cmd, DateTime timestamp)
        {
            Context.CampaignModule.ProcessResults(cmd, timestamp);
            Context.QuestModule.ProcessResults(cmd, timestamp);
        }

        public void Execute(CommandReplacePveEvent cmd, DateTime timestamp)
        {
            Context.CampaignModule.ReplaceEvent(cmd, timestamp);
        }

        public void Execute(CommandResetCampaignStep cmd)
        {
            Context.CampaignModule.ResetCampaignStep(cmd);
        }

        public void Execute(CommandSetEventTypePlayed cmd)
        {
            Context.CampaignModule.SetEventTypePlayed(cmd);
        }
    }
}
