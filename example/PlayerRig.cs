/*
 * Assembles the player on an inactive root, the way a saved scene would hold it, and keeps every
 * built component in public fields for Program to drive and read. The constructor's order carries
 * dependencies: the camera and WeaponsManager exist before BuildHud, whose crosshair and
 * LookAround the weapons then take; BuildPrefabs supplies the impact, hole, cut and shell objects
 * the guns and knife point at; BuildWheel runs last because it lists the three finished weapons.
 * Weapon, Gun and Ui each build one kind of object, and Set fills fields on a component already
 * added.
 */
using System.Linq;
using MobileFPS;
using UnityEngine;
using UnityEngine.UI;
using static MobileFPS.Example.Level;

namespace MobileFPS.Example
{
    // The player as a scene would hold it: movement, events, health, footsteps, the weapons under
    // the camera, and the HUD with the touch controls under the player's root.
    public class PlayerRig
    {
        public GameObject root;
        public CharacterController controller;
        public PlayerMovement movement;
        public PlayerEvents events;
        public PlayerHealth health;
        public FootstepsPlayer footsteps;
        public AudioSource leftFoot, rightFoot;
        public WeaponsManager weapons;
        public Camera camera;
        public Target target;
        public DiamondPick kills;
        public HitscanWeapon pistol;
        public ShotgunWeapon shotgun;
        public MeleeWeapon knife;
        public Animator armsAnimator;
        public Text healthText, ammoText, killsText;
        public Image reloadingImage, bloodImage, openButtonIcon;
        public DynamicCrosshair crosshair;
        public RectTransform spreadArea;
        public CanvasGroup crosshairs;
        public MessageStack messages;
        public WeaponWheel wheel;
        public WeaponSlot[] slots;
        public GameObject addButton, selectButton;
        public Joystick joystick;
        public LookAround look;
        public ButtonHandler jump, crouch, sprint, fire, reload;
        public TouchInput touch;
        public Canvas canvas;
        public GameObject impactFX, bulletHole, shell, cut;
        public Sprite pistolIcon, shotgunIcon, knifeIcon, emptyIcon;

        /// <summary>
        /// The inactive root from Level.Prefabs; templates made under it stay inactive.
        /// </summary>
        readonly Transform prefabs;

        public PlayerRig(Vector3 position, Transform prefabs)
        {
            this.prefabs = prefabs;
            root = Make("Player", null, position);
            root.SetActive(false);
            root.tag = "Player";
            root.layer = PlayerLayer;
            controller = root.AddComponent<CharacterController>();
            // The capsule's centre is 1 above the root, so the root sits at the player's feet.
            controller.center = new Vector3(0f, 1f, 0f);
            // The ground layers are set through the path other.groundLayers to AllButPlayer,
            // leaving the player's own layer 8 out of the mask.
            movement = Add<PlayerMovement>(root, ("other.groundLayers", AllButPlayer));
            events = Add<PlayerEvents>(root);
            health = Add<PlayerHealth>(root, ("movementIO", movement), ("painClips", new[] { new AudioClip("pain") }),
                ("deathClip", new AudioClip("death")), ("hardLandClip", new AudioClip("hard-land")));
            // Chest, 1 up, is the player's single detection point and attack point, the point
            // monsters cast their sight rays at.
            var chest = Make("Chest", root.transform, new Vector3(0f, 1f, 0f));
            target = Add<Target>(root, ("_group", TargetGroup.Player), ("_detectionPoints", new[] { chest.transform }),
                ("_attackPoint", chest.transform));
            // Each foot gets its own AudioSource, created through Make's component list and then
            // fetched.
            leftFoot = Make("LeftFoot", root.transform, typeof(AudioSource)).GetComponent<AudioSource>();
            rightFoot = Make("RightFoot", root.transform, typeof(AudioSource)).GetComponent<AudioSource>();
            footsteps = Add<FootstepsPlayer>(root, ("movementIO", movement), ("leftFootAudio", leftFoot), ("rightFootAudio", rightFoot),
                ("footstepClips", new[] { new AudioClip("step1"), new AudioClip("step2"), new AudioClip("step3") }),
                ("jumpClip", new AudioClip("jump")), ("landClip", new AudioClip("land")));

            // The camera sits 1.6 above the feet; the MainCamera tag is what Unity's Camera.main
            // looks up.
            var cameraObject = Make("FirstPersonCamera", root.transform, new Vector3(0f, 1.6f, 0f), typeof(Camera));
            cameraObject.tag = "MainCamera";
            camera = cameraObject.GetComponent<Camera>();
            // WeaponsManager must exist before BuildHud, because the crosshair and TouchInput take
            // it as combatIO.
            weapons = Add<WeaponsManager>(root, ("movementIO", movement), ("firstPersonCamera", camera));

            BuildHud();
            // Needs killsText, which BuildHud creates.
            kills = Add<DiamondPick>(root, ("diamondText", killsText));
            BuildPrefabs();
            // The pistol holds 12 rounds per clip with 60 in stock and a field of view of 65; its
            // name Pistol is the one Program passes to the weapon wheel and to AddAmmoClips.
            pistol = Gun<HitscanWeapon>("Pistol", 12, 60, 65f);
            Host.SetField(pistol, "reloadDuration", 1.5f);
            // The shotgun holds 6 per clip with 24 in stock and a field of view of 60, and pumps
            // between shots with its own clips.
            shotgun = Gun<ShotgunWeapon>("Shotgun", 6, 24, 60f);
            Host.SetField(shotgun, "hasPump", true);
            Host.SetField(shotgun, "pumpClip", new AudioClip("pump"));
            Host.SetField(shotgun, "shellInsertClip", new AudioClip("shell-insert"));
            // The knife goes through Weapon, not Gun, so it gets no muzzle flash, shell spawn or
            // ammo sizes.
            knife = Weapon<MeleeWeapon>("Knife", 70f);
            armsAnimator = knife.gameObject.AddComponent<Animator>();
            knife.ArmsAnimator = armsAnimator;
            // Each knife hit rolls 20 to 40 damage within 1.5 units; the one impact object serves
            // generic, human and spider surfaces alike.
            Set(knife, ("damageRange", new Vector2(20f, 40f)), ("attackClips", new[] { new AudioClip("swing") }),
                ("impactClip", new AudioClip("knife-hit")), ("genericImpactFX", impactFX), ("genericCut", cut),
                ("humanImpactFX", impactFX), ("spiderImpactFX", impactFX), ("maxAttackDistance", 1.5f));
            BuildWheel();
            root.SetActive(true);
        }

        /// <summary>
        /// Like Level.Add, but for a component that already exists, such as the one Weapon
        /// returned.
        /// </summary>
        static void Set(object target, params (string field, object value)[] fields)
        {
            foreach (var (field, value) in fields) Host.SetField(target, field, value);
        }

        /// <summary>
        /// Everything here is parented to the prefabs root, so it stays inactive; the shell carries
        /// DestroyByTime with destroyAfter 1, and ImpactFX gets its particle system as a
        /// one-element array.
        /// </summary>
        void BuildPrefabs()
        {
            impactFX = Make("ImpactFX", prefabs);
            var particles = impactFX.AddComponent<ParticleSystem>();
            Add<ImpactFX>(impactFX, ("particles", new[] { particles }));
            bulletHole = Make("BulletHole", prefabs);
            cut = Make("Cut", prefabs);
            shell = Make("Shell", prefabs, typeof(Rigidbody));
            Add<DestroyByTime>(shell, ("destroyAfter", 1f));
        }

        /// <summary>
        /// Puts the weapon under the camera, 0.2 right, 0.2 down and 0.4 ahead, so it turns with
        /// the view. It reads crosshair and look from BuildHud and target and movement from the
        /// constructor, so it must run after both or those fields receive null.
        /// </summary>
        T Weapon<T>(string name, float fieldOfView) where T : Weapon
        {
            var go = Make(name, camera.transform, new Vector3(0.2f, -0.2f, 0.4f), typeof(Animator), typeof(AudioSource));
            var model = Make("Model", go.transform, typeof(MeshRenderer));
            var weapon = Add<T>(go, ("_weaponName", name), ("_fieldOfView", fieldOfView), ("thisTarget", target), ("mask", AllButPlayer),
                ("weaponAudio", go.GetComponent<AudioSource>()), ("targetCrosshair", crosshair), ("weaponAnimator", go.GetComponent<Animator>()));
            // WeaponMovement goes on the Model child and is given that child's transform as
            // weaponModel.
            Add<WeaponMovement>(model, ("movementIO", movement), ("lookAround", look), ("weaponModel", model.transform));
            return weapon;
        }

        T Gun<T>(string name, int clip, int stock, float fieldOfView) where T : HitscanWeapon
        {
            var gun = Weapon<T>(name, fieldOfView);
            var flash = Make("MuzzleFlash", gun.transform, new Vector3(0f, 0f, 0.3f), typeof(MeshRenderer), typeof(Light));
            // The flash renderer and its light start disabled.
            flash.GetComponent<MeshRenderer>().enabled = false;
            flash.GetComponent<Light>().enabled = false;
            var shellSpawn = Make("ShellSpawn", gun.transform, new Vector3(0.05f, 0f, 0.1f));
            // reloadingImage is a public field, set directly; BuildHud must have run for it to be
            // non-null.
            gun.reloadingImage = reloadingImage;
            // Shot clips follow the weapon name, giving pistol-shot and shotgun-shot; one reload
            // sound, clip-out, is listed with a delay of 0.2.
            Set(gun, ("_clipSize", clip), ("_stockSize", stock), ("genericImpactFX", impactFX), ("genericBulletHole", bulletHole),
                ("humanImpactFX", impactFX), ("spiderImpactFX", impactFX), ("muzzleFlash", flash.GetComponent<MeshRenderer>()),
                ("muzzleFlashLight", flash.GetComponent<Light>()), ("shellPrefab", shell.GetComponent<Rigidbody>()),
                ("shellSpawnPoint", shellSpawn.transform), ("shootClip", new AudioClip(name.ToLower() + "-shot")),
                ("emptyClip", new AudioClip("empty")), ("reloadSounds", new[] { new ReloadSound { delay = 0.2f, clip = new AudioClip("clip-out") } }));
            return gun;
        }

        RectTransform Ui(string name, Transform parent, Vector2 position, Vector2 size, params System.Type[] types)
        {
            // RectTransform is put first in the component list so the object is created with one
            // in place of a plain Transform; without it the cast would fail.
            var rect = (RectTransform)Make(name, parent, types.Prepend(typeof(RectTransform)).ToArray()).transform;
            rect.anchoredPosition = position;
            rect.sizeDelta = size;
            return rect;
        }

        void BuildHud()
        {
            // The canvas spans the screen, and every position below is in pixels derived from
            // Screen.width and Screen.height; e.g. on an 800-wide screen the ammo text sits at x
            // 740.
            var hud = Ui("HUD", root.transform, Vector2.zero, new Vector2(Screen.width, Screen.height), typeof(Canvas));
            hud.SetParent(root.transform, false);
            canvas = hud.GetComponent<Canvas>();
            healthText = Ui("Health", hud, new Vector2(60f, 40f), new Vector2(100f, 30f), typeof(Text)).GetComponent<Text>();
            // PlayerStatsUI and AmmoInfo sit on the very text objects they write to.
            Add<PlayerStatsUI>(healthText.gameObject, ("healthText", healthText));
            ammoText = Ui("Ammo", hud, new Vector2(Screen.width - 60f, 40f), new Vector2(100f, 30f), typeof(Text)).GetComponent<Text>();
            Add<AmmoInfo>(ammoText.gameObject, ("ammoText", ammoText));
            killsText = Ui("Kills", hud, new Vector2(Screen.width - 60f, Screen.height - 40f), new Vector2(100f, 30f), typeof(Text)).GetComponent<Text>();
            reloadingImage = Ui("Reloading", hud, new Vector2(Screen.width / 2f, 120f), new Vector2(40f, 40f), typeof(Image)).GetComponent<Image>();
            reloadingImage.enabled = false;

            // The crosshair parts share a CanvasGroup that the weapon wheel later receives as
            // crosshairsRoot.
            crosshairs = Ui("Crosshairs", hud, Vector2.zero, Vector2.zero, typeof(CanvasGroup)).GetComponent<CanvasGroup>();
            var center = Ui("Crosshair", crosshairs.transform, new Vector2(Screen.width / 2f, Screen.height / 2f), new Vector2(40f, 40f));
            spreadArea = Ui("SpreadArea", center, Vector2.zero, new Vector2(40f, 40f));
            // Parts come out in the order Left, Right, Bottom, Top, and the indices used below
            // follow that order.
            var parts = new[] { "Left", "Right", "Bottom", "Top" }.Select(n => Ui(n, center, Vector2.zero, new Vector2(4f, 10f), typeof(Image))).ToArray();
            parts[0].anchoredPosition = new Vector2(-20f, 0f);
            // The crosshair tells Monsters from Player targets and reads both the movement and the
            // weapons.
            crosshair = Add<DynamicCrosshair>(center.gameObject, ("leftPart", parts[0]), ("rightPart", parts[1]), ("bottomPart", parts[2]),
                ("topPart", parts[3]), ("spreadArea", spreadArea), ("enemyGroups", new[] { TargetGroup.Monsters }),
                ("friendlyGroups", new[] { TargetGroup.Player }), ("targetMask", AllButPlayer), ("movementIO", movement),
                ("combatIO", weapons), ("targetCamera", camera));

            // The message template lives under the prefabs root; the stack itself sits on the HUD
            // 80 pixels below the top.
            var messagePrefab = Ui("Message", prefabs, Vector2.zero, new Vector2(300f, 30f), typeof(Text));
            messages = Add<MessageStack>(Ui("Messages", hud, new Vector2(Screen.width / 2f, Screen.height - 80f), new Vector2(300f, 200f)).gameObject,
                ("messageUI", messagePrefab), ("logInfo", false));
            // The blood overlay covers the screen and starts inactive; BloodScreen on the HUD
            // holds it.
            bloodImage = Ui("BloodImage", hud, Vector2.zero, new Vector2(Screen.width, Screen.height), typeof(Image)).GetComponent<Image>();
            bloodImage.gameObject.SetActive(false);
            Add<BloodScreen>(hud.gameObject, ("bloodImage", bloodImage));

            // The joystick's centre at (100, 100) is the point Program.stick presses.
            joystick = Add<Joystick>(Ui("Joystick", hud, new Vector2(100f, 100f), new Vector2(80f, 80f)).gameObject);
            // The look area is the right half of the screen: centred at three quarters of the
            // width, half the width wide and the full height.
            look = Add<LookAround>(Ui("LookArea", hud, new Vector2(Screen.width * 0.75f, Screen.height / 2f), new Vector2(Screen.width / 2f, Screen.height)).gameObject,
                ("body", root.transform), ("cameraTransform", camera.transform));
            // Buttons are 60 pixels square at y 60; x steps by 70 from 500 to 780, leaving 10
            // pixels between neighbours.
            ButtonHandler Button(string name, float x) => Add<ButtonHandler>(Ui(name, hud, new Vector2(x, 60f), new Vector2(60f, 60f), typeof(Image)).gameObject);
            jump = Button("Jump", 500f);
            crouch = Button("Crouch", 570f);
            sprint = Button("Sprint", 640f);
            fire = Button("Fire", 710f);
            reload = Button("Reload", 780f);
            // TouchInput ties the joystick and the five buttons to the same movement and weapons
            // the rest of the rig uses.
            touch = Add<TouchInput>(hud.gameObject, ("joystick", joystick), ("jumpButton", jump), ("crouchButton", crouch), ("sprintButton", sprint),
                ("fireButton", fire), ("reloadButton", reload), ("movementIO", movement), ("combatIO", weapons));
        }

        void BuildWheel()
        {
            // The wheel goes on the HUD canvas, so BuildHud must have run first.
            var hud = canvas.transform;
            var wheelObject = Ui("WeaponWheel", hud, new Vector2(Screen.width / 2f, Screen.height / 2f), new Vector2(300f, 300f));
            // The blur panel and the slots start inactive until the wheel opens.
            var blur = Ui("Blur", wheelObject, Vector2.zero, new Vector2(Screen.width, Screen.height), typeof(Image)).gameObject;
            blur.SetActive(false);
            var slotsRoot = Ui("Slots", wheelObject, Vector2.zero, new Vector2(300f, 300f)).gameObject;
            slotsRoot.SetActive(false);
            // Four slots sit 60 apart at x -90, -30, 30 and 90, each with a child named Root.
            slots = Enumerable.Range(0, 4).Select(i =>
            {
                var slot = Ui("Slot" + (i + 1), slotsRoot.transform, new Vector2(-90f + 60f * i, 0f), new Vector2(50f, 50f), typeof(WeaponSlot));
                Ui("Root", slot, Vector2.zero, new Vector2(50f, 50f));
                return slot.GetComponent<WeaponSlot>();
            }).ToArray();
            var iconPrefab = Ui("WeaponIcon", prefabs, Vector2.zero, new Vector2(40f, 40f), typeof(Image));
            // Add and Select share one position, 120 below the wheel's centre.
            addButton = Ui("AddButton", wheelObject, new Vector2(0f, -120f), new Vector2(80f, 30f)).gameObject;
            selectButton = Ui("SelectButton", wheelObject, new Vector2(0f, -120f), new Vector2(80f, 30f)).gameObject;
            openButtonIcon = Ui("OpenButton", hud, new Vector2(Screen.width - 60f, 120f), new Vector2(50f, 50f), typeof(Image)).GetComponent<Image>();
            pistolIcon = new Sprite("pistol-icon");
            shotgunIcon = new Sprite("shotgun-icon");
            knifeIcon = new Sprite("knife-icon");
            emptyIcon = new Sprite("empty-icon");
            // Pairs each finished weapon with its icon, in the order pistol, shotgun, knife.
            wheel = Add<WeaponWheel>(wheelObject.gameObject, ("weaponList", new[] {
                    new WeaponUI { targetWeapon = pistol, weaponIcon = pistolIcon },
                    new WeaponUI { targetWeapon = shotgun, weaponIcon = shotgunIcon },
                    new WeaponUI { targetWeapon = knife, weaponIcon = knifeIcon } }),
                ("wpnManager", weapons), ("weaponIconPrefab", iconPrefab.gameObject), ("blurPanel", blur), ("slotsRoot", slotsRoot),
                ("lookAroundScript", look), ("crosshairsRoot", crosshairs), ("addButton", addButton), ("selectButton", selectButton),
                ("openButtonIcon", openButtonIcon), ("emptyIcon", emptyIcon));
        }
    }
}
