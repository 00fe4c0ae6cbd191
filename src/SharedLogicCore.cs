/*
 * The shared logic's entry point: holds the game's tables and the player's saved state, creates
 * the context with every module, and runs the commands the game sends.
 */
using System;
using DraviBex.SharedLogic.Defs;

namespace DraviBex.SharedLogic
{
    /// <summary>
    /// Every command has its own Execute overload, chosen at compile time by the command's type,
    /// and each overload forwards to the context's modules.
    /// </summary>
    public class SharedLogicCore
    {
        /// <summary>
        /// The no-op default lets Log run with no subscriber.
        /// </summary>
        public Action<string> OnLog = message => { };

        public SharedLogicDefs Defs { get; }
        public SharedLogicState State { get; }
        public SharedLogicContext Context { get; }

        /// <summary>
        /// Defs and State are held by reference, so the caller's objects see every change. Context
        /// is built last because its modules receive this core.
        /// </summary>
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

        /// <summary>
        /// Order matters: the quest module sees the state after the campaign module has handled the
        /// same result.
        /// </summary>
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

        /// <summary>
        /// Only the timestamp is used, and the command object is ignored.
        /// </summary>
        public void Execute(CommandRefreshEvents cmd, DateTime timestamp)
        {
            Context.CampaignModule.RefreshEvents(timestamp);
        }

        public void Execute(CommandRegisterBattleAction cmd, DateTime timestamp)
        {
            Context.QuestModule.RegisterBattleAction(cmd.CurrentLevel, cmd.Action, cmd.IsFirst, timestamp);
        }

        public void Execute(CommandRegisterBlock cmd, DateTime timestamp)
        {
            Context.QuestModule.RegisterBlock(cmd.CurrentLevel, timestamp);
        }

        public void Execute(CommandSuperFastAttack cmd, DateTime timestamp)
        {
            Context.QuestModule.OnSuperFastAttack(timestamp);
        }

        public void Execute(CommandNonStopAttack cmd, DateTime timestamp)
        {
            Context.QuestModule.RegisterQuestNonStopAttack(timestamp);
        }

        public void Execute(CommandInviteFriendToClub cmd, DateTime timestamp)
        {
            Context.QuestModule.OnInviteFriendToClub(timestamp);
        }

        public void Execute(CommandCheckClubFriendsCount cmd, DateTime timestamp)
        {
            Context.QuestModule.CheckClubFriendsCount(cmd.FriendCount, timestamp);
        }

        public void Execute(CommandCompleteQuestUseFocus cmd, DateTime timestamp)
        {
            Context.QuestModule.OnCompleteQuestUseFocus(timestamp);
        }

        /// <summary>
        /// The state is replaced before the quest module is told, so the quest module reads the new
        /// parts. The list is shared with the command, not copied.
        /// </summary>
        public void Execute(CommandChangeCustomization cmd, DateTime timestamp)
        {
            State.Customization = cmd.Customization;
            Context.QuestModule.OnChangeCustomization(timestamp);
        }

        public void Execute(CommandGetQuestRevenue cmd, DateTime timestamp)
        {
            Context.QuestModule.GetQuestRevenue(cmd.QuestId, timestamp);
        }

        /// <summary>
        /// This overload and the reset and event-type ones take no timestamp.
        /// </summary>
        public void Execute(CommandIncreaseCompletedNumber cmd)
        {
            Context.QuestModule.IncreaseCompletedNumber(cmd.QuestId, cmd.Delta);
        }

        public void Execute(CommandDebugRerollQuests cmd, DateTime timestamp)
        {
            Context.QuestModule.DebugRerollQuests(timestamp);
        }
    }
}
