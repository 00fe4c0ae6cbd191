/*
 * Settles the outcome of a campaign or PvP match into persistent progress: it marks levels passed,
 * advances PvP and PvE skill points, grants money, experience, rating and style experience, and
 * unlocks or rotates the events offered in each tier. All data lives in the shared core: static
 * definitions come from Defs, saved progress from State, and other modules (money, experience,
 * quests, perks, statistics, randomness) from Context. Level progress is read through LevelStates,
 * which merges saved entries with locked defaults for every definition, and written back through
 * SaveLevelState, so the position of an entry in State.Levels is meaningful. Event rotation keeps
 * each tier at its MaxEvents unlocked events and uses per-event-type weights in State so that
 * recently added types become less likely to be picked next.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using DraviBex.SharedLogic.Defs;
using DraviBex.SharedLogicBase;
using S = DraviBex.SharedLogic;

namespace DraviBex.SharedLogic.Modules
{
    /// <summary>
    /// Holds no campaign data of its own apart from the two event hooks; every read and write goes
    /// through the shared core passed to the constructor.
    /// </summary>
    public class CampaignModule
    {
        /// <summary>
        /// Multiplier GetRevenue applies to ingame money, experience and rating after a defeat,
        /// rounded to the nearest integer: 150 ingame becomes 30, and 7 experience becomes 1.
        /// </summary>
        private const float LooseRevenueCoeff = 0.2f;

        private const float DrawRevenueCoeff = 0.5f;

        private readonly SharedLogicCore _sharedLogicCore;
        private readonly PerkModule _perkModule;


        /// <summary>
        /// Starts as an empty lambda so it can be invoked without a null check. It is raised with
        /// the locker id tied to a won mission or to a completed stage series.
        /// </summary>
        public Action<string> OnLockerUnlocked = s => {};
        /// <summary>
        /// Raised after PropertyModule records ownership of the property named in a won level's
        /// revenue, or in a completed series' parent revenue.
        /// </summary>
        public Action<string> OnPropertyOwned = s => {};

        public CampaignModule(SharedLogicCore sharedLogicCore, PerkModule perkModule)
        {
            _sharedLogicCore = sharedLogicCore;
            _perkModule = perkModule;
        }

        /// <summary>
        /// Clears Passed on every level of the given tier and ladder step and leaves lock flags
        /// untouched. Reading through LevelStates means a level with no saved entry yet still gets
        /// one, and First cannot fail because LevelStates covers every definition.
        /// </summary>
        internal void ResetCampaignStep(S.CommandResetCampaignStep cmd)
        {
            foreach (var definition in _sharedLogicCore.Defs.LevelDefs)
            {
                if (definition.Tier == cmd.Tier
                    && definition.LadderStep == cmd.Step)
                {
                    var state = LevelStates.First(x => x.Id == definition.Id);
                    state.Passed = false;
                    SaveLevelState(state);
                }
            }
        }

        /// <summary>
        /// Returns the highest MaxRating among the tournament's steps. Because the running value
        /// starts at 0, a tournament with no steps, or with only non-positive ratings, yields 0.
        /// </summary>
        internal int GetMaxTournamentRating(string currentTournament)
        {
            var maxRating = 0;
            foreach (var tournamentStepDef in _sharedLogicCore.Defs.TournamentSteps.Where(x => x.TournamentId == currentTournament))
            {
                if (tournamentStepDef.MaxRating > maxRating)
                {
                    maxRating = tournamentStepDef.MaxRating;
                }
            }

            return maxRating;
        }

        /// <summary>
        /// Steps run in a fixed order: boss progression and event unlocking, then skill points,
        /// then passed flags, then win statistics and rewards, then style experience. Rewards come
        /// last, so GetRevenue and GetCurrentTierDef already see the passed flags set above.
        /// </summary>
        internal void ProcessResults(S.CommandPvpProcessResults cmd, DateTime timestamp)
        {
            // First throws if the command names a level that has no definition.
            var levelDef = _sharedLogicCore.Defs.LevelDefs.First(x => x.Id == cmd.CurrentLevel);

            // Only a boss win advances the campaign. The boss is marked passed before the next
            // tier is unlocked, and TryUnlockBlockedLevel may swap one of the events in the tier
            // that depends on this boss.
            if (cmd.Result == S.EloRatingGameResult.Win && levelDef.CampaignSection == S.CampaignSection.Boss)
            {
                MarkLevelPassed(cmd.CurrentLevel);
                TryUnlockNextTierEvents(levelDef);
                TryUnlockBlockedLevel(levelDef);
                // The unlock-tier sequence flag is raised for a boss win in any tier except the
                // last visible one, which has no next tier to unlock.
                if (levelDef.Tier != _sharedLogicCore.Defs.LevelTiers.Where(x => !x.Hidden).Last().Tier)
                { 
                    _sharedLogicCore.State.IsUnlockTierSequenceActive = true;
                }
            }

            if (levelDef.CampaignSection == S.CampaignSection.Mp)
            {
                ProcessPvpPlayerSkill(cmd);
            }
            else
            {
                ProcessPvePlayerSkill(levelDef, cmd);
            }

            // A Pve event counts as passed only when it is won, while a Swap level is marked
            // passed whatever the result. The state is taken only from saved levels, so a level
            // without a saved entry is not marked here.
            if ((cmd.Result == S.EloRatingGameResult.Win && levelDef.CampaignSection == S.CampaignSection.Pve) || 
                levelDef.CampaignSection == S.CampaignSection.Swap)
            {
                var state = _sharedLogicCore.State.Levels.FirstOrDefault(x => x.Id == cmd.CurrentLevel);
                if (state != null)
                {
                    // The index is taken before saving. SaveLevelState replaces the entry in
                    // place, so the index stays valid and becomes the slot for the replacement
                    // event when this stage completes a series.
                    var idx = _sharedLogicCore.State.Levels.IndexOf(state);

                    state.Passed = true;

                    SaveLevelState(state);
                    
                    if (levelDef.IsMultiStaged(_sharedLogicCore.Defs))
                    {
                        TryMarkStageSeriePassed(levelDef, idx);
                    }
                }
            }

            var moneyModule  = _sharedLogicCore.Context.MoneyModule;
            var expModule = _sharedLogicCore.Context.ExperienceModule;

            // Win-only side effects. Swap and Pve wins both count as PVE wins, and only PvP wins
            // are registered as PVP.
            if (cmd.Result == S.EloRatingGameResult.Win)
            {
                var revenueDef = _sharedLogicCore.Defs.Revenues.First(x => x.Id == levelDef.RevenueId);

                if (!String.IsNullOrEmpty(revenueDef.PropertyId))
                {
                    _sharedLogicCore.Context.PropertyModule.SetPropertyAsOwned(revenueDef.PropertyId);
                    OnPropertyOwned(revenueDef.PropertyId);
                }

                var lockerDef = _sharedLogicCore.Defs.LockerDefs.FirstOrDefault(x => x.MissionId == levelDef.Id);
                if (lockerDef != null)
                {
                    OnLockerUnlocked(lockerDef.Id);
                }

                if (levelDef.CampaignSection == S.CampaignSection.Mp)
                {
                    _sharedLogicCore.Context.WinStatisticsModule.RegisterWinPVP();
                }
                else
                {
                    _sharedLogicCore.Context.WinStatisticsModule.RegisterWinPVE();
                }

                // Swap wins are left out of the per-style-group statistics.
                if (levelDef.CampaignSection != S.CampaignSection.Swap)
                {
                    _sharedLogicCore.Context.WinStatisticsModule.RegisterWinWithStyleGroup(_sharedLogicCore.Context.StyleModule.CurrentStyleGroup);
                }
            }
 
            // The revenue is already scaled down for a defeat (×0.2) or a draw (×0.5) and has the
            // PvP rating perk applied.
            var revenue = GetRevenue(cmd.Result, cmd.CurrentLevel);

            // PvP wins hand the whole revenue to QuestModule instead of crediting it directly. The
            // money-after-spar perk adds its share of the revenue's ingame money, truncated: 75 ×
            // 0.2 gives 15.
            if (levelDef.CampaignSection == S.CampaignSection.Mp && cmd.Result == S.EloRatingGameResult.Win)
            {
                _sharedLogicCore.Context.QuestModule.GiveRevenue(revenue, timestamp);

                var bonusPercent = _sharedLogicCore.Context.PerkModule.GetPercCoeff(S.PerkType.PercentMoneyAfterSpar);
                if (bonusPercent != null)
                {
                    _sharedLogicCore.Context.MoneyModule.AddIngame((int)(revenue.Ingame * bonusPercent.Value));
                }
            }
            else
            {
                // This branch covers every result except a PvP win, including PvP draws and
                // defeats. Experience and money are credited directly, and the flawless bonus is
                // non-zero only for qualifying wins.
                expModule.AddExperience(revenue.Exp, timestamp);

                var flawlessAddition = GetFlawlessVictoryRevenueBonus(levelDef, cmd.Result, cmd.OpponentPoints, cmd.OpponentHits);

                moneyModule.AddIngame(revenue.Ingame + flawlessAddition);
                moneyModule.AddReal(revenue.Real);
            }

            // Style experience comes from the player's current tier definition, not from the
            // played level's tier, and is the win amount or the loss amount; a draw gets the loss
            // amount.
            if (levelDef.CampaignSection != S.CampaignSection.Swap)
            {
                var tierDef = GetCurrentTierDef();

                var revenueStyleExp = cmd.Result == S.EloRatingGameResult.Win ? tierDef.WinStyleExp : tierDef.LooseStyleExp;
                _sharedLogicCore.Context.StyleModule.AddExpToCurrentStyleGroup(revenueStyleExp);
            }
        }

        /// <summary>
        /// A win adds PointsPerWin and a defeat adds PointsPerDefeat; a draw adds nothing. The
        /// total is then clamped to 0–100, so 98 plus a win worth 5 stores 100.
        /// </summary>
        private void ProcessPvpPlayerSkill(S.CommandPvpProcessResults cmd)
        {
            var playerSkillDef = _sharedLogicCore.Context.PlayerSkillModule.CurrentPvpSkillDef;

            var delta = 0f;
            if (cmd.Result == S.EloRatingGameResult.Win)
            {
                delta = playerSkillDef.PointsPerWin;
            }
            else if (cmd.Result == S.EloRatingGameResult.Defeat)
            {
                delta = playerSkillDef.PointsPerDefeat;
            }

            _sharedLogicCore.State.PvpSkillPoints += delta;
            _sharedLogicCore.State.PvpSkillPoints = LordaraMathf.Clamp(_sharedLogicCore.State.PvpSkillPoints, 0f, 100f);
        }

        /// <summary>
        /// Adjusts the difficulty skill points after a PvE match and re-anchors them whenever the
        /// skill level changes. Swap, Mp and Tournament levels are skipped.
        /// </summary>
        private void ProcessPvePlayerSkill(CampaignLevelDef levelDef, S.CommandPvpProcessResults cmd)
        {
            var shouldUpdatePosPveSkill = 
                levelDef.CampaignSection != S.CampaignSection.Swap &&
                levelDef.CampaignSection != S.CampaignSection.Mp &&
                levelDef.EventType != S.CampaignEventType.Tournament;

            if (!shouldUpdatePosPveSkill)
                return;
            
            var skillDef = _sharedLogicCore.Context.PlayerSkillModule.CurrentPveSkillDef;
            var totalPoints = _sharedLogicCore.State.DifficultySkillPoints;
            var skillLevel = _sharedLogicCore.Context.PlayerSkillModule.CurrentPveSkillLevel;

            var delta = 0f;
            if (cmd.Result == S.EloRatingGameResult.Win)
            {
                delta = skillDef.PointsPerWin;
            }
            else if (cmd.Result == S.EloRatingGameResult.Defeat)
            {
                delta = skillDef.PointsPerDefeat;
            }

            // The base win or defeat delta is scaled by a per-event-type modifier; OneTouchSabre
            // uses the OneTouch modifier. Boss, duel, tournament and special event types, and any
            // unlisted type, leave the points unchanged.
            switch (levelDef.EventType)
            {
                case S.CampaignEventType.Regular:
                case S.CampaignEventType.Blocked:
                case S.CampaignEventType.Bonus:
                case S.CampaignEventType.Mixed:
                    delta *= skillDef.RegularEventModifier;
                    break;

                case S.CampaignEventType.Sabre:
                    delta *= skillDef.SabreEventModifier;
                    break;

                case S.CampaignEventType.OneTouch:
                    delta *= skillDef.OneTouchEventModifier;
                    break;

                case S.CampaignEventType.OneTouchSabre:
                    delta *= skillDef.OneTouchEventModifier;
                    break;

                case S.CampaignEventType.InfiniteHits:
                    delta *= skillDef.InfiniteHitsEventModifier;
                    break;

                case S.CampaignEventType.Boss:
                case S.CampaignEventType.BossFight:
                case S.CampaignEventType.CharacterTournament:
                case S.CampaignEventType.Duel:
                case S.CampaignEventType.DuelMp:
                case S.CampaignEventType.Moskow:
                case S.CampaignEventType.Paradise:
                case S.CampaignEventType.Tournament:
                case S.CampaignEventType.WorldSimulator:
                case S.CampaignEventType.BossMp:
                default:
                    delta = 0f;
                    break;
            }

            // The total is clamped to 0–100 before the level is read again, so the level
            // comparison below sees the clamped total.
            _sharedLogicCore.State.DifficultySkillPoints += delta;
            _sharedLogicCore.State.DifficultySkillPoints = LordaraMathf.Clamp(_sharedLogicCore.State.DifficultySkillPoints, 0f, 100f);
            // The skill definition and level are read again after the points change, so the
            // re-anchoring uses the values now reported for the new total.
            skillDef = _sharedLogicCore.Context.PlayerSkillModule.CurrentPveSkillDef;

            var newSkillLevel = _sharedLogicCore.Context.PlayerSkillModule.CurrentPveSkillLevel;
            if (newSkillLevel > skillLevel)
            {
                // After a level-up, the points are set just above the new level's threshold. With
                // MinPointsToActivate 40 and PointsPerDefeat -4, they become 40 + 4 × 1.5 = 46, so
                // one unmodified defeat brings them to 42 and the level holds.
                _sharedLogicCore.State.DifficultySkillPoints = skillDef.MinPointsToActivate + LordaraMathf.Abs(skillDef.PointsPerDefeat) * 1.5f;
            } 
            else if (newSkillLevel < skillLevel)
            {   
                // After a level-down, the points are set exactly at the lower level's threshold.
                _sharedLogicCore.State.DifficultySkillPoints = skillDef.MinPointsToActivate;
            }

            _sharedLogicCore.Log("Skill points changed from " + totalPoints + " to " + _sharedLogicCore.State.DifficultySkillPoints);
        }

        /// <summary>
        /// Only Pve levels that already have a saved entry are rotated; for any other level the
        /// call does nothing.
        /// </summary>
        internal void ReplaceEvent(S.CommandReplacePveEvent cmd, DateTime timestamp)
        {
            var def = _sharedLogicCore.Defs.LevelDefs.First(x => x.Id == cmd.CurrentLevel);
            if (def.CampaignSection != S.CampaignSection.Pve)
                return;

            var state = _sharedLogicCore.State.Levels.FirstOrDefault(x => x.Id == cmd.CurrentLevel);
            if (state != null)
            {
                var idx = _sharedLogicCore.State.Levels.IndexOf(state);
                // Keep initial event or replace with random
                if (def.Tier == default(S.CampaignTier))
                {
                    // When the level's tier is the enum's default value, the current event stays
                    // unlocked and the next pooled event in definition order is added if there is
                    // room.
                    AddNextEvent(def);
                }
                else
                {

                    // In every other tier, the current event is locked first, so AddRandomEvent
                    // counts one fewer active event and fills the freed slot at the same list
                    // position.
                    state.IsLocked = true;
                    AddRandomEvent(def, idx);
                }
            }
        }

        /// <summary>
        /// Returns the flat bonus for a win in which both opponent counts are zero, outside Swap
        /// levels and tournaments. Because both values must be zero, the order in which callers
        /// pass the two counts does not change the outcome.
        /// </summary>
        public int GetFlawlessVictoryRevenueBonus(CampaignLevelDef level, S.EloRatingGameResult result, int opponentPoints, int opponentHits)
        {
            var shouldApply = level.CampaignSection != S.CampaignSection.Swap && 
                level.EventType != S.CampaignEventType.Tournament && 
                result == S.EloRatingGameResult.Win;

            if (!shouldApply)
            {
                return 0;
            }

            if (opponentHits == 0 && opponentPoints == 0)
            {
                var bonusCoeff = _perkModule.GetPercCoeff(S.PerkType.FlawlessVictoryBonus);
                if (bonusCoeff.HasValue)
                {
                    // With a FlawlessVictoryBonus perk coefficient of 1.5, the bonus is (int)(10 ×
                    // 1.5) = 15; without the perk it stays at 10.
                    return (int)(10f * bonusCoeff.Value);
                }

                return 10;
            }

            return 0;
        }

        /// <summary>
        /// Acts only when the passed stage is the last stage of a multi-stage series. The parent
        /// level is then marked passed and locked and receives the parent's locker and property
        /// rewards. Its saved slot, the passed stage's index, is refilled with a random event of a
        /// different type, and a tournament win is registered.
        /// </summary>
        private void TryMarkStageSeriePassed(CampaignLevelDef levelDef, int passedLevelIndex)
        {
            if (levelDef.IsMultiStaged(_sharedLogicCore.Defs) &&
                levelDef.IsLastStage(_sharedLogicCore.Defs))
            {
                var parentLevelDef = levelDef.GetParentLevelDef(_sharedLogicCore.Defs);
                var parentLevelState = LevelStates.First(x => x.Id == parentLevelDef.Id);
                parentLevelState.Passed = true;
                parentLevelState.IsLocked = true;

                var lockerDef = _sharedLogicCore.Defs.LockerDefs.FirstOrDefault(x => x.MissionId == parentLevelDef.Id);
                if (lockerDef != null)
                {
                    OnLockerUnlocked(lockerDef.Id);
                }

                var revenueDef = _sharedLogicCore.Defs.Revenues.First(x => x.Id == parentLevelDef.RevenueId);
                if (!String.IsNullOrEmpty(revenueDef.PropertyId))
                {
                    _sharedLogicCore.Context.PropertyModule.SetPropertyAsOwned(revenueDef.PropertyId);
                    OnPropertyOwned(revenueDef.PropertyId);
                }

                SaveLevelState(parentLevelState);
                AddRandomEvent(levelDef, passedLevelIndex);
                _sharedLogicCore.Context.WinStatisticsModule.RegisterWinInTournament();
            }
        }

        /// <summary>
        /// When a boss of any tier except the last visible one is beaten, this unlocks the initial
        /// stage-0 Pve events of the next tier and resets all event weights to equal shares.
        /// </summary>
        private void TryUnlockNextTierEvents(CampaignLevelDef levelDef)
        {
            // The last tier is the highest Tier value among the visible tier definitions, starting
            // from the enum's default value.
            var lastTier = default(CampaignTier);
            var tierDefs = _sharedLogicCore.Defs.LevelTiers.Where(x => !x.Hidden);

            foreach (var tierDef in tierDefs)
            {
                if (tierDef.Tier > lastTier)
                {
                    lastTier = tierDef.Tier;
                }
            }

            if (levelDef.Tier != lastTier)
            {
                // The next tier is the enum value one above the boss's tier, so tier enum values
                // must be consecutive.
                var nextTier = levelDef.Tier + 1;
                var nextTierEvents = _sharedLogicCore.Defs.LevelDefs.Where(x => x.Tier == nextTier && x.CampaignSection == S.CampaignSection.Pve && x.Stage == 0 && x.IsInitialEvent).Select(x => x.Id);
                var levelsToUnlock = LevelStates.Where(x => nextTierEvents.Contains(x.Id));
                foreach (var levelState in levelsToUnlock)
                {
                    AddLevel(levelState);
                }

                AverageEventWeights();
            }
        }

        /// <summary>
        /// Fills one free slot in the level's tier with the next pooled, unblocked Pve event in
        /// definition order. It adds nothing once the tier already has MaxEvents unlocked events.
        /// </summary>
        private void AddNextEvent(CampaignLevelDef currentLevelDef)
        {
            var allDefs = _sharedLogicCore.Defs.LevelDefs;
            var currentTierDefs = allDefs.Where(x => x.Tier == currentLevelDef.Tier).ToArray();
            var tierDef = _sharedLogicCore.Defs.LevelTiers.First(x => x.Tier == currentLevelDef.Tier);

            var allStates = LevelStates;
            var currentTierAvailable = allStates.Where(x => !x.IsLocked && currentTierDefs.Any(d => d.Id == x.Id)).ToArray();

            if (currentTierAvailable.Length >= tierDef.MaxEvents)
            {
                return;
            }

            // exclude bonus events
            var pendingEvents = currentTierDefs
                .Where(x => x.CampaignSection == S.CampaignSection.Pve 
                    && x.BlockerId == "none" 
                    && x.IsInRandomEventsPool)
                .ToList();

            if (pendingEvents.Count == 0)
            {
                _sharedLogicCore.Log("Can't add random event after level " + currentLevelDef.Id);
                return;
            }

            if(pendingEvents.Count > currentTierAvailable.Length)
            {
                // The count of unlocked events is used as the position in the pending list. With 2
                // unlocked, MaxEvents 3 and 5 pending, pending[2] is unlocked; with 5 or more
                // unlocked, nothing is added.
                var nextEventId = pendingEvents[currentTierAvailable.Length];
                var state = allStates.First(x => x.Id == nextEventId.Id);
                // OldId is cleared because this event is added alongside the others rather than
                // replacing one.
                state.OldId = "";

                AddLevel(state);
            }
        }

        /// <summary>
        /// Repeatedly inserts a pooled Pve event at the given index until the tier has MaxEvents
        /// unlocked events or no candidate remains. Candidates must differ in type from the level
        /// being replaced and from every type already active in the tier, so each pass removes a
        /// type from the candidates and the loop ends well before its cap of 1000 passes.
        /// </summary>
        private void AddRandomEvent(CampaignLevelDef currentLevelDef, int index)
        {
            var allDefs = _sharedLogicCore.Defs.LevelDefs;
            var currentTierDefs = allDefs.Where(x => x.Tier == currentLevelDef.Tier).ToArray();
            var tierDef = _sharedLogicCore.Defs.LevelTiers.First(x => x.Tier == currentLevelDef.Tier);

            for (var i = 0; i < 1000; i++)
            {
                if (i >= 999)
                {
                    _sharedLogicCore.Log("Dead loop detected in AddRandomEvent");
                }

                var allStates = LevelStates;
                var currentTierAvailable = allStates.Where(x => !x.IsLocked && currentTierDefs.Any(d => d.Id == x.Id)).ToArray();

                // Every pass recomputes the unlocked count from LevelStates, so the event added in
                // the previous pass is included.
                if (currentTierAvailable.Length >= tierDef.MaxEvents)
                {
                    return;
                }

                var sameTierActiveEvents = allStates
                    .Where(x => !x.IsLocked && 
                        allDefs.First(def => def.Id == x.Id).Tier == currentLevelDef.Tier)
                    .ToList();

                // exclude bonus events
                var pendingEvents = currentTierDefs
                    .Where(x => x.CampaignSection == S.CampaignSection.Pve 
                        && x.EventType != currentLevelDef.EventType 
                        && !sameTierActiveEvents.Any(e => {
                            // Every active state here belongs to the current tier, so looking it
                            // up among currentTierDefs finds its definition.
                            var eventDef = currentTierDefs.First(ctd => ctd.Id == e.Id);
                            return eventDef.EventType == x.EventType;
                        })
                        && x.BlockerId == "none" 
                        && x.IsInRandomEventsPool)
                    .ToList();

                if (pendingEvents.Count == 0)
                {
                    _sharedLogicCore.Log("Can't add random event after level " + currentLevelDef.Id);
                    return;
                }

                // The random draw happens on every pass, but its result is used only when no
                // weighted type matches a candidate below.
                var randomEventIndex = _sharedLogicCore.Context.Random.RandomInt(0, pendingEvents.Count);
                
                // Sorting a copy leaves the saved weight list in its stored order.
                var eventWeights = new List<CampaignEventWeight>(_sharedLogicCore.State.CampaignEventWeights);
                if (eventWeights.Count > 0)
                {
                    eventWeights.Sort((a, b) => 
                    {
                        var res = a.Weight.CompareTo(b.Weight);
                        if (res == 0)
                        {
                            res = a.EventType.CompareTo(b.EventType);
                        }
                        return res;
                    });
                    var eventAdded = false;
                    // The weights are sorted ascending by weight, with ties broken by event type,
                    // and scanned from the end. The first type that has a candidate wins, so the
                    // highest-weighted available type is always preferred over the random pick.
                    for (var j = eventWeights.Count - 1; j >= 0; j--)
                    {
                        var eventTypeToAdd = eventWeights[j].EventType;
                        for (var k = 0; k < pendingEvents.Count; k++)
                        {
                            if (pendingEvents[k].EventType == eventTypeToAdd)
                            {
                                randomEventIndex = k;
                                eventAdded = true;
                                break;
                            }
                        }
                        if (eventAdded)
                        {
                            break;
                        }
                    }
                }

                var randomEventId = pendingEvents[randomEventIndex];
                var state = allStates.First(x => x.Id == randomEventId.Id);
                // OldId records which level this event was added after, or replaced.
                state.OldId = currentLevelDef.Id;

                // The indexed save removes any existing entry for this id and inserts the new
                // state at index, so each added event takes the replaced slot and pushes later
                // entries back.
                AddLevel(state, index);
            }
        }

        /// <summary>
        /// Unlocks the state, stores it at the given list position, and updates the event-type
        /// weights.
        /// </summary>
        private void AddLevel(CampaignLevelState levelState, int index)
        {
            levelState.IsLocked = false;
            SaveLevelState(levelState, index);
            RecalculateEventWeights(levelState);
        }
        
        /// <summary>
        /// Unlocks the state, appends it or replaces it in place, and updates the event-type
        /// weights.
        /// </summary>
        private void AddLevel(CampaignLevelState levelState)
        {
            levelState.IsLocked = false;
            SaveLevelState(levelState);
            RecalculateEventWeights(levelState);
        }

        /// <summary>
        /// Lowers the weight of a just-added event type and raises all others, so AddRandomEvent
        /// favours types that have not been added recently. Events outside the random pool leave
        /// the weights unchanged.
        /// </summary>
        private void RecalculateEventWeights(S.CampaignLevelState addedEvent)
        {
            var def = _sharedLogicCore.Defs.LevelDefs.First(x => x.Id == addedEvent.Id);
            if (!def.IsInRandomEventsPool) return;

            var weight = _sharedLogicCore.State.CampaignEventWeights.FirstOrDefault(x => x.EventType == def.EventType);
            if (weight == null)
            {
                // A type seen for the first time joins the list at 0, and then every type,
                // including this one, is reset to an equal 1/n share.
                weight = new S.CampaignEventWeight
                {
                    EventType = def.EventType,
                    Weight = 0f
                };
                _sharedLogicCore.State.CampaignEventWeights.Add(weight);
                AverageEventWeights();
            }
            else
            {
                // With four types at 0.25 each, adding type A gives change = 0.25: A drops to 0
                // and the other three rise to 0.5. Each result is clamped to 0–1.
                var change = 1f / _sharedLogicCore.State.CampaignEventWeights.Count;
                weight.Weight -= change;
                foreach (var item in _sharedLogicCore.State.CampaignEventWeights)
                {
                    if (item.EventType != weight.EventType)
                        item.Weight += change;
                    item.Weight = LordaraMathf.Clamp01(item.Weight);
                }
            }
        }

        /// <summary>
        /// Sets every weight to 1/n for n types; an empty list is left as it is.
        /// </summary>
        private void AverageEventWeights()
        {
            foreach (var item in _sharedLogicCore.State.CampaignEventWeights)
            {
                item.Weight = 1f / _sharedLogicCore.State.CampaignEventWeights.Count;
            }
        }

        /// <summary>
        /// Builds a new RevenueDef from the level's revenue definition, so scaling never alters the
        /// definition in Defs. An unknown level is logged and a default-constructed RevenueDef is
        /// returned, with the same scaling applied to it.
        /// </summary>
        public RevenueDef GetRevenue(S.EloRatingGameResult gameResult, string level)
        {
            var resultingRevenue = new RevenueDef();
            var levelDef = _sharedLogicCore.Defs.LevelDefs.FirstOrDefault(x => x.Id == level);
            if (levelDef != null)
            {
                var rev = _sharedLogicCore.Defs.Revenues.First(x => x.Id == levelDef.RevenueId);

                resultingRevenue = new RevenueDef
                {
                    Exp = rev.Exp,
                    Id = rev.Id,
                    Ingame = rev.Ingame,
                    Real = rev.Real,
                    PRating = rev.PRating,
                    PropertyId = rev.PropertyId,
                };
            }
            else
            {
                _sharedLogicCore.Log("Can't find level def for " + level);
            }

            if (gameResult == S.EloRatingGameResult.Defeat)
            {
                // Defeats keep 20% of ingame money, experience and rating, rounded; Real and
                // PropertyId are not scaled.
                resultingRevenue.Ingame = LordaraMathf.RoundToInt(resultingRevenue.Ingame * LooseRevenueCoeff);
                resultingRevenue.Exp = LordaraMathf.RoundToInt(resultingRevenue.Exp * LooseRevenueCoeff);
                resultingRevenue.PRating = LordaraMathf.RoundToInt(resultingRevenue.PRating * LooseRevenueCoeff);
            }

            if (gameResult == S.EloRatingGameResult.Draw)
            {
                // Draws keep half of ingame money, experience and rating, rounded, so 75 becomes
                // 38 under LordaraMathf.RoundToInt's rounding.
                resultingRevenue.Ingame = LordaraMathf.RoundToInt(resultingRevenue.Ingame * DrawRevenueCoeff);
                resultingRevenue.Exp = LordaraMathf.RoundToInt(resultingRevenue.Exp * DrawRevenueCoeff);
                resultingRevenue.PRating = LordaraMathf.RoundToInt(resultingRevenue.PRating * DrawRevenueCoeff);
            }

            // For Mp levels, the rating is multiplied by the perk coefficient and truncated: 30 ×
            // 1.25 gives 37.
            if (levelDef != null && levelDef.CampaignSection == S.CampaignSection.Mp)
            {
                var bonusPercent = _sharedLogicCore.Context.PerkModule.GetPercCoeff(S.PerkType.AmountPvpRatingPerWin);
                if (bonusPercent != null)
                {
                    resultingRevenue.PRating = (int)(resultingRevenue.PRating * bonusPercent.Value);
                }
            }

            return resultingRevenue;
        }

        /// <summary>
        /// A newly built list on each read; saved entries inside it are the same objects as in
        /// State.Levels, so changing them changes saved progress.
        /// </summary>
        public List<CampaignLevelState> LevelStatesClone => LevelStates;

        public int LastResultRate { get; private set; }

        // Uniting state from definitions and from current state, because states may be not serialized
        internal List<CampaignLevelState> LevelStates
        {
            // Every level definition is represented. Saved states come first in their stored
            // order, followed by a locked, unpassed default for each definition without a saved
            // entry. A default must be passed to SaveLevelState to persist.
            get
            {
                var levelStates = _sharedLogicCore.Defs.LevelDefs.ToList().ConvertAll(def => new CampaignLevelState
                {
                    Id = def.Id,
                    IsLocked = true,
                    Passed = false
                });

                // Union with the id comparer keeps the first occurrence, so a saved state always
                // wins over the default with the same id.
                return _sharedLogicCore.State.Levels.Union(levelStates, new CampaignLevelStateComparer()).ToList();
            }
        }

        /// <summary>
        /// Stores the state at a specific position: any entry with the same id is removed first,
        /// then the state is inserted at index. List.Insert throws if index exceeds the count after
        /// that removal.
        /// </summary>
        private void SaveLevelState(CampaignLevelState state, int index)
        {
            var inState = _sharedLogicCore.State.Levels;

            var existingState = inState
                .FirstOrDefault(x => x.Id == state.Id);

            if (existingState != null)
            {
                inState.Remove(existingState);
            }

            inState.Insert(index, state);
        }

        /// <summary>
        /// Appends the state if its id is new, otherwise overwrites the existing entry at the same
        /// position, keeping list order unchanged.
        /// </summary>
        private void SaveLevelState(CampaignLevelState state)
        {
            var inState = _sharedLogicCore.State.Levels;
            if (!inState.Exists(x => x.Id == state.Id))
            {
                inState.Add(state);
            }
            else
            {
                for (var i = 0; i < inState.Count; ++i)
                {
                    if (inState[i].Id == state.Id)
                    {
                        inState[i] = state;
                        break;
                    }
                }
            }
        }

        /// <summary>
        /// When a boss unblocks a Pve event, one random unlocked event in that event's tier is
        /// swapped out for it. The tier needs at least one unlocked event that has a saved entry;
        /// otherwise the array indexing or First throws.
        /// </summary>
        private void TryUnlockBlockedLevel(CampaignLevelDef currentLevelDef)
        {
            var nextLevelDef = _sharedLogicCore.Defs.LevelDefs.FirstOrDefault(x => x.BlockerId == currentLevelDef.Id);

            if (nextLevelDef == null)
            {
                return;
            }

            if (nextLevelDef.CampaignSection == S.CampaignSection.Pve)
            {
                var allStates = LevelStates;
                var allDefs = _sharedLogicCore.Defs.LevelDefs;

                var allUnlockedEventsInTier = allStates.Where(x => !x.IsLocked && 
                    allDefs.First(def => def.Id == x.Id).Tier == nextLevelDef.Tier).ToArray();

                var randomIndex = _sharedLogicCore.Context.Random.RandomInt(0, allUnlockedEventsInTier.Length);

                var idEventToReplace = allUnlockedEventsInTier[randomIndex].Id;
                var stateToReplace = _sharedLogicCore.State.Levels.First(x => x.Id == idEventToReplace);
                var index = _sharedLogicCore.State.Levels.IndexOf(stateToReplace);

                // The replaced state is moved to the end of the list, which frees its former
                // position for the unblocked event.
                _sharedLogicCore.State.Levels.Remove(stateToReplace);
                _sharedLogicCore.State.Levels.Add(stateToReplace);

                stateToReplace.IsLocked = true;

                var stateToAdd = allStates.First(x => x.Id == nextLevelDef.Id);
                stateToAdd.IsLocked = false;
                stateToAdd.OldId = stateToReplace.Id;

                // Inserting at the removed entry's old index puts the unblocked event exactly
                // where the replaced one stood.
                SaveLevelState(stateToAdd, index);
            }
            else
            {
                // A level blocked by a boss must be a Pve event; any other section is rejected
                // with an exception.
                throw new Exception("BlockerId supported only for events");
            }

        }

        /// <summary>
        /// Reads through LevelStates, so a level with no saved entry is saved as passed, with its
        /// lock flag left at its current or default value.
        /// </summary>
        private void MarkLevelPassed(string levelId)
        {
            var state = LevelStates.First(x => x.Id == levelId);
            state.Passed = true;

            SaveLevelState(state);
        }

        /// <summary>
        /// Shuffles the list in place with the Fisher–Yates pattern: walking from the end, each
        /// position n is swapped with a position drawn with bound n + 1. The same list is returned,
        /// and a list of 0 or 1 items is left unchanged.
        /// </summary>
        public List<T> Shuffle<T>(List<T> list)
        {
            int n = list.Count;
            while (n > 1)
            {
                n--;
                int k = _sharedLogicCore.Context.Random.RandomInt(n + 1);
                T value = list[k];
                list[k] = list[n];
                list[n] = value;
            }
            return list;
        }

        /// <summary>
        /// Counts passed boss levels in list order, starting from 1 and stopping at the first
        /// unpassed boss. With boss entries passed, passed, unpassed, the result is 3. The list
        /// order is saved entries first, then definitions without a saved entry.
        /// </summary>
        public int GetCurrentTier()
        {
            var currentTier = 1;

            var levels = _sharedLogicCore.Context.CampaignModule.LevelStatesClone;

            for (var i = 0; i < levels.Count; ++i)
            {
                var level = levels[i];
                var def = _sharedLogicCore.Defs.LevelDefs.First(x => x.Id == level.Id);
                if (def.CampaignSection == S.CampaignSection.Boss)
                {
                    if (level.Passed)
                    {
                        ++currentTier;
                    }
                    else
                    {
                        break;
                    }
                }
            }

            return currentTier;
        }

        /// <summary>
        /// Returns the tier before the first visible tier whose blocker level exists and is not
        /// passed. If no visible tier is blocked, it returns the last visible tier.
        /// </summary>
        public CampaignTierDef GetCurrentTierDef()
        {
            var allStates = LevelStates;
            var defs = _sharedLogicCore.Defs;
            for (var i = 0; i < defs.LevelTiers.Count; ++i)
            {
                var tierDef = defs.LevelTiers[i];
                if (!tierDef.Hidden)
                {
                    var levelStateForBlocker = allStates.FirstOrDefault(x => x.Id == tierDef.BlockerId);

                    if (!string.IsNullOrEmpty(tierDef.BlockerId) && levelStateForBlocker != null && !levelStateForBlocker.Passed)
                    {
                        // A blocked first tier has no predecessor, so the search simply continues
                        // with the following tiers.
                        if (i > 0)
                        {
                            return defs.LevelTiers[i - 1];
                        }
                    }
                }
            }

            return defs.LevelTiers.Last(x => !x.Hidden);
        }

        /// <summary>
        /// The boss of the current tier can be fought once experience reaches its MinRating.
        /// Campaign14's boss is the only one that becomes unavailable after it is passed.
        /// </summary>
        public bool IsBossFightAvailable
        {
            get
            {
                var tier = GetCurrentTierDef();
                if (tier == null)
                    return false;

                var currentBossFightDef = _sharedLogicCore.Defs.LevelDefs.FirstOrDefault(x => x.CampaignSection == S.CampaignSection.Boss && x.Tier == tier.Tier);
                if (currentBossFightDef == null)
                    return false;

                if (tier.Tier == S.CampaignTier.Campaign14)
                {
                    var state = LevelStates.FirstOrDefault(x => x.Id == currentBossFightDef.Id);
                    if (state != null && state.Passed)
                        return false;
                }

                return _sharedLogicCore.Context.ExperienceModule.Exp >= currentBossFightDef.MinRating;
            }
        }

        /// <summary>
        /// Resolves the tier enum to its definition; First throws if no tier definition has that
        /// value.
        /// </summary>
        public CountryDef GetCurrentCountry(S.CampaignTier tier)
        {
            return GetCurrentCountry(_sharedLogicCore.Defs.LevelTiers.First(x => x.Tier == tier));
        }

        /// <summary>
        /// Returns the name of the first tier definition whose CountryId matches the country
        /// resolved for the given tier, so the name of each of the first three tiers follows the
        /// player's country chain.
        /// </summary>
        public string GetCurrentTierName(CampaignTierDef def)
        {
            var country = GetCurrentCountry(def);
            return _sharedLogicCore.Defs.LevelTiers.First(x => x.CountryId == country.Id).Name;
        }
        
        /// <summary>
        /// The first three tier definitions are matched by reference. They map to the player's
        /// country, then that country's SecondCountryId, then its ThirdCountryId. Later tiers use
        /// their own fixed CountryId.
        /// </summary>
        public CountryDef GetCurrentCountry(CampaignTierDef def)
        {
            string countryId = null;
            if (def == _sharedLogicCore.Defs.LevelTiers[0])
            {
                countryId = _sharedLogicCore.State.Country;
            }
            else if (def == _sharedLogicCore.Defs.LevelTiers[1])
            {
                var country = _sharedLogicCore.Defs.Countries.First(x => x.Id == _sharedLogicCore.State.Country);
                countryId = country.SecondCountryId;
            }
            else if (def == _sharedLogicCore.Defs.LevelTiers[2])
            {
                var country = _sharedLogicCore.Defs.Countries.First(x => x.Id == _sharedLogicCore.State.Country);
                countryId = country.ThirdCountryId;
            }
            else
            {
                countryId = def.CountryId;
            }

            return _sharedLogicCore.Defs.Countries.First(x => x.Id == countryId);
        }

        /// <summary>
        /// Fills energy to its maximum as of the given timestamp.
        /// </summary>
        private void RefillEnergy(DateTime timestamp)
        {
            _sharedLogicCore.Context.Energy.SetFullEnergy(timestamp);
        }

        /// <summary>
        /// Records the level's event type as played; the list keeps at most one entry per type.
        /// </summary>
        internal void SetEventTypePlayed(S.CommandSetEventTypePlayed cmd)
        {
            var def = _sharedLogicCore.Defs.LevelDefs.First(x => x.Id == cmd.CurrentLevel);
            if (!_sharedLogicCore.State.EventTypes.Contains(def.EventType))
                _sharedLogicCore.State.EventTypes.Add(def.EventType);
        }

        /// <summary>
        /// Same as the command overload, but takes the event type directly.
        /// </summary>
        internal void SetEventTypePlayed(S.CampaignEventType eventType)
        {
            if (!_sharedLogicCore.State.EventTypes.Contains(eventType))
                _sharedLogicCore.State.EventTypes.Add(eventType);
        }

        /// <summary>
        /// Rotates every saved event that belongs to the player's current tier through
        /// ReplaceEvent; entries without a definition are logged and skipped.
        /// </summary>
        internal void RefreshEvents(DateTime timestamp)
        {
            var tierDef = GetCurrentTierDef();
            // The walk goes backwards because ReplaceEvent inserts new events at the current
            // index, which shifts only this entry and later ones. The entries still to be visited,
            // at lower indices, keep their positions.
            for (var i = _sharedLogicCore.State.Levels.Count - 1; i >= 0; --i)
            {
                var state = _sharedLogicCore.State.Levels[i];
                var levelDef = _sharedLogicCore.Defs.LevelDefs.FirstOrDefault(x => x.Id == state.Id);
                if (levelDef == null)
                {
                    _sharedLogicCore.Log("Can't find definition for level " + state.Id);
                    continue;
                }
                if (levelDef.Tier == tierDef.Tier) {
                    ReplaceEvent(new S.CommandReplacePveEvent{ CurrentLevel = _sharedLogicCore.State.Levels[i].Id }, timestamp);
                }
            }
        }

        /// <summary>
        /// Treats level states as equal when their ids match, which lets Union in LevelStates drop
        /// defaults for levels that already have a saved entry.
        /// </summary>
        private class CampaignLevelStateComparer : IEqualityComparer<CampaignLevelState>
        {
            public bool Equals(CampaignLevelState x, CampaignLevelState y)
            {
                return x.Id == y.Id;
            }

            public int GetHashCode(CampaignLevelState obj)
            {
                return obj.Id.GetHashCode();
            }
        }
    }
}
