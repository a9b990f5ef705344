/*
 * Runs the example program from start to finish with the console captured, then checks that the
 * printed log tells each stage of the level in turn, from the opening ammo count and the barrel
 * blast through the zombie's notice, attack and death to the kill count and a HUD line stamped at
 * 26 seconds.
 */
using System;
using System.IO;
using Xunit;

namespace MobileFPS.Tests
{
    public class ExampleTests
    {
        [Fact]
        public void TheExamplePlaysTheLevelAndTellsWhatHappens()
        {
            var output = new StringWriter();
            var console = Console.Out;
            // Console output is shared by the whole process, so the finally restores it even when
            // Main throws.
            Console.SetOut(output);
            try { Example.Program.Main(); }
            finally { Console.SetOut(console); }
            string text = output.ToString();
            Assert.Contains("ammo 12 / 36", text);
            Assert.Contains("the barrel explodes", text);
            Assert.Contains("the zombie notices the player", text);
            Assert.Contains("the player is hurt by", text);
            Assert.Contains("a shot hits the zombie", text);
            Assert.Contains("the zombie dies", text);
            Assert.Contains("kills 1", text);
            Assert.Contains("[26.00s] HUD", text);
        }
    }
}
