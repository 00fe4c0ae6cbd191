/*
 * Creates every module once, in dependency order, and joins their callbacks.
 */
using DraviBex.SharedLogic.Modules;

namespace DraviBex.SharedLogic
{
    public class SharedLogicContext
    {
        public RandomModule Random { get; }
        public EnergyModule Energy { get; }
        public MoneyModule MoneyModule { get; }
        public ExperienceModule ExperienceModule { get; }
        public PropertyModule PropertyModule { get; }
        public WinStatisticsModule WinStatisticsModule { get; }
        public StyleModule StyleModule { get; }
        public PerkModule PerkModule { get; }
        public PlayerSkillModule PlayerSkillModule { get; }
        public PvpModule PvpModule { get; }
        public CustomizationModule CustomizationModule { get; }
        public TutorialModule TutorialModule { get; }
        public ClubModule ClubModule { get; }
        public LockerModule LockerModule { get; }
        public QuestModule QuestModule { get; }
        public CampaignModule CampaignModule { get; }

        /// <summary>
        /// The core's Context is not yet assigned while this runs, so these constructors may only
        /// store the core. PvpModule reads core.Context later, at call time. The modules built
        /// before QuestModule are handed to it directly.
        /// </summary>
        public SharedLogicContext(SharedLogicCore core)
        {
            // RandomModule is the one module that holds its own System.Random and takes no core.
            Random = new RandomModule();
            Energy = new EnergyModule(core);
            MoneyModule = new MoneyModule(core);
            ExperienceModule = new ExperienceModule(core);
            PropertyModule = new PropertyModule(core);
            WinStatisticsModule = new WinStatisticsModule(core);
            StyleModule = new StyleModule(core);
            PerkModule = new PerkModule(core);
            PlayerSkillModule = new PlayerSkillModule(core);
            PvpModule = new PvpModule(core);
            CustomizationModule = new CustomizationModule(core);
            TutorialModule = new TutorialModule(core);
            // ClubModule takes no core and is only a callback holder passed to QuestModule.
            ClubModule = new ClubModule();
            LockerModule = new LockerModule(core);
            QuestModule = new QuestModule(core, ExperienceModule, StyleModule, PvpModule, ClubModule, PropertyModule, LockerModule, TutorialModule, WinStatisticsModule);
            CampaignModule = new CampaignModule(core, PerkModule);

            // Lockers raised by the campaign and quest modules both end in UnlockLocker.
            // UnlockLocker adds each id once and raises LockerModule.OnLockerUnlocked only the
            // first time.
            CampaignModule.OnLockerUnlocked += LockerModule.UnlockLocker;
            QuestModule.OnLockerUnlocked += LockerModule.UnlockLocker;
        }
    }
}
