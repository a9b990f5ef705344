using MobileFPS.Example;
using UnityEngine;
using Xunit;

namespace MobileFPS.Tests
{
    public class SmokeTests : LevelTest
    {
        [Fact]
        public void PlayerStands()
        {
            var p = new PlayerRig(Vector3.zero, prefabs);
            Host.Run(1f);
            Assert.True(p.movement.isGrounded);
            Assert.Equal("100", p.healthText.text);
        }
    }
}
