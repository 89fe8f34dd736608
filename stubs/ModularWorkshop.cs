// Replacement for ModularWorkshop's part interface: the workshop hands each attached part that
// implements it the firearm it now sits on.
using FistVR;

namespace ModularWorkshop
{
    public interface IPartFireArmRequirement
    {
        FVRFireArm FireArm { set; }
    }
}
