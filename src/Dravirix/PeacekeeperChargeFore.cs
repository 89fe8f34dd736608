/*
 * Builds a 0..1 charge from the foregrip trigger each frame and maps it onto the shotgun's spread,
 * sounds, particles, light and haptics. Update first reads the break-action latch and the chamber
 * and rewrites the lever-action's hammer and lever-release flags to match. It then raises the
 * charge while every gate passes, or decays or zeroes it otherwise. The curve-shaped level goes to
 * ApplyChoke, ApplyMuzzlePattern, ApplyVFX, UpdateLoopVolume and UpdateVibration in that order.
 * StartCharge, ReleaseCharge and HardStop share _isCharging and _charge, and
 * _waitingForTriggerRelease blocks recharging after a shot or ResetCharge until the trigger drops.
 */
using System;
using System.Collections.Generic;
using BepInEx;
using FistVR;
using OpenScripts2;
using UnityEngine;
using UnityEngine.UI;
using Random = UnityEngine.Random;

namespace Dravirix
{
    /// <summary>
    /// Tightens the pellet spread of a break action (shotgun) while the foregrip trigger
    /// is held: the longer it is held, the tighter the pattern. The bigger the charge the
    /// more "choke" sounds play, then a discharge sound fires the moment the trigger
    /// is let go.
    ///
    /// PATTERN: On this weapon the pellets take their origin from the muzzle point positions
    /// (QueuedXmit.MultipleMuzzle). Scaling MuzzleHolder down closes the gun's whole fixed
    /// pellet pattern onto one point. That is the proper, whole-crosshair tighten and it
    /// works regardless of shotgun geometry. Turn ChokeAffectsMuzzlePattern off to disable.
    ///
    /// EXTRA: H3VR's built in pellet jitter (FVRFireArmRound.ProjectileSpread) is additionally
    /// pushed down on the chambered round, as a bonus per pellet tightening.
    ///
    /// PARTICLES: an Alloy additive blue discharge effect is built in code (or wire up an
    /// OpenScripts2 VisualModifier list and keep AutoBuildVFX off):
    ///   - a soft blue glow that grows with the charge,
    ///   - blue/white spark bursts that show around 15% charge and go wild at 100%,
    ///   - a pulsing blue point light, plus a burst of particles the moment 100% is hit.
    /// </summary>
    public partial class PeacekeeperChargeFore : MonoBehaviour
    {
        /// <summary>
        /// Update rewrites this firearm's hammer and lever-release flags every frame, and reads its
        /// Chamber; if this, Foregrip or BreakAction is null, Update logs once and does nothing
        /// else.
        /// </summary>
        [Header("References")]
        public LeverActionFirearm Weapon;

        /// <summary>
        /// The hand in m_hand charges by pulling its trigger past 0.8 and also receives the charge
        /// vibration pulses; no hand means no charge.
        /// </summary>
        public HingeForegrip Foregrip;

        /// <summary>
        /// Its _isLatched flag is read directly each frame to gate charging, to detect firing and
        /// to decide whether the hammer is cocked.
        /// </summary>
        public BreakActionAlt BreakAction;

        [Tooltip("Parent of the MuzzlePoints. Scaling it tightens/loosens the whole pellet pattern (the pattern IS the muzzle point positions).")]
        public Transform MuzzleHolder;

        /// <summary>
        /// Evaluated on the raw 0..1 charge and clamped back to 0..1, so keys outside 0..1 on the
        /// time axis are never reached.
        /// </summary>
        [Tooltip("Optional shaping of the charge ramp. Empty = linear.")]
        public AnimationCurve ChargeCurve;

        [Header("Charge")]
        [Tooltip("Seconds of holding the foregrip trigger until the choke is fully closed.")]
        public float ChargeTime = 1f;

        [Tooltip("Number of level sounds played while charging (LevelTick1..N).")]
        public int ChargeLevels = 3;

        [Tooltip("Seconds for a full charge to drain back to zero after letting go of the foregrip trigger. 0 = drop instantly. Firing / opening the break always drops it instantly.")]
        public float ChargeDecayTime = 0.5f;

        /// <summary>
        /// When this gate fails while not charging, the charge is zeroed at once instead of
        /// decaying.
        /// </summary>
        [Tooltip("Charging only works while the break action is latched.")]
        public bool RequiresLatchedWeapon = true;

        /// <summary>
        /// A live round means the chamber is full and not spent; losing it with this set zeroes the
        /// charge instead of decaying it.
        /// </summary>
        [Tooltip("Charging only works with a live round in the chamber.")]
        public bool RequiresChamberedRound = true;

        /// <summary>
        /// Firing sets _waitingForTriggerRelease, which only clears on a frame where the trigger is
        /// not held.
        /// </summary>
        [Tooltip("Consume the charge when the weapon fires: the trigger has to be released before charging again.")]
        public bool ResetChargeOnFire = true;

        [Header("Audio")]
        public AudioClip ChargeStartClip;

        [Tooltip("Hum that loops while charging. Its volume follows the charge level.")]
        public AudioClip ChargeLoopClip;

        public AudioClip ChargeEndClip;

        [Tooltip("Played when each charge level is reached (1 -> 1/ChargeLevels of the charge time ... last -> full).")]
        public AudioClip[] LevelTickClips;

        [Tooltip("Optional preconfigured looping AudioSource for ChargeLoopClip. Created at runtime when empty.")]
        public AudioSource LoopSource;

        [Range(0f, 1f)]
        public float LoopMaxVolume = 0.5f;

        /// <summary>
        /// Volume units per second; at 6, fading in to the default 0.5 takes about 0.083 s, and
        /// fading out at 12 takes half that.
        /// </summary>
        public float LoopFadeInSpeed = 6f;
        public float LoopFadeOutSpeed = 12f;

        /// <summary>
        /// Copied onto each one-shot event before it plays; x is the minimum and y the maximum, and
        /// the pitch range also picks the loop's pitch on each charge start.
        /// </summary>
        public Vector2 OneShotVolumeRange = new Vector2(1f, 1f);
        public Vector2 OneShotPitchRange = new Vector2(0.98f, 1.02f);

        [Tooltip("Play ChargeEndClip when the charge is consumed by firing too (not only when the trigger is released).")]
        public bool PlayChargeEndOnFire = true;

        [Header("Choke (spread)")]
        [Tooltip("Scale the muzzle point holder. The weapon's pellet pattern comes from the muzzle point positions (MultipleMuzzle), so shrinking the holder tightens the whole pattern.")]
        public bool ChokeAffectsMuzzlePattern = true;

        [Tooltip("Range of MuzzleHolder scale: full scale when empty, ChokeScaleMin when the charge is full.")]
        public float ChokeScaleMax = 1f;

        public float ChokeScaleMin = 0.1f;

        [Tooltip("Extra: also tighten H3VR's own per pellet random spread on the chambered round (FVRFireArmRound.ProjectileSpread).")]
        public bool ChokeAffectsRoundSpread = true;

        [Tooltip("Round spread multiplier at full charge (0.25 = 4x tighter jitter).")]
        [Range(0f, 1f)]
        public float FullChargeSpreadMultiplier = 0.25f;

        [Tooltip("Give the round its authored spread back when the charge ends.")]
        public bool RestoreSpreadOnRelease = true;

        [Header("VFX")]
        [Tooltip("OpenScripts2 VisualModifiers driven with the charge level (0..1). Optional.")]
        public VisualModifier[] VisualModifiers;

        [Tooltip("Build a self contained blue discharge effect when this script has to make its own particles.")]
        public bool AutoBuildVFX = true;

        [Tooltip("Where the charge effect sits. Defaults to MuzzleHolder, then to the muzzle.")]
        public Transform VFXAnchor;

        /// <summary>
        /// Used as the light colour and as the base of both material tints.
        /// </summary>
        public Color ChargeColor = new Color(0.35f, 0.75f, 1f, 1f);

        [Tooltip("Optional particle materials (Alloy/Particles/Additive style). Created in code when empty.")]
        public Material GlowMaterial;

        public Material SparkMaterial;

        [Tooltip("Radius of the emission volume around the anchor (in metres).")]
        public float VFXRadius = 0.035f;

        /// <summary>
        /// Emission rate is this times the level, so a half charge emits 22.5 glow particles per
        /// second with the default.
        /// </summary>
        public float GlowRateAtFullCharge = 45f;
        public float SparkRateAtFullCharge = 20f;

        [Tooltip("Charge level at which the sparks start showing up.")]
        [Range(0f, 1f)]
        public float SparkStartLevel = 0.15f;

        /// <summary>
        /// The light is only created in BuildVFX when this is set; its intensity is max * level
        /// with a ±12% random flicker, and zero at or below 0.001.
        /// </summary>
        public bool UseChargeLight = true;
        public float ChargeLightMaxIntensity = 1.5f;
        public float ChargeLightRange = 4f;

        [Tooltip("Particles emitted in one burst the moment the charge hits 100%.")]
        public int FullChargeBurstCount = 20;

        [Header("Haptics")]
        public bool ChargeVibration = true;

        [Tooltip("Seconds between charge vibration pulses (shortened as the charge fills up).")]
        public float VibrationInterval = 0.09f;

        [Tooltip("Optional buzz profile for the charge pulses. Falls back to the hand's light hover buzz.")]
        public FVRHapticBuzzProfile ChargeBuzzProfile;

        /// <summary>
        /// Raw, unshaped charge in 0..1; only the curve-shaped value reaches the spread, audio and
        /// effects.
        /// </summary>
        private float _charge;
        /// <summary>
        /// True from StartCharge until ReleaseCharge or HardStop; vibration, ChargeLevel01 and the
        /// end sound depend on it.
        /// </summary>
        private bool _isCharging;
        /// <summary>
        /// Set after a shot or ResetCharge and cleared on any frame the trigger is released, so
        /// holding the trigger through a shot cannot start a new charge.
        /// </summary>
        private bool _waitingForTriggerRelease;

        /// <summary>
        /// Previous frame's ready state; a ready-to-not-ready change while latched is taken as the
        /// shot.
        /// </summary>
        private bool _wasRoundReady;
        private bool _missedRefsWarned;
        private bool _loopSourceWarned;
        /// <summary>
        /// Highest tick level already played; it is lowered as the charge decays so rising again
        /// replays the ticks.
        /// </summary>
        private int _lastTickLevel;
        private float _nextVibration;
        /// <summary>
        /// Accumulates time inside ApplyChoke; the spread table is pruned each time it passes 10 s.
        /// </summary>
        private float _pruneTimer;
        /// <summary>
        /// Tracked apart from LoopSource.volume so fades can move it smoothly toward the target.
        /// </summary>
        private float _loopVolume;

        // spread multiplier bookkeeping
        private readonly Dictionary<FVRFireArmRound, float> _baseSpread = new Dictionary<FVRFireArmRound, float>();
        /// <summary>
        /// Dead keys are collected here first because the dictionary cannot be changed while it is
        /// enumerated.
        /// </summary>
        private readonly List<FVRFireArmRound> _pruneScratch = new List<FVRFireArmRound>();
        /// <summary>
        /// Last round whose spread ApplyChoke set, restored from _baseSpread in OnDisable.
        /// </summary>
        private FVRFireArmRound _chokeRound;

        // audio
        private AudioEvent _startEvent;
        private AudioEvent _endEvent;
        /// <summary>
        /// Parallel to LevelTickClips; a null clip leaves a null event, which PlayOneShot skips.
        /// </summary>
        private AudioEvent[] _tickEvents;

        // VFX
        private GameObject _vfxRoot;
        /// <summary>
        /// Its lossyScale is read every frame to cancel the anchor's scale on the effect root.
        /// </summary>
        private Transform _vfxAnchor;
        private ParticleSystem _glowPS;
        private ParticleSystem _sparkPS;
        private ParticleSystemRenderer _glowRenderer;
        private ParticleSystemRenderer _sparkRenderer;
        /// <summary>
        /// Runtime copies or new materials, retinted every frame in ApplyVFX.
        /// </summary>
        private Material _glowMat;
        private Material _sparkMat;
        private Light _chargeLight;

        /// <summary>
        /// Builds the audio events, the loop source and the effect; SetupLoopSource and BuildVFX
        /// read Weapon and MuzzleHolder, so those must be assigned before this runs.
        /// </summary>
        public void Awake()
        {
            _startEvent = MakeEvent(ChargeStartClip);
            _endEvent = MakeEvent(ChargeEndClip);

            if (LevelTickClips != null)
            {
                _tickEvents = new AudioEvent[LevelTickClips.Length];
                for (int i = 0; i < LevelTickClips.Length; i++)
                    _tickEvents[i] = MakeEvent(LevelTickClips[i]);
            }

            SetupLoopSource();

            if (AutoBuildVFX && (VisualModifiers == null || VisualModifiers.Length == 0))
                BuildVFX();
        }

        /// <summary>
        /// Returns everything to rest: charge and loop silenced, the last choked round's spread
        /// restored, the spread table emptied, the muzzle holder back at ChokeScaleMax and the
        /// effects at zero.
        /// </summary>
        public void OnDisable()
        {
            HardStop(false);
            if (LoopSource != null) LoopSource.Stop();
            _loopVolume = 0f;

            if (_chokeRound != null && _baseSpread.ContainsKey(_chokeRound))
                _chokeRound.ProjectileSpread = _baseSpread[_chokeRound];
            _chokeRound = null;
            _baseSpread.Clear();
            ApplyMuzzlePattern(0f);
            ApplyVFX(0f);

            if (_chargeLight != null) _chargeLight.intensity = 0f;
        }

        /// <summary>
        /// A null clip yields a null event, which PlayOneShot ignores.
        /// </summary>
        private static AudioEvent MakeEvent(AudioClip clip)
        {
            if (clip == null) return null;
            var ev = new AudioEvent();
            ev.Clips.Add(clip);
            return ev;
        }

        private void SetupLoopSource()
        {
            // Nothing is built when a source is assigned or there is no loop clip to play.
            if (LoopSource != null || ChargeLoopClip == null) return;

            var host = new GameObject("PeacekeeperChargeLoopSource");
            var parent = Weapon != null ? Weapon.transform : transform;
            host.transform.SetParent(parent, false);

            LoopSource = host.AddComponent<AudioSource>();
            LoopSource.playOnAwake = false;
            LoopSource.loop = true;
            // Fully 3D with linear rolloff from 1.5 to 25 m; it starts silent and UpdateLoopVolume
            // fades it.
            LoopSource.spatialBlend = 1f;
            LoopSource.dopplerLevel = 0f;
            LoopSource.rolloffMode = AudioRolloffMode.Linear;
            LoopSource.minDistance = 1.5f;
            LoopSource.maxDistance = 25f;
            LoopSource.volume = 0f;
        }

        public void Update()
        {
            if (Weapon == null || Foregrip == null || BreakAction == null)
            {
                if (!_missedRefsWarned)
                {
                    _missedRefsWarned = true;
                    Debug.LogError("[PeacekeeperChoke] Weapon / Foregrip / BreakAction are not wired up, charge disabled on " + name);
                }
                return;
            }

            // Both values are read before any state changes this frame and are reused below.
            bool latched = BreakAction._isLatched;
            bool roundReady = IsRoundReady();

            // Unlatched: the hammer is decocked so the lever action cannot fire, and a pending
            // lever release at the rear position is cleared.
            if (!latched)
            {
                if (Weapon.m_isHammerCocked)
                    Weapon.m_isHammerCocked = false;
                if (Weapon.m_curLeverPos == LeverActionFirearm.ZPos.Rear)
                    Weapon.m_isLeverReleasePressed = false;
            }
            else if (roundReady)
            {
                // Latched with a live round, the hammer is kept cocked so the trigger fires;
                // latched without a round, the flags are left as they are.
                if (!Weapon.m_isHammerCocked) Weapon.m_isHammerCocked = true;
                if (Weapon.m_curLeverPos == LeverActionFirearm.ZPos.Rear)
                    Weapon.m_isLeverReleasePressed = false;
            }

            // fired -> the shot consumed the charge
            if (_wasRoundReady && !roundReady && BreakAction._isLatched)
            {
                // The end sound plays only when PlayChargeEndOnFire is set and the trigger was
                // still charging.
                HardStop(PlayChargeEndOnFire && _isCharging);
                if (ResetChargeOnFire)
                    _waitingForTriggerRelease = true;
            }
            // Stored after the shot check so the next frame compares against this one.
            _wasRoundReady = roundReady;

            bool triggerHeld = Foregrip.m_hand != null &&
                               Foregrip.m_hand.Input.TriggerFloat > 0.8f;

            // Letting go clears the wait, so the next full pull can start a charge.
            if (!triggerHeld)
                _waitingForTriggerRelease = false;

            bool canCharge = (!RequiresLatchedWeapon || latched) &&
                             (!RequiresChamberedRound || roundReady) &&
                             triggerHeld &&
                             !_waitingForTriggerRelease;

            if (canCharge)
            {
                if (!_isCharging)
                    StartCharge();

                // Clamp01 keeps the charge at 1 while the trigger stays held past full.
                float rate = 1f / Mathf.Max(ChargeTime, 0.001f);
                _charge = Mathf.Clamp01(_charge + Time.deltaTime * rate);
                // Ticks are checked only while charging, so decay never plays them.
                UpdateTick();
            }
            else
            {
                // Releasing keeps the charge value; it then decays below instead of vanishing.
                if (_isCharging)
                    ReleaseCharge();

                if ((RequiresLatchedWeapon && !latched) || (RequiresChamberedRound && !roundReady))
                {
                    // weapon got unlatched or emptied out from under the charge
                    HardStop(false);
                }
                else
                {
                    // After decay the tick level is lowered to match; with 3 levels, a charge
                    // dropping to 0.5 sets it to 1 so crossing 0.667 again replays tick 2.
                    _charge = Decay(_charge);
                    int level = Mathf.FloorToInt(_charge * ChargeLevels);
                    if (level < _lastTickLevel) _lastTickLevel = level;
                }
            }

            // Shaped once so every consumer below sees the same value this frame.
            float shaped = ShapedLevel01(_charge);
            ApplyChoke(shaped);
            ApplyMuzzlePattern(shaped);
            ApplyVFX(shaped);
            UpdateLoopVolume(shaped);
            UpdateVibration(shaped);
        }

        private bool IsRoundReady()
        {
            if (Weapon == null || Weapon.Chamber == null) return false;
            // Full and not spent; a fired shell left in the chamber counts as not ready.
            return Weapon.Chamber.IsFull && !Weapon.Chamber.IsSpent;
        }

        private float RawLevel01()
        {
            // Returns the unshaped charge used for tick levels.
            return _charge;
        }

        private float Decay(float charge)
        {
            // Guards the division below and makes tiny decay times drop the charge in one frame.
            if (ChargeDecayTime <= 0.001f) return 0f;
            return Mathf.MoveTowards(charge, 0f, Time.deltaTime / ChargeDecayTime);
        }

        private float ShapedLevel01(float raw)
        {
            // A curve with no keys counts as absent and the raw level is passed through.
            if (ChargeCurve != null && ChargeCurve.length > 0)
                return Mathf.Clamp01(ChargeCurve.Evaluate(raw));
            return raw;
        }

        private void StartCharge()
        {
            _isCharging = true;
            PlayOneShot(_startEvent);

            if (LoopSource != null && ChargeLoopClip != null)
            {
                LoopSource.clip = ChargeLoopClip;
                // A new pitch is picked from OneShotPitchRange on each charge start; the volume
                // starts at zero and UpdateLoopVolume fades it up.
                LoopSource.pitch = UnityEngine.Random.Range(OneShotPitchRange.x, OneShotPitchRange.y);
                LoopSource.volume = 0f;
                LoopSource.Play();
            }
        }

        /// <summary>
        /// The loop is not stopped here; it fades as the decaying level lowers its target volume.
        /// </summary>
        private void ReleaseCharge()
        {
            _isCharging = false;
            PlayOneShot(_endEvent);
        }

        /// <summary>Hard reset: the charge is gone at once.</summary>
        private void HardStop(bool playEndSound)
        {
            // Counts as active if charging or still holding leftover charge from a decay.
            bool wasActive = _isCharging || _charge > 0.001f;
            _isCharging = false;
            _charge = 0f;
            // Resetting the tick level lets a new charge play every tick from the start.
            _lastTickLevel = 0;
            if (wasActive && playEndSound)
                PlayOneShot(_endEvent);
        }

        private void UpdateTick()
        {
            // Nothing plays without tick events or with a non-positive level count.
            if (_tickEvents == null || _tickEvents.Length == 0 || ChargeLevels <= 0) return;
            int level = Mathf.FloorToInt(RawLevel01() * ChargeLevels);
            // Only a rise above the last level plays; with 3 levels and a charge of 0.7 the level
            // is 2, so after level 1 the second clip plays once.
            if (level <= _lastTickLevel) return;

            bool reachedFull = level >= ChargeLevels;
            _lastTickLevel = level;
            // Level 1 maps to index 0; higher levels than there are clips reuse the last clip.
            int idx = Mathf.Clamp(level - 1, 0, _tickEvents.Length - 1);
            PlayOneShot(_tickEvents[idx]);

            // 100% -> a fat spark burst
            if (reachedFull && _sparkPS != null && FullChargeBurstCount > 0)
                _sparkPS.Emit(FullChargeBurstCount);
        }

        /// <summary>Force the charge off.</summary>
        public void ResetCharge()
        {
            // Zeroes the charge silently and requires a trigger release before charging again.
            HardStop(false);
            _waitingForTriggerRelease = true;
        }

        // ------------------------------------------------------------------ pattern

        /// <summary>
        /// Tightens the weapon's OWN pellet pattern. On this break action the pellets
        /// spawn at the QueuedXmit.MultipleMuzzle points, which are children of
        /// MuzzleHolder, so scaling the holder closes all the muzzle points together and
        /// the whole fixed pellet pattern narrows onto one point, without shotgun
        /// geometry assumptions, so it works for any pattern layout.
        /// </summary>
        private void ApplyMuzzlePattern(float level)
        {
            // The holder is left as it is when the feature is off or no holder is set.
            if (!ChokeAffectsMuzzlePattern || MuzzleHolder == null) return;
            float scale = Mathf.Lerp(ChokeScaleMax, ChokeScaleMin, level);
            // Keeping z means the pattern narrows across the bore without moving the muzzle points
            // along it.
            MuzzleHolder.localScale = new Vector3(scale, scale, MuzzleHolder.localScale.z);
        }

        /// <summary>
        /// Scales the chambered round's ProjectileSpread from its first-seen value by Lerp(1,
        /// FullChargeSpreadMultiplier, level).
        /// </summary>
        private void ApplyChoke(float level)
        {
            if (!ChokeAffectsRoundSpread || Weapon == null || Weapon.Chamber == null)
                return;

            // Re-read every frame, so a newly loaded round is picked up and recorded on its first
            // frame.
            FVRFireArmRound round = Weapon.Chamber.GetRound();
            if (round == null)
            {
                // With the chamber empty, no round is tracked for restoring.
                _chokeRound = null;
                return;
            }

            // Records the authored spread before any scaling is applied to this round.
            if (!_baseSpread.ContainsKey(round))
                _baseSpread[round] = round.ProjectileSpread;

            float baseSpread = _baseSpread[round];

            // Without restoring, a zero level leaves the round at its last scaled spread.
            if (level <= 0f && !RestoreSpreadOnRelease)
            {
                _chokeRound = round;
                return;
            }

            // With a stored spread of 0.8, a full level and the 0.25 default this writes 0.2; at
            // level 0 it writes the stored value back.
            round.ProjectileSpread = baseSpread * Mathf.Lerp(1f, FullChargeSpreadMultiplier, level);
            _chokeRound = round;

            // sometimes rounds get destroyed before recycling (e.g. get stolen by
            // reloaders), so prune dead entries from the table every so often
            _pruneTimer += Time.deltaTime;
            // Pruning runs only on frames where the spread is actually being set.
            if (_pruneTimer > 10f)
            {
                _pruneTimer = 0f;
                PruneSpreadTable();
            }
        }

        private void PruneSpreadTable()
        {
            // Unity's overloaded null check is true for destroyed rounds, so their entries are
            // collected here and removed after enumeration.
            _pruneScratch.Clear();
            foreach (KeyValuePair<FVRFireArmRound, float> pair in _baseSpread)
            {
                if (pair.Key == null)
                    _pruneScratch.Add(pair.Key);
            }
            for (int i = 0; i < _pruneScratch.Count; i++)
                _baseSpread.Remove(_pruneScratch[i]);
            _pruneScratch.Clear();
        }

        /// <summary>
        /// Plays a one-shot at the muzzle if it can be found, otherwise at this object.
        /// </summary>
        private void PlayOneShot(AudioEvent ev)
        {
            if (ev == null) return;
            // The ranges are written onto the shared event each time, so inspector changes apply
            // on the next play.
            ev.VolumeRange = OneShotVolumeRange;
            ev.PitchRange = OneShotPitchRange;

            Vector3 pos = transform.position;
            if (Weapon != null && Weapon.GetMuzzle() != null)
                pos = Weapon.GetMuzzle().position;

            SM.PlayGenericSound(ev, pos);
        }

        private void UpdateLoopVolume(float level)
        {
            if (LoopSource == null || ChargeLoopClip == null) return;

            // With 0.5 max and a level of 0.4 the target is 0.2.
            float targetVolume = LoopMaxVolume * level;

            // Restarts the source when sound is needed again after it was stopped.
            if (targetVolume > 0f && LoopSource.volume <= 0f && !LoopSource.isPlaying)
                LoopSource.Play();

            // Fading in uses LoopFadeInSpeed and fading out uses LoopFadeOutSpeed, each in volume
            // per second.
            float speed = targetVolume > _loopVolume ? LoopFadeInSpeed : LoopFadeOutSpeed;
            _loopVolume = Mathf.MoveTowards(_loopVolume, targetVolume, speed * Time.deltaTime);

            // The source is stopped once the tracked volume reaches zero, not left playing
            // silently.
            if (_loopVolume > 0f)
            {
                if (!LoopSource.isPlaying) LoopSource.Play();
                LoopSource.volume = _loopVolume;
            }
            else if (LoopSource.isPlaying)
            {
                LoopSource.Stop();
            }
        }

        private void UpdateVibration(float level)
        {
            // Resetting the timer makes the first pulse of the next charge fire straight away.
            if (!ChargeVibration || !_isCharging)
            {
                _nextVibration = 0f;
                return;
            }
            if (Foregrip == null || Foregrip.m_hand == null) return;
            if (Time.time < _nextVibration) return;

            // The gap shrinks from twice the interval at empty to the interval at full.
            _nextVibration = Time.time + Mathf.Lerp(VibrationInterval * 2f, VibrationInterval, level);

            FVRHapticBuzzProfile profile = ChargeBuzzProfile != null
                ? ChargeBuzzProfile
                : Foregrip.m_hand.Buzzer.Buzz_OnHoverInteractive;

            if (profile != null)
                Foregrip.m_hand.Buzz(profile);
        }

        // ------------------------------------------------------------------ VFX

        private void ApplyVFX(float level)
        {
            // Every frame the root's scale is reset to the inverse of the anchor's lossy scale;
            // with the holder choked to 0.1 the root becomes 10, so the effect keeps its world
            // size.
            if (_vfxRoot != null && _vfxAnchor != null)
            {
                // the root rides along with whatever it emits from, but ignores its scale
                Vector3 parentScale = _vfxAnchor.lossyScale;
                _vfxRoot.transform.localScale = new Vector3(
                    1f / Mathf.Max(Mathf.Abs(parentScale.x), 0.0001f),
                    1f / Mathf.Max(Mathf.Abs(parentScale.y), 0.0001f),
                    1f / Mathf.Max(Mathf.Abs(parentScale.z), 0.0001f));
            }

            // Modifiers run in addition to the built-in effect when both exist.
            if (VisualModifiers != null)
            {
                for (int i = 0; i < VisualModifiers.Length; i++)
                {
                    if (VisualModifiers[i] != null)
                        VisualModifiers[i].UpdateVisualEffects(level);
                }
            }

            // Rates are set from the level each frame, so emission stops on its own at zero.
            if (_glowPS != null)
            {
                ParticleSystem.EmissionModule emission = _glowPS.emission;
                emission.rateOverTime = GlowRateAtFullCharge * level;
            }

            if (_sparkPS != null)
            {
                ParticleSystem.EmissionModule emission = _sparkPS.emission;
                // InverseLerp returns 0 below SparkStartLevel, so no sparks appear under it.
                float sparkLevel = Mathf.InverseLerp(SparkStartLevel, 1f, level);
                emission.rateOverTime = SparkRateAtFullCharge * sparkLevel;
            }

            if (_chargeLight != null)
            {
                // A fresh flicker factor between 0.88 and 1.12 is drawn every frame.
                float flicker = 1f + UnityEngine.Random.Range(-0.12f, 0.12f);
                _chargeLight.intensity = level <= 0.001f ? 0f : ChargeLightMaxIntensity * level * flicker;
            }

            if (_glowMat != null)
            {
                // Glow tint gain runs from 0.1 at empty to 1.5 at full.
                float gain = 0.1f + 1.4f * level;
                SetTint(_glowMat, ChargeColor * gain);
            }
            if (_sparkMat != null)
            {
                float gain = 0.15f + 1.6f * level;
                // Sparks are tinted 45% toward white with gain from 0.15 to 1.75.
                SetTint(_sparkMat, Color.Lerp(ChargeColor, Color.white, 0.45f) * gain);
            }
        }

        /// <summary>
        /// Creates the effect root under the anchor with its scale cancelled, two particle systems
        /// and an optional point light, all driven later by ApplyVFX.
        /// </summary>
        private void BuildVFX()
        {
            Transform anchor = VFXAnchor != null ? VFXAnchor :
                               (MuzzleHolder != null ? MuzzleHolder :
                               (Weapon != null ? Weapon.GetMuzzle() : null));

            // Without any anchor nothing is built, and ApplyVFX then skips every part that stays
            // null.
            if (anchor == null) return;
            _vfxAnchor = anchor;

            _vfxRoot = new GameObject("PeacekeeperChargeVFX");
            _vfxRoot.transform.SetParent(anchor, false);
            _vfxRoot.transform.localPosition = Vector3.zero;
            _vfxRoot.transform.localRotation = Quaternion.identity;
            Vector3 parentScale = anchor.lossyScale;
            _vfxRoot.transform.localScale = new Vector3(
                1f / Mathf.Max(Mathf.Abs(parentScale.x), 0.0001f),
                1f / Mathf.Max(Mathf.Abs(parentScale.y), 0.0001f),
                1f / Mathf.Max(Mathf.Abs(parentScale.z), 0.0001f));

            // The larger texture with the steeper exponent gives a softer glow; the smaller one a
            // harder spark core.
            Texture2D softTex = MakeGlowTexture(96, 3.2f);
            Texture2D sharpTex = MakeGlowTexture(64, 1.6f);

            _glowMat = MakeParticleMaterial(GlowMaterial, softTex);
            _sparkMat = MakeParticleMaterial(SparkMaterial, sharpTex);

            // The glow simulates in local space so it follows the gun; the sparks simulate in
            // world space and render stretched, so they trail when the gun moves.
            _glowPS = MakeParticleSystem(_vfxRoot.transform, "Glow", out _glowRenderer, _glowMat,
                ParticleSystemRenderMode.Billboard, ParticleSystemSimulationSpace.Local,
                0.05f, 0.11f, 0.5f, 0.12f, new Color(1f, 1f, 1f, 0.5f), new Color(1f, 1f, 1f, 0f));

            _sparkPS = MakeParticleSystem(_vfxRoot.transform, "Sparks", out _sparkRenderer, _sparkMat,
                ParticleSystemRenderMode.Stretch, ParticleSystemSimulationSpace.World,
                0.012f, 0.025f, 0.22f, 1.4f, new Color(1f, 1f, 1f, 0.9f), new Color(1f, 1f, 1f, 0f));

            // The light starts dark; ApplyVFX sets its intensity from the level.
            if (UseChargeLight)
            {
                var lightHost = new GameObject("ChargeLight");
                lightHost.transform.SetParent(_vfxRoot.transform, false);
                _chargeLight = lightHost.AddComponent<Light>();
                _chargeLight.type = LightType.Point;
                _chargeLight.color = ChargeColor;
                _chargeLight.range = ChargeLightRange;
                _chargeLight.intensity = 0f;
                _chargeLight.renderMode = LightRenderMode.Auto;
            }
        }

        /// <summary>
        /// Copies a source material (usually the Alloy/Particles/Additive one the game uses)
        /// so it can be tinted from code, or builds one from scratch when no source is
        /// assigned. The additive pass blends straight over the gun, which reads as light.
        /// </summary>
        private Material MakeParticleMaterial(Material source, Texture2D fallbackTex)
        {
            // May return null when no source is given and no shader is found; ApplyVFX then skips
            // tinting it.
            Material mat = null;

            if (source != null)
            {
                // Copying keeps per-frame tinting off the shared asset.
                mat = new Material(source);
                if (mat.mainTexture == null && fallbackTex != null && mat.HasProperty("_MainTex"))
                    mat.SetTexture("_MainTex", fallbackTex);
            }
            else
            {
                Shader shader = FindParticleShader();
                if (shader == null) return null;

                mat = new Material(shader);
                SetTint(mat, ChargeColor);
                if (fallbackTex != null && mat.HasProperty("_MainTex"))
                    mat.SetTexture("_MainTex", fallbackTex);
            }

            // Both are set only on shaders that have them.
            if (mat.HasProperty("_TintWeight")) mat.SetFloat("_TintWeight", 1f);
            if (mat.HasProperty("_InvFade")) mat.SetFloat("_InvFade", 1f);
            return mat;
        }

        private static Shader FindParticleShader()
        {
            // Tried in order and the first shader found is used.
            string[] names =
            {
                "Alloy/Particles/Additive",
                "Legacy Shaders/Particles/Additive",
                "Particles/Additive",
                "Mobile/Particles/Additive",
                "Sprites/Default"
            };
            foreach (string n in names)
            {
                Shader s = Shader.Find(n);
                if (s != null) return s;
            }
            Debug.LogError("[PeacekeeperChoke] no additive particle shader found; assign GlowMaterial / SparkMaterial manually");
            return null;
        }

        private static void SetTint(Material mat, Color color)
        {
            // Both property names are set because different particle shaders use one or the other.
            if (mat.HasProperty("_TintColor")) mat.SetColor("_TintColor", color);
            if (mat.HasProperty("_Color")) mat.SetColor("_Color", color);
        }

        /// <summary>
        /// Alpha is (1 - d)^falloff, where d is the pixel's distance from the centre over half the
        /// size; at d = 0.5 that is about 0.11 for 3.2 and 0.33 for 1.6, and corners beyond d = 1
        /// are fully clear.
        /// </summary>
        private static Texture2D MakeGlowTexture(int size, float falloff)
        {
            var tex = new Texture2D(size, size, TextureFormat.RGBA32, false);
            tex.wrapMode = TextureWrapMode.Clamp;
            tex.filterMode = FilterMode.Bilinear;

            var px = new Color[size * size];
            float half = (size - 1) * 0.5f;
            for (int y = 0; y < size; y++)
            {
                for (int x = 0; x < size; x++)
                {
                    float dx = (x - half) / half;
                    float dy = (y - half) / half;
                    float d = Mathf.Sqrt(dx * dx + dy * dy);
                    float a = Mathf.Pow(Mathf.Clamp01(1f - d), falloff);
                    px[y * size + x] = new Color(1f, 1f, 1f, a);
                }
            }
            tex.SetPixels(px);
            tex.Apply();
            return tex;
        }

        /// <summary>0..1 charge level (shaped), handy for other scripts / debugging.</summary>
        public float ChargeLevel01 => _isCharging ? ShapedLevel01(RawLevel01()) : 0f;

        /// <summary>
        /// True only between StartCharge and ReleaseCharge or HardStop, not during decay.
        /// </summary>
        public bool IsCharging => _isCharging;
    }
}
