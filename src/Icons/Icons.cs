/*
 * Labels and buttons whose constructors only set a fixed symbol as Text, so a page can place each
 * one by its type without giving it text.
 */
using Xamarin.Forms;

namespace SolriLia.Apps.Icons
{
    public class LockLabel : Label
    {
        public LockLabel() { Text = "🔒"; }
    }

    public class InfoCircleLabel : Label
    {
        public InfoCircleLabel() { Text = "ⓘ"; }
    }

    public class BackButton : Button
    {
        public BackButton() { Text = "◀"; }
    }

    public class ForwardButton : Button
    {
        public ForwardButton() { Text = "▶"; }
    }

    public class HomeButton : Button
    {
        public HomeButton() { Text = "⌂"; }
    }

    public class SettingsButton : Button
    {
        public SettingsButton() { Text = "⚙"; }
    }
}
