/*
 * Shows Base's rotation in DispText as whole degrees each physics step, folding angles past 180 so
 * that 350 reads as 10; with UseXZAngle the larger of the folded X and Z is shown, otherwise Z.
 */
using UnityEngine;
using UnityEngine.UI;

namespace Dravirix
{
    public class DispAngle : MonoBehaviour
    {

        public Transform Base;
        public Text DispText;
        public bool UseXZAngle;
  
            private void FixedUpdate()
            {
            if (Base != null)
            {
                float lidZAngle = Base.eulerAngles.z > 180f ? -Base.eulerAngles.z + 360 : Base.eulerAngles.z;
                float lidXAngle = Base.eulerAngles.x > 180f ? -Base.eulerAngles.x + 360 : Base.eulerAngles.x;

                    var text = UseXZAngle && lidXAngle >= lidZAngle ? lidXAngle.ToString("f0") : lidZAngle.ToString("f0");

                    DispText.text = text;
            }
            }
    }
}
