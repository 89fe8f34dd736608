/*
 * Each frame, shows OnObject when the selected setting has its laser or light on, and shows
 * OffObject only when both are off.
 */
using UnityEngine;
using FistVR;

namespace Dravirix
{
    public class LaserLightOnOffToggleThing : MonoBehaviour
    {
        public LaserLightAttachment Attachment;
        public GameObject OnObject;
        public GameObject OffObject;

        private void Update()
        {
            // With no Attachment or an empty Settings list, both objects keep their last state.
            if (Attachment != null && Attachment.Settings.Count > 0)
            {
                LaserLightSetting setting = Attachment.Settings[Attachment.SettingsIndex];
                bool laserIsOff = setting.LaserMode == LaserAttachmentMode.Off;
                bool lightIsOff = setting.LightMode == LightAttachmentMode.Off;

                if (laserIsOff && lightIsOff)
                {
                    OffObject.SetActive(true);
                    OnObject.SetActive(false);
                }
                else
                {
                    OffObject.SetActive(false);
                    OnObject.SetActive(true);
                }
            }
        }
    }
}
