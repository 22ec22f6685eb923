// The host's part of the start: builds in code the scene that the game's scripts expect, with
// blank placeholder art, and runs its frames. The tests build their scenes here too.
using System.Linq;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Handles to everything Build makes, so the jobs and tests can set and read them directly.
/// </summary>
public class Scene
{
    public PlayerBehaviour player;
    public WeaponBase weapon;
    public PlayerBehaviour remotePlayer;
    public WeaponBase remote;
    public ControlObject control;
    public Text bullets;
    public PlayerBehaviour enemy;
    public PlayerBehaviour driver;
    public CarGround car;
    public Transform wall;

    /// <summary>
    /// The local player with its rifle, a copy of both as another client sees them, an enemy
    /// player, a car with its driver and a wall. Nothing has started yet.
    /// </summary>
    public static Scene Build()
    {
        // Reset comes first, so no object, coroutine, started behaviour, asset, input or time from
        // an earlier scene survives into this one.
        Engine.Reset();
        Scene s = new Scene();
        // Prefab registers each effect through Resources.Add, which takes it out of the scene
        // list, so only its clones are scene objects.
        Effects effects = new GameObject("DamageList").AddComponent<Effects>();
        effects.BloodEffect = Prefab("BloodEffect");
        effects.Beton = Prefab("Beton");
        s.bullets = new GameObject("BulletsMag").AddComponent<Text>();
        s.control = new GameObject("MyGameCanvas").AddComponent<ControlObject>();
        // Hand prefabs are registered under Editor/Mesh/LeftHand and Editor/Mesh/RightHand, each
        // holding a MeshFilter whose Mesh carries the hand's name.
        foreach (string hand in new[] { "LeftHand", "RightHand" })
            Prefab("Editor/Mesh/" + hand).AddComponent<MeshFilter>().sharedMesh = new Mesh { name = hand };

        // The local player is also the ControlObject's myManController, which AimOnWeapon uses to
        // move its camera to the held weapon's AimPos.
        s.player = s.control.myManController = Player("Player", Vector3.zero, true);
        s.player.gameObject.AddComponent<CharacterController>();
        s.player.gameObject.AddComponent<CharControlk>();
        s.weapon = s.player.currentWeapon;
        // Only the local rifle gets the Rocket prefab; the remote copy has no projectile set.
        s.weapon.projectile = Prefab("Rocket");
        // A second, not-owned player and rifle stand for another client's copy. Both rifles carry
        // viewID 2, which is how SyncViews pairs them.
        s.remotePlayer = Player("RemotePlayer", new Vector3(-20, 0, 0), false);
        s.remote = s.remotePlayer.currentWeapon;

        // The enemy's parts are boxes under it. At z 5, the head's box spans y 1.65 to 1.95, level
        // with the camera height of 1.6 plus a little.
        s.enemy = new GameObject("Enemy").AddComponent<PlayerBehaviour>();
        s.enemy.gameObject.tag = "Enemy";
        s.enemy.transform.position = new Vector3(0, 0, 5);
        Part("Head", s.enemy.transform, new Vector3(0, 1.8f, 0), new Vector3(0.3f, 0.3f, 0.3f));
        Part("Body", s.enemy.transform, new Vector3(0, 1.2f, 0), new Vector3(0.5f, 0.8f, 0.3f));
        Part("Arm", s.enemy.transform, new Vector3(0.4f, 1.2f, 0), new Vector3(0.2f, 0.8f, 0.2f));

        // The driver has no collider of its own; hits reach it only through the car's myDriver.
        s.driver = new GameObject("Driver").AddComponent<PlayerBehaviour>();
        s.car = new GameObject("Car").AddComponent<CarGround>();
        s.car.gameObject.tag = "Car";
        s.car.transform.position = new Vector3(5, 0, 5);
        s.car.Slot1 = true;
        s.car.myDriver = s.driver;
        Part("Chassis", s.car.transform, new Vector3(0, 0.5f, 0), new Vector3(2, 1, 4));
        Part("Head", s.car.transform, new Vector3(0, 1.8f, 0), new Vector3(0.3f, 0.3f, 0.3f));
        Part("BodyDriver", s.car.transform, new Vector3(0, 1.3f, 0), new Vector3(0.5f, 0.6f, 0.3f));

        // The wall has no parent. Its box is centred at (-5, 1, 0) and is 0.2 thick along x.
        s.wall = Part("Wall", null, new Vector3(-5, 1, 0), new Vector3(0.2f, 2, 4));
        return s;
    }

    /// <summary>
    /// The first frame starts every script; then the players' own scripts hold the weapons,
    /// which turned themselves off after setup.
    /// </summary>
    public Scene Begin()
    {
        // One frame, in which every active, enabled behaviour gets Start. The two rifles are then
        // switched on again.
        Run(0.02f);
        weapon.enabled = true;
        remote.enabled = true;
        return this;
    }

    public static void Run(float seconds)
    {
        // The 0.001 margin keeps float rounding in t from adding a frame: Run(0.3f) is 15 frames
        // and Run(0.02f) is one.
        for (float t = 0; t < seconds - 0.001f; t += 0.02f)
            Engine.RunFrame(0.02f);
    }

    /// <summary>
    /// Turns the camera to the target and pulls the trigger, as the player's input would.
    /// </summary>
    public void FireAt(Transform target)
    {
        // LookAt aims the camera's forward at the target's position, which is its box centre, and
        // Shoot follows with no frame in between.
        player.cam.LookAt(target.position);
        weapon.Shoot();
    }

    /// <summary>
    /// Fires at the target and waits the fire cycle out.
    /// </summary>
    public void Shot(Transform target)
    {
        FireAt(target);
        // 15 frames, which is twice the 0.15 s fire rate.
        Run(0.3f);
    }

    public Transform EnemyPart(string name)
    {
        // FindChild looks only at direct children and gives null when none has the name.
        return enemy.transform.FindChild(name);
    }

    public Transform CarPart(string name)
    {
        return car.transform.FindChild(name);
    }

    public static int Count(string name)
    {
        // Only objects in the scene list are counted, so destroyed objects and registered prefabs
        // are left out.
        return Engine.objects.Count(g => g.name == name);
    }

    /// <summary>
    /// Camera, AimLooker and Holder all sit 1.6 above the player with identity rotation. Ownership
    /// is set on the player's and the rifle's PhotonView together.
    /// </summary>
    static PlayerBehaviour Player(string name, Vector3 position, bool isMine)
    {
        PlayerBehaviour p = new GameObject(name).AddComponent<PlayerBehaviour>();
        p.transform.position = position;
        p.grounded = true;
        p.gameObject.AddComponent<PhotonView>().viewID = 1;
        p.cam = Child("Camera", p.transform, new Vector3(0, 1.6f, 0));
        p.cameraBehaviour = p.cam.gameObject.AddComponent<CameraBehaviour>();
        p.cameraBehaviour.AimLooker = Child("AimLooker", p.transform, new Vector3(0, 1.6f, 0));
        p.currentWeapon = Weapon(Child("Holder", p.transform, new Vector3(0, 1.6f, 0)));
        p.GetComponent<PhotonView>().isMine = p.currentWeapon.GetComponent<PhotonView>().isMine = isMine;
        return p;
    }

    static WeaponBase Weapon(Transform holder)
    {
        // Model's children are added in this order, so GetChild sees LeftHand first and Muzzle
        // last.
        GameObject g = Child("Rifle", holder, Vector3.zero).gameObject;
        g.AddComponent<PhotonView>().viewID = 2;
        g.AddComponent<Rigidbody>();
        g.AddComponent<BoxCollider>();
        g.AddComponent<AudioSource>();
        WeaponBase w = g.AddComponent<WeaponBase>();
        Transform model = Child("Model", g.transform, Vector3.zero);
        model.gameObject.AddComponent<Animator>();
        Child("LeftHand", model, new Vector3(-0.1f, 0, 0.2f));
        Child("RightHand", model, new Vector3(0.1f, 0, -0.1f));
        Child("Mesh", model, Vector3.zero);
        Child("Barrel", model, new Vector3(0, 0.05f, 0.3f));
        w.AimPos = Child("AimPos", model, new Vector3(0, 0.1f, 0));
        w.scope = Child("Scope", model, new Vector3(0, 0.1f, 0.1f)).gameObject;
        // The scope holds Optic, which in turn holds Lens.
        Child("Lens", Child("Optic", w.scope.transform, Vector3.zero), Vector3.zero);
        w.silencer = Child("Silencer", model, new Vector3(0, 0.05f, 0.4f)).gameObject;
        w.Muzzle = Child("Muzzle", model, new Vector3(0, 0.05f, 0.45f)).gameObject;
        // Scope, silencer and muzzle start inactive, and activeInHierarchy of their children
        // follows them.
        w.scope.SetActive(false);
        w.silencer.SetActive(false);
        w.Muzzle.SetActive(false);
        w.Silencable = true;
        w.Scopable = true;
        w.useLeftHand = WeaponBase.UseLeftHand.No;
        w.weapon = "Rifle";
        w.AR = true;
        w.Damage = 25;
        w.maxInClipBullets = 30;
        w.currentAmmo = 30;
        w.fireRate = 0.15f;
        w.recoil = 0.01f;
        w.PositioningPreset = WeaponBase.PositioningPresets.RiflePreset;
        w.updatePreset = true;
        // A clip has only a length, which AudioSource.PlayOneShot uses to time isPlaying. For
        // example, the dry-fire clip counts as playing for 0.2 s.
        w.pickUpAudio = Clip(0.3f);
        w.shotAudio = Clip(0.4f);
        w.SilencedShotClip = Clip(0.2f);
        w.noAmmoAudio = Clip(0.2f);
        w.reloadAudio = new[] { Clip(0.5f), Clip(0.7f) };
        w.aimAudio = Clip(0.2f);
        w.switchAudio = Clip(0.3f);
        return w;
    }

    static Transform Child(string name, Transform parent, Vector3 localPosition)
    {
        Transform t = new GameObject(name).transform;
        // The parent setter keeps the world pose, so the local position and rotation are set after
        // it to override that.
        t.parent = parent;
        t.localPosition = localPosition;
        t.localRotation = Quaternion.identity;
        return t;
    }

    static Transform Part(string name, Transform parent, Vector3 localPosition, Vector3 size)
    {
        Transform t = Child(name, parent, localPosition);
        // The box centre stays at zero, so each box is centred on its part's position.
        t.gameObject.AddComponent<BoxCollider>().size = size;
        return t;
    }

    static GameObject Prefab(string path)
    {
        // The name is the last path segment, so Editor/Mesh/LeftHand gives LeftHand.
        GameObject g = new GameObject(path.Split('/').Last());
        Resources.Add(path, g);
        return g;
    }

    static AudioClip Clip(float length)
    {
        return new AudioClip { length = length };
    }
}
