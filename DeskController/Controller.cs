/*
 * Declares shared enums for axis kinds, input event kinds, input device categories and macro task
 * modes, plus InputUpdateHandler, a callback that receives the device category.
 */
using System.Windows.Forms;
using System.Net.Sockets;

namespace DeskController
{
    public enum SliderType
    {
        x, y, z, Rx, Ry, Rz, slider, dial
    };

    public enum InputType
    {
        KeyDown,
        KeyUp,
        MouseDown,
        MouseUp,
        MouseMove,
        TouchDown,
        TouchUp,
        TouchMove
    };

    public enum InputUpType
    {
        Keyboard,
        Mouse,
        Touch,
        Gamepad,
    }

    public delegate void InputUpdateHandler(InputUpType type);

    public enum MacroTask
    {
        Exclude, Reserve, Immediate
    }

}
