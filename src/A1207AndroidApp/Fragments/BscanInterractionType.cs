/*
 * Two B-scan interaction kinds, zoom and cursor, numbered 0 and 1.
 */
using A1207AndroidApp.Controls;
using A1207AndroidApp.Utils;
using Android.Content;
using Android.OS;
using Android.Runtime;
using Android.Views;
using Android.Widget;
using AndroidX.Fragment.App;

namespace A1207AndroidApp.Fragments
{
    public enum BscanInterractionType
    {
        Zoom,
        Cursor
    }
}
