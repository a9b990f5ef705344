using MobileFPS.Example;
using UnityEngine;
using Xunit;

// The engine stand-in keeps one world, so tests run one at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace MobileFPS.Tests
{
    // Each test starts a new run of the engine stand-in, with a ground and a seeded Random.
    public abstract class LevelTest
    {
        protected readonly Transform prefabs;

        protected LevelTest()
        {
            Host.Reset();
            Random.InitState(7);
            Level.Ground();
            prefabs = Level.Prefabs();
        }

        // The player without its touch input, so that the test sets the input itself.
        protected PlayerRig Player(Vector3 position)
        {
            var player = new PlayerRig(position, prefabs);
            player.touch.enabled = false;
            return player;
        }

        protected static GameObject[] Named(string name) =>
            System.Linq.Enumerable.ToArray(System.Linq.Enumerable.Where(GameObject.FindGameObjectsWithTag("Untagged"), g => g.name == name));
    }
}
