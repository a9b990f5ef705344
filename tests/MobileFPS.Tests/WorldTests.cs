/*
 * xUnit tests that build small scenes with the Level helpers and prefabs from LevelTest, then
 * check the world scripts on them. Each test advances simulated frames with Host.Step or Host.Run,
 * then asserts on health, spawned clones, activity, transforms, light values or the active scene.
 * Unity's object-to-bool conversion turns false once an object has been destroyed, so
 * Assert.False(obj) checks that it is gone.
 */
using System.Linq;
using MobileFPS.Example;
using UnityEngine;
using Xunit;

namespace MobileFPS.Tests
{
    // World objects and level scripts.
    public class WorldTests : LevelTest
    {
        [Fact]
        public void BarrelExplodesHurtsByDistancePushesSetsOffAnotherAndGoes()
        {
            var barrel = Level.Barrel(new Vector3(0f, 0f, 0f), prefabs);
            var near = Level.Barrel(new Vector3(1f, 0f, 0f), prefabs);
            var far = Level.Barrel(new Vector3(-6f, 0f, 0f), prefabs);
            var player = new PlayerRig(new Vector3(0f, 0f, 8f), prefabs);
            // Turned off so that the player's health changes only through the blasts and can be
            // checked exactly.
            Host.SetField(player.health, "regenerateHealth", false);
            var box = Level.Make("Box", null, new Vector3(0f, 0f, -3f), typeof(Rigidbody));
            Level.Box(box, new Vector3(0f, 0.5f, 0f), Vector3.one);
            // Its 12 m detection trigger reaches the blast, its body does not.
            var zombie = Level.Zombie(new Vector3(0f, 0f, -15f), prefabs);
            Host.Step();

            // 60 damage leaves the barrel at 40 without setting it off.
            barrel.ReceiveDamage(60f);
            Host.Step();
            Assert.Equal(40f, barrel.health);
            Assert.Empty(Named("Explosion(Clone)"));
            barrel.ReceiveDamage(40f);
            // Two explosions already exist before any step, so the near barrel's blast is set off
            // inside the same ReceiveDamage call. At 1 m it takes 120 * (1 - 1/10) = 108, which
            // takes it to 0 (see the next asserts).
            Assert.Equal(2, Named("Explosion(Clone)").Length);
            Assert.Equal(Vector3.zero, Named("BarrelParts(Clone)")[0].transform.position);
            Assert.Equal(0f, near.health);
            // Each blast takes its share of 120 by distance in the 10 m radius: 6 m and 7 m away
            // leave 100 - 48 - 36; 8 m and 8.06 m away leave 100 - 24 - 23.3.
            Assert.Equal(16f, far.health, 1);
            Assert.Equal(52.7f, player.health.health, 0);
            // The box sits at z = -3 on the far side of the blast, so it is pushed toward negative
            // z.
            Assert.True(box.GetComponent<Rigidbody>().velocity.z < 0f);
            Assert.Equal(100f, zombie.health.health);
            Host.Step();
            // The barrels that blew up are gone after the next step, but the one that survived
            // with 16 health stays.
            Assert.False(barrel || near);
            Assert.True(far);
        }

        /// <summary>
        /// Runs unturned and turned half round, so the part directions must follow the crate's
        /// rotation rather than world axes.
        /// </summary>
        [Theory]
        [InlineData(0f)]
        [InlineData(180f)]
        public void CrateBreaksIntoLootAndFreedPartsOnce(float turn)
        {
            var crate = Level.Make("Crate", null, new Vector3(2f, 0.5f, 0f));
            crate.transform.rotation = Quaternion.Euler(0f, turn, 0f);
            // The crate stays inactive while its parts and script fields are set up, and is only
            // switched on at the end.
            crate.SetActive(false);
            Level.Box(crate, Vector3.zero, Vector3.one);
            var broken = Level.Make("Broken", crate.transform);
            var left = Level.Make("Left", broken.transform, new Vector3(-0.3f, 0f, 0f), typeof(Rigidbody));
            var right = Level.Make("Right", broken.transform, new Vector3(0.3f, 0f, 0f), typeof(Rigidbody));
            broken.SetActive(false);
            var loot = Level.Make("Loot", prefabs);
            var script = Level.Add<LootCrate>(crate, ("lootList", new[] { loot }), ("destroyedCrate", broken));
            crate.SetActive(true);
            Host.Step();

            // 60 damage does not break the crate, but 110 does. The third hit must not spawn a
            // second loot, which Assert.Single checks.
            script.ReceiveDamage(60f);
            Assert.Empty(Named("Loot(Clone)"));
            script.ReceiveDamage(50f);
            script.ReceiveDamage(50f);
            var spawned = Assert.Single(Named("Loot(Clone)"));
            // The loot keeps the crate's x and z, but sits just above the ground rather than at
            // the crate's 0.5 center height.
            Assert.Equal(new Vector3(2f, 0.02f, 0f), spawned.transform.position);
            Assert.True(broken.activeSelf);
            // The broken parts are detached from the crate, so they outlive its destruction, as
            // the last assert shows.
            Assert.Null(broken.transform.parent);
            // Each part flies out on its own side, however the crate is turned.
            Assert.True(Vector3.Dot(left.GetComponent<Rigidbody>().velocity, left.transform.position - crate.transform.position) > 0f);
            Assert.True(Vector3.Dot(right.GetComponent<Rigidbody>().velocity, right.transform.position - crate.transform.position) > 0f);
            Host.Step();
            Assert.False(crate);
            Assert.True(broken);
        }

        [Fact]
        public void PoolHandsOutItsCopiesInTurnResetsThemAndHidesThem()
        {
            var manager = Level.Make("Pool", null).AddComponent<PoolManager>();
            var prefab = Level.Make("Spark", prefabs);
            var particles = prefab.AddComponent<ParticleSystem>();
            Level.Add<ImpactFX>(prefab, ("particles", new[] { particles }), ("hideAfter", 1f));
            // Asking twice for the same prefab still yields only three copies, as the next assert
            // shows.
            manager.CreatePoolForObject(prefab, 3);
            manager.CreatePoolForObject(prefab, 3);
            var copies = manager.GetComponentsInChildren<ImpactFX>(true);
            Assert.Equal(3, copies.Length);
            Assert.All(copies, c => Assert.False(c.gameObject.activeSelf));
            // A prefab with no pool gets null back.
            Assert.Null(manager.GetInstanceFromPool(Level.Make("Other", prefabs), Vector3.zero, Quaternion.identity));

            var first = manager.GetInstanceFromPool(prefab, new Vector3(1f, 2f, 3f), Quaternion.Euler(0f, 90f, 0f));
            Assert.True(first.activeSelf && first.GetComponent<ParticleSystem>().isPlaying);
            Assert.Equal(new Vector3(1f, 2f, 3f), first.transform.position);
            // With three copies, the fourth request wraps round to the first one.
            var second = manager.GetInstanceFromPool(prefab, Vector3.zero, Quaternion.identity);
            manager.GetInstanceFromPool(prefab, Vector3.zero, Quaternion.identity);
            Assert.NotSame(first, second);
            Assert.Same(first, manager.GetInstanceFromPool(prefab, Vector3.zero, Quaternion.identity));
            // hideAfter is 1 s: at 0.9 s the copy is still shown, at 1.1 s it is hidden.
            Host.Run(0.9f);
            Assert.True(first.activeSelf);
            Host.Run(0.2f);
            Assert.False(first.activeSelf);
            // Reused once hidden, it hides again after its time.
            var reused = manager.GetInstanceFromPool(prefab, Vector3.zero, Quaternion.identity);
            Host.Run(0.9f);
            Assert.True(reused.activeSelf);
            Host.Run(0.2f);
            Assert.False(reused.activeSelf);

            // A second PoolManager destroys itself on the next step, and the first stays the
            // static instance.
            var extra = Level.Make("Pool2", null);
            extra.AddComponent<PoolManager>();
            Host.Step();
            Assert.False(extra);
            Assert.Same(manager, PoolManager.instance);
        }

        [Fact]
        public void DestroyByTimeAndFindDeepChild()
        {
            var timed = Level.Make("Timed", null);
            // Lives 1 s, so it still exists at 0.9 s and is gone by 1.1 s.
            Level.Add<DestroyByTime>(timed, ("destroyAfter", 1f));
            Host.Run(0.9f);
            Assert.True(timed);
            Host.Run(0.2f);
            Assert.False(timed);

            var root = Level.Make("Root", null).transform;
            // Hand is three levels below Root.
            var deep = Level.Make("Hand", Level.Make("Arm", Level.Make("Body", root).transform).transform);
            Assert.Same(deep.transform, root.FindDeepChild("Hand"));
            // Once a direct child with the same name exists, FindDeepChild returns it instead of
            // the deeper match.
            var direct = Level.Make("Hand", root);
            Assert.Same(direct.transform, root.FindDeepChild("Hand"));
            Assert.Null(root.FindDeepChild("Tail"));
        }

        [Fact]
        public void MusicStaysThroughMenuScenesAndGoesInALevel()
        {
            // Scene indices are 0 Menu, 1 Level1, 2 SceneSelect.
            Host.scenes = new[] { "Menu", "Level1", "SceneSelect" };
            var music = Level.Make("Music", null);
            music.AddComponent<MusicPer>();
            // Music created before the load survives into SceneSelect.
            UnityEngine.SceneManagement.SceneManager.LoadScene("SceneSelect");
            Host.Run(0.1f);
            Assert.True(music);
            // Back in the menu, the menu's own copy goes and the kept one plays on.
            UnityEngine.SceneManagement.SceneManager.LoadScene(0);
            Host.Step();
            var menuCopy = Level.Make("MenuMusic", null);
            menuCopy.AddComponent<MusicPer>();
            Host.Step();
            Assert.False(menuCopy);
            Assert.True(music);
            // Entering Level1 and adding that level's own music removes the music kept from the
            // menus.
            UnityEngine.SceneManagement.SceneManager.LoadScene(1);
            Host.Step();
            var levelMusic = Level.Make("LevelMusic", null);
            levelMusic.AddComponent<MusicPer>();
            Host.Step();
            Assert.False(music);
            // Level music does not outlive the level, so the next menu's music can stay.
            UnityEngine.SceneManagement.SceneManager.LoadScene(0);
            Host.Step();
            Assert.False(levelMusic);
            var nextMenuMusic = Level.Make("NextMenuMusic", null);
            nextMenuMusic.AddComponent<MusicPer>();
            Host.Step();
            Assert.True(nextMenuMusic);
        }

        [Fact]
        public void RotatorsTurnEachFrameAndAPlayerInThePotatoLoadsTheFirstScene()
        {
            Host.scenes = new[] { "Menu", "Level1" };
            Host.activeScene = 1;
            var rotate = Level.Make("Rotate", null);
            rotate.AddComponent<RotateScript>();
            var potato = Level.Make("Potato", null);
            potato.AddComponent<RotatoPotato>();
            Level.Box(potato, Vector3.zero, Vector3.one, true);
            var visitor = Level.Make("Visitor", null, new Vector3(5f, 0f, 0f));
            Level.Box(visitor, Vector3.zero, Vector3.one);
            Host.Run(0.2f);
            // After 0.2 s, 10 degrees about z means 50 degrees per second, and 2.5 degrees about y
            // means 12.5 degrees per second. The checks compare ToString text so that tiny float
            // differences do not fail them.
            Assert.Equal(Quaternion.Euler(0f, 0f, 10f).ToString(), rotate.transform.rotation.ToString());
            Assert.Equal(Quaternion.Euler(0f, 2.5f, 0f).ToString(), potato.transform.rotation.ToString());

            // An untagged object touching the potato leaves scene 1 loaded.
            visitor.transform.position = Vector3.zero;
            Host.Step();
            Assert.Equal(1, Host.activeScene);
            // Moving it out and back in again makes a fresh contact, this time with the Player
            // tag, which loads scene 0.
            visitor.transform.position = new Vector3(5f, 0f, 0f);
            Host.Step();
            visitor.tag = "Player";
            visitor.transform.position = Vector3.zero;
            Host.Step();
            Assert.Equal(0, Host.activeScene);
        }

        [Fact]
        public void TorchSliderSetsTheTorchsIntensityAndLight()
        {
            var torch = Level.Make("Torch", null, typeof(Light));
            var light = torch.GetComponent<Light>();
            var torchelight = torch.AddComponent<Torchelight>();
            var slider = Level.Make("Slider", null).AddComponent<TorchSlider>();
            slider.TorcheObj = torch;
            slider.SkinSlider = new GUISkin();
            // The x value is 75% of the way along a 150-wide track that starts at 25, with the
            // pointer pressed.
            Host.SetPointer(new Vector3(25f + 150f * 0.75f, Screen.height - 60f), true);
            Host.Run(0.04f);
            Assert.Equal(0.75f * torchelight.MaxLightIntensity, torchelight.IntensityLight, 3);
            Assert.Equal(torchelight.IntensityLight, light.intensity);
            // A press away from the slider leaves the intensity at its last value.
            Host.SetPointer(new Vector3(30f, 10f), true);
            Host.Step();
            Assert.Equal(0.75f * torchelight.MaxLightIntensity, light.intensity, 3);
            // Hovering over the track without pressing does nothing either.
            Host.SetPointer(new Vector3(26f, Screen.height - 60f), false);
            Host.Step();
            Assert.Equal(0.75f * torchelight.MaxLightIntensity, light.intensity, 3);
            // A press at the track's left end sets the intensity to 0.
            Host.SetPointer(new Vector3(25f, Screen.height - 60f), true);
            Host.Run(0.04f);
            Assert.Equal(0f, light.intensity);
        }
    }
}
