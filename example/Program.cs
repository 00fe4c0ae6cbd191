/*
 * Builds a small campaign in code, settles a PvE win, a boss win and a PvP win through the core,
 * and prints what each one changed.
 */
using System;
using System.Linq;
using DraviBex.SharedLogic;
using DraviBex.SharedLogic.Defs;

// The tables the core reads. Levels point at revenue rows through RevenueId, tiers at countries
// through CountryId, and the Rome tier's BlockerId holds the Paris boss level's Id. Fed through
// RevenueUtils.GiveRevenue, the event row adds 50 ingame and 12 experience, the boss row 200
// ingame, 5 real, 40 experience and boss_sword, and the pvp row 80 ingame, 20 experience and 25
// rating. Experience of 12, then 52, then 72 crosses ExperienceLevels 25 and 60 once each.
var defs = new SharedLogicDefs
{
    LevelTiers =
    {
        new CampaignTierDef { Tier = CampaignTier.Campaign1, MaxEvents = 2, WinStyleExp = 20, LooseStyleExp = 5, CountryId = "fr", Name = "Paris" },
        new CampaignTierDef { Tier = CampaignTier.Campaign2, MaxEvents = 2, WinStyleExp = 30, LooseStyleExp = 8, CountryId = "it", Name = "Rome", BlockerId = "paris_boss" },
    },
    LevelDefs =
    {
        new CampaignLevelDef { Id = "paris_regular", Tier = CampaignTier.Campaign1, CampaignSection = CampaignSection.Pve, EventType = CampaignEventType.Regular, RevenueId = "event", IsInitialEvent = true, IsInRandomEventsPool = true },
        new CampaignLevelDef { Id = "paris_sabre", Tier = CampaignTier.Campaign1, CampaignSection = CampaignSection.Pve, EventType = CampaignEventType.Sabre, RevenueId = "event", IsInRandomEventsPool = true },
        new CampaignLevelDef { Id = "paris_boss", Tier = CampaignTier.Campaign1, CampaignSection = CampaignSection.Boss, EventType = CampaignEventType.BossFight, RevenueId = "boss" },
        new CampaignLevelDef { Id = "rome_regular", Tier = CampaignTier.Campaign2, CampaignSection = CampaignSection.Pve, EventType = CampaignEventType.Regular, RevenueId = "event", IsInitialEvent = true, IsInRandomEventsPool = true },
        new CampaignLevelDef { Id = "rome_onetouch", Tier = CampaignTier.Campaign2, CampaignSection = CampaignSection.Pve, EventType = CampaignEventType.OneTouch, RevenueId = "event", IsInitialEvent = true, IsInRandomEventsPool = true },
        new CampaignLevelDef { Id = "rome_boss", Tier = CampaignTier.Campaign2, CampaignSection = CampaignSection.Boss, EventType = CampaignEventType.BossFight, RevenueId = "boss", MinRating = 200 },
        new CampaignLevelDef { Id = "arena", Tier = CampaignTier.Campaign1, CampaignSection = CampaignSection.Mp, EventType = CampaignEventType.DuelMp, RevenueId = "pvp" },
    },
    Revenues =
    {
        new RevenueDef { Id = "event", Ingame = 50, Exp = 12 },
        new RevenueDef { Id = "boss", Ingame = 200, Exp = 40, Real = 5, PropertyId = "boss_sword" },
        new RevenueDef { Id = "pvp", Ingame = 80, Exp = 20, PRating = 25 },
        new RevenueDef { Id = "quest", Ingame = 100, Real = 1 },
    },
    Countries =
    {
        new CountryDef { Id = "fr", SecondCountryId = "it", ThirdCountryId = "it" },
        new CountryDef { Id = "it" },
    },
    PlayerSkills =
    {
        new PlayerSkillDef { MinPointsToActivate = 0, PointsPerWin = 5, PointsPerDefeat = -3, RegularEventModifier = 1, SabreEventModifier = 1.5f, OneTouchEventModifier = 2, InfiniteHitsEventModifier = 2 },
        new PlayerSkillDef { MinPointsToActivate = 50, PointsPerWin = 3, PointsPerDefeat = -5, RegularEventModifier = 1, SabreEventModifier = 1.5f, OneTouchEventModifier = 2, InfiniteHitsEventModifier = 2 },
    },
    Quests =
    {
        new QuestDef { Id = "win_three", QuestClass = QuestClass.Achievement, QuestType = QuestType.Wins, Amount = 3, RevenueId = "quest", AutoRevenue = true },
        new QuestDef { Id = "level_up", QuestClass = QuestClass.Achievement, QuestType = QuestType.LevelUpProfile, Amount = 2, RevenueId = "quest", AutoRevenue = true },
    },
    ExperienceLevels = { 25, 60 },
    StyleLevels = { 0, 100 },
};

// The starting profile: country fr, zero balances, and state entries for only two of the Paris
// levels. Both quests start at Completed 0, and every other field keeps its default.
var state = new SharedLogicState
{
    Country = "fr",
    Levels = { new CampaignLevelState { Id = "paris_regular" }, new CampaignLevelState { Id = "paris_boss" } },
    QuestState = { new QuestState { Id = "win_three" }, new QuestState { Id = "level_up" } },
};

// The core holds these same defs and state objects, so the prints below read the modules' changes
// straight from the local variable.
var core = new SharedLogicCore(defs, state);
// The printer runs each time the quest module raises OnQuestCompleted during a command.
core.Context.QuestModule.OnQuestCompleted += quest => Console.WriteLine("  quest completed: " + quest.Id);

// The same fixed time goes to every command and is handed on to time-stamped callbacks such as
// ExperienceModule.OnLevelUp.
var time = new DateTime(2026, 1, 1, 12, 0, 0);
foreach (var level in new[] { "paris_regular", "paris_boss", "arena" })
{
    // Every section uses this one command, and only Result and OpponentHits are set, so the other
    // fields stay 0 or false. Execute runs the campaign module first and the quest module second.
    core.Execute(new CommandPvpProcessResults { CurrentLevel = level, Result = EloRatingGameResult.Win, OpponentHits = 2 }, time);
    Console.WriteLine("Won " + level);
    Console.WriteLine("  ingame " + state.Ingame + ", real " + state.Real + ", experience " + state.Exp + ", tournament rating " + state.TournamentRating);
    // Passed and IsLocked are printed only when set, as in "paris_regular passed".
    Console.WriteLine("  levels: " + string.Join(", ", state.Levels.Select(x => x.Id + (x.Passed ? " passed" : "") + (x.IsLocked ? " locked" : ""))));
    // Progress is printed against the def's Amount, as in "win_three 1/3". First throws if a quest
    // state's Id has no def.
    Console.WriteLine("  quests: " + string.Join(", ", state.QuestState.Select(x => x.Id + " " + x.Completed + "/" + defs.Quests.First(d => d.Id == x.Id).Amount)));
}
