using MyFirstMod;
using Xunit;

namespace TenShadows.Tests
{
    public class StartTests : Game
    {
        [Fact]
        public void UnlockGivesACasterThatRunsEachFrame()
        {
            var player = Spawn(0, 0f);
            Pick(player, UnlockTenShadowsCard.CardTitle);
            Assert.NotNull(player.GetComponent<ShadowCaster>());

            player.data.currentCards.Clear();
            Run(3f);
            Assert.Null(player.GetComponent<ShadowCaster>());
            Assert.Contains("[TenShadows] no Ten Shadows cards left, removing ability", Log);
        }
    }
}
