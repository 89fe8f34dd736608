/*
 * Counts shots while the trigger is held and switches the bolt from fast to default speeds and
 * stiffness once BurstAmount shots have fired. This makes the first shots of each pull cycle fast.
 * A shot is counted as a full-to-empty chamber change between physics steps. Releasing past the
 * reset threshold clears the count and restores the fast values.
 */
using FistVR;
using UnityEngine;

namespace Dravirix
{
	public class AN94BurstSystem : MonoBehaviour
	{
		public ClosedBoltWeapon Weapon;
		private bool wasLoaded;
		public int BurstAmount = 4;
		private int _shotsSoFar = 0;

		public float DefForwardSpeed;
		public float DefRearwardSpeed;
		public float DefStiffness;
		public float FastForwardSpeed;
		public float FastRearwardSpeed;
		public float FastStiffness;

		public void FixedUpdate()
		{

			if (Weapon != null && Weapon.m_hand != null)
			{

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
					Weapon.Bolt.Speed_Forward = FastForwardSpeed;
					Weapon.Bolt.Speed_Rearward = FastRearwardSpeed;
					Weapon.Bolt.SpringStiffness = FastStiffness;
				}
				else
				{
					// With BurstAmount 4, the fourth counted shot switches to the default values
					// for the rest of that pull.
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
