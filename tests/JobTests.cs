/*
 * Exercises each weapon and movement job end to end: every test builds a fresh scene, drives it
 * through Input.values, player flags or weapon fields, advances simulated time with Scene.Run and
 * then reads back positions, ammo, health, spawned clones and audio. Aiming and Audio are shared
 * helpers that RuleTests also calls. Because the tests write static state such as Input.values and
 * Application.isPlaying, parallel test execution is switched off for the whole assembly.
 */
using System.Linq;
using UnityEngine;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

// One test a job, through the scene the example builds. Scene.Build empties the engine's scene.
public class JobTests
{
    /// <summary>
    /// Returns a started scene with the player aiming. RuleTests shows that an unaimed shot is held
    /// back, so tests that expect a shot to land at once start here.
    /// </summary>
    public static Scene Aiming()
    {
        Scene s = Scene.Build().Begin();
        s.player.aim = true;
        return s;
    }

    /// <summary>
    /// The weapon's own AudioSource. Its maxDistance and isPlaying show which sound the weapon last
    /// set up.
    /// </summary>
    public static AudioSource Audio(Scene s) => s.weapon.GetComponent<AudioSource>();

    [Fact]
    public void Walks_at_speed_jumps_and_keeps_its_airborne_velocity()
    {
        Scene s = Scene.Build().Begin();
        // Holding Vertical at 1 for one second moves the player 6 units along z, so walking speed
        // is 6 per second.
        Input.values["Vertical"] = 1;
        Scene.Run(1);
        Assert.Equal(6, s.player.transform.position.z, 2);
        // Jump is held for a single 0.02 s step, and then both inputs are released.
        Input.values["Jump"] = 1;
        Scene.Run(0.02f);
        Input.values["Jump"] = Input.values["Vertical"] = 0;
        Scene.Run(0.38f);
        Assert.InRange(s.player.transform.position.y, 1.4f, 1.7f);
        // z goes from 6 to 8.4 in the 0.4 s since the jump, which is still 6 per second.
        // Horizontal velocity is kept in the air even though Vertical is back to 0.
        Assert.Equal(8.4, s.player.transform.position.z, 2);
        Scene.Run(1);
        Assert.Equal(0, s.player.transform.position.y);
    }

    [Fact]
    public void A_shot_spends_ammo_kicks_flashes_sounds_and_damages_what_the_camera_aims_at()
    {
        Scene s = Aiming();
        s.FireAt(s.EnemyPart("Body"));
        // Ammo goes from 30 to 29 and health from 100 to 75, so a body hit deals 25.
        Assert.Equal(29, s.weapon.currentAmmo);
        Assert.Equal(75, s.enemy.health);
        Assert.InRange(s.player.recoil, 0.01f, 0.02f);
        Assert.Equal(0.02f, s.weapon.currentRecoil);
        Assert.True(s.weapon.Muzzle.activeInHierarchy);
        // An unsilenced shot is heard out to 150. The attachments test below gets 15 with a
        // silencer.
        Assert.Equal(150, Audio(s).maxDistance);
        // The flash is gone by 0.1 s, but shootProgress lasts until somewhere between 0.1 and 0.16
        // s after the shot.
        Scene.Run(0.1f);
        Assert.False(s.weapon.Muzzle.activeInHierarchy);
        Assert.True(s.weapon.shootProgress);
        Scene.Run(0.06f);
        Assert.False(s.weapon.shootProgress);
    }

    [Fact]
    public void Hits_count_by_body_part_with_blood_on_players_and_impacts_facing_the_weapon_elsewhere()
    {
        Scene s = Aiming();
        // A head hit takes health from 100 to 0, and a following arm hit takes it to -12.5. So the
        // arm deals 12.5, and health is not clamped at zero.
        s.Shot(s.EnemyPart("Head"));
        Assert.Equal(0, s.enemy.health);
        s.Shot(s.EnemyPart("Arm"));
        Assert.Equal(-12.5, s.enemy.health);
        // One blood effect per hit on a player. The wall hit below spawns a Beton impact instead,
        // and its forward axis points back at the weapon.
        Assert.Equal(2, Scene.Count("BloodEffect(Clone)"));
        s.Shot(s.wall);
        Transform impact = GameObject.Find("Beton(Clone)").transform;
        Assert.True(Vector3.Dot(impact.forward, (s.weapon.transform.position - impact.position).normalized) > 0.999f);
    }

    [Fact]
    public void A_projectile_weapon_spawns_its_projectile_at_the_barrel_turned_to_the_aim()
    {
        Scene s = Aiming();
        s.weapon.shootingMode = WeaponBase.ShootingMode.Projectile;
        // In projectile mode the shot spawns a Rocket at the barrel, facing the aimed body part.
        // Health stays at 100 because no ray damage is applied when firing.
        s.FireAt(s.EnemyPart("Body"));
        Transform rocket = GameObject.Find("Rocket(Clone)").transform;
        Assert.True((rocket.position - s.weapon.barrel.position).magnitude < 1e-4f);
        Assert.True(Vector3.Dot(rocket.forward, (s.EnemyPart("Body").position - rocket.position).normalized) > 0.999f);
        Assert.Equal(100, s.enemy.health);
    }

    [Fact]
    public void An_empty_clip_reloads_from_the_pool_after_the_reload_clips_lengths()
    {
        Scene s = Scene.Build().Begin();
        s.weapon.currentAmmo = 0;
        s.player.ARAmmo = 50;
        // Shooting with an empty clip starts a reload instead of a shot.
        s.weapon.Shoot();
        Assert.True(s.weapon.reloadProgress);
        Scene.Run(1.1f);
        // At 1.1 s the clip is still empty, and by 1.24 s the reload has finished. The reload
        // therefore takes between those two times.
        Assert.Equal(0, s.weapon.currentAmmo);
        Scene.Run(0.14f);
        Assert.False(s.weapon.reloadProgress);
        // The clip is refilled to 30 and ARAmmo drops from 50 to 20, so exactly the 30 needed are
        // drawn from the pool.
        Assert.Equal(30, s.weapon.currentAmmo);
        Assert.Equal(20, s.player.ARAmmo);
    }

    [Fact]
    public void The_owner_eases_its_weapon_toward_the_pose_a_remote_copy_snaps_and_aiming_takes_the_left_hand()
    {
        Scene s = Scene.Build().Begin();
        Scene.Run(0.02f);
        s.weapon.MoveTo(s.weapon.transform.parent);
        // The owning weapon lands short of -0.5 (between -0.499 and -0.46), so it moved only part
        // of the way. The remote copy lands exactly on (0, -0.45, 0.20).
        Assert.InRange(s.weapon.transform.localPosition.y, -0.499f, -0.46f);
        s.remote.MoveTo(s.remote.transform.parent);
        Assert.Equal("(0.00, -0.45, 0.20)", s.remote.transform.localPosition.ToString());
        // The expected rotation is normalized before comparing, so the raw components only give
        // its direction.
        Assert.Equal(new Quaternion(0.35f, -0.7f, 0.25f, 1).normalized.ToString(), s.remote.transform.localRotation.ToString());
        Assert.False(s.weapon.usingLeftHand);
        s.player.aim = true;
        Scene.Run(0.02f);
        // One aimed step is enough for the weapon to switch to using the left hand.
        Assert.True(s.weapon.usingLeftHand);
    }

    [Fact]
    public void The_weapon_drops_with_physics_and_goes_back_into_the_inventory_without()
    {
        Scene s = Scene.Build().Begin();
        WeaponBase w = s.weapon;
        // Dropping gives the weapon a Rigidbody and enables its BoxCollider. PutInInventory
        // removes and disables them again and moves the weapon from zero back to (0, -0.50, 0.20).
        w.RemoveFromInventory();
        Assert.True(w.GetComponent<Rigidbody>() && w.GetComponent<BoxCollider>().enabled);
        w.transform.localPosition = Vector3.zero;
        w.PutInInventory();
        Assert.False(w.GetComponent<Rigidbody>() || w.GetComponent<BoxCollider>().enabled);
        Assert.Equal("(0.00, -0.50, 0.20)", w.transform.localPosition.ToString());
        w.ToggleRenderer(false);
        Assert.False(w.mesh.activeInHierarchy);
        Scene.Run(0.4f);
        w.ToggleRenderer(true);
        // Showing the weapon again after 0.4 s plays a sound. AimAudio also leaves the source
        // playing.
        Assert.True(w.mesh.activeInHierarchy && Audio(s).isPlaying);
        Scene.Run(0.4f);
        w.AimAudio();
        Assert.True(Audio(s).isPlaying);
    }

    [Fact]
    public void Attachments_follow_the_controller_and_losing_the_scope_while_aiming_returns_to_the_sights()
    {
        Scene s = Aiming();
        s.control.hasSilencer = s.control.hasScope = true;
        // Attachments appear after one step once the controller's flags are set. The silenced shot
        // below is heard only to 15.
        Scene.Run(0.02f);
        Assert.True(s.weapon.silencer.activeInHierarchy && s.weapon.scope.activeInHierarchy);
        s.FireAt(s.wall);
        Assert.Equal(15, Audio(s).maxDistance);
        s.control.hasSilencer = s.control.hasScope = false;
        Scene.Run(0.02f);
        Assert.False(s.weapon.silencer.activeInHierarchy || s.weapon.scope.activeInHierarchy);
        // Losing the scope while aiming puts the camera back at AimPos, and the text shows the 29
        // rounds left after the shot.
        Assert.Equal(s.weapon.AimPos.position.ToString(), s.player.cam.position.ToString());
        Assert.Equal("29", s.bullets.text);
    }

    [Fact]
    public void The_owner_sends_ammo_reserve_and_attachments_to_its_remote_copy()
    {
        Scene s = Scene.Build().Begin();
        s.weapon.currentAmmo = 17;
        s.weapon.reloadBullets = 40;
        s.control.hasSilencer = s.control.hasScope = true;
        Scene.Run(0.02f);
        // The owner's values reach the remote copy only after SyncViews and one more step.
        PhotonNetwork.SyncViews();
        Scene.Run(0.02f);
        Assert.Equal(17, s.remote.currentAmmo);
        Assert.Equal(40, s.remote.reloadBullets);
        Assert.True(s.remote.silencer.activeInHierarchy && s.remote.scope.activeInHierarchy);
    }

    [Fact]
    public void In_edit_mode_the_preset_applies_and_the_hand_meshes_are_drawn_at_the_hands()
    {
        // Begin is not called and Application.isPlaying is set to false, so this runs the
        // edit-mode path on a view that is not owned.
        Scene s = Scene.Build();
        Application.isPlaying = false;
        s.weapon.GetComponent<PhotonView>().isMine = false;
        s.weapon.PositioningPreset = WeaponBase.PositioningPresets.PistolPreset;
        s.weapon.previewHands = true;
        Scene.Run(0.06f);
        // The pistol preset sets the default y to -0.70, where the other tests see -0.50.
        Assert.Equal("(0.00, -0.70, 0.20)", s.weapon.currentPositioning.defaultPosition.ToString());
        // The two hand meshes are drawn left then right, and the first one is drawn at leftHand.
        Assert.Equal(new[] { "LeftHand", "RightHand" }, Gizmos.drawn.Select(d => d.mesh.name));
        Assert.Equal(s.weapon.leftHand.position.ToString(), Gizmos.drawn[0].position.ToString());
    }
}
