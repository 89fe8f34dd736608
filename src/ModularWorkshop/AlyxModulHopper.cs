/*
 * A hopper on a handgun pulls rounds one at a time from the inserted magazine while the slide is
 * locked open and not held. Once that magazine is empty, it feeds the chamber from its internal
 * count. Each physics step it clamps the count and updates the visible round objects and the AnimS
 * blend. It then tracks the gun's current magazine in Mag before feeding and grabbing. Gun is set
 * only through the FireArm setter, and until then nothing is fed or grabbed.
 */
using UnityEngine;
using FistVR;
using System.Collections.Generic;

namespace ModularWorkshop
{
    public class AlyxModulHopper : MonoBehaviour, IPartFireArmRequirement
    {
        public GameObject ObjectWhenEmpty;
        public List<GameObject> Objects;
        public Handgun Gun;
        public List<FireArmRoundClass> curClasses;
        public FVRFireArmMagazine Mag;
        public FireArmRoundClass curClass;
        public Animator AnimG;
        public Animator AnimS;
        public float ScrollValue;
        public float ScrollSpeed;
        public GameObject bullet1;
        public GameObject bullet2;
        public AudioEvent clip;
        public AudioEvent Completeclip;
        public float grabcd = 0;
        public float cd = 0.1f;
        public int HopperCapacity = 10;
        public int curNumber = 0;
        public bool isFull = false;
        public bool isLoading = false;
        public bool chamber = false;

        void Start()
        {

        }

        /// <summary>
        /// Only a Handgun is kept. Null or any other firearm leaves Gun unchanged.
        /// </summary>
        public FVRFireArm FireArm
        {
            set
            {
                if (value != null)
                {
                    Handgun f = value as Handgun;
                    if (f != null)
                    {
                        Gun = f;
                    }
                }
            }
        }
        public void FixedUpdate()
        {
            // The completion chirp plays once on reaching capacity. isFull rearms when the count
            // drops below capacity.
            if (curNumber >= HopperCapacity)
            {
                if (!isFull)
                {
                    SM.PlayCoreSound(FVRPooledAudioType.UIChirp, Completeclip, transform.position);
                    isFull = true;
                }
            }
            else if (curNumber < HopperCapacity)
            {
                isFull = false;
            }
            curNumber = Mathf.Clamp(curNumber, 0, HopperCapacity);
            SetEnabledObjects(curNumber);
            // Each round adds a tenth to the blend, so 4 rounds give 0.4. A count of 10 or more
            // gives 1.
            ScrollValue = curNumber * 0.1f;
            ScrollValue = Mathf.Clamp(ScrollValue, 0, 1);
            AnimS.SetFloat("Blend", ScrollValue);
            if (Gun != null)
            {
                // Mag mirrors the gun's current magazine and becomes null when the magazine is
                // removed.
                if (Gun.Magazine != null)
                {
                    Mag = Gun.Magazine;
                }
                else if (Gun.Magazine == null)
                {
                    if (Mag != null)
                    {
                        Mag = null;
                    }
                }
                if (Mag != null)
                {
                    // Feeding from the hopper starts only once the magazine has no rounds.
                    if (Mag.m_numRounds <= 0)
                    {
                        if (curNumber > 0)
                        {
                            Gun.DropSlideRelease();
                            // A round is taken from the count whenever the chamber is empty and
                            // the slide is behind or forward of the lock value. The chamber flag
                            // then keeps autochambering until the slide returns forward or the
                            // chamber fills.
                            if (!Gun.Chamber.IsFull && Gun.Slide.m_slideZ_current != Gun.Slide.m_slideZ_lock)
                            {
                                curNumber--;
                                chamber = true;
                                SM.PlayCoreSound(FVRPooledAudioType.UIChirp, clip, transform.position);
                                AnimG.SetTrigger("Load");
                            }
                            if (chamber)
                            {
                                // The class is read from the slot the taken round was stored in,
                                // one above the count after the decrement.
                                Gun.Chamber.Autochamber(curClasses[curNumber + 1]);
                            }
                        }
                    }
                }
                // A forward slide or a full chamber ends a feed by clearing the flag.
                if (Gun.Slide.CurPos == HandgunSlide.SlidePos.Forward || Gun.Chamber.IsFull)
                {
                    chamber = false;
                    Gun.DropSlideRelease();
                }
            }
            else if (Gun == null)
            {
                Mag = null;
            }
            // Mag is cleared whenever Gun is null, so Gun is set inside this block.
            if (Mag != null)
            {
                if (Gun.IsSlideLockUp && Gun.Slide.m_hand == null)
                {
                    if (Mag.m_numRounds > 0 && curNumber < HopperCapacity)
                    {
                        if (Mag.LoadedRounds[0] != null)
                        {
                            // The countdown only runs while every grab condition holds. With cd at
                            // 0.1, at most one round is taken per 0.1 s, so 10 rounds take about
                            // one second.
                            grabcd -= Time.deltaTime;
                            if (grabcd <= 0)
                            {
                                SM.PlayCoreSound(FVRPooledAudioType.UIChirp, clip, transform.position);
                                AnimG.SetTrigger("Grab");
                                // The round always comes from the front of LoadedRounds.
                                curClass = Mag.LoadedRounds[0].LR_Class;
                                Mag.RemoveRound(0);
                                curNumber++;
                                // The class is stored at the count after the increment, so
                                // curClasses needs HopperCapacity + 1 entries.
                                curClasses[curNumber] = curClass;
                                grabcd = cd;
                            }
                        }
                    }
                }
            }
            // Both bullet objects show whenever the hopper holds any round.
            if (curNumber <= 0)
            {
                bullet1.SetActive(false);
                bullet2.SetActive(false);
            }
            else if (curNumber > 0)
            {
                bullet1.SetActive(true);
                bullet2.SetActive(true);
            }
        }
        /// <summary>
        /// Hides every object and then shows the first amt of them. For example, amt 3 with 5
        /// objects shows indices 0 to 2. ObjectWhenEmpty shows only when amt is 0.
        /// </summary>
        public void SetEnabledObjects(int amt)
        {
            amt = Mathf.Clamp(amt, 0, Objects.Count);
            for (int i = 0; i < Objects.Count; i++)
            {
                Objects[i].SetActive(false);
                ObjectWhenEmpty.SetActive(amt == 0);
            }
            for (int i = 0; i < Objects.Count; i++)
            {
                if (i < amt)
                {
                    Objects[i].SetActive(true);
                }
            }
        }
    }
}
