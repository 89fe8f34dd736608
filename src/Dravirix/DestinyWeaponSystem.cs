/*
 * Gives a closed-bolt firearm two switchable modes and a lidded magazine well, all driven by the
 * holding hand's input. Update reads the weapon's fire selector index to change the chambered
 * round's class and to drain extra rounds on one selector position. On a left touchpad or BY
 * press, Update also plays the mode animation and swaps recoil profile and muzzle. FixedUpdate
 * toggles the lid on a down touchpad or AX press, lets the other hand's palm slap the magazine out
 * while the lid is open, and closes the lid again once a magazine is present.
 */
using FistVR;
using UnityEngine;

namespace Dravirix
{
    public class DestinyWeaponSystem : MonoBehaviour
	{
		
		public ClosedBoltWeapon Weapon;
		public Animator Animator;
		public string AnimationNode1Name = "animation1";
		public string AnimationNode2Name = "animation2";
		public AudioEvent ModeChangeAudio1;
		public AudioEvent ModeChangeAudio2;
		public AudioEvent MaglidAudio1;
		public AudioEvent MaglidAudio2;
		public FVRFireArmRecoilProfile Recoil1;
		public FVRFireArmRecoilProfile Recoil2;
		public FireArmRoundClass RoundClass1;
		public FireArmRoundClass RoundClass2;
		public Transform MuzzlePoint1;
		public Transform MuzzlePoint2;
		/// <summary>
		/// Selector index on which chambering a round costs extra magazine rounds.
		/// </summary>
		public int FireSelectorPosition;
		/// <summary>
		/// Total rounds one chambering costs on that index; the loop removes AmountToConsume - 1,
		/// so 3 removes 2 extra and 0 or 1 removes none.
		/// </summary>
		public int AmountToConsume;
		public GameObject Maglid;
	    public Transform slapdir;
        public Transform Point_MagEjection;
	
		/// <summary>
		/// Set when a mode switch runs and cleared on every frame the switch input is not held, so
		/// holding the input switches only once.
		/// </summary>
		private bool _hasPlayed = true;
		/// <summary>
		/// Latched once per empty chamber on FireSelectorPosition, and reset only when the chamber
		/// holds an unspent round.
		/// </summary>
		private bool _hasConsumedAmmo = false;
		/// <summary>
		/// Touchpad direction for the mode switch; dir2 is the direction for the lid toggle, and
		/// both need an angle within 45 degrees and a magnitude above 0.4.
		/// </summary>
		private Vector2 dir = Vector2.left;
		private Vector2 dir2 = Vector2.down;
		/// <summary>
		/// Both flags start true, so a magazine already loaded makes the first held FixedUpdate
		/// close the lid through its last check.
		/// </summary>
		private bool _hasOpenedLid = true;
		private bool _hasEjectedMag = true;
		public GameObject LeverRing;
		
        private Vector3 v3;
        private Vector3 velLinearWorld;
			
		public void Awake()
		{
            // AlwaysAnimate keeps the mode animations playing even while the animator is
            // offscreen.
            Animator.cullingMode = AnimatorCullingMode.AlwaysAnimate;
			SM.PlayCoreSound(FVRPooledAudioType.Generic, ModeChangeAudio1, Weapon.transform.position);
		}

        public void FixedUpdate()
        {
            if (Weapon.m_hand != null)
            {
                // The slap check measures the other hand's velocity, not the velocity of the hand
                // holding the weapon.
                velLinearWorld = Weapon.m_hand.OtherHand.Input.VelLinearWorld;
                // TouchpadDown fires once per press, so each press toggles the lid once; opening
                // the lid also arms a single ejection.
                if ((!Weapon.m_hand.IsInStreamlinedMode && Vector2.Angle(Weapon.m_hand.Input.TouchpadAxes, dir2) <= 45f && Weapon.m_hand.Input.TouchpadAxes.magnitude > 0.4f && Weapon.m_hand.Input.TouchpadDown) || (Weapon.m_hand.IsInStreamlinedMode && Weapon.m_hand.Input.AXButtonDown))
                {
                    if (!_hasOpenedLid)
                    {
                        Maglid.transform.localPosition = new Vector3(0f, 0f, 1f);
                        SM.PlayCoreSound(FVRPooledAudioType.Generic, MaglidAudio1, Weapon.transform.position);
                        _hasOpenedLid = true;
                        _hasEjectedMag = false;
                    }
                    else if (_hasOpenedLid)
                    {
                        Maglid.transform.localPosition = new Vector3(0f, 0f, 0f);
                        SM.PlayCoreSound(FVRPooledAudioType.Generic, MaglidAudio2, Weapon.transform.position);
                        _hasOpenedLid = false;
                        _hasEjectedMag = true;
                    }
                }

                // A slap counts when the other palm is within 0.1 of slapdir and moving faster
                // than 1.5; a slap within 50 degrees of slapdir forward moves the ejection point
                // to x -0.074, and one within 50 degrees of backward moves it to x 0.074.
                if (_hasOpenedLid && Vector3.Distance(Weapon.m_hand.OtherHand.PalmTransform.position, slapdir.position) < 0.1f && velLinearWorld.magnitude > 1.5f)
                {
                    if (Vector3.Angle(velLinearWorld, slapdir.forward) < 50f) Point_MagEjection.localPosition = new Vector3(-0.074f, 0.0486f, -0.2172f);
                    else if (Vector3.Angle(velLinearWorld, -slapdir.forward) < 50f) Point_MagEjection.localPosition = new Vector3(0.074f, 0.0486f, -0.2172f);
                    if (Weapon.Magazine != null && !_hasEjectedMag)
                    {
                        Weapon.EjectMag(false);
                        _hasEjectedMag = true;
                    }
                }

                // After an ejection, an inserted magazine closes the lid; _hasEjectedMag stays
                // true, so a slap cannot eject that magazine until the lid is reopened.
                if (_hasEjectedMag && _hasOpenedLid && Weapon.Magazine != null)
                {
                    Maglid.transform.localPosition = new Vector3(0f, 0f, 0f);
                    SM.PlayCoreSound(FVRPooledAudioType.Generic, MaglidAudio2, Weapon.transform.position);
                    _hasOpenedLid = false;
                }
            }
        }
			
		public void Update()
		{
			if (Weapon.m_hand != null)
			{
				// On every held frame, the chambered round is replaced with the same round type in
				// the class for selector 0 or 1, but only if that class exists for the type.
				if (Weapon.m_fireSelectorMode == 0 && Weapon.Chamber != null && Weapon.Chamber.m_round != null &&  Weapon.Chamber.m_round.RoundClass != RoundClass1)
					{
					if (AM.DoesClassExistForType(RoundClass1, Weapon.Chamber.m_round.RoundType))
					{
						Weapon.Chamber.SetRound(AM.GetRoundSelfPrefab(Weapon.Chamber.m_round.RoundType, RoundClass1).GetGameObject().GetComponent<FVRFireArmRound>(), false);
					}
				}
				if (Weapon.m_fireSelectorMode == 1 && Weapon.Chamber != null && Weapon.Chamber.m_round != null && Weapon.Chamber.m_round.RoundClass != RoundClass2)
					{
					if (AM.DoesClassExistForType(RoundClass2, Weapon.Chamber.m_round.RoundType))
					{
						Weapon.Chamber.SetRound(AM.GetRoundSelfPrefab(Weapon.Chamber.m_round.RoundType, RoundClass2).GetGameObject().GetComponent<FVRFireArmRound>(), false);
					}
				}
				// Example: with AmountToConsume 3 and an empty chamber, 2 rounds are removed once;
				// the flag is set even when nothing was removed, so there is no retry until an
				// unspent round is chambered.
				if (Weapon.m_hand != null && (Weapon.m_fireSelectorMode == FireSelectorPosition && !Weapon.Chamber.IsFull))
				{
					if (!_hasConsumedAmmo)
					{
												
						if (Weapon.Magazine != null && Weapon.Magazine.HasARound())
						{
														
							for (int i = 1; i <  AmountToConsume; i++)
							{
								Weapon.Magazine.RemoveRound();
							}
						}
					}
					_hasConsumedAmmo = true;
				}
				if (Weapon.m_hand != null && Weapon.Chamber.IsFull == true && Weapon.Chamber.IsSpent == false)
	        	{
		        _hasConsumedAmmo = false;
				}
				
				// These two branches together clear _hasPlayed on any frame the switch input isn't
				// held, and leave it unchanged while the input is held.
				if (!Weapon.m_hand.IsInStreamlinedMode && Vector2.Angle(Weapon.m_hand.Input.TouchpadAxes, dir) <= 45f && Weapon.m_hand.Input.TouchpadAxes.magnitude > 0.4f && Weapon.m_hand.Input.TouchpadPressed || (Weapon.m_hand.IsInStreamlinedMode && Weapon.m_hand.Input.BYButtonDown))
                {
                }
                else if(!Weapon.m_hand.IsInStreamlinedMode && Vector2.Angle(Weapon.m_hand.Input.TouchpadAxes, dir) <= 45f && Weapon.m_hand.Input.TouchpadAxes.magnitude > 0.4f && Weapon.m_hand.Input.TouchpadPressed || (Weapon.m_hand.IsInStreamlinedMode && Weapon.m_hand.Input.BYButtonDown) == false)
                {
                        _hasPlayed = false;
                }
                // TouchpadPressed reports a held touchpad, so the _hasPlayed check limits each
                // press to one switch; selector indices other than 0 and 1 do nothing here.
                if ((!Weapon.m_hand.IsInStreamlinedMode && Vector2.Angle(Weapon.m_hand.Input.TouchpadAxes, dir) <= 45f && Weapon.m_hand.Input.TouchpadAxes.magnitude > 0.4f && Weapon.m_hand.Input.TouchpadPressed) || (Weapon.m_hand.IsInStreamlinedMode && Weapon.m_hand.Input.BYButtonDown))
                {
                    if (Weapon.m_fireSelectorMode == 0 && _hasPlayed == false)
				{
					Animator.Play(AnimationNode1Name);
					SM.PlayCoreSound(FVRPooledAudioType.Generic, ModeChangeAudio1, Weapon.transform.position);
                    LeverRing.transform.localPosition = new Vector3(0f, 0f, 0f);
					Weapon.RecoilProfile = Recoil1;
					Weapon.MuzzlePos = MuzzlePoint1;
					Weapon.CurrentMuzzle = MuzzlePoint1;
                    _hasPlayed = true;
				}	
			    else if (Weapon.m_fireSelectorMode == 1 && _hasPlayed == false)
				{
					Animator.Play(AnimationNode2Name);
					SM.PlayCoreSound(FVRPooledAudioType.Generic, ModeChangeAudio2, Weapon.transform.position);
                    LeverRing.transform.localPosition = new Vector3(0f, 0f, 1f);
					Weapon.RecoilProfile = Recoil2;
					Weapon.MuzzlePos = MuzzlePoint2;
					Weapon.CurrentMuzzle = MuzzlePoint2;
                    _hasPlayed = true;
				}
				
                }
            }
		}
	}
}
