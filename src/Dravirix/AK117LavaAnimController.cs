	/*
	 * Drives the rifle's animator and reload sounds while it is held, by polling the chamber, the
	 * magazine and the hand input every frame. Because the state is polled, a set of played-flags
	 * stops each animation from restarting every frame and pairs each first reload stage with its
	 * second. While a reload is under way, the code sets the weapon's UsesClips flag and hides the
	 * magazine object. It restores both once the magazine holds rounds again. In selector mode 0
	 * it only clears UsesClips and plays nothing.
	 */
	using FistVR;
	using UnityEngine;

	namespace Dravirix
	{
		public class AK117LavaAnimController : MonoBehaviour
		{
			public ClosedBoltWeapon Weapon;
			public Animator Animator;
			public AudioSource AudioSource;
			public string Fire_Node = "Fire";
			public string Reload_P1_Node = "Reload_P1";
			public string Reload_P2_Node = "Reload_P2";
			public string Reload_Close_Node = "Reload_Close";
			public string Reload_Empty_P1_Node = "Reload_Empty_P1";
			public string Reload_Empty_P2_Node = "Reload_Empty_P2";
			public GameObject Magazine;
			public AudioClip Reload_P1_Clip;
			public AudioClip Reload_P2_Clip;
			public AudioClip Reload_Close_Clip;
			public AudioClip Reload_Empty_P1_Clip;
			public AudioClip Reload_Empty_P2_Clip;

			/// <summary>
			/// The touchpad must be pushed within 45 degrees of this direction to request a reload.
			/// </summary>
			private Vector2 dir2 = Vector2.down;

			/// <summary>
			/// Starts true, so no fire animation plays until the chamber has been seen full once.
			/// </summary>
			private bool _hasPlayedFire = true;
			private bool _hasPlayedReloadP1 = false;
			/// <summary>
			/// Starts true because the first non-empty reload stage requires this flag to be set.
			/// </summary>
			private bool _hasPlayedReloadP2 = true;
			private bool _hasPlayedReloadEmptyP1 = false;
			private bool _hasPlayedReloadEmptyP2 = true;
			public void Awake()
			{
				// AlwaysAnimate keeps the animator updating even while the renderer is off-screen.
				Animator.cullingMode = AnimatorCullingMode.AlwaysAnimate;
			}
			public void Update()
			{
				if (Weapon.m_hand != null)
				{
					if(Weapon.m_fireSelectorMode == 0)
					{
						Weapon.UsesClips = false;
					}
					else
					{
						// The fire animation plays once when the chamber empties while the
						// magazine still has a round, that is, after a shot cycles. It rearms only
						// when the chamber is seen full again.
						if (!Weapon.Chamber.IsFull && !_hasPlayedFire && Weapon.Magazine.HasARound())
						{
							Animator.Play(Fire_Node);
							_hasPlayedFire = true;
						}
						else if (Weapon.Chamber.IsFull)
						{
							_hasPlayedFire = false;
						}

						//Empty Reload Attempt 1
						if (Weapon.Magazine.HasARound() == false && !Weapon.Chamber.IsFull && !_hasPlayedReloadEmptyP1)
						{
							// Runs once when both the magazine and the chamber are empty. It hides
							// the magazine and starts the empty reload.
							Weapon.UsesClips = true;
							Magazine.SetActive(false);
							_hasPlayedReloadEmptyP2 = false;
							Animator.Play(Reload_Empty_P1_Node);
							AudioSource.PlayOneShot(Reload_Empty_P1_Clip, 0.15f);
							_hasPlayedReloadEmptyP1 = true;
						}
						//Empty Reload Attempt 2
						else if (Weapon.Magazine.HasARound() == true && !_hasPlayedReloadEmptyP2)
						{

							// Runs once when the magazine has rounds again. It shows the magazine,
							// and the bolt impulse closes the empty reload.
							Weapon.UsesClips = false;
							Magazine.SetActive(true);
							_hasPlayedReloadEmptyP1 = false;
							Animator.Play(Reload_Empty_P2_Node);
							AudioSource.PlayOneShot(Reload_Empty_P2_Clip, 0.15f);
							Weapon.Bolt.ImpartFiringImpulse();
							_hasPlayedReloadEmptyP2 = true;
						}

						//Non-Empty Reload Attempt 1
						if (Weapon.Magazine.HasARound() && Weapon.Chamber.IsFull && ((!Weapon.m_hand.IsInStreamlinedMode && Vector2.Angle(Weapon.m_hand.Input.TouchpadAxes, dir2) <= 45f && Weapon.m_hand.Input.TouchpadAxes.magnitude > 0.4f && Weapon.m_hand.Input.TouchpadPressed == true) || (Weapon.m_hand.IsInStreamlinedMode && Weapon.m_hand.Input.AXButtonDown)))
						{
							//Non-Empty Reload Attempt 1
							if (!_hasPlayedReloadP1 && _hasPlayedReloadP2 && !AudioSource.isPlaying && !Weapon.Magazine.IsFull())
							{
								// Reached when a reload is requested with a loaded chamber and a
								// magazine that has rounds but is not full. The request is a
								// touchpad press beyond 0.4 magnitude, or AX in streamlined mode.
								// It waits until no reload sound is playing.
								Weapon.UsesClips = true;
								Magazine.SetActive(false);
								_hasPlayedReloadP2 = false;
								Animator.Play(Reload_P1_Node);
								AudioSource.PlayOneShot(Reload_P1_Clip, 0.15f);
								_hasPlayedReloadP1 = true;
							}
							//Non-Empty Reload Attempt 2
							else if (_hasPlayedReloadP1 && !_hasPlayedReloadP2 && !AudioSource.isPlaying)
							{
								// A second request after the first stage's sound has ended closes
								// the reload without a refill and shows the magazine again.
								Weapon.UsesClips = false;
								Magazine.SetActive(true);
								Animator.Play(Reload_Close_Node);
								AudioSource.PlayOneShot(Reload_Close_Clip, 0.15f);
								_hasPlayedReloadP1 = false;
								_hasPlayedReloadP2 = true;
							}
						}
						//Non-Empty Reload Attempt 2
						else if (!_hasPlayedReloadP2 && _hasPlayedReloadP1 && Weapon.Magazine.IsFull())
						{
							// If the magazine becomes full after the first stage, this stage runs
							// without any input and shows the magazine again.
							Weapon.UsesClips = false;
							Magazine.SetActive(true);
							_hasPlayedReloadP1 = false;
							Animator.Play(Reload_P2_Node);
							AudioSource.PlayOneShot(Reload_P2_Clip, 0.15f);
							_hasPlayedReloadP2 = true;
						}
					}
				}
			}
		}
	}
