/*
 * Keeps a fuse object pinned to a magazine, refills the magazine over time and points the fuse's
 * heating effect at the firearm the magazine is loaded in. While the fuse is attached, Update sets
 * heat per shot from that firearm's secondary switch and starts the refill coroutine whenever it
 * isn't running. Once the magazine runs empty, the fuse is thrown off under physics and the
 * magazine's capacity is set to zero; after that, Update only clears the cached switch.
 */
using FistVR;
using OpenScripts2;
using UnityEngine;
using System.Collections;

namespace Dravirix
{
    public class DoomMagazine : MonoBehaviour
    {
		public FVRFireArmMagazine Magazine;
		public FVRInteractiveObject Fuse;
		public Transform FuseAttachPos;
		public Transform FuseEjectPos;
		public FireArmRoundClass AmmoClass;
		public float DelayBetweenRounds;
		public AudioEvent EjectAudio;
		private ClosedBoltSecondarySwitch _secondarySwitch;
		private FirearmHeatingEffect Heat;
		private bool _loadingRounds = false;
		

		public void Awake()
		{
			Heat = Fuse.GetComponentInChildren<FirearmHeatingEffect>();
		}
		
		private IEnumerator RegenAmmo()
        {
			_loadingRounds = true;
			// Adds one AmmoClass round every DelayBetweenRounds until the magazine is full;
			// _loadingRounds keeps Update from starting a second copy.
			while (Magazine != null && !Magazine.IsFull())
			{
                Magazine.AddRound(AmmoClass, false, true);
                yield return new WaitForSeconds(DelayBetweenRounds);
			}
			_loadingRounds = false;
			yield break;
        }
		private void EjectFuse()
		{
            if (Fuse != null)
			{
				Fuse.transform.parent = null;
				Fuse.transform.position = FuseEjectPos.position;
				Rigidbody rig =  Fuse.GetComponent<Rigidbody>();
				rig.useGravity = true;
				// The fuse is thrown at 3 units per second along FuseEjectPos's negative right
				// axis.
				rig.velocity = FuseEjectPos.right * -3f;
				
				// Passing true includes inactive children, so colliders on disabled objects are
				// switched on as well.
				BoxCollider[] colliders = Fuse.GetComponentsInChildren<BoxCollider>(true);
				foreach (BoxCollider collider in colliders)
				{
					collider.enabled = true;
				}
				
				KillAfter killScript = Fuse.gameObject.AddComponent<KillAfter>();
				killScript.DieTime = 5f;
				SM.PlayCoreSound((FVRPooledAudioType)10, EjectAudio, transform.position);
				Fuse = null;
				
			}
		}
        public void Update()
        {
			if (Fuse != null)
			{
				Fuse.transform.position = FuseAttachPos.position;
				Fuse.transform.eulerAngles = FuseAttachPos.eulerAngles;
				
				// A change of firearm clears the cached switch, so the next lookup runs on the new
				// firearm.
				if (Heat.FireArm != Magazine.FireArm && Magazine.FireArm != null)
				{
					Heat.FireArm = Magazine.FireArm;
					_secondarySwitch = null;
				}
				
				if (Heat.FireArm != null && Magazine.FireArm != null)
				{
					if (_secondarySwitch == null)
					{
					_secondarySwitch = Magazine.FireArm.GetComponentInChildren<ClosedBoltSecondarySwitch>();
					}
					if( _secondarySwitch != null)
					{
						// Mode 0 gives 0.04 heat per shot and mode 1 gives 0.2; any other mode
						// keeps the last value.
						if (_secondarySwitch.CurModeIndex == 0)
						{
							Heat.HeatPerShot = 0.04f;
						}
						else if (_secondarySwitch.CurModeIndex == 1)
						{
							Heat.HeatPerShot = 0.2f;
						}
					}
				}	
				
				// Unity runs a coroutine up to its first yield inside StartCoroutine, so its first
				// AddRound happens before the empty check below.
				if (!_loadingRounds)
					StartCoroutine(RegenAmmo());
					
				if (Magazine.HasARound() == false)
				{
					EjectFuse();
					Magazine.m_capacity = 0;
				}
				
			}
			else
			{
				_secondarySwitch = null;
			
			}
		
		}
    }
}
