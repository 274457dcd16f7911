/*
 * Four A-scan interaction kinds: zoom, two gates and gain.
 */
using A1207AndroidApp.Controls;
using A1207AndroidApp.Utils;
using Android.Content;
using Android.OS;
using Android.Widget;

namespace A1207AndroidApp.Fragments
{
    public enum AscanInteractionType
    {
        Zoom,
        Gate1,
        Gate2,
        Gain
    }
}
