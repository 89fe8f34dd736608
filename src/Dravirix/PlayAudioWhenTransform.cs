/*
 * Watches one local transform component of another object and plays a start or stop clip when that
 * value equals one of two configured numbers. Update reads the chosen axis of the position, Euler
 * rotation, scale or quaternion into observationpoint, then compares it with StopOfObservation and
 * StartOfObservation. Two flags latch each clip so it plays once per arrival, and reaching one end
 * re-arms the clip of the other end.
 */
using System;
using UnityEngine;
using UnityEngine.Events;
namespace Dravirix
{
	public class PlayAudioWhenTransform : MonoBehaviour
	{
		[Header("Object Being Observed")]
		public GameObject ObservedObject;
		/// <summary>
		/// The enum value is cast to a component index from 0 to 3. Index 3 (w) is valid only for
		/// the quaternion types, because Vector3 indexing accepts 0 to 2.
		/// </summary>
		public enum dirtype {x,y,z,w}
		public dirtype DirectionOfObservation;
		
		public enum transformtype {position,rotation,scale,quaternion,quaternionPresentedEuler}
		public transformtype TransformationTypeOfObservedObject;

		[HideInInspector]
		public float observationpoint;
		
		public float StartOfObservation;
		public float StopOfObservation;

		public bool _hasPlayedStartAudio = false;
		public bool _hasPlayedStopAudio = false;


		[Header("Audio")]
        public AudioClip AudioClipsStartOfObservation;
		public AudioClip AudioClipsStopOfObservation;
        public AudioSource AudioSource;
		
		[HideInInspector]
		public bool _isObservedObjectNotNull;

		public void Start()
		{
			// This check runs once, so an object assigned after Start is never read. While the
			// check is false, observationpoint keeps its last value.
			_isObservedObjectNotNull = ObservedObject != null;
			_hasPlayedStartAudio = false;
			_hasPlayedStopAudio = false;
		}

		public void Update()
		{
			if (_isObservedObjectNotNull == true)
			{
				switch(TransformationTypeOfObservedObject)
				{
					case transformtype.position:
						observationpoint = ObservedObject.transform.localPosition[(int)DirectionOfObservation];
						break;
					
					case transformtype.rotation:
						observationpoint = ObservedObject.transform.localEulerAngles[(int)DirectionOfObservation];
						break;
					
					case transformtype.scale:
						observationpoint = ObservedObject.transform.localScale[(int)DirectionOfObservation];
						break;
						
					case transformtype.quaternion:
						observationpoint = ObservedObject.transform.localRotation[(int)DirectionOfObservation];
						break;
						
					case transformtype.quaternionPresentedEuler:
						observationpoint = ObservedObject.transform.localRotation[(int)DirectionOfObservation] * 180;
						break;
				}
			}
		
            // The comparison is exact. A value that stops at 0.05 matches a StopOfObservation of
            // 0.05, but 0.0499 does not.
            if(observationpoint == StopOfObservation)
            {
                _hasPlayedStartAudio = false;

				if(_hasPlayedStopAudio != true)
				{
					AudioSource.clip = AudioClipsStopOfObservation;
					if (!AudioSource.isPlaying)
					{
						// PlayOneShot plays at 0.4 volume and is skipped while the source is busy.
						// The stop flag is still set below, so a skipped clip is not retried.
						AudioSource.PlayOneShot(AudioClipsStopOfObservation, 0.4f);
					}
				}
				
				_hasPlayedStopAudio = true;
				
            }

            if(observationpoint == StartOfObservation)
            {
				_hasPlayedStopAudio = false;
				
				if(_hasPlayedStartAudio != true)
				{
					AudioSource.clip = AudioClipsStartOfObservation;
					if (!AudioSource.isPlaying)
					{
						AudioSource.PlayOneShot(AudioClipsStartOfObservation, 0.4f);
					}
					
					_hasPlayedStartAudio = true;
				}
            }





		}



	}
}
