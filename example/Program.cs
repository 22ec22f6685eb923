// The start: does Unity's part for the game's scripts. For each job it builds the scene, sets the
// input, makes the calls the player's own scripts would make, runs the frames, and prints what
// the game's code computed.
using System;
using UnityEngine;

/// <summary>
/// Each numbered job rebuilds its scene with Scene.Build, which first resets objects, time, input
/// and assets, so no job sees what an earlier one left. The ninth job is the exception and reuses
/// the eighth job's scene.
/// </summary>
public static class Program
{
    public static void Main()
    {
        Scene s = Scene.Build().Begin();
        Transform p = s.player.transform;
        // Input.values is what GetAxis and GetButton read. Run(1) steps 50 frames of 0.02 s with
        // Vertical held at 1.
        Input.values["Vertical"] = 1;
        Scene.Run(1);
        Vector3 walked = p.position;
        // Jump is held for exactly one frame, since Run(0.02f) runs one frame. The chained
        // assignment below then releases both inputs before the next 19 frames of Run(0.38f).
        Input.values["Jump"] = 1;
        Scene.Run(0.02f);
        Input.values["Jump"] = Input.values["Vertical"] = 0;
        Scene.Run(0.38f);
        Console.WriteLine($"1 walk and jump: walked to {walked}, airborne at {p.position}");
        // Another 50 frames with no input before the landing spot is read. The ground is the plane
        // y = 0 in CharacterController.Move.
        Scene.Run(1);
        Console.WriteLine($"  landed at {p.position}");

        s = Scene.Build().Begin();
        // FireAt only turns the camera and calls Shoot, so the aim state has to be set before it.
        s.player.aim = true;
        s.FireAt(s.EnemyPart("Body"));
        Console.WriteLine($"2 fire by ray: ammo {s.weapon.currentAmmo}, kick {s.player.recoil:F3}, spread {s.weapon.currentRecoil:F2}, muzzle {s.weapon.Muzzle.activeInHierarchy}, sound range {s.weapon.GetComponent<AudioSource>().maxDistance}, enemy health {s.enemy.health}");
        // Five frames, 0.1 s, which is less than the 0.15 s fire rate set in Scene.Weapon, so the
        // muzzle and cycle are read inside the fire cycle.
        Scene.Run(0.1f);
        Console.WriteLine($"  after 0.1 s muzzle {s.weapon.Muzzle.activeInHierarchy}, cycling {s.weapon.shootProgress}");
        // Ten more frames, bringing the time since the first shot to 0.3 s before the second shot.
        Scene.Run(0.2f);
        // The chained assignment turns on both AimOnce and autoAim. AimLooker is then pointed at
        // the body while FireAt turns the camera to the head, so the printed health shows which of
        // the two directions the shot took.
        s.player.cameraBehaviour.AimOnce = s.player.cameraBehaviour.autoAim = true;
        s.player.cameraBehaviour.AimLooker.LookAt(s.EnemyPart("Body").position);
        s.FireAt(s.EnemyPart("Head"));
        Console.WriteLine($"  auto-aim at the body while looking at the head: enemy health {s.enemy.health}");
        // raysPerShot is set between Build and Begin, that is, before any Start has run.
        s = Scene.Build();
        s.weapon.raysPerShot = 8;
        s.Begin().player.aim = true;
        s.FireAt(s.EnemyPart("Body"));
        Console.WriteLine($"  8 rays: damage {s.weapon.Damage} each, enemy health {s.enemy.health}");

        s = Scene.Build().Begin();
        s.player.aim = true;
        Console.Write("3 damage, health lost:");
        // Shot waits 0.3 s after each FireAt, so each part is fired at after the last cycle is
        // over. part.root is the top object: Enemy or Car, or the Wall itself, which has no
        // parent.
        foreach (Transform part in new[] { s.EnemyPart("Head"), s.EnemyPart("Arm"), s.CarPart("Head"), s.CarPart("BodyDriver"), s.CarPart("Chassis"), s.wall })
        {
            // The loss is summed over enemy, driver and car, so a hit counts wherever it lands,
            // including a car hit that CarGround.HitbyPlayer passes on to the driver.
            float before = s.enemy.health + s.driver.health + s.car.health;
            s.Shot(part);
            Console.Write($" {part.root.gameObject.name} {part.gameObject.name} {before - s.enemy.health - s.driver.health - s.car.health},");
        }
        // Copy names a clone with no parent name + "(Clone)", and Count looks only at live scene
        // objects, so these count the spawned blood and impact objects.
        Console.WriteLine($" blood {Scene.Count("BloodEffect(Clone)")}, impacts {Scene.Count("Beton(Clone)")}");
        Console.WriteLine($"  health: enemy {s.enemy.health}, driver {s.driver.health}, car {s.car.health}");

        s = Scene.Build().Begin();
        s.player.aim = true;
        s.weapon.shootingMode = WeaponBase.ShootingMode.Projectile;
        s.FireAt(s.wall);
        // GameObject.Find returns the first active object with that name: the clone made from the
        // Rocket prefab that Scene.Build gave the local rifle.
        Transform rocket = GameObject.Find("Rocket(Clone)").transform;
        Console.WriteLine($"4 projectile: spawned at {rocket.position} (barrel {s.weapon.barrel.position}), heading {rocket.forward}");

        s = Scene.Build().Begin();
        // The clip is empty and the AR pool holds 50. The rifle is marked AR in Scene.Weapon.
        s.weapon.currentAmmo = 0;
        s.player.ARAmmo = 50;
        s.weapon.Shoot();
        Console.WriteLine($"5 dry fire: dry sound {s.weapon.GetComponent<AudioSource>().isPlaying}, reloading {s.weapon.reloadProgress}");
        // Run(1.25f) is 63 frames by Run's loop.
        Scene.Run(1.25f);
        Console.WriteLine($"  after 1.25 s: reloading {s.weapon.reloadProgress}, clip {s.weapon.currentAmmo}, AR pool {s.player.ARAmmo}");

        s = Scene.Build().Begin();
        // MoveTo is called with the rifle's own parent, the Holder, once before each of ten
        // frames.
        for (int i = 0; i < 10; i++)
        {
            s.weapon.MoveTo(s.weapon.transform.parent);
            Scene.Run(0.02f);
        }
        // The remote copy gets a single MoveTo while crouching. Its PhotonViews were made not
        // owned in Scene.Player.
        s.remotePlayer.crouch = true;
        s.remote.MoveTo(s.remote.transform.parent);
        // usingLeftHand is read before aiming, then again after one frame with aim on.
        bool leftHand = s.weapon.usingLeftHand;
        s.player.aim = true;
        Scene.Run(0.02f);
        Console.WriteLine($"6 hold: owner eases toward the rifle preset, at {s.weapon.transform.localPosition}; crouching copy snapped to {s.remote.transform.localPosition}; left hand {leftHand}, while aiming {s.weapon.usingLeftHand}");

        s = Scene.Build().Begin();
        s.weapon.RemoveFromInventory();
        // Object's implicit bool is false for a missing or destroyed component, so this and the
        // cast in the print read whether a Rigidbody is still there.
        bool dropped = s.weapon.GetComponent<Rigidbody>() && s.weapon.GetComponent<BoxCollider>().enabled;
        s.weapon.PutInInventory();
        s.weapon.ToggleRenderer(false);
        Console.WriteLine($"7 carry: dropped with physics {dropped}; in inventory physics {(bool)s.weapon.GetComponent<Rigidbody>()}, pose {s.weapon.transform.localPosition}, shown {s.weapon.mesh.activeInHierarchy}");

        s = Scene.Build().Begin();
        // Both attachments are switched on through the ControlObject, and one frame runs before
        // the silencer and scope objects are read.
        s.control.hasSilencer = s.control.hasScope = true;
        Scene.Run(0.02f);
        bool fitted = s.weapon.silencer.activeInHierarchy && s.weapon.scope.activeInHierarchy;
        s.player.aim = true;
        s.FireAt(s.wall);
        float range = s.weapon.GetComponent<AudioSource>().maxDistance;
        // The scope is taken off again, and a frame runs before the camera, AimPos and ammo text
        // are printed.
        s.control.hasScope = false;
        Scene.Run(0.02f);
        Console.WriteLine($"8 attachments: fitted {fitted}, silenced range {range}, scope {s.weapon.scope.activeInHierarchy}, camera {s.player.cam.position} at AimPos {s.weapon.AimPos.position}, ammo text {s.bullets.text}");

        // The remote rifle shares viewID 2 with the local one and is not owned, so SyncViews feeds
        // it what the local rifle writes. A frame then runs before the copy is read.
        PhotonNetwork.SyncViews();
        Scene.Run(0.02f);
        Console.WriteLine($"9 sync: copy has ammo {s.remote.currentAmmo}, reserve {s.remote.reloadBullets}, silencer {s.remote.silencer.activeInHierarchy}, scope {s.remote.scope.activeInHierarchy}");

        // Build's Reset sets isPlaying back to true, so it is turned off after Build. With it off,
        // RunFrame sends FixedUpdate and Update only to ExecuteInEditMode behaviours. Gizmos.drawn
        // holds only the last of the three frames, since each frame clears it first.
        s = Scene.Build();
        Application.isPlaying = false;
        s.weapon.GetComponent<PhotonView>().isMine = false;
        s.weapon.PositioningPreset = WeaponBase.PositioningPresets.PistolPreset;
        s.weapon.previewHands = true;
        Scene.Run(0.06f);
        Console.WriteLine($"10 edit mode: pistol preset {s.weapon.currentPositioning.defaultPosition}, hand meshes drawn {Gizmos.drawn.Count} at {Gizmos.drawn[0].position} and {Gizmos.drawn[1].position}");
    }
}
