/*
 * The campaign module's jobs, run through the core.
 */
using System;
using System.Linq;
using Xunit;
using static DraviBex.SharedLogic.EloRatingGameResult;

namespace DraviBex.SharedLogic.Tests
{
    public class CampaignTests
    {
        [Fact]
        public void BossWinUnlocksNextTierAndSwapsInTheBlockedEvent()
        {
            var core = World.Create();
            core.State.CampaignEventWeights.Add(new CampaignEventWeight { EventType = CampaignEventType.Sabre, Weight = 0.9f });

            core.Play("boss1", Win);

            Assert.True(core.Saved("boss1").Passed);
            Assert.Equal(new[] { "e1", "boss1", "blocked" }, core.OpenLevels());
            Assert.Equal("f1", core.Saved("blocked").OldId);
            Assert.Equal("f1", core.State.Levels.Last().Id);
            Assert.All(core.State.CampaignEventWeights, x => Assert.Equal(0.5f, x.Weight));
            Assert.True(core.State.IsUnlockTierSequenceActive);
            Assert.Equal(85, core.State.Ingame);
            Assert.Equal(20, core.State.StyleExp[0]);
        }
    }
}
