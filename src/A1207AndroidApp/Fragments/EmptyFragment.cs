/*
 * Shows a fixed layout with no behaviour of its own, inflating it without attaching it to the
 * container so the fragment manager can attach it later.
 */
using Android.OS;
using Android.Views;
using Android.Widget;

namespace A1207AndroidApp.Fragments
{
    public class EmptyFragment : FragmentBase
    {
        public override View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
        {
            return inflater.Inflate(Resource.Layout.Fragment_Empty, container, false);
         }
    }
}
