/*
 * Defines a form part whose only added behaviour is tagging its type as touchpad.
 */
using System.Windows.Forms;

namespace Studio
{
    public class TouchpadParts : PartsOnForm
    {
        public TouchpadParts()
        {
            // The type field is inherited and set once, when the part is constructed.
            type = PartsType.TouchPad;
        }
    }
}
