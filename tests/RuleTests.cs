/*
 * Pins down the branches the jobs rest on: when a shot is held back or spends nothing, multi-ray
 * and auto-aim damage, how hits on a car are routed, reload pool flags and partial refills, the
 * pose each player state selects, and when the ammo text and scope camera update. Tests step
 * Scene.Run and read state back, reusing the JobTests helpers.
 */
using UnityEngine;
using Xunit;

// The rules, branches and error paths that the jobs rest on.
public class RuleTests
{
    [Fact]
    public void A_shot_waits_a_quarter_second_for_the_aim_and_only_the_owner_free_of_walls_and_cycles_spends_ammo()
    {
        Scene s = Scene.Build().Begin();
        s.FireAt(s.EnemyPart("Body"));
        // Without aim nothing fires within 0.3 s: ammo stays at 30 and shootProgress stays false.
        Scene.Run(0.3f);
        Assert.Equal(30, s.weapon.currentAmmo);
        Assert.False(s.weapon.shootProgress);
        // This shot is requested 0.2 s before aim is turned on, and it still fires once aiming,
        // spending one round.
        s.weapon.Shoot();
        Scene.Run(0.2f);
        s.player.aim = true;
        Scene.Run(0.06f);
        Assert.Equal(29, s.weapon.currentAmmo);
        // A second shot right away spends nothing while the first is still in progress. A weapon
        // marked as colliding also spends nothing.
        s.weapon.Shoot();
        Assert.Equal(29, s.weapon.currentAmmo);
        Scene.Run(0.3f);
        s.weapon.isColliding = true;
        s.weapon.Shoot();
        Assert.Equal(29, s.weapon.currentAmmo);
        s.remotePlayer.aim = true;
        // The remote copy runs its shot but keeps 30 rounds, because only the owner spends ammo.
        s.remote.Shoot();
        Assert.True(s.remote.shootProgress);
        Assert.Equal(30, s.remote.currentAmmo);
    }

    [Fact]
    public void Several_rays_deal_ten_each_along_the_auto_aim_direction()
    {
        Scene s = Scene.Build();
        s.weapon.raysPerShot = 8;
        s.Begin().player.aim = true;
        s.player.cameraBehaviour.AimOnce = s.player.cameraBehaviour.autoAim = true;
        s.player.cameraBehaviour.AimLooker.LookAt(s.EnemyPart("Body").position);
        // Auto-aim sends the rays toward the body even though the head is the target. Health goes
        // from 100 to 20, which is 80 = 8 rays × 10.
        s.FireAt(s.EnemyPart("Head"));
        Assert.Equal(20, s.enemy.health);
    }

    [Fact]
    public void Car_hits_go_to_the_driver_by_part_or_to_the_car_with_blood_only_on_a_taken_seat()
    {
        Scene s = JobTests.Aiming();
        s.Shot(s.CarPart("Head"));
        s.Shot(s.CarPart("BodyDriver"));
        // Head (100) plus body (25) takes the driver from 100 to -25, with one blood effect per
        // hit. A chassis hit costs the car 25 and leaves one Beton impact.
        Assert.Equal(-25, s.driver.health);
        Assert.Equal(2, Scene.Count("BloodEffect(Clone)"));
        s.Shot(s.CarPart("Chassis"));
        Assert.Equal(75, s.car.health);
        Assert.Equal(1, Scene.Count("Beton(Clone)"));
        // With no driver and Slot1 cleared, the same two shots leave the driver at -25 and spawn
        // no new blood.
        s.car.myDriver = null;
        s.car.Slot1 = false;
        s.Shot(s.CarPart("Head"));
        s.Shot(s.CarPart("BodyDriver"));
        Assert.Equal(-25, s.driver.health);
        Assert.Equal(2, Scene.Count("BloodEffect(Clone)"));
    }

    [Fact]
    public void Reload_dry_fires_then_draws_from_the_flagged_pool_and_refills_only_what_is_there()
    {
        Scene s = Scene.Build().Begin();
        WeaponBase w = s.weapon;
        w.reloadAudio = new AudioClip[0];
        Scene.Run(0.4f);
        w.currentAmmo = 0;
        w.AR = false;
        w.SG = true;
        s.player.ARAmmo = 99;
        s.player.SGAmmo = 10;
        // With an empty clip and the SG flag set, the pool comes from SGAmmo and not from the 99
        // in ARAmmo. All 10 rounds are taken, and the audio source is left playing.
        w.Shoot();
        Assert.True(JobTests.Audio(s).isPlaying);
        Assert.Equal(10, w.currentAmmo);
        Assert.Equal(0, s.player.SGAmmo);
        w.currentAmmo = 12;
        w.SMG = true;
        s.player.SMGAmmo = 50;
        // With SMG also set, 18 rounds come from SMGAmmo: 12 + 18 = 30, and 50 − 18 = 32.
        // Reloading a full clip takes nothing, and an empty pool leaves the clip at 0.
        w.Reload();
        Assert.Equal(30, w.currentAmmo);
        Assert.Equal(32, s.player.SMGAmmo);
        w.Reload();
        Assert.Equal(32, s.player.SMGAmmo);
        w.currentAmmo = 0;
        s.player.SMGAmmo = 0;
        w.Reload();
        Assert.Equal(0, w.currentAmmo);
    }

    [Fact]
    public void The_pose_follows_air_crouch_aim_reload_switching_and_belly_offset()
    {
        Scene s = Scene.Build().Begin();
        Scene.Run(0.02f);
        PlayerBehaviour p = s.remotePlayer;
        // Snaps the remote copy, which lands exactly where the owner only eases toward, and
        // returns its local position and rotation as text.
        string Pose()
        {
            s.remote.MoveTo(s.remote.transform.parent);
            return s.remote.transform.localPosition + " " + s.remote.transform.localRotation;
        }
        p.grounded = false;
        // Airborne gives (0, -0.15, 0.30). Crouching on top of that moves it to (0, -0.45, 0.10).
        Assert.StartsWith("(0.00, -0.15, 0.30)", Pose());
        p.crouch = true;
        Assert.StartsWith("(0.00, -0.45, 0.10)", Pose());
        s.remote.reloadProgress = true;
        // Reloading gives identity rotation and switches to the left hand.
        Assert.Equal("(0.00, -0.45, 0.20) (0.00, 0.00, 0.00, 1.00)", Pose());
        Assert.True(s.remote.usingLeftHand);
        p.aim = true;
        p.halfSwitchingWeapons = p.switchingWeapons = true;
        // Aiming while half switching moves the weapon to (0.20, -0.15, 0.35). Ending the half
        // switch with a 0.05 belly offset gives (0, -0.50, 0.25).
        Assert.Equal("(0.20, -0.15, 0.35) (0.00, 0.00, 0.00, 1.00)", Pose());
        p.halfSwitchingWeapons = false;
        p.bellyOffset = 0.05f;
        Assert.StartsWith("(0.00, -0.50, 0.25)", Pose());
    }

    [Fact]
    public void The_ammo_text_follows_only_the_held_weapon_and_the_scope_leaves_the_camera_when_not_aiming()
    {
        Scene s = Scene.Build().Begin();
        s.control.hasScope = true;
        Scene.Run(0.02f);
        Assert.Equal("30", s.bullets.text);
        s.player.currentWeapon = null;
        s.weapon.currentAmmo = 5;
        s.control.hasScope = false;
        Scene.Run(0.02f);
        // Once the player holds no weapon, the 5 rounds are not shown and the text keeps 30.
        // Without aiming, removing the scope leaves the camera at (0, 1.60, 0).
        Assert.Equal("30", s.bullets.text);
        Assert.Equal("(0.00, 1.60, 0.00)", s.player.cam.position.ToString());
    }
}
