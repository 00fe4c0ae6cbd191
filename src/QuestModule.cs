/*
 * Keeps per-quest progress counters in the shared state's quest list and finishes quests once a
 * counter reaches its def's Amount and the quest is out of its four-hour cooldown. Counting
 * starts either from events of other modules, subscribed in the constructor, or from internal
 * calls with a command time; every path ends in CheckCompletion. Completing a daily quest swaps it
 * for a random unused daily def at the same list position, while event quests are removed. Rewards
 * go out once per quest state, on completion when the def allows it or later through
 * GetQuestRevenue, which can carry excess progress into a follow-up quest.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using DraviBex.SharedLogic.Defs;
using DraviBex.SharedLogic.Utils;
using S = DraviBex.SharedLogic;

namespace DraviBex.SharedLogic.Modules
{
    /// <summary>
    /// All quest progress lives in the shared state's QuestState list, so the module holds only
    /// references and callbacks, and every lookup resolves a state's def by Id with First, which
    /// throws if a state id has no def.
    /// </summary>
    public class QuestModule
    {
        /// <summary>
        /// The level id the Facebook quest types compare against cmd.CurrentLevel.
        /// </summary>
        private const string FacebookPvpFriendLevel = "facebook_pvp_friend";

        /// <summary>
        /// Every callback starts as an empty lambda, so the module can call Invoke even with no
        /// subscribers.
        /// </summary>
        public Action<string> OnNewQuest = questId => { };
        public Action<string, int> OnQuestCompletedIncrement = (questId, count) => { };
        public Action OnListChanged = () => { };
        public Action<QuestDef> OnQuestCompleted = questDef => { };
        public Action<string> OnLockerUnlocked = lockerId => { };
        public Action<string> OnPropertyOwned = propertyId => { };

        private TutorialModule _tutorialModule;

        private SharedLogicCore _sharedLogicCore;
        /// <summary>
        /// A new TimeSpan is built on each read; four hours is both the wait after a quest's
        /// Timestamp and the shift used by the achievement time and the debug reroll.
        /// </summary>
        private TimeSpan QuestCooldown { get { return new TimeSpan(0, 4, 0, 0); } }

        /// <summary>
        /// Builds a new filtered list on every read, so changing the returned list does not change
        /// the state.
        /// </summary>
        public List<QuestState> AchievementStates
        {
            get
            {
                return _sharedLogicCore.State.QuestState.Where(state => _sharedLogicCore.Defs.Quests.First(def => def.Id == state.Id).QuestClass == QuestClass.Achievement).ToList();
            }
        }

        /// <summary>
        /// Used as the check time by the achievement handlers. In IsQuestInCooldown, 4h is not
        /// below 0 + 4h, so a quest whose Timestamp is 0 can complete here, while any later
        /// Timestamp still counts as cooling down at this time.
        /// </summary>
        private DateTime AchievementDefaultTimestamp { get { return new DateTime(0) + QuestCooldown; } }

        /// <summary>
        /// Only the tutorial module is kept; the other modules are just used to subscribe handlers,
        /// which stay attached for the life of both objects.
        /// </summary>
        public QuestModule(SharedLogicCore sharedLogicCore, ExperienceModule experienceModule, StyleModule styleModule, PvpModule pvpModule, ClubModule clubModule, PropertyModule propertyModule, LockerModule lockerModule, TutorialModule tutorialModule, WinStatisticsModule winStatisticsModule)
        {
            _sharedLogicCore = sharedLogicCore;
            experienceModule.OnLevelUp += OnLevelUp;
            styleModule.OnStyleReachMaxLevel += OnStyleReachMaxLevel;
            pvpModule.OnCompleteTournament += OnCompleteTournament;
            clubModule.OnMissionCompleted += OnMissionCompleted;
            propertyModule.OnBuyProperty += OnBuyProperty;
            propertyModule.OnGotProperty += OnGotProperty;
            lockerModule.OnLockerUnlocked += OnEventLockerUnlocked;
            _tutorialModule = tutorialModule;
            _tutorialModule.OnActionLearned += OnActionLearned;
            winStatisticsModule.OnWinWithNewStyle += OnWinWithNewStyle;
        }

        private void OnWinWithNewStyle()
        {
            IncrementCompletedCounter(QuestType.WinWithNewStyle, AchievementDefaultTimestamp);
        }

        /// <summary>
        /// The predicate reads IsAllActionLearned at call time, so nothing is counted until every
        /// tutorial action is learned, and each later learned action counts again.
        /// </summary>
        private void OnActionLearned(TutorialActionFlags tutorialActionFlags)
        {
            IncrementCompletedCounter(questDef => questDef.QuestType == QuestType.LearnAllPartTutorial && _tutorialModule.IsAllActionLearned, AchievementDefaultTimestamp);
        }

        /// <summary>
        /// Counts only when some weapon tied to the unlocked locker has its property already owned.
        /// </summary>
        private void OnEventLockerUnlocked(string lockerId)
        {
            IncrementCompletedCounter(def => def.QuestType == QuestType.BuyKnightEquipment 
                && _sharedLogicCore.Defs.WeaponDefs.Any(x => x.LockerId == lockerId && _sharedLogicCore.Context.PropertyModule.IsPropertyOwned(x.PropertyId)), AchievementDefaultTimestamp);
        }

        /// <summary>
        /// One call can count both quest types if the property belongs to a weapon and also to a
        /// banner.
        /// </summary>
        private void OnGotProperty(string propertyId)
        {
            IncrementCompletedCounter(def => def.QuestType == QuestType.BuyKnightEquipment && _sharedLogicCore.Defs.WeaponDefs.Any(x => x.PropertyId == propertyId), AchievementDefaultTimestamp);
            IncrementCompletedCounter(def => def.QuestType == QuestType.BuyStandard && _sharedLogicCore.Defs.Banners.Any(x => x.PropertyId == propertyId), AchievementDefaultTimestamp);
        }

        /// <summary>
        /// The bool argument is not used; any purchase of a property that belongs to a
        /// customization color counts.
        /// </summary>
        private void OnBuyProperty(string propertyId, bool isReal)
        {
            IncrementCompletedCounter(def => def.QuestType ==
                                             QuestType.UnlockColorCount &&
                                             _sharedLogicCore.Defs.CustomizationColors.Any(x => x.PropertyId == propertyId),
                AchievementDefaultTimestamp);
        }

        private void OnMissionCompleted(string missionId)
        {
            IncrementCompletedCounter(QuestType.ClubTaskCount, AchievementDefaultTimestamp);
        }

        /// <summary>
        /// Unlike the achievement handlers, this one passes the real event time, so the normal
        /// cooldown applies.
        /// </summary>
        private void OnCompleteTournament(DateTime dateTime)
        {
            IncrementCompletedCounter(QuestType.FinishedTournamentCount, dateTime);
        }

        internal void OnSuperFastAttack(DateTime time)
        {
            IncrementCompletedCounter(QuestType.DoSuperFastAttack, time);
        }

        private void OnStyleReachMaxLevel()
        {
            IncrementCompletedCounter(QuestType.RankUpStyle, AchievementDefaultTimestamp);
        }

        /// <summary>
        /// Only the first customization part in the state is looked at, and nothing happens when
        /// the list is empty.
        /// </summary>
        internal void OnChangeCustomization(DateTime time)
        {
            CustomizationPartState customizationPartState = _sharedLogicCore.State.Customization.FirstOrDefault();

            if (customizationPartState == null)
                return;

            CustomizationDef customizationDef = _sharedLogicCore.Defs.CustomizationDefs.First(x => x.Id == customizationPartState.Id);

            int sameGroupCustomization = _sharedLogicCore.Context.CustomizationModule.SameGroupCustomization;

            // Progress is counted only when the module reports exactly 3, and CheckCompletion runs
            // only in that case.
            if (sameGroupCustomization == 3)
            {
                for (int index = 0; index < _sharedLogicCore.State.QuestState.Count; index++)
                {
                    QuestDef questDef = _sharedLogicCore.Defs.Quests.First(x => x.Id == _sharedLogicCore.State.QuestState[index].Id);
                    if (questDef.QuestType == QuestType.ChangeCustomization)
                    {
                        IncrementCompletedCounter(_sharedLogicCore.State.QuestState[index]);
                    }
                    else if (questDef.QuestType == QuestType.ChangeFractionColors)
                    {
                        // ChangeFractionColors quests count only when the first part belongs to
                        // group 22 or 23.
                        if (customizationDef.GroupId == 23 || customizationDef.GroupId == 22)
                        {
                            IncrementCompletedCounter(_sharedLogicCore.State.QuestState[index]);
                        }
                    }
                }

                CheckCompletion(time);
            }
        }

        /// <summary>
        /// Every LevelUpProfile quest is counted once per level-up, whatever its class or cooldown.
        /// </summary>
        private void OnLevelUp(DateTime time)
        {
            for (int index = 0; index < _sharedLogicCore.State.QuestState.Count; index++)
            {
                QuestDef questDef = _sharedLogicCore.Defs.Quests.First(x => x.Id == _sharedLogicCore.State.QuestState[index].Id);
                if (questDef.QuestType == QuestType.LevelUpProfile)
                {
                    IncrementCompletedCounter(_sharedLogicCore.State.QuestState[index]);
                }
            }

            CheckCompletion(time);
        }

        /// <summary>
        /// Counts action usage in a battle; isFirst is passed in by the caller and is not worked
        /// out here.
        /// </summary>
        internal void RegisterBattleAction(string levelId, BattleActionType action, bool isFirst, DateTime time)
        {
            // Saved before the loop so that ProcessResults can later check the family of the most
            // recent action for UseActionByPlan quests.
            _sharedLogicCore.State.QuestLogicData.LastUsedAction = action;

            for (int i = 0; i < _sharedLogicCore.State.QuestState.Count; i++)
            {
                QuestDef questDef = _sharedLogicCore.Defs.Quests.First(x => x.Id == _sharedLogicCore.State.QuestState[i].Id);
                // Daily quests count only on PvpRevenge levels, and other classes count on any
                // level.
                if (questDef.QuestClass == QuestClass.Daily && !IsPVPLevel(levelId))
                    continue;

                // The action def lookup runs only for CountFamilyUsedCount quests because && stops
                // early, so FirstUsageInElo still works for an action with no def.
                if (questDef.QuestType == QuestType.CountFamilyUsedCount && questDef.BattleActionFamily == _sharedLogicCore.Defs.ActionDefs.First(x => x.Type == action).Family)
                {
                    IncrementCompletedCounter(_sharedLogicCore.State.QuestState[i]);
                }
                else if (questDef.QuestType == QuestType.FirstUsageInElo && isFirst)
                {
                    IncrementCompletedCounter(_sharedLogicCore.State.QuestState[i]);
                }
            }

            CheckCompletion(time);
        }

        /// <summary>
        /// Throws if levelId has no level def, so callers must pass a known level.
        /// </summary>
        private bool IsPVPLevel(string levelId)
        {
            CampaignLevelDef campaignLevelDef = _sharedLogicCore.Defs.LevelDefs.First(x => x.Id == levelId);
            return campaignLevelDef.CampaignSection == CampaignSection.PvpRevenge;
        }

        /// <summary>
        /// Applies one finished PvP battle to every eligible quest, then settles completions and
        /// stores this result for the next battle.
        /// </summary>
        internal void ProcessResults(CommandPvpProcessResults cmd, DateTime time)
        {
            bool shouldInvoke = false;

            for (int index = 0; index < _sharedLogicCore.State.QuestState.Count; index++)
            {
                // Only this path skips quests in cooldown; the other handlers count cooling-down
                // quests too and just delay their completion.
                if (IsQuestInCooldown(time, _sharedLogicCore.State.QuestState[index]))
                    continue;

                QuestDef questDef = _sharedLogicCore.Defs.Quests.First(x => x.Id == _sharedLogicCore.State.QuestState[index].Id);
                if (questDef.QuestClass == QuestClass.Daily && !IsPVPLevel(cmd.CurrentLevel))
                    continue;

                switch (questDef.QuestType)
                {
                    case QuestType.Wins:
                        {
                            if (cmd.Result == EloRatingGameResult.PlayerWin)
                            {
                                // The increment always returns true, so shouldInvoke only goes
                                // from false to true and stays true once any quest is counted.
                                shouldInvoke = IncrementCompletedCounter(_sharedLogicCore.State.QuestState[index]);
                            }
                            break;
                        }
                    case QuestType.FacebookFightCount:
                        {
                            if (cmd.CurrentLevel == FacebookPvpFriendLevel)
                            {
                                shouldInvoke = IncrementCompletedCounter(_sharedLogicCore.State.QuestState[index]);
                            }
                            break;
                        }
                    case QuestType.FacebookWins:
                        {
                            if (cmd.Result == EloRatingGameResult.PlayerWin && cmd.CurrentLevel == FacebookPvpFriendLevel)
                            {
                                shouldInvoke = IncrementCompletedCounter(_sharedLogicCore.State.QuestState[index]);
                            }
                            break;
                        }
                    case QuestType.WinNoDefense:
                        {
                            if (!cmd.DefendActionUsed &&
                                cmd.Result == EloRatingGameResult.PlayerWin)
                            {
                                shouldInvoke = IncrementCompletedCounter(_sharedLogicCore.State.QuestState[index]);
                            }
                            break;
                        }
                    case QuestType.WinInFamilyWithoutDamage:
                        {
                            if (cmd.OpponentHits == 0 && cmd.OpponentPoints == 0 &&
                                cmd.Result == EloRatingGameResult.PlayerWin)
                            {
                                shouldInvoke = IncrementCompletedCounter(_sharedLogicCore.State.QuestState[index]);
                            }
                            break;
                        }
                    // Relies on LastUsedAction written by RegisterBattleAction; None means no
                    // action has been recorded, so nothing is counted.
                    case QuestType.UseActionByPlan:
                        {
                            if (_sharedLogicCore.State.QuestLogicData.LastUsedAction == BattleActionType.None)
                            {
                                break;
                            }

                            BattleActionDef lastBattleAction = _sharedLogicCore.Defs.ActionDefs.First(x => x.Type == _sharedLogicCore.State.QuestLogicData.LastUsedAction);
                            if (questDef.BattleActionFamily == lastBattleAction.Family && cmd.Result == EloRatingGameResult.PlayerWin)
                            {
                                shouldInvoke = IncrementCompletedCounter(_sharedLogicCore.State.QuestState[index]);
                            }
                        }
                        break;
                    case QuestType.WinAfterLose:
                        {
                            // Reads the result stored at the end of the previous ProcessResults
                            // call, and counts only when that one was a Defeat and this one is a
                            // PlayerWin.
                            EloRatingGameResult lastGameResult = _sharedLogicCore.State.QuestLogicData.LastGameResult;
                            if (lastGameResult == EloRatingGameResult.Defeat && cmd.Result == EloRatingGameResult.PlayerWin)
                            {
                                shouldInvoke = IncrementCompletedCounter(_sharedLogicCore.State.QuestState[index]);
                            }
                            break;
                        }
                    // Needs both the tier and the event type of the current level to be Battle.
                    case QuestType.DungeonWin:
                        {
                            if (cmd.Result == EloRatingGameResult.PlayerWin)
                            {
                                CampaignLevelDef campaignLevelDef = _sharedLogicCore.Defs.LevelDefs.First(x => x.Id == cmd.CurrentLevel);
                                if(campaignLevelDef.Tier == CampaignTier.Battle && campaignLevelDef.EventType == CampaignEventType.Battle)
                                {
                                    shouldInvoke = IncrementCompletedCounter(_sharedLogicCore.State.QuestState[index]);
                                }
                            }
                            break;
                        }
                    case QuestType.StyleWin:
                        {
                            if (cmd.Result == EloRatingGameResult.PlayerWin && _sharedLogicCore.Context.StyleModule.CurrentStyleGroup == questDef.StyleGroup)
                            {
                                shouldInvoke = IncrementCompletedCounter(_sharedLogicCore.State.QuestState[index]);
                            }
                            break;
                        }
                    case QuestType.ActWin:
                        {
                            if (cmd.Result == EloRatingGameResult.PlayerWin)
                            {
                                CampaignLevelDef campaignLevelDef = _sharedLogicCore.Defs.LevelDefs.First(x => x.Id == cmd.CurrentLevel);
                                if (campaignLevelDef.CampaignSection == CampaignSection.Act)
                                {
                                    shouldInvoke = IncrementCompletedCounter(_sharedLogicCore.State.QuestState[index]);
                                }
                            }
                            break;
                        }
                    case QuestType.BossWin:
                        {
                            if (cmd.Result == EloRatingGameResult.PlayerWin)
                            {
                                CampaignLevelDef campaignLevelDef = _sharedLogicCore.Defs.LevelDefs.First(x => x.Id == cmd.CurrentLevel);
                                // Counts only wins on levels whose Stage is 3.
                                if (campaignLevelDef.Stage == 3)
                                {
                                    shouldInvoke = IncrementCompletedCounter(_sharedLogicCore.State.QuestState[index]);
                                }
                            }
                            break;
                        }
                    case QuestType.RatingWin:
                        {
                            if (cmd.Result == EloRatingGameResult.PlayerWin)
                            {
                                CampaignLevelDef campaignLevelDef = _sharedLogicCore.Defs.LevelDefs.First(x => x.Id == cmd.CurrentLevel);
                                if (campaignLevelDef.CampaignSection == CampaignSection.PvpRevenge)
                                {
                                    shouldInvoke = IncrementCompletedCounter(_sharedLogicCore.State.QuestState[index]);
                                }
                            }
                            break;
                        }
                    case QuestType.WinOnEquipAll:
                        {
                            if (cmd.Result == EloRatingGameResult.PlayerWin)
                            {
                                // Counts only wins where the player landed at least 15 hits.
                                if (cmd.PlayerHits >= 15)
                                {
                                    shouldInvoke = IncrementCompletedCounter(_sharedLogicCore.State.QuestState[index]);
                                }
                            }
                            break;
                        }
                }
            }

            // Completion runs before LastGameResult is overwritten, and OnListChanged is raised
            // after both, only when some counter moved.
            CheckCompletion(time);
            _sharedLogicCore.State.QuestLogicData.LastGameResult = cmd.Result;

            if (shouldInvoke)
            {
                OnListChanged.Invoke();
            }
        }

        /// <summary>
        /// Raises the progress callback with the new total. Always returns true, so callers can use
        /// it as a flag that something changed.
        /// </summary>
        private bool IncrementCompletedCounter(QuestState questState)
        {
            questState.Completed++;
            OnQuestCompletedIncrement.Invoke(questState.Id, questState.Completed);

            return true;
        }

        /// <summary>
        /// Counts every quest of one type, with no class or level filter, then checks completion at
        /// the given time.
        /// </summary>
        private void IncrementCompletedCounter(QuestType questType, DateTime time)
        {
            IncrementCompletedCounter(def => def.QuestType == questType, time);
        }

        /// <summary>
        /// Adds one to every state whose def passes the predicate, and then runs a single
        /// CheckCompletion for the whole batch.
        /// </summary>
        private void IncrementCompletedCounter(Func<QuestDef, bool> questChecker, DateTime time)
        {
            for (int index = 0; index < _sharedLogicCore.State.QuestState.Count; index++)
            {
                QuestDef questDef = _sharedLogicCore.Defs.Quests.First(x => x.Id == _sharedLogicCore.State.QuestState[index].Id);
                if (questChecker(questDef))
                {
                    IncrementCompletedCounter(_sharedLogicCore.State.QuestState[index]);
                }
            }
            CheckCompletion(time);
        }

        /// <summary>
        /// Walks the list from the end because CompleteQuest can remove an entry (event quests) or
        /// replace it at the same index (daily quests) while the loop runs.
        /// </summary>
        private void CheckCompletion(DateTime time)
        {
            for (int i = _sharedLogicCore.State.QuestState.Count - 1; i >= 0; i--)
            {
                QuestState quest = _sharedLogicCore.State.QuestState[i];
                QuestDef questDef =
                    _sharedLogicCore.Defs.Quests.First(x => x.Id == _sharedLogicCore.State.QuestState[i].Id);

                if (IsQuestInCooldown(time, quest))
                {
                    continue;
                }
                if (quest.Completed >= questDef.Amount)
                {
                    CompleteQuest(questDef.Id, time);
                }
            }
        }

        /// <summary>
        /// Example: Timestamp at 10:00 gives a cooldown end of 14:00, so a check at 13:59 returns
        /// true and one at 14:00 returns false.
        /// </summary>
        private bool IsQuestInCooldown(DateTime time, QuestState quest)
        {
            DateTime questCompleteTimestamp = new DateTime(quest.Timestamp) + QuestCooldown;
            return time < questCompleteTimestamp;
        }

        /// <summary>
        /// Adds delta as given, with no completion check and no callback; throws if the quest is
        /// not in the state.
        /// </summary>
        internal void IncreaseCompletedNumber(string questId, int delta)
        {
            QuestState questState = GetQuestState(questId);
            questState.Completed += delta;
        }

        /// <summary>
        /// Throws when the counter is still below Amount, and also when the quest id is not in the
        /// state.
        /// </summary>
        internal void CompleteQuest(string questId, DateTime time)
        {
            QuestState questState = GetQuestState(questId);
            QuestDef questDef = _sharedLogicCore.Defs.Quests.First(x => x.Id == questState.Id);

            if (questState.Completed < questDef.Amount)
            {
                throw new Exception("Can't complete quest with id = " + questId + " questState.Completed: " + questState.Completed + " questDef.Amount: " + questDef.Amount);
            }

            // The replacement daily gets Timestamp = time, so it stays in cooldown for four hours;
            // counting IDailyCompleted then runs CheckCompletion again from inside this call.
            if (questDef.QuestClass == QuestClass.Daily)
            {
                ReplaceQuestOnNewRandom(questId, time);
                IncrementCompletedCounter(QuestType.IDailyCompleted, time);
            }
            else if (questDef.QuestClass == QuestClass.Event)
            {
                RemoveQuest(questId);
            }

            // questState was read before any replacement or removal, so the flag is set on that
            // object and the reward and OnQuestCompleted fire at most once for it.
            if (!questState.CompleteRegistred)
            {
                questState.CompleteRegistred = true;

                if (questDef.AutoRevenue)
                {
                    GiveRevenue(questDef, time);
                }

                OnQuestCompleted.Invoke(questDef);
            }
        }

        /// <summary>
        /// Pays a quest's reward on request, at most once per state, because RevenueUsed is set
        /// before anything is given.
        /// </summary>
        internal void GetQuestRevenue(string questId, DateTime dateTime)
        {
            QuestState questState = GetQuestState(questId);
            if (questState.RevenueUsed)
                return;

            questState.RevenueUsed = true;

            QuestDef questDef = _sharedLogicCore.Defs.Quests.First(x => x.Id == questState.Id);

            GiveRevenue(questDef, dateTime);

            // A revenue row with a QuestId links this quest to a follow-up quest; only the first
            // such row is used.
            IEnumerable<RevenueDef> revenueDefs = _sharedLogicCore.Defs.Revenues.Where(x => x.Id == questDef.RevenueId);
            RevenueDef questRevenue = revenueDefs.FirstOrDefault(x => !string.IsNullOrEmpty(x.QuestId));

            if (questRevenue != null)
            {
                QuestState revenueQuest = _sharedLogicCore.State.QuestState
                    .FirstOrDefault(x => x.Id == questRevenue.QuestId);

                if (revenueQuest != null)
                {
                    // Carries the surplus over: with Completed 12 and Amount 10, the follow-up
                    // quest starts at 2, which can finish it at once in the following
                    // CheckCompletion.
                    revenueQuest.Completed = questState.Completed - questDef.Amount;
                    OnQuestCompletedIncrement.Invoke(revenueQuest.Id, revenueQuest.Completed);

                    CheckCompletion(dateTime);
                }

                // The quest is removed whenever a linked revenue row exists, even if the follow-up
                // quest is not in the state.
                RemoveQuest(questId);
            }
        }

        /// <summary>
        /// Does nothing when the id is absent, because List.Remove with null finds no element.
        /// </summary>
        private void RemoveQuest(string questId)
        {
            QuestState questState = _sharedLogicCore.State.QuestState.FirstOrDefault(x => x.Id == questId);
            _sharedLogicCore.State.QuestState.Remove(questState);
        }

        /// <summary>
        /// Candidates are computed before the old state is removed, so the quest being replaced
        /// cannot be drawn again, and neither can any quest already in the list.
        /// </summary>
        internal void ReplaceQuestOnNewRandom(string questId, DateTime time)
        {
            // замещает выполненный квест уровня Daily на новый из ассорти
            //get quests with QuestClass == 0
            var questList = _sharedLogicCore.Defs.Quests.Where(
                x => _sharedLogicCore.State.QuestState.All(
                    q => q.Id != x.Id && x.QuestClass == QuestClass.Daily)).ToArray();

            // The index is kept so that the new quest takes the old one's place in the list order;
            // the id must be present, or RemoveAt gets -1 and throws.
            QuestState questState = _sharedLogicCore.State.QuestState.FirstOrDefault(x => x.Id == questId);
            int index = _sharedLogicCore.State.QuestState.IndexOf(questState);

            _sharedLogicCore.State.QuestState.RemoveAt(index);

            // RandomInt comes from the shared context, so the draw follows that context's random
            // source.
            int randomQuest = _sharedLogicCore.Context.Random.RandomInt(questList.Length);
            QuestDef newQuestDef = questList[randomQuest];

            _sharedLogicCore.State.QuestState.Insert(index, new QuestState { Id = newQuestDef.Id, Timestamp = time.Ticks, Completed = 0 });

            OnNewQuest.Invoke(newQuestDef.Id);
            OnListChanged.Invoke();
        }

        /// <summary>
        /// Throws when no revenue row matches the def's RevenueId; otherwise it gives every
        /// matching row in order.
        /// </summary>
        private void GiveRevenue(QuestDef questDef, DateTime dateTime)
        {
            RevenueDef[] revenueDefs = _sharedLogicCore.Defs.Revenues.Where(x => x.Id == questDef.RevenueId).ToArray();
            if (revenueDefs.Length == 0)
            {
                throw new Exception("Can't find revenue with id " + questDef.RevenueId + " specified in quest def with id " + questDef.Id);
            }

            for (int i = 0; i < revenueDefs.Length; i++)
            {
                GiveRevenue(revenueDefs[i], dateTime);
            }

            if (questDef.QuestClass == QuestClass.Daily)
            {
                // For daily quests, the perk coefficient is cast to int before it is added as
                // tournament rating, so 2.7 adds 2, and nothing is added when the perk returns
                // null.
                float? bonusCoeff = _sharedLogicCore.Context.PerkModule.GetPercCoeff(PerkType.PvpCompTPGain);
                if (bonusCoeff != null)
                {
                    _sharedLogicCore.Context.PvpModule.AddTournamentRating((int)bonusCoeff.Value, dateTime);
                }
            }
        }

        /// <summary>
        /// The callbacks ignore their argument and report the PropertyId and LockerId of this
        /// revenue row.
        /// </summary>
        internal void GiveRevenue(RevenueDef revenue, DateTime dateTime)
        {
            RevenueUtils.GiveRevenue(_sharedLogicCore, revenue, dateTime,
                def => OnPropertyOwned.Invoke(revenue.PropertyId),
                def => OnLockerUnlocked.Invoke(revenue.LockerId),
                def => { });
        }

        /// <summary>
        /// Rerolls every daily quest and then moves the new timestamps back by one cooldown, so the
        /// fresh dailies are not cooling down at the given time.
        /// </summary>
        internal void DebugRerollQuests(DateTime timestamp)
        {
            // Iterates over a copy because ReplaceQuestOnNewRandom changes the live list.
            List<QuestState> questStates = new List<QuestState>(_sharedLogicCore.State.QuestState);
            for (int i = 0; i < questStates.Count; i++)
            {
                QuestDef questDef = _sharedLogicCore.Defs.Quests.First(x => x.Id == questStates[i].Id);
                if (questDef.QuestClass == QuestClass.Daily)
                    ReplaceQuestOnNewRandom(questStates[i].Id, timestamp);
            }

            // The class is looked up through the copy's id at the same index; this works because a
            // replacement keeps its index and is always drawn from daily defs.
            for (int i = 0; i < _sharedLogicCore.State.QuestState.Count; i++)
            {
                QuestState questState = _sharedLogicCore.State.QuestState[i];
                QuestDef questDef = _sharedLogicCore.Defs.Quests.First(x => x.Id == questStates[i].Id);
                if (questDef.QuestClass == QuestClass.Daily)
                    questState.Timestamp = (new DateTime(questState.Timestamp) - QuestCooldown).Ticks;
            }
        }

        /// <summary>
        /// Used where a missing quest is an error; RemoveQuest and ReplaceQuestOnNewRandom search
        /// the list on their own.
        /// </summary>
        private QuestState GetQuestState(string questId)
        {
            QuestState questState = _sharedLogicCore.State.QuestState.FirstOrDefault(x => x.Id == questId);
            if (questState == null)
            {
                throw new Exception("Can't find quest with id = " + questId);
            }
            return questState;
        }

        /// <summary>
        /// Counts blocks for both block quest types; the level filter is the same as in
        /// RegisterBattleAction.
        /// </summary>
        internal void RegisterBlock(string levelId, DateTime time)
        {
            for (int i = 0; i < _sharedLogicCore.State.QuestState.Count; i++)
            { 
                QuestDef questDef = _sharedLogicCore.Defs.Quests.First(x => x.Id == _sharedLogicCore.State.QuestState[i].Id);
                if (questDef.QuestClass == QuestClass.Daily && !IsPVPLevel(levelId))
                    continue;

                if (questDef.QuestType == QuestType.Blocks || questDef.QuestType == QuestType.BlocksInSpecificLevels)
                {
                    // Changes the counter directly, so OnQuestCompletedIncrement is not raised for
                    // blocks.
                    _sharedLogicCore.State.QuestState[i].Completed++;
                }
            }
            CheckCompletion(time);
        }

        internal void RegisterQuestNonStopAttack(DateTime commandTimestamp)
        {
            IncrementCompletedCounter(QuestType.PerformNonStopAttacks, commandTimestamp);
        }

        internal void OnInviteFriendToClub(DateTime dateTime)
        {
            IncrementCompletedCounter(QuestType.GetNewClubMate, dateTime);
        }

        /// <summary>
        /// Sets friendCount as the counter of every ClubReachCount quest whose Amount is at or
        /// below it; for example, with 5 friends a quest of Amount 5 reaches 5, and one of Amount
        /// 6 is left as it was.
        /// </summary>
        internal void CheckClubFriendsCount(int friendCount, DateTime dateTime)
        {
            foreach (QuestState questState in _sharedLogicCore.State.QuestState)
            {
                QuestDef questDef = _sharedLogicCore.Defs.Quests.First(x => x.Id == questState.Id);
                if (questDef.QuestType == QuestType.ClubReachCount && questDef.Amount <= friendCount)
                {
                    questState.Completed = friendCount;
                    OnQuestCompletedIncrement.Invoke(questState.Id, questState.Completed);
                }
            }
            CheckCompletion(dateTime);
        }

        /// <summary>
        /// Ends in CheckCompletion like every other counting entry point, so a quest finished here
        /// can also count toward IDailyCompleted quests in the same call.
        /// </summary>
        internal void OnCompleteQuestUseFocus(DateTime commandTimestamp)
        {
            IncrementCompletedCounter(QuestType.QuestWithFocusCompleted, commandTimestamp);
        }
    }
}
