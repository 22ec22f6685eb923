/*
 * Drives one networked firearm held by a PlayerBehaviour: it tracks ammo, fires by raycast or
 * projectile, reloads from the player's per-type ammo reserves, shows or hides silencer and scope
 * attachments, and positions itself relative to the camera. Shoot starts the ShootProgress
 * coroutine, which waits for aiming, plays effects, spends ammo and hands off to RaycastShoot or
 * ProjectileShoot. On an empty clip, Shoot calls Reload and ReloadProgress instead. The shared
 * shootProgress and reloadProgress flags keep these coroutines from overlapping. Only the owning
 * Photon view spends ammo and applies damage, and OnPhotonSerializeView copies ammo and attachment
 * state to the other clients.
 */
using UnityEngine;
using UnityEngine.UI;
using System;
using System.Collections;

/// <summary>
/// Start and Update also run in the editor. Start returns after its scene lookups when not playing,
/// and the updatePreset branch of Update applies presets outside play mode.
/// </summary>
[ExecuteInEditMode]
public class WeaponBase : Photon.MonoBehaviour
{
    public Transform AimPos;
    private Transform AimStart;
    public Transform ScopeAimPos;

    public bool Silencable;
    private bool Silenced;
    public bool Scopable;
    public bool scoped;

    public GameObject scope;
    public GameObject silencer;
    public GameObject extension;
    public GameObject Muzzle;

    [HideInInspector]
    public GameObject mesh;

    private Rigidbody rb;
    private BoxCollider bc;

    public Transform barrel;

    public enum UseLeftHand
    {
        No,
        Yes
    }
    /// <summary>
    /// RaycastShoot casts this many rays per shot, and Start forces Damage to 10 whenever this is
    /// above 1.
    /// </summary>
    [Range(1, 16)] public int raysPerShot = 1; 
    public UseLeftHand useLeftHand = UseLeftHand.Yes;
    public float Damage;

    [HideInInspector]
    public bool usingLeftHand;

    [HideInInspector]
    public bool canShoot;

    [HideInInspector]
    public PlayerBehaviour pB;

    [HideInInspector]
    public Transform leftHand;
    [HideInInspector]
    public Transform rightHand;

    [HideInInspector]
    public Mesh leftHandMesh;
    [HideInInspector]
    public Mesh rightHandMesh;

    [HideInInspector]
    public Animator animator;

    /// <summary>
    /// Local pose used while the weapon is stowed: set by PutInInventory, by ToggleRenderer(false),
    /// and targeted by MoveTo during a full weapon switch.
    /// </summary>
    private Vector3 inventoryPos = new Vector3(0, -0.5f, 0.2f);
    private Quaternion inventoryRot = new Quaternion(0.5f, -0.35f, 0, 1);

    /// <summary>
    /// Set for the whole shot cycle in ShootProgress, from the aim check until the fire-rate wait
    /// ends; Shoot will not start another cycle while it is true.
    /// </summary>
    [HideInInspector]
    public bool shootProgress;
    [HideInInspector]
    public bool isColliding;
    /// <summary>
    /// True while ReloadProgress runs. It blocks shooting and a second reload, and sends MoveTo
    /// into its aiming branch.
    /// </summary>
    [HideInInspector]
    public bool reloadProgress;

    [Header("Settings")]
    public string weapon;
    public ShootingMode shootingMode;

    public GameObject projectile;

    /// <summary>
    /// reloadBullets mirrors the owner's reserve for this weapon type; Reload and ReloadProgress
    /// read it from PlayerBehaviour and write it back.
    /// </summary>
    public int maxInClipBullets;
    public int reloadBullets;

    /// <summary>
    /// fireRate is the full length of one shot cycle, of which the first 0.1 seconds show the
    /// muzzle flash. Each shot draws pB.recoil between recoil and twice recoil.
    /// </summary>
    public float fireRate;
    public float recoil;
    public float reloadTime;

    /// <summary>
    /// Rounds in the clip. Only the owner decrements it, and other clients receive it through
    /// OnPhotonSerializeView.
    /// </summary>
    public int currentAmmo;

    [Header("Positioning")]
    public bool previewHands;
    /// <summary>
    /// One-shot flag: Update copies the chosen preset into currentPositioning and clears it. Custom
    /// matches no branch, so currentPositioning keeps its hand-edited values.
    /// </summary>
    public bool updatePreset;

    public PositioningPresets PositioningPreset;

    public enum ShootingMode
    {
        Raycast,
        Projectile
    }

    public enum PositioningPresets
    {
        PistolPreset,
        RiflePreset,
        RPGPreset,
        Custom
    }

    [SettingsGroup]
    public CurrentPositioning currentPositioning = CurrentPositioning.defaultSettings;

    /// <summary>
    /// Index 0 is the left hand and index 1 the right. Both are captured in Start and restored
    /// after every shot and reload so animated hand offsets do not accumulate.
    /// </summary>
    [HideInInspector]
    public Vector3[] startPos = new Vector3[2];
    [HideInInspector]
    public Quaternion[] startRot = new Quaternion[2];

    /// <summary>
    /// Built-in poses for the pistol, rifle and RPG presets; Update picks one set of four when
    /// updatePreset is set.
    /// </summary>
    private Vector3 defaultPositionPistol = new Vector3(0, -0.7f, 0.2f);
    private Quaternion defaultRotationPistol = new Quaternion(0.45f, -0.47f, 0.25f, 1);

    private Vector3 aimingPositionPistol = new Vector3(0.2f, -0.15f, 0.55f);
    private Quaternion aimingRotationPistol = new Quaternion(0, 0, 0, 1);

    private Vector3 defaultPositionRifle = new Vector3(0, -0.45f, 0.2f);
    private Quaternion defaultRotationRifle = new Quaternion(0.35f, -0.7f, 0.25f, 1);

    private Vector3 aimingPositionRifle = new Vector3(0.2f, -0.15f, 0.35f);
    private Quaternion aimingRotationRifle = new Quaternion(0, 0, 0, 1);

    private Vector3 defaultPositionRPG = new Vector3(0.1f, -0.05f, 0.25f);
    private Quaternion defaultRotationRPG = new Quaternion(0, 0, 0, 1);

    private Vector3 aimingPositionRPG = new Vector3(0.1f, -0.05f, 0.5f);
    private Quaternion aimingRotationRPG = new Quaternion(0, 0, 0, 1);

    /// <summary>
    /// Both are looked up only on the owning client and stay null on others, so code that reads
    /// myController checks photonView.isMine first.
    /// </summary>
    private ControlObject myController;
    private Text myBulletUI;

    /// <summary>
    /// Radius of the random offset added to each ray's direction. It grows by 0.02 per shot while
    /// below recoil and is not lowered anywhere in this class.
    /// </summary>
    [HideInInspector]
    public float currentRecoil;
    private AudioSource audioS;

    [Header("Audio")]
    public AudioClip pickUpAudio;
    public AudioClip shotAudio;
    public AudioClip SilencedShotClip;
    public AudioClip noAmmoAudio;
    public AudioClip[] reloadAudio;
    public AudioClip aimAudio;
    public AudioClip switchAudio;

    [Header("Extras")]
    public Sprite icon;
    public Sprite centerCross;
    private Effects myEffects;
    /// <summary>
    /// These flags choose which PlayerBehaviour ammo reserve reloads use. If several are set, the
    /// later assignments in Reload overwrite the earlier ones, so SMG wins over the rest.
    /// </summary>
    public bool AR;
    public bool SMG;
    public bool SR;
    public bool SG;
    public bool Ps;
    private Transform Came;

    [Serializable]
    public struct CurrentPositioning
    {
        public Vector3 defaultPosition;
        public Quaternion defaultRotation;
        public Vector3 aimingPosition;
        public Quaternion aimingRotation;

        public static CurrentPositioning defaultSettings {
            get
            {
                return new CurrentPositioning
                {
                    defaultPosition = Vector3.zero,
                    defaultRotation = Quaternion.identity,
                    aimingPosition = Vector3.zero,
                    aimingRotation = Quaternion.identity
                };
            }
        }
    }

    [AttributeUsage(AttributeTargets.Field)]
    public class SettingsGroup : Attribute
    {

    }

    [AttributeUsage(AttributeTargets.Field)]
    public class AdvancedSetting : Attribute
    {

    }
    private AudioLowPassFilter lp;
    void Start()
    {
        // Multi-ray weapons get a fixed 10 damage per ray, whatever Damage was set to in the
        // inspector.
        if (raysPerShot > 1)
            Damage = 10f;
        // The canvas lookups happen only for the local owner, so remote copies never touch another
        // player's UI.
        if (!myController)
            if (photonView.isMine)
            {
                myController = GameObject.Find("MyGameCanvas").GetComponent<ControlObject>();
                myBulletUI = GameObject.Find("BulletsMag").GetComponent<Text>();
            }
        myEffects = GameObject.Find("DamageList").GetComponent<Effects>();

        // In edit mode Start ends here, so the hands, components and inventory pose below are set
        // up only in play mode.
        if (!Application.isPlaying)
            return;

        if (useLeftHand == UseLeftHand.Yes)
            usingLeftHand = true;

        // The first child must carry the Animator and have children named LeftHand, RightHand,
        // Mesh and Barrel, or these lookups fail.
        animator = transform.GetChild(0).GetComponent<Animator>();
        leftHand = animator.transform.FindChild("LeftHand");
        rightHand = animator.transform.FindChild("RightHand");
        mesh = animator.transform.FindChild("Mesh").gameObject;
        barrel = animator.transform.FindChild("Barrel");
        rb = GetComponent<Rigidbody>();
        bc = GetComponent<BoxCollider>();
        audioS = GetComponent<AudioSource>();
        // With linear rolloff, the minDistance/maxDistance pair set before each clip bounds how
        // far that sound carries, such as 150 for an unsilenced shot.
        audioS.rolloffMode = AudioRolloffMode.Linear;
        startPos[0] = leftHand.localPosition;
        startPos[1] = rightHand.localPosition;

        startRot[0] = leftHand.localRotation;
        startRot[1] = rightHand.localRotation;

        if (transform.root != null)
        { 
            // The PlayerBehaviour comes from the top-level object, and PutInInventory then strips
            // physics and moves the weapon to its stowed pose.
            pB = transform.root.gameObject.GetComponent<PlayerBehaviour>();
            PutInInventory();
        }
        // The scope aim point is the scope's first grandchild and is taken only when a scope
        // object exists and Scopable is set.
        if (scope)
            if (Scopable)
                ScopeAimPos = scope.transform.GetChild(0).GetChild(0);

        
        // Update and FixedUpdate stay off until the component is enabled again.
        enabled = false;
    }

    /// <summary>
    /// Overwrites all four poses at once, so a preset replaces any custom values.
    /// </summary>
    void SetDefaultPositioning(Vector3 defaultPos, Quaternion defaultRot, Vector3 aimPos, Quaternion aimRot)
    {
        currentPositioning.defaultPosition = defaultPos;
        currentPositioning.defaultRotation = defaultRot;

        currentPositioning.aimingPosition = aimPos;
        currentPositioning.aimingRotation = aimRot;
    }

    /// <summary>
    /// Editor preview that draws hand meshes at the hand transforms. The first call without an
    /// animator only fetches it, and the hands are found on a later call. Both meshes are loaded
    /// from Resources once and then cached.
    /// </summary>
    void OnDrawGizmos()
    {
        if (!previewHands)
            return;

        if (!animator)
            animator = transform.GetChild(0).GetComponent<Animator>();
        else
        {
            if (!leftHand)
                leftHand = animator.transform.FindChild("LeftHand");
            if (!rightHand)
                rightHand = animator.transform.FindChild("RightHand");
        }

        if (leftHand && rightHand)
        {
            if (!leftHandMesh)
            {
                GameObject meshObj = Resources.Load("Editor/Mesh/LeftHand") as GameObject;
                leftHandMesh = meshObj.GetComponent<MeshFilter>().sharedMesh;
            }

            if (!rightHandMesh)
            {
                GameObject meshObj = Resources.Load("Editor/Mesh/RightHand") as GameObject;
                rightHandMesh = meshObj.GetComponent<MeshFilter>().sharedMesh;
            }

            if (leftHandMesh && rightHandMesh)
            {
                Gizmos.DrawMesh(leftHandMesh, leftHand.position, leftHand.rotation);
                Gizmos.DrawMesh(rightHandMesh, rightHand.position, rightHand.rotation);
            }
        }              
    }

    void Update()
    {
        // The ammo counter is written only for the local player's currently held weapon.
        if (photonView.isMine)
            if (pB.currentWeapon == this)
            {
                myBulletUI.text = currentAmmo.ToString();
           }
        if (updatePreset)
        {
            if (PositioningPreset == PositioningPresets.PistolPreset)
                SetDefaultPositioning(defaultPositionPistol, defaultRotationPistol, aimingPositionPistol, aimingRotationPistol);
            else if (PositioningPreset == PositioningPresets.RiflePreset)
                SetDefaultPositioning(defaultPositionRifle, defaultRotationRifle, aimingPositionRifle, aimingRotationRifle);
            else if (PositioningPreset == PositioningPresets.RPGPreset)
                SetDefaultPositioning(defaultPositionRPG, defaultRotationRPG, aimingPositionRPG, aimingRotationRPG);

            updatePreset = false;
        }
        if (Silencable)
        {
            // The owner takes hasSilencer from its controller, while other clients get Silenced
            // from the stream. Both then make the silencer object's active state match it.
            if (photonView.isMine)
            {
                if (Silenced != myController.hasSilencer)
                {
                    Silenced = myController.hasSilencer;
                }
            }
            if (Silenced == true && !silencer.activeInHierarchy)
            {
                silencer.SetActive(true);
            }
            if (!Silenced && silencer.activeInHierarchy)
            {
                silencer.SetActive(false);
            }
        }
        if (Scopable)
        {
            if (photonView.isMine)
            {
                if (scoped != myController.hasScope)
                {
                    scoped = myController.hasScope;
                }
            }
            if (scoped == true && !scope.activeInHierarchy)
            {
                scope.SetActive(true);
            }
            if (!scoped && scope.activeInHierarchy)
            {
                scope.SetActive(false);
                // When the scope comes off while the owner is aiming, AimOnWeapon is called so
                // aiming stops relying on the removed scope.
                if (photonView.isMine && myController.myManController.aim)
                {
                    myController.AimOnWeapon();
                }
            }
        }
    }

    private void FixedUpdate()
    {
        if (!Application.isPlaying)
            return;

        // For weapons set to No, the left hand is used only while the player aims this weapon; Yes
        // keeps the value Start set.
        if (pB)
            if (pB.currentWeapon == this)
                if (useLeftHand == UseLeftHand.No)
                    if (pB.aim)
                        usingLeftHand = true;
                    else
                        usingLeftHand = false;
    }

    public void Shoot()
    {
        // isColliding blocks all firing, including the empty-clip click and auto-reload.
        if (isColliding)
            return;

        if (currentAmmo > 0 && !reloadProgress && !shootProgress)
        {
            StartCoroutine(ShootProgress());
        }
        else if (currentAmmo == 0 && !reloadProgress && !shootProgress)
        {
            if (!audioS.isPlaying)
            {
                audioS.minDistance = 1;
                audioS.maxDistance = 10;
                audioS.PlayOneShot(noAmmoAudio);
            }
            Reload();
        }
    }

    /// <summary>
    /// When not aiming, the coroutine waits 0.25 s and cancels without spending ammo if the player
    /// still is not aiming. For example, with fireRate 0.3 the flash lasts 0.1 s and shootProgress
    /// clears 0.2 s later, or 0.25 s later still when the initial wait ran.
    /// </summary>
    IEnumerator ShootProgress()
    {
        shootProgress = true;

        if (!pB.aim)
        {
            yield return new WaitForSeconds(0.25f);
        }

        if (!pB.aim)
        {
            shootProgress = false;
            StopCoroutine(ShootProgress());
        }
        else
        {
            // Rebind resets the animator so the Shoot state starts from its first frame even if a
            // previous shot is still playing.
            animator.Rebind();
            animator.Play("Shoot");
            pB.recoil = UnityEngine.Random.Range(recoil, recoil * 2);

            if (!Silenced)
            {
                audioS.minDistance = 5;
                audioS.maxDistance = 150;
                audioS.PlayOneShot(shotAudio);
            }
            else
            { 
                audioS.minDistance = 3;
                audioS.maxDistance = 15;
                audioS.PlayOneShot(SilencedShotClip);
            }
            // Only the owner spends ammo; the other clients' counts follow from the stream.
            if (photonView.isMine)
            {
                currentAmmo--;
            }

            if (shootingMode == ShootingMode.Projectile)
                ProjectileShoot();
            else
                RaycastShoot();

            // Because the check happens before adding, currentRecoil can overshoot by one step:
            // with recoil 0.05 it goes 0.02, 0.04, 0.06 and then stops.
            if (currentRecoil < recoil)
            {
                currentRecoil += 0.02f;
            }

            Muzzle.SetActive(true);

            yield return new WaitForSeconds(0.1f);

            Muzzle.SetActive(false);

            yield return new WaitForSeconds(fireRate - 0.1F);

            shootProgress = false;

            // Undo any hand displacement from the Shoot animation before the next shot.
            leftHand.localPosition = startPos[0];
            leftHand.localRotation = startRot[0];
            rightHand.localPosition = startPos[1];
            rightHand.localRotation = startRot[1];
        }
    }

    void RaycastShoot()
    {
        // The owner removes any low-pass filter from the weapon before its shot sounds continue.
        if (photonView.isMine)
            if (GetComponent<AudioLowPassFilter>())
                Destroy(GetComponent<AudioLowPassFilter>());
                
        //Each shot casts raysPerShot rays, spread further apart the later they come
        for (int i = 0; i < raysPerShot; i++)
        {
            RaycastHit hit, barrelHit;
            // Ray 0 and ray 1 both use radius currentRecoil, ray 2 twice it and ray 3 three times;
            // at 0.04 the fourth ray can stray up to 0.12.
            Vector3 recoilPos = UnityEngine.Random.insideUnitSphere * currentRecoil;
            if (i > 0) recoilPos *= i;
            //Aim along the auto-aim target when it is active, otherwise along the camera
            Ray aimRay = new Ray(pB.cam.position, pB.cameraBehaviour.AimOnce && pB.cameraBehaviour.autoAim ? pB.cameraBehaviour.AimLooker.forward + recoilPos : pB.cam.forward + recoilPos);
            if (Physics.Raycast(aimRay, out hit))
            {
                // The second line runs from the barrel to one unit past the camera hit, so damage
                // lands on whatever the muzzle actually reaches. If it hits nothing, this ray is
                // dropped and the remaining rays of the shot are still cast.
                Physics.Linecast(barrel.position, hit.point + pB.cam.forward, out barrelHit);
                //Check that the line from the barrel hits something as well
                if (barrelHit.transform == null)
                    continue;
                // Damage and networked effects come only from the owner, while every client that
                // runs the shot calls ShotVisuals.
                if (photonView.isMine)
                {
                    HandleHit(barrelHit);
                }
                ShotVisuals(barrelHit);
            }
        }
    }
    /// <summary>
    /// Per-hit scratch values handed to HitbyPlayer; within HandleHit hitDamage always equals
    /// Damage and only multiplier varies.
    /// </summary>
    float hitDamage;
    float multiplier;
    /// <summary>
    /// Sorts the hit by the root object's tag. For players, the multiplier is 4 for a name
    /// containing Head, 0.5 for Leg, Arm or Hand, and 1 otherwise. Head is checked first, so a part
    /// named with both gets 4; with Damage 25 a headshot passes 25 and 4.
    /// </summary>
    void HandleHit(RaycastHit h)
    {
        if (h.transform.root.tag == "Enemy")//Hits players
        {
            hitDamage = Damage;
            if (h.transform.gameObject.name.Contains("Head"))
            {
                multiplier = 4;
            }
            else if (h.transform.gameObject.name.Contains("Leg") || h.transform.gameObject.name.Contains("Arm") || h.transform.gameObject.name.Contains("Hand"))
            {
                multiplier = 0.5F;
            }
            else
            {
                multiplier = 1;
            }
            // A root carrying both a PlayerBehaviour and a CarGround receives the hit on both.
            if (h.transform.root.gameObject.GetComponent<PlayerBehaviour>())
                h.transform.root.gameObject.GetComponent<PlayerBehaviour>().HitbyPlayer(transform.root.gameObject.GetComponent<PhotonView>().viewID, hitDamage, multiplier);
            if (h.transform.root.gameObject.GetComponent<CarGround>())
                h.transform.root.gameObject.GetComponent<CarGround>().HitbyPlayer(transform.root.gameObject.GetComponent<PhotonView>().viewID, hitDamage, multiplier);

            //Spawn blood when a player is hit
            if (h.transform.root.tag == "Enemy" || h.transform.root.tag == "DeadPlayer")
            {
                // PhotonNetwork.Instantiate spawns the effect on all clients from its prefab name,
                // so only the owner should call it to avoid duplicates.
                PhotonNetwork.Instantiate(myEffects.BloodEffect.name, h.point, Quaternion.identity, 0);//Spawn the blood at the hit point
            }
        }
        else if (h.transform.root.tag == "Car")//Damage cars
        {
            hitDamage = Damage;
            if (h.transform.gameObject.name.Contains("Head"))//Head of the driver was hit
            {
                multiplier = 4;
                if (h.transform.root.gameObject.GetComponent<CarGround>())
                {
                    h.transform.root.gameObject.GetComponent<CarGround>().HitbyPlayer(transform.root.gameObject.GetComponent<PhotonView>().viewID, hitDamage, multiplier);
                    if (h.transform.root.GetComponent<CarGround>().Slot1)//Someone sits in the driver's seat
                        PhotonNetwork.Instantiate(myEffects.BloodEffect.name, h.point, Quaternion.identity, 0);//Spawn the blood at the hit point
                }
            }
            else if (h.transform.gameObject.name.Contains("BodyDriver"))//Body of the driver was hit
            {
                // A driver body hit deals damage only when myDriver is set, and bleeds only when
                // Slot1 is occupied.
                multiplier = 1;
                if (h.transform.root.gameObject.GetComponent<CarGround>())
                {
                    if (h.transform.root.gameObject.GetComponent<CarGround>().myDriver != null)
                        h.transform.root.gameObject.GetComponent<CarGround>().HitbyPlayer(transform.root.gameObject.GetComponent<PhotonView>().viewID, hitDamage, multiplier);
                    if (h.transform.root.GetComponent<CarGround>().Slot1)//Someone sits in the driver's seat
                        PhotonNetwork.Instantiate(myEffects.BloodEffect.name, h.point, Quaternion.identity, 0);//Spawn the blood at the hit point
                }
            }
            else//The car itself was hit
            {
                multiplier = 1;
                // A hit on the car itself calls CarHitted with Damage alone; the multiplier set
                // just above is not passed to it.
                h.transform.root.gameObject.GetComponent<CarGround>().CarHitted(transform.root.gameObject.GetComponent<PhotonView>().viewID, hitDamage);
                GameObject damageEffect = PhotonNetwork.Instantiate(myEffects.Beton.name, h.point, Quaternion.identity, 0);
                damageEffect.transform.LookAt(transform.position);
            }

        }
        else if (h.transform.root.tag == "WaitingPlayer")
        {
            PhotonNetwork.Instantiate(myEffects.BloodEffect.name, h.point, Quaternion.identity, 0);//Spawn the blood at the hit point
        }
        else//Hits wall 
        {
            // Anything else gets an impact effect turned to face the shooter's weapon.
            GameObject damageEffect = PhotonNetwork.Instantiate(myEffects.Beton.name, h.point, Quaternion.identity, 0);
            damageEffect.transform.LookAt(transform.position);
        }
    }

    void ShotVisuals(RaycastHit h)
    {
        string tag = h.transform.tag;

        if (tag != string.Empty && tag != "Weapon" && tag != "Player")
        {

        }
    }

    /// <summary>
    /// Spawns the projectile locally at the barrel along the barrel's rotation. It is re-pointed at
    /// the camera's hit point only when that ray hits something and the player aims, so a shot at
    /// open sky keeps the barrel direction.
    /// </summary>
    void ProjectileShoot()
    {
        RaycastHit hit;
        Physics.Raycast(pB.cam.position, pB.cam.forward, out hit);
        GameObject proj = Instantiate(projectile, barrel.position, barrel.rotation);

        if (hit.transform == null)
            return;

        if (pB.aim)
            proj.transform.LookAt(hit.point);
    }

    /// <summary>
    /// On the owner, reloadBullets is refreshed from the reserve so the check below sees the
    /// current count. The reload starts only if the clip is not full, the reserve is above zero and
    /// no reload is running.
    /// </summary>
    public void Reload()
    {

        if (photonView.isMine)
        {
            if (AR)
                reloadBullets = pB.ARAmmo;
            if (SR)
                reloadBullets = pB.SRAmmo;
            if (SG)
                reloadBullets = pB.SGAmmo;
            if (Ps)
                reloadBullets = pB.PSAmmo;
            if (SMG)
                reloadBullets = pB.SMGAmmo;
        }

        if (currentAmmo < maxInClipBullets && reloadBullets > 0 && !reloadProgress)
        {
            StartCoroutine(ReloadProgress());
        }
    }

    IEnumerator ReloadProgress()
    {
        // The missing count is fixed at the start, so shots fired by other paths during the reload
        // are not refilled.
        int toRefill = maxInClipBullets - currentAmmo;

        audioS.minDistance = 0.5f;
        audioS.maxDistance = 2;
        // Clearing shootProgress lets Shoot fire again as soon as reloadProgress drops at the end.
        shootProgress = false;
        reloadProgress = true;


        // The reload lasts the sum of the reloadAudio clip lengths, and the Reload animation
        // restarts for each clip; an empty array finishes at once.
        for (int i = 0; i < reloadAudio.Length; i++)
        {
            animator.Play("Reload");
            audioS.minDistance = 1;
            audioS.maxDistance = 5;
            audioS.PlayOneShot(reloadAudio[i]);
            yield return new WaitForSeconds(reloadAudio[i].length);
        }

        // The reserve is read again after the wait so ammo gained meanwhile counts. With a clip of
        // 30, 12 loaded and toRefill 18: a reserve of 50 gives 30 loaded and 32 left, and a
        // reserve of 10 gives 22 loaded and 0 left.
        if (photonView.isMine)
        {
            if (AR)
                reloadBullets = pB.ARAmmo;
            if (SR)
                reloadBullets = pB.SRAmmo;
            if (SG)
                reloadBullets = pB.SGAmmo;
            if (Ps)
                reloadBullets = pB.PSAmmo;
            if (SMG)
                reloadBullets = pB.SMGAmmo;
            if (toRefill <= reloadBullets)
            {
                reloadBullets -= toRefill;
                currentAmmo += toRefill;
            }
            else
            {
                currentAmmo += reloadBullets;
                reloadBullets = 0;
            }

            // Writes the reduced reserve back to the same PlayerBehaviour counter chosen by the
            // type flags.
            if (AR)
                pB.ARAmmo = reloadBullets;
            if (SR)
                pB.SRAmmo = reloadBullets;
            if (SG)
                pB.SGAmmo = reloadBullets;
            if (Ps)
                pB.PSAmmo = reloadBullets;
            if (SMG)
                pB.SMGAmmo = reloadBullets;
        }

        reloadProgress = false;

        leftHand.localPosition = startPos[0];
        leftHand.localRotation = startRot[0];
        rightHand.localPosition = startPos[1];
        rightHand.localRotation = startRot[1];
    }

    public void AimAudio()
    {
        audioS.minDistance = 1;
        audioS.maxDistance = 5;
        audioS.PlayOneShot(aimAudio);
    }

    /// <summary>
    /// The pickup sound plays only once audioS is cached. Removing the Rigidbody and collider lets
    /// the weapon follow its parent without physics.
    /// </summary>
    public void PutInInventory()
    {
        if (audioS)
        {
            audioS.minDistance = 1;
            audioS.maxDistance = 5;
            audioS.PlayOneShot(pickUpAudio);
        }

        Destroy(rb);
        bc.enabled = false;
        transform.localPosition = inventoryPos;
        transform.localRotation = inventoryRot;
    }

    /// <summary>
    /// Restores physics with a new Rigidbody and re-enables the collider, leaving the current
    /// position unchanged.
    /// </summary>
    public void RemoveFromInventory()
    {
        rb = gameObject.AddComponent<Rigidbody>();
        bc.enabled = true;
    }

    public void ToggleRenderer(bool value)
    {
        // Hiding the mesh also snaps the weapon to the stowed pose, and showing it plays the
        // switch sound.
        mesh.SetActive(value);

        if (value)
        {
            audioS.minDistance = 1;
            audioS.maxDistance = 5;
            audioS.PlayOneShot(switchAudio);
        }

        if (!value)
        {
            transform.localPosition = inventoryPos;
            transform.localRotation = inventoryRot;
        }
    }

    /// <summary>
    /// Picks a target local pose from player state. While aiming or reloading, it uses the aiming
    /// pose only during halfSwitchingWeapons and otherwise defaultPosition with identity rotation.
    /// Airborne adds 0.3 to y and 0.1 to z, and crouching subtracts 0.1 from z. A full switch
    /// overrides all of these with the inventory pose, and bellyOffset is always added to z.
    /// </summary>
    public void MoveTo(Transform reference)
    {
        Vector3 position = currentPositioning.defaultPosition;
        Quaternion rotation = Quaternion.identity;

        if (pB.aim || reloadProgress)
        {
            if (reloadProgress)
                usingLeftHand = true;

            if (pB.halfSwitchingWeapons)
            {
                position = currentPositioning.aimingPosition;
                rotation = currentPositioning.aimingRotation;
            }
        }
        else
        {
            if (!pB.crouch)
            {
                if (pB.grounded)
                {
                    position = currentPositioning.defaultPosition;
                }
                else
                {
                    position = currentPositioning.defaultPosition;
                    position.y += 0.3f;
                    position.z += 0.1f;
                }
            }
            else
            {
                    position = currentPositioning.defaultPosition;
                    position.z -= 0.1f;
            }
            rotation = currentPositioning.defaultRotation;
        }

        if (pB.switchingWeapons && !pB.halfSwitchingWeapons)
        {
            position = inventoryPos;
            rotation = inventoryRot;
        }
        position.z += pB.bellyOffset;

        if (photonView.isMine)
        {
            // The owner eases toward the target at rates 6 and 8 times deltaTime, while remote
            // copies snap straight to it.
            transform.localPosition = Vector3.Slerp(transform.localPosition, position, 6 * Time.deltaTime);
            transform.localRotation = Quaternion.Slerp(transform.localRotation, rotation, 8 * Time.deltaTime);
        }
        else
        {
            transform.localPosition = position;
            transform.localRotation = rotation;
        }
    }
    /// <summary>
    /// Reads must follow the same order as writes: currentAmmo, reloadBullets, Silenced, scoped;
    /// reordering either side mismatches the values and casts.
    /// </summary>
    void OnPhotonSerializeView(PhotonStream stream, PhotonMessageInfo info)
    {
        if (stream.isWriting)
        {
            stream.SendNext(currentAmmo);
            stream.SendNext(reloadBullets);
            stream.SendNext(Silenced);
            stream.SendNext(scoped);
        }
        else
        {
            currentAmmo = (int)stream.ReceiveNext();
            reloadBullets = (int)stream.ReceiveNext();
            Silenced = (bool)stream.ReceiveNext();
            scoped = (bool)stream.ReceiveNext();
        }
    }
}
