/*
 * The quest module's jobs, run through the core and the modules it joins.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using DraviBex.SharedLogic.Defs;
using Xunit;
using static DraviBex.SharedLogic.EloRatingGameResult;
using static DraviBex.SharedLogic.QuestType;
using static DraviBex.SharedLogic.Tests.World;

namespace DraviBex.SharedLogic.Tests
{
    public class QuestTests
    {
        /// <summary>
        /// Each row gives a quest type, the level, its result, the previous result, the player's
        /// hits and the expected count. Wins needs a win, and FacebookFightCount counts any result
        /// on facebook_pvp_friend but not on revenge. WinAfterLose needs a previous defeat.
        /// DungeonWin, BossWin and RatingWin count only on dungeon, cup3 and revenge. WinOnEquipAll
        /// needs 15 hits, and 14 gives nothing.
        /// </summary>
        [Theory]
        [InlineData(Wins, "e1", Win, Win, 0, 1)]
        [InlineData(Wins, "e1", Draw, Win, 0, 0)]
        [InlineData(FacebookFightCount, "facebook_pvp_friend", Defeat, Win, 0, 1)]
        [InlineData(FacebookFightCount, "revenge", Win, Win, 0, 0)]
        [InlineData(FacebookWins, "facebook_pvp_friend", Win, Win, 0, 1)]
        [InlineData(WinNoDefense, "e1", Win, Win, 0, 1)]
        [InlineData(WinInFamilyWithoutDamage, "e1", Win, Win, 0, 1)]
        [InlineData(UseActionByPlan, "e1", Win, Win, 0, 1)]
        [InlineData(WinAfterLose, "e1", Win, Defeat, 0, 1)]
        [InlineData(WinAfterLose, "e1", Win, Win, 0, 0)]
        [InlineData(DungeonWin, "dungeon", Win, Win, 0, 1)]
        [InlineData(DungeonWin, "e1", Win, Win, 0, 0)]
        [InlineData(StyleWin, "e1", Win, Win, 0, 1)]
        [InlineData(ActWin, "act", Win, Win, 0, 1)]
        [InlineData(BossWin, "cup3", Win, Win, 0, 1)]
        [InlineData(BossWin, "e1", Win, Win, 0, 0)]
        [InlineData(RatingWin, "revenge", Win, Win, 0, 1)]
        [InlineData(RatingWin, "e1", Win, Win, 0, 0)]
        [InlineData(WinOnEquipAll, "e1", Win, Win, 15, 1)]
        [InlineData(WinOnEquipAll, "e1", Win, Win, 14, 0)]
        public void FinishedBattleCountsEachQuestType(QuestType type, string level, EloRatingGameResult result, EloRatingGameResult last, int playerHits, int expected)
        {
            // The quest, the action def and the last used action all share family 1, so the
            // family-based types can match.
            var quest = Quest("q", type);
            quest.BattleActionFamily = 1;
            var core = Create(quest);
            core.Defs.ActionDefs.Add(new BattleActionDef { Type = BattleActionType.Attack, Family = 1 });
            core.State.QuestLogicData.LastUsedAction = BattleActionType.Attack;
            core.State.QuestLogicData.LastGameResult = last;
            // OnListChanged is counted to show it fires exactly as often as the quest counts.
            var changed = 0;
            core.Context.QuestModule.OnListChanged += () => changed++;

            core.Execute(new CommandPvpProcessResults { CurrentLevel = level, Result = result, PlayerHits = playerHits }, Now);

            Assert.Equal((expected, expected), (core.Completed("q"), changed));
            // The battle's result is stored as the last result, ready for the next WinAfterLose
            // check.
            Assert.Equal(result, core.State.QuestLogicData.LastGameResult);
        }

        [Fact]
        public void BattleSkipsCoolingQuestsAndCountsDailiesOnlyOnRevengeLevels()
        {
            var core = Create(Quest("daily", Wins, QuestClass.Daily), Quest("cooling", Wins));
            // A timestamp of Now puts the second quest in cooldown, so wins at Now skip it.
            core.State.QuestState[1].Timestamp = Now.Ticks;

            // The daily ignores the e1 win and counts only the revenge win.
            core.Play("e1", Win);
            core.Play("revenge", Win);

            Assert.Equal((1, 0), (core.Completed("daily"), core.Completed("cooling")));
        }

        [Fact]
        public void BattleActionsAndBlocksCountTheirQuests()
        {
            // Only the first quest names family 1, which matches Attack; Parry is in family 2.
            var core = Create(Quest("family", CountFamilyUsedCount), Quest("first", FirstUsageInElo), Quest("blocks", Blocks),
                Quest("specific", BlocksInSpecificLevels), Quest("dailyBlocks", Blocks, QuestClass.Daily));
            core.Defs.Quests[0].BattleActionFamily = 1;
            core.Defs.ActionDefs.Add(new BattleActionDef { Type = BattleActionType.Attack, Family = 1 });
            core.Defs.ActionDefs.Add(new BattleActionDef { Type = BattleActionType.Parry, Family = 2 });

            // Attack, marked first, counts the family and first-use quests. The block on e1 counts
            // both achievement block quests but not the daily one.
            core.Execute(new CommandRegisterBattleAction { CurrentLevel = "e1", Action = BattleActionType.Attack, IsFirst = true }, Now);
            core.Execute(new CommandRegisterBattleAction { CurrentLevel = "e1", Action = BattleActionType.Parry }, Now);
            core.Execute(new CommandRegisterBlock { CurrentLevel = "e1" }, Now);

            Assert.Equal(new[] { 1, 1, 1, 1, 0 }, core.State.QuestState.Select(x => x.Completed));
            // The latest action, Parry, replaces Attack as the last used action.
            Assert.Equal(BattleActionType.Parry, core.State.QuestLogicData.LastUsedAction);
        }

        [Fact]
        public void PlainCountersCountOnlyTheirType()
        {
            var core = Create(Quest("fast", DoSuperFastAttack), Quest("nonStop", PerformNonStopAttacks), Quest("invite", GetNewClubMate),
                Quest("focus", QuestWithFocusCompleted), Quest("club5", ClubReachCount, amount: 5), Quest("club6", ClubReachCount, amount: 6), Quest("wins", Wins));

            core.Execute(new CommandSuperFastAttack(), Now);
            core.Execute(new CommandNonStopAttack(), Now);
            core.Execute(new CommandInviteFriendToClub(), Now);
            core.Execute(new CommandCompleteQuestUseFocus(), Now);
            // ClubReachCount stores the friend count rather than adding one. A count of 5 reaches
            // club5's amount and registers it, while club6, needing 6, stays at 0, and so does
            // wins.
            core.Execute(new CommandCheckClubFriendsCount { FriendCount = 5 }, Now);

            Assert.Equal(new[] { 1, 1, 1, 1, 5, 0, 0 }, core.State.QuestState.Select(x => x.Completed));
            Assert.True(core.State.QuestState[4].CompleteRegistred);
        }

        [Fact]
        public void CustomizationCountsOnlyThreeOfAGroupAndFractionColoursOnlyForGroups22And23()
        {
            var core = Create(Quest("custom", ChangeCustomization), Quest("fraction", ChangeFractionColors));
            // p0, p1, p2 and p4 are in group 22 and p3 in group 5; the list order is p3, p0, p1,
            // p2, p4.
            core.Defs.CustomizationDefs.AddRange(new[] { 22, 22, 22, 5, 22 }.Select((group, i) => new CustomizationDef { Id = "p" + i, GroupId = group }));
            var parts = new[] { "p3", "p0", "p1", "p2", "p4" }.Select(id => new CustomizationPartState { Id = id }).ToList();

            // The calls send p0 to p2 (three of group 22), then p3 with them, then all five (four
            // of group 22 plus p3). custom counts two of these changes and fraction one.
            core.Execute(new CommandChangeCustomization { Customization = parts.GetRange(1, 3) }, Now);
            core.Execute(new CommandChangeCustomization { Customization = parts.GetRange(0, 4) }, Now);
            core.Execute(new CommandChangeCustomization { Customization = parts }, Now);

            Assert.Equal((2, 1), (core.Completed("custom"), core.Completed("fraction")));
        }

        [Fact]
        public void AchievementsCountWhatTheOtherModulesRaise()
        {
            var core = Create(Quest("levelUp", LevelUpProfile), Quest("rankUp", RankUpStyle), Quest("tournament", FinishedTournamentCount),
                Quest("knight", BuyKnightEquipment), Quest("standard", BuyStandard), Quest("newStyle", WinWithNewStyle),
                Quest("colour", UnlockColorCount), Quest("club", ClubTaskCount), Quest("tutorial", LearnAllPartTutorial));
            // r_level grants sword, which is the armoury weapon. flag is a banner and red a
            // colour, and the cup tournament tops out at rating 30.
            core.Defs.Revenues[0].PropertyId = "sword";
            core.Defs.WeaponDefs.Add(new WeaponDef { LockerId = "armoury", PropertyId = "sword" });
            core.Defs.Banners.Add(new BannerDef { PropertyId = "flag" });
            core.Defs.CustomizationColors.Add(new CustomizationColorDef { PropertyId = "red" });
            core.Defs.TournamentSteps.Add(new TournamentStepDef { TournamentId = "cup", MaxRating = 30 });
            core.State.CurrentTournament = "cup";
            // Exp 9 is below both experience levels, 10 and 20, and style exp 40 is below the last
            // style level, 50.
            core.State.Exp = 9;
            core.State.StyleExp[0] = 40;
            var context = core.Context;

            // Each win adds 7 exp, taking 9 to 16 to 23 and passing both levels, which gives
            // levelUp its 2. The e1 win lifts style exp past 50 and is the first win with style
            // group 0. The mp win's rating of 30 reaches the cup's MaxRating.
            core.Play("e1", Win);
            core.Play("mp", Win);
            // This grant and the two wins together count knight twice and standard once.
            context.QuestModule.GiveRevenue(new RevenueDef { LockerId = "armoury", PropertyId = "flag" }, Now);
            context.PropertyModule.OnBuyProperty("red", false);
            context.ClubModule.OnMissionCompleted("m1");
            // Learning Attack and then Parry counts the tutorial quest once.
            context.TutorialModule.OnActionLearned(TutorialActionFlags.Attack);
            context.TutorialModule.OnActionLearned(TutorialActionFlags.Parry);

            Assert.Equal(new[] { 2, 1, 1, 2, 1, 1, 1, 1, 1 }, core.State.QuestState.Select(x => x.Completed));
        }

        [Fact]
        public void CompletedDailyIsReplacedAndEventQuestRemoved()
        {
            // daily and event each need one win. next is a daily def not yet in the state, and
            // only daily pays its reward automatically.
            var core = Create(Quest("daily", Wins, QuestClass.Daily, 1), Quest("dailies", IDailyCompleted), Quest("event", Wins, QuestClass.Event, 1));
            core.Defs.Quests.Add(Quest("next", Wins, QuestClass.Daily, 1));
            core.Defs.Quests[0].AutoRevenue = true;
            var completed = new List<string>();
            core.Context.QuestModule.OnQuestCompleted += def => completed.Add(def.Id);

            // The revenge win completes event, which is removed, and daily, which is replaced in
            // place by next. dailies counts the finished daily, and real is r_level's 2 plus
            // r_quest's 1.
            core.Play("revenge", Win);
            Assert.Equal(new[] { "next", "dailies" }, core.State.QuestState.Select(x => x.Id));
            Assert.Equal(new[] { "event", "daily" }, completed);
            Assert.Equal((1, 2 + 1), (core.Completed("dailies"), core.State.Real));

            // next began its cooldown at Now, so a win 3 hours later skips it. At 4 hours the win
            // completes next, and dailies reaches 2.
            core.Play("revenge", Win, time: Now.AddHours(3));
            Assert.Equal(0, core.Completed("next"));
            core.Play("revenge", Win, time: Now.AddHours(4));
            Assert.Equal(2, core.Completed("dailies"));
        }

        [Fact]
        public void CompletionNeedsAmountAndTheEndOfCooldownAndRewardsOnce()
        {
            // fast needs one use, pays automatically and is cooling from Now; invite needs five.
            var core = Create(Quest("fast", DoSuperFastAttack, amount: 1), Quest("invite", GetNewClubMate));
            core.Defs.Quests[0].AutoRevenue = true;
            core.State.QuestState[0].Timestamp = Now.Ticks;
            var quests = core.Context.QuestModule;

            // Completing invite with no progress throws.
            Assert.Throws<Exception>(() => quests.CompleteQuest("invite", Now));
            // Uses one minute before the 4 hours end fall in the cooldown, so fast is not
            // registered complete.
            core.Execute(new CommandSuperFastAttack(), Now.AddHours(4).AddMinutes(-1));
            core.Execute(new CommandSuperFastAttack(), Now.AddHours(4).AddMinutes(-1));
            Assert.False(core.State.QuestState[0].CompleteRegistred);
            // At exactly 4 hours, after a command of another type, fast is registered complete.
            core.Execute(new CommandInviteFriendToClub(), Now.AddHours(4));
            Assert.True(core.State.QuestState[0].CompleteRegistred);
            // After the automatic route and this manual completion, real stands at 1, a single
            // r_quest.
            quests.CompleteQuest("fast", Now.AddHours(5));

            Assert.Equal(1, core.State.Real);
        }

        [Fact]
        public void ClaimedRewardIsPaidOnceAndCarriesTheSurplusIntoTheFollowUp()
        {
            // main needs 10 and starts at 12, two over. Its r_chain pays 50 ingame and chains to
            // next, which needs 2. broken names a revenue id with no def.
            var core = Create(Quest("main", Wins, amount: 10), Quest("next", Wins, amount: 2), Quest("plain", Wins), Quest("broken", Wins));
            core.Defs.Quests[0].RevenueId = "r_chain";
            core.Defs.Quests[3].RevenueId = "missing";
            core.Defs.Revenues.Add(new RevenueDef { Id = "r_chain", Ingame = 50, QuestId = "next" });
            core.State.QuestState[0].Completed = 12;
            var completed = new List<string>();
            core.Context.QuestModule.OnQuestCompleted += def => completed.Add(def.Id);

            // Claiming main replaces it with next, which starts from the surplus of 2 and so
            // completes at once. Its completion is raised before main's.
            core.Execute(new CommandGetQuestRevenue { QuestId = "main" }, Now);
            // Claiming plain twice pays r_quest's one real only once and keeps plain in the list.
            core.Execute(new CommandGetQuestRevenue { QuestId = "plain" }, Now);
            core.Execute(new CommandGetQuestRevenue { QuestId = "plain" }, Now);

            Assert.Equal(new[] { "next", "plain", "broken" }, core.State.QuestState.Select(x => x.Id));
            Assert.Equal((2, 50, 1), (core.Completed("next"), core.State.Ingame, core.State.Real));
            Assert.Equal(new[] { "next", "main" }, completed);
            // Claiming a quest whose revenue id has no def throws.
            Assert.Throws<Exception>(() => core.Execute(new CommandGetQuestRevenue { QuestId = "broken" }, Now));
        }

        [Fact]
        public void GivenRevenueReachesEveryModuleAndDailyRewardsAddThePerkRating()
        {
            var core = Create(Quest("daily", Wins, QuestClass.Daily));
            // The 2.7 rating perk adds 2 on the daily claim, so rating ends at 3 + 2.
            core.OwnPerk(PerkType.PvpCompTPGain, 2.7f);
            var raised = new List<string>();
            core.Context.QuestModule.OnPropertyOwned += raised.Add;
            core.Context.QuestModule.OnLockerUnlocked += raised.Add;

            // A given revenue credits every currency, exp and rating, owns the property and
            // unlocks the locker, raising the property event first.
            core.Context.QuestModule.GiveRevenue(new RevenueDef { Ingame = 5, Real = 1, Exp = 10, PRating = 3, PropertyId = "sword", LockerId = "armoury" }, Now);
            core.Execute(new CommandGetQuestRevenue { QuestId = "daily" }, Now);

            Assert.Equal((5, 2, 10, 3 + 2), (core.State.Ingame, core.State.Real, core.State.Exp, core.State.TournamentRating));
            Assert.Equal(new[] { "sword", "armoury" }, raised);
            Assert.Equal(new[] { "sword" }, core.State.Properties);
            Assert.Equal(new[] { "armoury" }, core.State.Lockers);
        }

        [Fact]
        public void QuestListMaintenance()
        {
            var core = Create(Quest("achievement", Wins), Quest("daily", Wins, QuestClass.Daily), Quest("event", Wins, QuestClass.Event));
            core.Defs.Quests.Add(Quest("other", Wins, QuestClass.Daily));
            var quests = core.Context.QuestModule;
            var news = new List<string>();
            quests.OnNewQuest += news.Add;

            // Replacing daily puts the other daily def in its slot and stamps Now on it.
            quests.ReplaceQuestOnNewRandom("daily", Now);
            Assert.Equal(new[] { "achievement", "other", "event" }, core.State.QuestState.Select(x => x.Id));
            Assert.Equal(Now.Ticks, core.State.QuestState[1].Timestamp);

            // The reroll brings daily back, raising OnNewQuest for each new quest. It sets the
            // slot's timestamp 4 hours before Now, so the quest is not cooling.
            core.Execute(new CommandDebugRerollQuests(), Now);
            Assert.Equal(new[] { "other", "daily" }, news);
            Assert.Equal(Now.AddHours(-4).Ticks, core.State.QuestState[1].Timestamp);

            // Raising the count straight to the amount of 5 does not register the quest as
            // complete.
            core.Execute(new CommandIncreaseCompletedNumber { QuestId = "achievement", Delta = 5 });
            Assert.Equal(5, core.Completed("achievement"));
            Assert.False(core.State.QuestState[0].CompleteRegistred);
            // Only achievement-class quests are listed as achievement states.
            Assert.Equal(new[] { "achievement" }, quests.AchievementStates.Select(x => x.Id));
        }
    }
}
