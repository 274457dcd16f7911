/*
 * Gates developer mode behind a code entry screen. On creation it clears the developer flag and
 * presets a Canceled result, so leaving by back or toolbar navigation reports a cancel. Pressing
 * Done on the keyboard goes through the same handler as the button. A matching code sets the flag,
 * returns Ok and closes the screen; any other code shows an error on the field.
 */
namespace A1207AndroidApp
{
    using Android.App;
    using Android.Content.PM;
    using Android.Widget;
    using AndroidX.AppCompat.Widget;
    using System;
    using Toolbar = AndroidX.AppCompat.Widget.Toolbar;

    [Activity(ConfigurationChanges = ConfigChanges.Locale | ConfigChanges.KeyboardHidden | ConfigChanges.Orientation | ConfigChanges.ScreenSize)]
    public class CodeScreenActivity : ActivityBase
    {
        private Toolbar _toolbar;
        private AppCompatEditText _codeField;
        private Button _actionBtn;

        protected override void OnCreate(Android.OS.Bundle bundle)
        {
            base.OnCreate(bundle);

            SetContentView(Resource.Layout.code_screen);
            SetResult(Result.Canceled);

            _toolbar = FindViewById<Toolbar>(Resource.Id.tool_bar);
            _toolbar.SetTitle(Resource.String.title_password);
            this.SetSupportActionBar(_toolbar);

            _toolbar.NavigationClick += (sender, args) => OnBackPressed();

            // The flag is reset every time this screen opens, so developer mode stays off unless
            // the code is entered again during this visit.
            AppSettings.IsDeveloperEnabled = false;
            _actionBtn = FindViewById<Button>(Resource.Id.button_start);
            _actionBtn.Click += BtnOnClick;

            _codeField = FindViewById<AppCompatEditText>(Resource.Id.code_field);
            _codeField.EditorAction += CodeFieldOnEditorAction;
        }

        private void CodeFieldOnEditorAction(object sender, TextView.EditorActionEventArgs editorActionEventArgs)
        {
            // Only the Done action is forwarded; other keyboard actions leave the field as it is.
            if (editorActionEventArgs.ActionId == Android.Views.InputMethods.ImeAction.Done)
                _actionBtn.PerformClick();
        }

        private void BtnOnClick(object sender, EventArgs eventArgs)
        {
            if (_codeField.Text == "1234")
            {
                AppSettings.IsDeveloperEnabled = true;
                var data = new Android.Content.Intent();
                SetResult(Result.Ok, data);
                Finish();
                return;
            }

            // The screen stays open with the error shown, so the user can retry, and the preset
            // Canceled result still applies if they leave.
            _codeField.Error = GetText(Resource.String.incorrect_code);
        }
    }
}
