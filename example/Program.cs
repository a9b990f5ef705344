/*
 * Runs one scripted session: Main builds the ground, player, barrel, zombie and a waypoint, hooks
 * printouts onto game events, then steps the engine in 0.02-second frames for 26 seconds. A timed
 * list of touches drives the player through the joystick, look area, buttons and weapon wheel,
 * each fired on the first frame whose time reaches it. The HUD is printed once per second, while
 * Tell and the Watcher report barrel and zombie changes as they happen.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;

namespace MobileFPS.Example
{
    // Does the engine's part for one level: loads it, plays the touch screen, runs frames, and
    // prints what the HUD shows. Every result comes from the game's own scripts.
    public static class Program
    {
        /// <summary>
        /// 50 frames per game second; the loop runs 26 / 0.02 = 1300 of them.
        /// </summary>
        const float Frame = 0.02f;
        static PlayerRig player;
        static Vector2 stick = new Vector2(100f, 100f);

        public static void Main()
        {
            Host.Reset();
            // A fixed seed of 3 makes the random damage rolls repeat from run to run.
            UnityEngine.Random.InitState(3);
            Level.Ground();
            var prefabs = Level.Prefabs();
            player = new PlayerRig(Vector3.zero, prefabs);
            var barrel = Level.Barrel(new Vector3(0f, 0f, 12f), prefabs);
            var zombie = Level.Zombie(new Vector3(0f, 0f, 26f), prefabs);
            // Turned 180 degrees about y so the zombie, at z 26, faces back toward the player at
            // the origin.
            zombie.root.transform.rotation = Quaternion.Euler(0f, 180f, 0f);
            Level.Waypoint(new Vector3(3f, 0f, 24f));
            Tell(zombie, barrel);

            // The play, as touches on the screen, each at its second of game time.
            var play = new List<(float time, string what, Action touch)>
            {
                (0.5f, "drags the joystick forward", () => Stick(new Vector2(0f, 48f))),
                (2.8f, "lets go of the joystick", () => Host.PointerUp(player.joystick.gameObject, stick)),
                (2.5f, "opens the weapon wheel to add the pistol", () => player.wheel.OpenToAdd("Pistol")),
                (2.6f, "taps Add", () => player.wheel.AddAndClose()),
                (3f, "picks up three clips of pistol ammo", () => player.weapons.AddAmmoClips("Pistol", 3)),
                (3.5f, "looks down at the barrel", () => Look(-68f)),
                (9f, "looks up again", () => Look(68f)),
                (9.5f, "drags the joystick forward", () => Stick(new Vector2(0f, 48f))),
                (11.5f, "lets go of the joystick", () => Host.PointerUp(player.joystick.gameObject, stick)),
                (14f, "taps Reload", Tap(player.reload)),
            };
            // Ten fire taps from 4.0 to 8.5 seconds, three from 12.5 to 13.5 and twelve from 17.0
            // to 21.4.
            for (int i = 0; i < 10; i++) play.Add((4f + 0.5f * i, "taps Fire", Tap(player.fire)));
            for (int i = 0; i < 3; i++) play.Add((12.5f + 0.5f * i, "taps Fire", Tap(player.fire)));
            for (int i = 0; i < 12; i++) play.Add((17f + 0.4f * i, "taps Fire", Tap(player.fire)));
            // Entries are written out of order, such as 2.8 before 2.5, so sorting lets the single
            // forward index next walk them in time order.
            play.Sort((a, b) => a.time.CompareTo(b.time));

            int next = 0;
            for (int frame = 1; frame <= (int)(26f / Frame); frame++)
            {
                float now = frame * Frame;
                // The 1e-4 slack lets a touch at 0.5 fire on frame 25 even if 25 * 0.02 comes out
                // just under 0.5 in float.
                for (; next < play.Count && play[next].time <= now + 1e-4f; next++)
                {
                    Console.WriteLine($"[{now,5:F2}s] the player {play[next].what}");
                    play[next].touch();
                }
                Host.Step(Frame);
                // (int)(1f / Frame) is 50, so the HUD prints every 50th frame, once per game
                // second.
                if (frame % (int)(1f / Frame) == 0) Hud(now);
            }
        }

        static void Stick(Vector2 offset)
        {
            Host.PointerDown(player.joystick.gameObject, stick);
            // Presses at the stick centre, then drags by offset; (0, 48) pushes straight up, the
            // push the play calls forward.
            Host.Drag(player.joystick.gameObject, stick + offset, offset);
        }

        static void Look(float up) => Host.Drag(player.look.gameObject, new Vector2(600f, 240f), new Vector2(0f, up));

        static Action Tap(ButtonHandler button) => () =>
        {
            // The button stays down for one extra Host.Step, so each tap advances game time by one
            // frame beyond the loop's own count.
            button.SetDownState();
            Host.Step(Frame);
            button.SetUpState();
        };

        static void Hud(float now)
        {
            var messages = player.messages.GetComponentsInChildren<Text>().Select(t => t.text);
            var p = player.root.transform.position;
            Console.WriteLine($"[{now,5:F2}s] HUD  health {player.healthText.text,-4} ammo {player.ammoText.text,-8} kills {player.killsText.text,-2}" +
                $" messages [{string.Join(" | ", messages)}]  position ({p.x:F1}, {p.y:F1}, {p.z:F1})");
        }

        static void Say(string what) => Console.WriteLine($"[{Time.time,5:F2}s] {what}");

        // Says when something happens, from the game's own events.
        static void Tell(Level.Monster zombie, ExplosiveBarrel barrel)
        {
            zombie.target.OnWasAttacked += attacker => Say($"a shot hits the zombie (health {zombie.health.health:F0})");
            zombie.events.OnDeath += () => Say("the zombie dies");
            player.events.OnDeath += () => Say("the player dies");
            player.events.OnHealthChanged += (delta, health, type) =>
            {
                // Only losses larger than 1 point are printed.
                if (delta < -1f) Say($"the player is hurt by {-delta:F0} ({type})");
            };
            bool barrelStanding = true;
            Target noticed = null;
            var watcher = new GameObject("Watcher").AddComponent<Watcher>();
            watcher.check = () =>
            {
                // A destroyed barrel compares as false in Unity; clearing barrelStanding makes
                // this print once.
                if (barrelStanding && !barrel)
                {
                    barrelStanding = false;
                    Say("the barrel explodes");
                }
                // ai is tested first because it may be destroyed; noticed keeps the last target
                // seen, so only changes print, a loss to null included.
                if (zombie.ai && zombie.ai.currentTarget != noticed)
                {
                    noticed = zombie.ai.currentTarget;
                    Say(noticed ? "the zombie notices the player" : "the zombie has no target");
                }
            };
        }
    }

    // Runs the example's checks once a frame, after the game's scripts.
    public class Watcher : MonoBehaviour
    {
        public Action check;

        void LateUpdate()
        {
            check();
        }
    }
}
