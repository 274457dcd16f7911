/*
 * Runs the settings screen. It builds preferences from XML, shows summaries for version, sound
 * velocity, gain, A-scan length, B-scan speed and debug data, and forwards changes to the device
 * service. OnCreatePreferences looks up and wires the preference objects. OnResume registers the
 * change listener and runs Init, which copies AppSettings back into the widgets, and OnPause
 * unregisters the listener. Velocity and debug-data clicks start activities whose results return
 * through OnActivityResult under request codes 5 and 9, and code 8 returns from the developer code
 * screen. The seventh tap on the version entry reveals the hidden developer category.
 */
using A1207AndroidApp.Utils;

using Android.App;
using Android.Content;
using Android.Content.PM;

using Android.OS;
using Android.Views;
using Android.Widget;

using AndroidX.Preference;

using Environment	= Android.OS.Environment;

using A1207AndroidApp.Activities;
using A1207AndroidApp.Controls;

using Packet = A1207AndroidApp.Communication.Packet;

namespace A1207AndroidApp.Fragments
{
	public class SettingsFragment : PreferenceFragmentBase, ISharedPreferencesOnSharedPreferenceChangeListener
	{
		// -------------------------------------------------------------------

		protected	const int MAX_CLICKS		= 7;

		/// <summary>
		/// Counts taps on the version entry and is never reset. Only the tap that makes it exactly
		/// 7 acts; later taps all return early.
		/// </summary>
		private	int					_clicks						= 0;
		/// <summary>
		/// The category object is kept even after it is removed from the screen, so it can be added
		/// back later.
		/// </summary>
		private	PreferenceCategory	_developerCategory			= null;
		private	Preference			_versionPreference			= null;
		private	Preference			_soundSpeedPreference		= null;
		private	PreferenceValueUnit	_gainPreference				= null;
		private	PreferenceLengthValueUnit	_ascanLengthPreference			= null;
		
		private	ListPreference		_bscanSpeedPreference		= null;
		private	Preference			_debugDataPreference		= null;

		// -------------------------------------------------------------------


		public override void OnViewCreated(View view, Bundle savedInstanceState)
		{
			// Init is also called from OnResume. This call covers a view that is created while
			// already visible.
			if(UserVisibleHint)
				Init();
      base.OnViewCreated(view, savedInstanceState);
		}



		public override void OnCreatePreferences(Bundle savedInstanceState, string rootKey)
		{
			// while we going for write and load _all_ of settings in this method, we need to exclude this reaction
			SettingsHelper.SetBoolean("set_preferences_init", true);

			AddPreferencesFromResource(Resource.Xml.preferences);

			SettingsHelper.SetBoolean("set_preferences_init", false);

			_versionPreference	= FindPreference("pref_version");
			_versionPreference.PreferenceClick += OnVersionPreferenceClick;
			SetVersionSummary();
			
			_soundSpeedPreference	= FindPreference("pref_velocity");
			_soundSpeedPreference.PreferenceClick	+= OnVelocityPreferenceClick;
			SetSoundSpeedSummary(AppSettings.Velocity);


			// These casts require the XML to declare the matching custom preference types. Gain is
			// labelled with the dB string.
			_gainPreference		= (PreferenceValueUnit)FindPreference("pref_gain");
			_gainPreference.UnitId	= Resource.String.sDb;
			
			_ascanLengthPreference	= (PreferenceLengthValueUnit)FindPreference("pref_ascan_length");
			_ascanLengthPreference.UpdateSummary();

			_bscanSpeedPreference	= (ListPreference)FindPreference("pref_bscan_speed");
			UpdateBscanSpeedEntries();

			_debugDataPreference	= FindPreference("pref_debug_data");
			_debugDataPreference.PreferenceClick	+= OnDebugDataPreferenceClick;
			SetDebugDataSummary();

			_developerCategory	= (PreferenceCategory)FindPreference("pref_section_developer");


			// The developer category stays hidden until the version-tap sequence has set the
			// visibility flag.
			if(!AppSettings.IsDeveloperPreferencesVisible)
				PreferenceScreen.RemovePreference(_developerCategory);
		}


		public override void OnResume()
		{
			base.OnResume();
			// The listener is active only between OnResume and OnPause. Changes made while paused
			// are not forwarded to the service.
			PreferenceScreen.SharedPreferences.RegisterOnSharedPreferenceChangeListener(this);
			Init();
		}


		public override void OnPause()
		{
			PreferenceScreen.SharedPreferences.UnregisterOnSharedPreferenceChangeListener(this);
			base.OnPause();
		}

		//------------------------------------------------------------
		#region Result triggers
		//------------------------------------------------------------

		public override void OnActivityResult(int requestCode, int resultCode, Intent data)
		{
			switch(requestCode)
			{
				// Returning from the speed list re-reads the velocity whatever the result code,
				// and pushes it to the device when connected.
				case 5:
					SetSoundSpeedSummary(AppSettings.Velocity);
					if(ApplicationCore.IsServiceConnected)
						ApplicationCore.Service.SendParameters();
					break;

				case 9:

					// This is the document picker's result. Nothing happens on cancel or when no
					// intent data comes back.
					if(resultCode == (int)Result.Ok)
					{
						if(data != null)
						{
							var uri = data.Data;
							var path = uri.Path;

							// Only the text after the last colon is kept and appended to the
							// external storage root. For example, a path ending in ":Data/scan"
							// becomes the storage root followed by "/Data/scan".
							var pathParts = path.Split(':');
							var file = pathParts.Length > 0 ? pathParts[pathParts.Length - 1] : uri.Path;

							var storageDir = Environment.ExternalStorageDirectory.AbsolutePath;
							var filename = storageDir + "/" + file;

							System.IO.FileInfo fileInfo = new System.IO.FileInfo(filename);
							// Only files with the packet extension are tried. A file is stored as
							// debug data only if it parses with a non-empty raw vector; a parse
							// error shows a toast, and an empty vector is ignored silently.
							if(fileInfo.Extension == FileHelper.PACKET_FILE_EXTENSION)
							{
                try
                {
                  var buffer = System.IO.File.ReadAllBytes(filename);
                  var packet = Packet.CreateFromBytes(buffer);

                  if (packet.RawVectorLength > 0)
                  {
                    SettingsHelper.SetString("pref_debug_data", filename);
                    SetDebugDataSummary();
                  }
                }
                catch (System.Exception ex)
                {
                  Toast.MakeText(Activity, Resource.String.dialog_seems_corrupted, ToastLength.Short).Show();
                  LogHelper.Error(ex.Message);
                }
							}
							else
								Toast.MakeText(Activity, Resource.String.dialog_bad_load_message, ToastLength.Short).Show();
						}
					}
					break;

				// Returning from the code screen sets the switch from AppSettings, whatever the
				// result code.
				case 8:
					var prefSwitch = (SwitchPreference)PreferenceScreen.FindPreference("pref_developer_enabled");
					prefSwitch.Checked = AppSettings.IsDeveloperEnabled;
					break;
			}
			base.OnActivityResult(requestCode, resultCode, data);
		}



		public void OnSharedPreferenceChanged(ISharedPreferences sharedPreferences, string key)
		{
			// Read even when disconnected, but used only after the IsServiceConnected checks.
			var service	= ApplicationCore.Service;

			switch(key)
			{
				case "pref_app_language":
					// A language change applies the locale, then recreates the activity so the UI
					// reloads with it.
					LocaleHelper.ApplyLocale(Activity);
					Activity.Recreate();
					break;

				case "pref_measure_unit":
					// The speed summary, A-scan length summary and B-scan entries all depend on
					// the unit, so they are refreshed together.
					SetSoundSpeedSummary(AppSettings.Velocity);
					_ascanLengthPreference.UpdateSummary();
					UpdateBscanSpeedEntries();
					if(ApplicationCore.IsServiceConnected)
						service.SendParameters();
					break;

				case "pref_ascan_length":
					_ascanLengthPreference.UpdateSummary();
					break;

				case "pref_gain":
					if(ApplicationCore.IsServiceConnected)
						service.SendParameters();
					break;

				case "pref_tact_mode":
					if(ApplicationCore.IsServiceConnected)
						service.SendParameters();
					break;


				case "pref_developer_enabled":
				{
					// Turning developer mode on opens the code screen, and result 8 later syncs
					// the switch. Turning it off unchecks the debug and device-result switches. If
					// the debug switch was on, that change comes back through this listener as
					// pref_debug_enabled.
					if(AppSettings.IsDeveloperEnabled)
					{
						var intent = new Intent(Activity, typeof(CodeScreenActivity));
						StartActivityForResult(intent, 8);
					}
					else
					{
						var debug					= (SwitchPreference)FindPreference("pref_debug_enabled");
						debug.Checked				= false;
						var showDevResult				= (SwitchPreference)FindPreference("pref_show_device_result");
						showDevResult.Checked			= false;
					}
				}
					break;

				case "pref_debug_enabled":
				{
					// Assumes the host activity is MainActivity. Entering debug mode stops live
					// measuring, and leaving it restarts it.
					var activity = (MainActivity)Activity;

					if(AppSettings.IsDebugEnabled)
						activity.CancelMeasuring();
					else
						activity.StartMeasuring();
				}
					break;
			}
		}
    
    //------------------------------------------------------------
    #endregion
    //------------------------------------------------------------

    
    public void Init()
		{
      MiscHelper.CancelBluetoothDiscovering(Context);
      UpdateSharedPreferences();
		}



		// Read parameters from real settings and apply to GUI

		protected void UpdateSharedPreferences()
		{
			// Before OnCreatePreferences has run, the preference fields are null. Then only the
			// guarded speed summary is attempted and the rest returns early.
			SetSoundSpeedSummary(AppSettings.Velocity);

			if(_gainPreference == null)
				return;

			_gainPreference.Text	= AppSettings.Gain.ToString() ?? "";

			var measureUnit	= (ListPreference)FindPreference("pref_measure_unit");
			// Enums are stored as their integer value in text form, matching the list preferences'
			// entry values.
			measureUnit.Value		= ((int)AppSettings.Unit).ToString();

			var tactMode	= (ListPreference)FindPreference("pref_tact_mode");
			tactMode.Value			= ((int)AppSettings.Mode).ToString();
		}

		//------------------------------------------------------------
		// Private

		protected void SetVersionSummary()
		{
			if(_versionPreference == null)
				return;

			// Shown when the package lookup fails.
			string packageVersionName = "0.0.0";

			try {
				packageVersionName = Context.PackageManager.GetPackageInfo(Context.PackageName, 0).VersionName;

			} catch (PackageManager.NameNotFoundException ex)
			{
				LogHelper.Error(ex.Message);
			}

			_versionPreference.Summary = packageVersionName;
		}



		protected	void SetSoundSpeedSummary(double speed)
		{
			if(_soundSpeedPreference == null)
				return;

			_soundSpeedPreference.Summary = MathHelper.FormatSpeedAuto(speed, AppSettings.Unit) + " " + GuiHelper.GetSpeedUnitText(this, AppSettings.Unit);
		}


		protected	void SetDebugDataSummary()
		{
			if(_debugDataPreference == null)
				return;

			string debugPathFull	= SettingsHelper.GetString("pref_debug_data", "");
			// The external storage root is stripped so the summary shows only the relative path.
			string debugPathShort	= debugPathFull.Replace(Android.OS.Environment.ExternalStorageDirectory.AbsolutePath, "");

			_debugDataPreference.Summary = debugPathShort;
		}

		protected	void UpdateBscanSpeedEntries()
		{
			if(_bscanSpeedPreference == null)
				return;

			// Only the displayed entries change with the unit. The entry values stay the same, so
			// the stored choice carries across unit changes.
			if(AppSettings.Unit == MeasureUnit.Mm)
				_bscanSpeedPreference.SetEntries(Resource.Array.bscan_modes_mm);

			if(AppSettings.Unit == MeasureUnit.Inch)
				_bscanSpeedPreference.SetEntries(Resource.Array.bscan_modes_inch);
		}
		//------------------------------------------------------------
		#region Event handlers
		//------------------------------------------------------------

		private void OnVelocityPreferenceClick(object sender, Preference.PreferenceClickEventArgs e)
		{
			var intent = new Intent(Activity, typeof(SpeedListActivity));
			StartActivityForResult(intent, 5);
		}


		// ReSharper disable once UnusedParameter.Local
		private void OnVersionPreferenceClick(object sender, Preference.PreferenceClickEventArgs preferenceClickEventArgs)
		{
			// Acts only on the tap that brings the count to exactly MAX_CLICKS, and only if the
			// category is not already visible.
			if(++_clicks != MAX_CLICKS || AppSettings.IsDeveloperPreferencesVisible)
				return;

			AppSettings.IsDeveloperPreferencesVisible = true;
			PreferenceScreen.AddPreference(_developerCategory);
		}


		private void OnDebugDataPreferenceClick(object sender, Preference.PreferenceClickEventArgs e)
		{
			// Opens the system document picker for openable binary files. The chosen file returns
			// under request code 9.
			var intent	= new Intent(Intent.ActionOpenDocument);
			intent.AddCategory(Intent.CategoryOpenable);
			intent.SetType("application/octet-stream");
			StartActivityForResult(intent, 9);
		}

		//------------------------------------------------------------
		#endregion
		//------------------------------------------------------------
	}
}
