/*
 * Moves shells from a held clip into the integrated magazine of a tube-fed or lever-action gun
 * when the clip enters that gun's reload trigger. OnTriggerEnter requires the clip to be in hand
 * and not in a quickbelt slot, the firearm to have no pending clip-eject delay, and the round
 * types to match, then starts a coroutine. The coroutine moves one round every 0.1 seconds until
 * the clip is empty or the magazine is full. _loadingRounds blocks a second coroutine from
 * starting in the meantime.
 */
using System.Collections;
using System.Collections.Generic;
using FistVR;
using UnityEngine;

namespace Dravirix
{
	public class UniversalShotgunSpeedloader : MonoBehaviour
	{
		private FVRFireArm CurrentShotgun;
		private bool _loadingRounds = false;
		private IEnumerator _loadRoutine;
		public FVRFireArmClip Clip;
		
		private void OnTriggerEnter(Collider collider)
		{
			if (Clip != null && Clip.m_hand != null && Clip.QuickbeltSlot == null && (collider != null && collider.gameObject.CompareTag("FVRFireArmMagazineReloadTrigger")))
			{
				FVRFireArmMagazineReloadTrigger reloadTrigger = collider.gameObject.GetComponent<FVRFireArmMagazineReloadTrigger>();
				if (reloadTrigger != null && reloadTrigger.Magazine != null && reloadTrigger.Magazine.IsIntegrated && reloadTrigger.Magazine.FireArm != null && reloadTrigger.Magazine.FireArm.ClipEjectDelay <= 0f)
				{
					
					// Tube-fed shotguns are checked first. A firearm that is neither tube-fed nor
					// lever-action is ignored.
					if (!this._loadingRounds && reloadTrigger.Magazine.FireArm.gameObject.GetComponent<TubeFedShotgun>() != null)
					{
						CurrentShotgun = reloadTrigger.Magazine.FireArm.gameObject.GetComponent<TubeFedShotgun>();
						if (CurrentShotgun.RoundType == this.Clip.RoundType)
						{
							base.StartCoroutine(this._loadRoutine = this.LoadRoundsOneByOne());
						}
					}
					else if (!this._loadingRounds && reloadTrigger.Magazine.FireArm.gameObject.GetComponent<LeverActionFirearm>() != null)
					{
						CurrentShotgun = reloadTrigger.Magazine.FireArm.gameObject.GetComponent<LeverActionFirearm>();
						if (CurrentShotgun.RoundType == this.Clip.RoundType)
						{
							base.StartCoroutine(this._loadRoutine = this.LoadRoundsOneByOne());
						}
					}
				}
			}
		}
		
		private void OnTriggerExit(Collider collider)
		{
			if (this._loadRoutine != null) base.StopCoroutine(this._loadRoutine);
			this._loadingRounds = false;
		}
		
		private IEnumerator LoadRoundsOneByOne()
		{
			this._loadingRounds = true;
			// Each round's class is taken from the clip and carried into the magazine. For
			// example, with 5 rounds in the clip and 2 free slots, two rounds move over about 0.2
			// seconds and three stay in the clip.
			while (this.Clip.HasARound() && !this.CurrentShotgun.Magazine.IsFull())
			{
				if (!CurrentShotgun.Magazine.IsFull() && Clip.HasARound())
				{
					FireArmRoundClass roundClass = this.Clip.RemoveRoundReturnClass();
					SM.PlayGenericSound(this.Clip.LoadFromClipToMag, this.CurrentShotgun.transform.position);
					this.CurrentShotgun.Magazine.AddRound(roundClass, false, true);
				}
				else
				{
					SM.PlayGenericSound(this.Clip.RemoveClip, this.CurrentShotgun.transform.position);
				}
				yield return new WaitForSeconds(0.1f);
			}
			this._loadingRounds = false;
			yield break;
		}
	}
}
