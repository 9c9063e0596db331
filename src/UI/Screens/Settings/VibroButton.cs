/*
 * Plain switch button whose on/off state is only visual and is not saved.
 */
using Tools;

namespace UI.Screens.Settings
{
    public class VibroButton : SwitchButton
    {
    }
}
