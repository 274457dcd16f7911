/*
 * Base class for preference screens that writes a debug log line for each main lifecycle callback,
 * tagged with the runtime class name of the concrete fragment. Start-up callbacks log after
 * calling the base, and teardown callbacks log before it.
 */
using Android.OS;

namespace A1207AndroidApp.Fragments
{
    /// <summary>
    /// A base class for all preference fragments.
    /// </summary>
    public abstract class PreferenceFragmentBase : AndroidX.Preference.PreferenceFragmentCompat
    {
        public override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);
            // Class is the runtime class of the actual subclass, so each screen logs under its own
            // name.
            Utils.LogHelper.Debug(Class.SimpleName + " - OnCreate");
        }

        public override void OnStart()
        {
            base.OnStart();
            Utils.LogHelper.Debug(Class.SimpleName + " - OnStart");
        }

        public override void OnResume()
        {
            base.OnResume();
            Utils.LogHelper.Debug(Class.SimpleName + " - OnResume");
        }

        public override void OnPause()
        {
            Utils.LogHelper.Debug(Class.SimpleName + " - OnPause");
            base.OnPause();
        }

        public override void OnStop()
        {
            Utils.LogHelper.Debug(Class.SimpleName + " - OnStop");
            base.OnStop();
        }

        public override void OnDestroy()
        {
            Utils.LogHelper.Debug(Class.SimpleName + " - OnDestroy");
            base.OnDestroy();
        }
    }
}
