/*
 * Spins a barrel model and plays a spin sound while the trigger is pressed on a loaded chamber.
 * After release the barrels coast down to rest. It also applies burst timing: the bolt uses fast
 * values for the first BurstAmount shots of a pull and default values after that. On release it
 * zeroes the bolt speeds and stiffness when the magazine is empty. It restores the fast values
 * whenever the chamber is full.
 */
using FistVR;
using H3VRUtils;
using UnityEngine;

namespace Dravirix
{
	public class ARX51BarrelSystem : MonoBehaviour
	{
		public ClosedBoltWeapon Weapon;
		public GameObject SpinningBarrels;
		private bool wasLoaded;
		public int BurstAmount = 4;
		private int _shotsSoFar = 0;

		/// <summary>
		/// Both values are in degrees, because the spin speed times deltaTime is passed to Rotate
		/// each step.
		/// </summary>
		public float SpinRate;
		public float DecelerationRate = 0.5f;
		private float currentSpinSpeed = 0f;

		public float DefForwardSpeed;
		public float DefRearwardSpeed;
		public float DefStiffness;
		public float FastForwardSpeed;
		public float FastRearwardSpeed;
		public float FastStiffness;

		public AudioSource SpinnySounds;
		private bool TriggerPulled = false;

		public cullOnZLoc.dirType DirectionOfSpin;

		public void FixedUpdate()
		{
			if (Weapon != null && Weapon.m_hand != null)
			{
				if (Weapon.m_triggerFloat >= Weapon.TriggerResetThreshold && Weapon.Chamber.IsFull)
				{
					if (!TriggerPulled)
					{
						TriggerPulled = true;
					}
					// Each step the trigger is held with a loaded chamber, the speed returns to
					// full SpinRate; the spin sound restarts only once it has ended.
					currentSpinSpeed = SpinRate;
					if (!SpinnySounds.isPlaying) SpinnySounds.Play();
				}
				else if (TriggerPulled)
				{
					TriggerPulled = false;
				}

				if (!TriggerPulled)
				{
					if (currentSpinSpeed > 0f)
					{
						// The slowdown is linear and clamped at zero, so the barrels never
						// reverse. For example, SpinRate 90 with DecelerationRate 30 comes to rest
						// in 3 seconds.
						currentSpinSpeed -= DecelerationRate * Time.deltaTime;
						if (currentSpinSpeed < 0f)
						{
							currentSpinSpeed = 0f;
						}
					}
				}

				// Apply the spin around the chosen axis
				if (currentSpinSpeed > 0 && SpinningBarrels != null)
				{
					Vector3 rotationDirection = Vector3.zero;

					switch (DirectionOfSpin)
					{
						case cullOnZLoc.dirType.X:
							rotationDirection.x = currentSpinSpeed * Time.deltaTime;
							break;
						case cullOnZLoc.dirType.Y:
							rotationDirection.y = currentSpinSpeed * Time.deltaTime;
							break;
						case cullOnZLoc.dirType.Z:
							rotationDirection.z = currentSpinSpeed * Time.deltaTime;
							break;
						default:
							Debug.LogWarning("Invalid DirectionOfSpin value!");
							break;
					}

					// Rotate with a Vector3 turns the barrels in their local space around the
					// chosen axis.
					SpinningBarrels.transform.Rotate(rotationDirection);
				}
				// A shot is a chamber that was full last step and is empty now.
				if (wasLoaded)
				{

					if (!Weapon.Chamber.IsFull)
					{
						_shotsSoFar++;
					}
				}
				wasLoaded = Weapon.Chamber.IsFull;
				if (Weapon.m_triggerFloat <= Weapon.TriggerResetThreshold)
				{
					_shotsSoFar = 0;

					if (Weapon.Magazine != null && !Weapon.Magazine.HasARound())
					{
						Weapon.Bolt.Speed_Forward = 0;
						Weapon.Bolt.Speed_Rearward = 0;
						Weapon.Bolt.SpringStiffness = 0;
					}
					// This check comes after the empty-magazine case, so a chambered round still
					// gets the fast values when the magazine is empty.
					if (Weapon.Chamber.IsFull)
					{

						Weapon.Bolt.Speed_Forward = FastForwardSpeed;
						Weapon.Bolt.Speed_Rearward = FastRearwardSpeed;
						Weapon.Bolt.SpringStiffness = FastStiffness;
					}
				}
				else
				{
					// Fast values are applied every step the trigger is held. They are overridden
					// by the default values once BurstAmount shots have been counted.
					Weapon.Bolt.Speed_Forward = FastForwardSpeed;
					Weapon.Bolt.Speed_Rearward = FastRearwardSpeed;
					Weapon.Bolt.SpringStiffness = FastStiffness;
					if (_shotsSoFar >= BurstAmount)
					{
						Weapon.Bolt.Speed_Forward = DefForwardSpeed;
						Weapon.Bolt.Speed_Rearward = DefRearwardSpeed;
						Weapon.Bolt.SpringStiffness = DefStiffness;
					}
					if (Weapon.m_triggerFloat <= Weapon.TriggerResetThreshold)
						_shotsSoFar = 0;
				}
			}
		}
	}
}
