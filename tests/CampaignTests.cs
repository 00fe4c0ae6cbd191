/*
 * The campaign module's jobs, run through the core.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using DraviBex.SharedLogic.Defs;
using Xunit;
using static DraviBex.SharedLogic.EloRatingGameResult;

namespace DraviBex.SharedLogic.Tests
{
    public class CampaignTests
    {
        /// <summary>
        /// Each row gives the result, opponent hits, flawless perk value, and the expected ingame,
        /// exp and style exp, all against r_level (75 ingame, 7 exp, 2 real). A clean win pays 85:
        /// 75 plus the flawless bonus. One opponent hit drops it to 75, and the perk lifts it to
        /// 90. A draw's 38 and 4 are 75 and 7 halved and rounded up. A defeat's 15 and 1 are a
        /// fifth of them, rounded. Style exp is the tier's 20 for a win and 5 otherwise.
        /// </summary>
        [Theory]
        [InlineData(Win, 0, 0f, 85, 7, 20)]
        [InlineData(Win, 0, 1.5f, 90, 7, 20)]
        [InlineData(Win, 1, 0f, 75, 7, 20)]
        [InlineData(Draw, 0, 0f, 38, 4, 5)]
        [InlineData(Defeat, 0, 0f, 15, 1, 5)]
        public void PveMatchCreditsScaledRevenueAndStyleExp(EloRatingGameResult result, int opponentHits, float flawlessPerk, int ingame, int exp, int styleExp)
        {
            var core = World.Create();
            if (flawlessPerk > 0)
            {
                core.OwnPerk(PerkType.FlawlessVictoryBonus, flawlessPerk);
            }

            core.Play("e1", result, opponentHits);

            // Only a win marks the level passed, counts a PvE win and records a style group as
            // won, so each of these checks expects 1 or 0 according to the result.
            var won = result == Win ? 1 : 0;
            Assert.Equal(result == Win, core.Saved("e1").Passed);
            Assert.Equal((ingame, exp, 2), (core.State.Ingame, core.State.Exp, core.State.Real));
            Assert.Equal(styleExp, core.State.StyleExp[0]);
            Assert.Equal((won, won), (core.State.WinsPve, core.State.StyleGroupsWon.Count));
        }

        /// <summary>
        /// World's skill bands work as follows. Below 40, a win adds 4 and a defeat takes 2; from
        /// 40, a win adds 2 and a defeat takes 4. Each step is multiplied by the event modifier:
        /// Regular 1, Sabre 2, OneTouch 3. Traced: 10 − 4 = 6, 10 + 12 = 22, a boss leaves 10, 1 −
        /// 4 clamps to 0, and 99.5 + 2 clamps to 100. A move that crosses 40 restarts at the new
        /// band's minimum and takes that band's step: 30 + 12 becomes 40 + 6 = 46, and 41 − 4
        /// becomes 0 − 2, clamped to 0.
        /// </summary>
        [Theory]
        [InlineData("e2", Defeat, 10f, 6f)]
        [InlineData("e3", Win, 10f, 22f)]
        [InlineData("boss1", Win, 10f, 10f)]
        [InlineData("e2", Defeat, 1f, 0f)]
        [InlineData("e1", Win, 99.5f, 100f)]
        [InlineData("e3", Win, 30f, 46f)]
        [InlineData("e1", Defeat, 41f, 0f)]
        public void PveSkillPointsMoveByEventModifierAndReanchorOnLevelChange(string level, EloRatingGameResult result, float points, float expected)
        {
            var core = World.Create();
            // Points are written straight into the state, so each row starts in its own band.
            core.State.DifficultySkillPoints = points;

            core.Play(level, result);

            Assert.Equal(expected, core.State.DifficultySkillPoints);
        }

        [Fact]
        public void BossWinUnlocksNextTierAndSwapsInTheBlockedEvent()
        {
            var core = World.Create();
            // A raised Sabre weight lets the test show that the boss win resets every event weight
            // to 0.5.
            core.State.CampaignEventWeights.Add(new CampaignEventWeight { EventType = CampaignEventType.Sabre, Weight = 0.9f });

            // boss1 is the blocker of both "blocked" and the tier-2 def, so this win opens tier 2.
            core.Play("boss1", Win);

            Assert.True(core.Saved("boss1").Passed);
            // "blocked" opens with OldId f1, the tier-2 initial event, while f1 stays in the list
            // as its last entry.
            Assert.Equal(new[] { "e1", "boss1", "blocked" }, core.OpenLevels());
            Assert.Equal("f1", core.Saved("blocked").OldId);
            Assert.Equal("f1", core.State.Levels.Last().Id);
            Assert.All(core.State.CampaignEventWeights, x => Assert.Equal(0.5f, x.Weight));
            Assert.True(core.State.IsUnlockTierSequenceActive);
            // 85 is r_level's 75 plus the flawless bonus for a win with no opponent hits, and 20
            // is the tier's WinStyleExp.
            Assert.Equal(85, core.State.Ingame);
            Assert.Equal(20, core.State.StyleExp[0]);
        }

        [Fact]
        public void BossWinInLastVisibleTierLeavesSequenceOffAndABlockedNonPveLevelThrows()
        {
            // boss3 is in tier 3 and no later tier is defined, so this win leaves the unlock
            // sequence off.
            var core = World.Create();
            core.Play("boss3", Win);
            Assert.True(core.Saved("boss3").Passed);
            Assert.False(core.State.IsUnlockTierSequenceActive);

            // Making the level blocked by boss1 an Mp level turns the next boss1 win into an
            // exception.
            core.Def("blocked").CampaignSection = CampaignSection.Mp;
            Assert.Throws<Exception>(() => core.Play("boss1", Win));
        }

        [Fact]
        public void LastStageCompletesTheSeriesAndFillsItsSlot()
        {
            var core = World.Create();
            // cup pays r_cup, which grants cup_sword, and cup_locker is tied to mission cup.
            core.Def("cup").RevenueId = "r_cup";
            core.Defs.Revenues.Add(new RevenueDef { Id = "r_cup", PropertyId = "cup_sword" });
            core.Defs.LockerDefs.Add(new LockerDef { Id = "cup_locker", MissionId = "cup" });
            // The parent and both stages start open, so Levels holds e1, boss1, cup, cup1 and cup3
            // at indices 0 to 4. Tier 2 is also given room for three events.
            core.State.Levels.AddRange(new[] { World.Open("cup"), World.Open("cup1"), World.Open("cup3") });
            core.Defs.LevelTiers[1].MaxEvents = 3;

            core.Play("cup1", Win);
            // Winning stage 1 alone leaves the parent cup unpassed.
            Assert.False(core.Saved("cup").Passed);

            core.Play("cup3", Win);

            // Winning stage 3 passes and locks cup, grants cup's property and locker, and counts
            // one tournament win.
            Assert.True(core.Saved("cup").Passed && core.Saved("cup").IsLocked);
            // Index 4, where cup3 stood, now holds a new non-tournament event whose OldId is cup3,
            // and cup3 moves to index 5.
            var added = core.State.Levels[4];
            Assert.Equal("cup3", added.OldId);
            Assert.NotEqual(CampaignEventType.Tournament, core.Def(added.Id).EventType);
            Assert.Equal("cup3", core.State.Levels[5].Id);
            Assert.Contains("cup_sword", core.State.Properties);
            Assert.Contains("cup_locker", core.State.Lockers);
            Assert.Equal(1, core.State.WinsInTournament);
        }

        [Fact]
        public void SwapLevelIsPassedWhateverTheResultWithoutStyle()
        {
            var core = World.Create();
            // swap is opened by hand, since World opens only e1 and boss1.
            core.State.Levels.Add(World.Open("swap"));

            // Even a defeat passes a Swap level.
            core.Play("swap", Defeat);
            Assert.True(core.Saved("swap").Passed);

            // A swap win counts as a PvE win but records no style group and adds no style exp.
            core.Play("swap", Win);
            Assert.Equal(1, core.State.WinsPve);
            Assert.Empty(core.State.StyleGroupsWon);
            Assert.Empty(core.State.StyleExp);
        }

        [Fact]
        public void PvpMatchGivesRevenueThroughQuestsAndMovesPvpSkill()
        {
            var core = World.Create();
            // The perks scale PvP rating per win by 1.25 and spar money by 0.2.
            core.OwnPerk(PerkType.AmountPvpRatingPerWin, 1.25f);
            core.OwnPerk(PerkType.PercentMoneyAfterSpar, 0.2f);

            core.Play("mp", Win);

            // 90 is 75 plus a fifth of it, and 37 is 30 × 1.25 = 37.5 with the fraction dropped.
            // Exp and real stay at r_level's 7 and 2, and the first win moves PvP skill from 0 up
            // by the lower band's 4.
            Assert.Equal((90, 7, 2, 37), (core.State.Ingame, core.State.Exp, core.State.Real, core.State.TournamentRating));
            Assert.Equal((1, 0), (core.State.WinsPvp, core.State.WinsPve));
            Assert.Equal(4f, core.State.PvpSkillPoints);

            // PvP skill points are kept in 0 to 100: a win from 99 stops at 100, and a defeat from
            // 1 stops at 0.
            core.State.PvpSkillPoints = 99f;
            core.Play("mp", Win);
            Assert.Equal(100f, core.State.PvpSkillPoints);

            core.State.PvpSkillPoints = 1f;
            core.Play("mp", Defeat);
            Assert.Equal(0f, core.State.PvpSkillPoints);
            // The defeat adds 15, a fifth of 75, to the two wins' 90 each.
            Assert.Equal(90 + 90 + 15, core.State.Ingame);
        }

        [Fact]
        public void WonLevelOwnsItsPropertyAndUnlocksItsLocker()
        {
            var core = World.Create();
            // r_level now grants property sword, and winning e1 unlocks e1_locker.
            core.Defs.Revenues[0].PropertyId = "sword";
            core.Defs.LockerDefs.Add(new LockerDef { Id = "e1_locker", MissionId = "e1" });
            var raised = new List<string>();
            core.Context.CampaignModule.OnPropertyOwned += raised.Add;
            core.Context.LockerModule.OnLockerUnlocked += raised.Add;

            core.Play("e1", Win);

            // The property event is raised before the locker event.
            Assert.Equal(new[] { "sword", "e1_locker" }, raised);
            Assert.Contains("sword", core.State.Properties);
            Assert.Contains("e1_locker", core.State.Lockers);
        }

        [Fact]
        public void ReplaceEventInFirstTierAddsTheNextPooledEventWhileThereIsRoom()
        {
            var core = World.Create();
            // Tier 1 holds two events by default, so raising MaxEvents to three leaves room for
            // one more.
            core.Defs.LevelTiers[0].MaxEvents = 3;

            core.Execute(new CommandReplacePveEvent { CurrentLevel = "e1" }, World.Now);
            core.Execute(new CommandReplacePveEvent { CurrentLevel = "e1" }, World.Now);

            // After two replacements from e1, e3 is the only new open level, and it carries an
            // empty OldId.
            Assert.Equal(new[] { "e1", "boss1", "e3" }, core.OpenLevels());
            Assert.Equal("", core.Saved("e3").OldId);
        }

        [Fact]
        public void ReplaceEventInLaterTierTakesTheHighestWeightedInactiveType()
        {
            var core = World.Create();
            // Tier 2's f1 (Regular) and f2 (Sabre) are open. Of the types not in play, OneTouch
            // has the highest weight at 0.4.
            core.State.Levels.AddRange(new[] { World.Open("f1"), World.Open("f2") });
            var weights = core.State.CampaignEventWeights;
            weights.Add(new CampaignEventWeight { EventType = CampaignEventType.Regular, Weight = 0.3f });
            weights.Add(new CampaignEventWeight { EventType = CampaignEventType.Sabre, Weight = 0.2f });
            weights.Add(new CampaignEventWeight { EventType = CampaignEventType.OneTouch, Weight = 0.4f });
            weights.Add(new CampaignEventWeight { EventType = CampaignEventType.Tournament, Weight = 0.1f });

            // After both replacements, f3 (OneTouch) sits ahead of a now locked f1 and records f1
            // as its OldId.
            core.Execute(new CommandReplacePveEvent { CurrentLevel = "boss1" }, World.Now);
            core.Execute(new CommandReplacePveEvent { CurrentLevel = "f1" }, World.Now);

            Assert.Equal(new[] { "e1", "boss1", "f3", "f1", "f2" }, core.State.Levels.Select(x => x.Id));
            Assert.Equal(new[] { "e1", "boss1", "f3", "f2" }, core.OpenLevels());
            Assert.Equal("f1", core.Saved("f3").OldId);
            // Each weight moves by 0.25. The chosen OneTouch drops from 0.4 to 0.15, while
            // Regular, Sabre and Tournament rise to 0.55, 0.45 and 0.35. The comparer absorbs
            // float rounding in these sums.
            Assert.Equal(new[] { 0.55f, 0.45f, 0.15f, 0.35f }, weights.Select(x => x.Weight), new FloatComparer());
        }

        [Fact]
        public void RefreshEventsRotatesEverySavedEventOfTheCurrentTier()
        {
            var core = World.Create();
            // Passing boss1 makes tier 2 current, so its saved events f1 and f2 are the ones
            // refreshed.
            core.Saved("boss1").Passed = true;
            core.State.Levels.AddRange(new[] { World.Open("f1"), World.Open("f2") });
            core.State.CampaignEventWeights.Add(new CampaignEventWeight { EventType = CampaignEventType.OneTouch, Weight = 0.9f });
            core.State.CampaignEventWeights.Add(new CampaignEventWeight { EventType = CampaignEventType.Tournament, Weight = 0.8f });

            core.Execute(new CommandRefreshEvents(), World.Now);

            // f1 gives way to cup (Tournament, 0.8) and f2 to f3 (OneTouch, 0.9), and each new
            // level records the one it replaced.
            Assert.Equal(new[] { "e1", "boss1", "cup", "f3" }, core.OpenLevels());
            Assert.Equal(("f1", "f2"), (core.Saved("cup").OldId, core.Saved("f3").OldId));
        }

        [Fact]
        public void ResetStepAndEventTypePlayed()
        {
            var core = World.Create();
            // e1 is a step-0 level of tier 1, e2 is moved to step 1, and f1 belongs to tier 2.
            core.Saved("e1").Passed = true;
            core.Def("e2").LadderStep = 1;
            core.State.Levels.Add(new CampaignLevelState { Id = "f1", Passed = true });

            core.Execute(new CommandResetCampaignStep { Tier = CampaignTier.Campaign1, Step = 0 });

            // Resetting tier 1 step 0 unpasses e1 and adds e3 locked. f1, in another tier, and e2,
            // on another step, are left alone, so e2 is still absent.
            Assert.False(core.Saved("e1").Passed);
            Assert.True(core.Saved("f1").Passed);
            Assert.True(core.Saved("e3").IsLocked);
            Assert.Null(core.Saved("e2"));

            // e2 is a Sabre event. Two command calls and one direct call still store Sabre once,
            // and types keep the order they were first played in.
            core.Execute(new CommandSetEventTypePlayed { CurrentLevel = "e2" });
            core.Execute(new CommandSetEventTypePlayed { CurrentLevel = "e2" });
            core.Context.CampaignModule.SetEventTypePlayed(CampaignEventType.Sabre);
            core.Context.CampaignModule.SetEventTypePlayed(CampaignEventType.Regular);
            Assert.Equal(new[] { CampaignEventType.Sabre, CampaignEventType.Regular }, core.State.EventTypes);
        }

        [Fact]
        public void GetRevenueOfAnUnknownLevelIsLoggedAndScaled()
        {
            var core = World.Create();
            var log = new List<string>();
            core.OnLog += log.Add;

            // An unknown level id logs one message and yields an all-zero revenue. The 15 is e1's
            // rating of 30 halved for a draw.
            var revenue = core.Context.CampaignModule.GetRevenue(Draw, "nowhere");

            Assert.Equal((0, 0, 0), (revenue.Ingame, revenue.Exp, revenue.PRating));
            Assert.Equal(new[] { "Can't find level def for nowhere" }, log);
            Assert.Equal(15, core.Context.CampaignModule.GetRevenue(Draw, "e1").PRating);
        }

        /// <summary>
        /// Each row gives the level, result, the points and hits arguments, and the expected bonus.
        /// Only a win on e1 with both at zero gives 10. Nonzero points or hits, a draw, a Swap
        /// level or a Tournament level each give 0.
        /// </summary>
        [Theory]
        [InlineData("e1", Win, 0, 0, 10)]
        [InlineData("e1", Win, 1, 0, 0)]
        [InlineData("e1", Win, 0, 1, 0)]
        [InlineData("e1", Draw, 0, 0, 0)]
        [InlineData("swap", Win, 0, 0, 0)]
        [InlineData("cup", Win, 0, 0, 0)]
        public void FlawlessBonusOnlyForCleanWinsOutsideSwapAndTournaments(string level, EloRatingGameResult result, int points, int hits, int expected)
        {
            var core = World.Create();
            Assert.Equal(expected, core.Context.CampaignModule.GetFlawlessVictoryRevenueBonus(core.Def(level), result, points, hits));
        }

        /// <summary>
        /// The tier advances one step per passed boss: none gives Campaign1, boss1 gives Campaign2,
        /// and boss1 with boss2 gives Campaign3.
        /// </summary>
        [Fact]
        public void CurrentTierFollowsPassedBosses()
        {
            var core = World.Create();
            var campaign = core.Context.CampaignModule;
            Assert.Equal((1, CampaignTier.Campaign1), (campaign.GetCurrentTier(), campaign.GetCurrentTierDef().Tier));

            core.Saved("boss1").Passed = true;
            Assert.Equal((2, CampaignTier.Campaign2), (campaign.GetCurrentTier(), campaign.GetCurrentTierDef().Tier));

            core.State.Levels.Add(new CampaignLevelState { Id = "boss2", Passed = true });
            Assert.Equal((3, CampaignTier.Campaign3), (campaign.GetCurrentTier(), campaign.GetCurrentTierDef().Tier));
        }

        [Fact]
        public void BossFightNeedsExperienceAndEndsAfterTheCampaign14Boss()
        {
            var core = World.Create();
            // boss1's MinRating of 100 is checked against Exp: 99 keeps the boss fight closed, and
            // 100 opens it.
            core.State.Exp = 99;
            Assert.False(core.Context.CampaignModule.IsBossFightAvailable);
            core.State.Exp = 100;
            Assert.True(core.Context.CampaignModule.IsBossFightAvailable);

            // Once a Campaign14 tier exists and its boss14 is passed, no boss fight is offered
            // even with enough exp.
            core.Defs.LevelTiers.Add(World.Tier(CampaignTier.Campaign14, null, "c1", "Last"));
            core.Defs.LevelDefs.Add(World.Level("boss14", CampaignTier.Campaign14, CampaignSection.Boss, CampaignEventType.BossFight));
            core.Saved("boss1").Passed = true;
            core.State.Levels.Add(new CampaignLevelState { Id = "boss2", Passed = true });
            core.State.Levels.Add(new CampaignLevelState { Id = "boss14", Passed = true });
            Assert.False(core.Context.CampaignModule.IsBossFightAvailable);
        }

        /// <summary>
        /// c1 names c3 second and c2 third, so tiers 1 to 3 take c1, c3 and c2 in turn, and tier 4
        /// uses its own c1. The expected name is that of the first World tier with the chosen
        /// country, so Campaign4 yields "One", not "Four".
        /// </summary>
        [Theory]
        [InlineData(CampaignTier.Campaign1, "c1", "One")]
        [InlineData(CampaignTier.Campaign2, "c3", "Three")]
        [InlineData(CampaignTier.Campaign3, "c2", "Two")]
        [InlineData(CampaignTier.Campaign4, "c1", "One")]
        public void FirstThreeTiersFollowThePlayersCountryChain(CampaignTier tier, string country, string name)
        {
            var core = World.Create();
            core.Defs.LevelTiers.Add(World.Tier(CampaignTier.Campaign4, null, "c1", "Four"));
            var campaign = core.Context.CampaignModule;

            Assert.Equal(country, campaign.GetCurrentCountry(tier).Id);
            Assert.Equal(name, campaign.GetCurrentTierName(core.Defs.LevelTiers.First(x => x.Tier == tier)));
        }

        [Fact]
        public void LevelStatesCloneAndShuffle()
        {
            var core = World.Create();
            // The clone holds one state per level def. Saved entries are the same objects as in
            // the state, while the rest are locked and absent from the state.
            var states = core.Context.CampaignModule.LevelStatesClone;
            Assert.Equal(core.Defs.LevelDefs.Count, states.Count);
            Assert.Same(core.State.Levels[0], states[0]);
            Assert.True(states.Skip(2).All(x => x.IsLocked && core.Saved(x.Id) == null));

            // Shuffle works in place: it returns the list it was given, holding the same twenty
            // values.
            var list = Enumerable.Range(0, 20).ToList();
            Assert.Same(list, core.Context.CampaignModule.Shuffle(list));
            Assert.Equal(Enumerable.Range(0, 20), list.OrderBy(x => x));
        }

        /// <summary>
        /// Compares floats within 0.0001, so weights built by repeated float arithmetic still
        /// match.
        /// </summary>
        private class FloatComparer : IEqualityComparer<float>
        {
            public bool Equals(float x, float y) => Math.Abs(x - y) < 0.0001f;

            /// <summary>
            /// Every value hashes to 0, which keeps hashing consistent with the tolerant Equals.
            /// </summary>
            public int GetHashCode(float obj) => 0;
        }
    }
}
