// FragmentBase.cs
//

using System;

using A1207AndroidApp.Communication;
using A1207AndroidApp.Measures;
using A1207AndroidApp.Utils;

using Android.OS;
using Android.Views;
using Android.Widget;

using AndroidX.Fragment.App;


namespace A1207AndroidApp.Fragments
{
	public abstract class FragmentBase : Fragment
	{
		/// <summary>
		/// Set from the packet by MeasureTick and reset to 0 in OnCreate. SaveAscanMeasurement
		/// stores it as the value of the saved cell.
		/// </summary>
		protected double Thickness = 0;
		// ReSharper disable once InconsistentNaming
		protected Packet Packet                 = null;
		protected MeasureUnit CurrentUnit       = MeasureUnit.Mm;
		protected TactMode CurrentMode          = TactMode.Auto;
		protected bool IsDebug                  = false;

	  protected Vibrator _vibrator              = null;
	  /// <summary>
	  /// The vibrator service is looked up on first use and then cached. This needs Activity to be
	  /// attached, and OnStop relies on that too.
	  /// </summary>
	  protected Vibrator Vibrator => _vibrator ?? (_vibrator = (Vibrator)Activity.GetSystemService(Android.Content.Context.VibratorService)); // if _vibrator = null, assign to _vibrator Activity.GetSystemService(VibratorService) and return it

	  /// <summary>
	  /// Persisted under "set_measure_enabled". Init reloads it, using the current value as the
	  /// default when nothing is stored.
	  /// </summary>
	  public bool MeasureEnabled { get; set; }              = true;
    
    #region Lifecycle
    

		public override void OnCreate(Bundle savedInstanceState)
		{
      base.OnCreate(savedInstanceState);

			LogHelper.Debug($"{Class.SimpleName} - OnCreate");
			Thickness = 0;
		}


		// Fragment's UI may be partially or fully created here and can be accessed
		public override void OnActivityCreated(Bundle savedInstanceState)
		{
			// Init runs here only for the visible fragment. Hidden fragments stay uninitialised
			// until Init is called some other way.
			if(UserVisibleHint)
				Init();

			base.OnActivityCreated(savedInstanceState);
		}

    
		public override void OnStart()
		{
      base.OnStart();
      LogHelper.Debug($"{Class.SimpleName} - OnStart");
		}

    
		public override void OnResume()
		{
      base.OnResume();
			LogHelper.Debug($"{Class.SimpleName} - OnResume");
		}

    
		public override void OnPause()
		{
      LogHelper.Debug($"{Class.SimpleName} - OnPause");
			base.OnPause();
		}

    
		public override void OnStop()
		{
			LogHelper.Debug($"{Class.SimpleName} - OnStop");
			// Stops any vibration started by PerformVibrate. If nothing vibrated earlier, this is
			// where the service is first fetched.
			Vibrator.Cancel();
			base.OnStop();
		}

    
		public override void OnDestroy()
		{
			LogHelper.Debug($"{Class.SimpleName} - OnDestroy");
			base.OnDestroy();
		}
    
    #endregion



		/// <summary>
		/// Copies settings into the fields, loads the debug packet and hooks the long-click
		/// handler, then calls AfterInit to refresh the GUI. ToggleMode and ToggleUnit call it
		/// again after changing settings.
		/// </summary>
		public void Init()
		{
			MiscHelper.CancelBluetoothDiscovering(Context);

			MeasureEnabled	= SettingsHelper.GetBoolean("set_measure_enabled", MeasureEnabled);

			IsDebug		= AppSettings.IsDebugEnabled;
			CurrentUnit	= AppSettings.Unit;
			CurrentMode	= AppSettings.Mode;

      string path = string.Empty;
			// In debug mode, the file named by pref_debug_data becomes the packet and the mode is
			// forced to Manual. If the path is empty or the file is missing, Packet keeps whatever
			// it held before.
			if(IsDebug)
			{
				path = SettingsHelper.GetString("pref_debug_data", "");

        if (!string.IsNullOrEmpty(path) && System.IO.File.Exists(path))
        {
          var data = System.IO.File.ReadAllBytes(path);
          Packet = Packet.CreateFromBytes(data);
          CurrentMode = TactMode.Manual;
        }
			}
			else
				Packet = null;


      var ascanValue = View?.FindViewById<TextView>(Resource.Id.ascan_value);
      if (ascanValue != null)
			{
				// Init can run many times. Removing the handler before adding it keeps exactly one
				// subscription, because delegates built from the same method and instance compare
				// equal.
				ascanValue.LongClick	-= new EventHandler<View.LongClickEventArgs>(AscanValueOnLongClick);
				ascanValue.LongClick	+= new EventHandler<View.LongClickEventArgs>(AscanValueOnLongClick);
			}

			AfterInit();
		}


		public virtual void MeasureStart()
		{
			MeasureEnabled = true;
			InternalSetMeasure();
		}


		public virtual void MeasureStop()
		{
			MeasureEnabled = false;
			InternalSetMeasure();
		}


		public virtual void MeasureToggle()
		{
			MeasureEnabled = !MeasureEnabled;
			InternalSetMeasure();
		}



		public void Measure(Packet packet)
		{
			// Packets that arrive while measuring is frozen are dropped. So are packets that
			// arrive after the fragment has lost its activity or view.
			if(!MeasureEnabled)
				return;

			if(Activity == null || View == null)
				return;

			MeasureTick(packet);
		}


    
		public void PerformVibrate()
		{
			// On API 26 and above, vibrates for a 10 ms one-shot at the default amplitude (-1).
			// Older versions use the plain 10 ms call.
			if(BuildHelper.IsAtLeastAPI26())
        Vibrator.Vibrate(VibrationEffect.CreateOneShot(10, -1));
      else
				Vibrator.Vibrate(10);
		}



		//------------------------------------------------------------
    #region Interface
    
		public void ToggleMode()
		{
			// Debug mode keeps the mode pinned to Manual, so toggling is ignored there.
			if(IsDebug)
				return;


			// The next mode is written to AppSettings and sent to the device if the service is
			// connected. Init then reads it back into CurrentMode and redraws the mode indicator.
			var	newMode = EnumHelper.NextValue<TactMode>(CurrentMode);
			AppSettings.Mode = newMode;

			if(ApplicationCore.IsServiceConnected)
				ApplicationCore.Service.SendParameters();
			
      Init();
		}



		public void ToggleUnit()
		{
			var	newUnit = EnumHelper.NextValue<MeasureUnit>(CurrentUnit);
			AppSettings.Unit = newUnit;

			if(ApplicationCore.IsServiceConnected)
				ApplicationCore.Service.SendParameters();

			Init();
		}

		
		// Adjust GUI as per current parameters
		// Measure packet
		protected virtual void AfterInit()
		{
			// These parameters are only available if View != null

			if(View != null)
			{
				GuiHelper.InitMeasureUnit(this, CurrentUnit);
				GuiHelper.InitTactMode(View, CurrentMode, IsDebug);
				GuiHelper.InitFreezeIcon(View, MeasureEnabled);
			}

			// Debug data never comes from the device, so the loaded packet is measured here to
			// fill the view.
			if(IsDebug && Packet != null)
				Measure(Packet);	// make sure we do measuring after Init
		}


		// Measure button toggled
		protected void InternalSetMeasure()
		{
			// Keeps the freeze state so that the next Init restores it.
			SettingsHelper.SetBoolean("set_measure_enabled", MeasureEnabled);
		}



		protected void SaveAscanMeasurement(Packet packet, View view = null)
		{
			// Nothing is saved in debug mode, while measuring is frozen, or without a packet.
			if(IsDebug || !MeasureEnabled || packet == null)
				return;

			var fileBaseName = FileHelper.GetFreshFileName();
			string packetFileName = null;

			// The packet file name is recorded only if the save succeeded; otherwise the cell's
			// Packet stays null. The screenshot attachment below follows the same rule.
			if(FileHelper.SaveAscanPacket(packet, fileBaseName))
				packetFileName = fileBaseName + FileHelper.PACKET_FILE_EXTENSION;


			string attachment = null;

			if(view != null)
			{
				if(FileHelper.SaveAscanScreenshot(view, fileBaseName))
					attachment = fileBaseName + FileHelper.SCREENSHOT_EXTENSION;
			}

	    
			// The value is the thickness from the last MeasureTick. The time is local, formatted
			// like 2000-01-31T13:05:09.
			var cell = new MeasureCell
			{
				Value		= Thickness,
				Method		= packet.AutoMethod,
				PepType		= packet.PepType,
				Packet		= packetFileName,
				Attachment	= attachment,
				Velocity	= packet.Velocity,
				DateTime	= System.DateTime.Now.ToString("yyyy'-'MM'-'dd'T'HH':'mm':'ss")
			};


			SaveCell(cell);
		}



    protected void SaveCell(MeasureCell cell)
    {
      var data = ApplicationCore.CurrentData;

      // The first save creates a group and selects it.
      if (data.Items.Count <= 0)
      {
        data.Items.Add(new MeasureGroup());
        data.Group = data.Items.Count - 1;
      }

      var iGroup = data.Group;
      // A negative selected group means no target, so the cell is silently discarded.
      if (iGroup < 0)
        return;

      // Cell edit mode is overwriting of currently selected cell (third button does that)

      int savedCellIndex;
      bool isInEditMode = SettingsHelper.GetBoolean("set_cell_edit_mode", false);
      // Edit mode replaces the selected cell in place. data.Cell must be a valid index in that
      // group.
      if (isInEditMode && data.Items[iGroup].Cells.Count > 0)
      {
        savedCellIndex = data.Cell;
        data.Items[iGroup].Cells[savedCellIndex].Clear();
        data.Items[iGroup].Cells[savedCellIndex] = cell;
      }
      else // adding new cell is different: there can be not enough cells to replace
      {
        int iCell = data.Cell;
        int count = data.Items[iGroup].Cells.Count;

        // Examples: Cell 2 with 3 cells appends at index 3. Cell 0 with 3 cells inserts at index
        // 1. Cell -1 with 0 cells gives -1 ≥ -1, so the cell is appended at index 0.
        if (iCell >= count - 1) //length-1 is the maximum index in the collection
        {
          data.Items[iGroup].Cells.Add(cell);
          savedCellIndex = count; // new cell is added and it is the LAST cell in the list of cells, so its index is:
        }
        else
        {
          savedCellIndex = iCell + 1;
          data.Items[iGroup].Cells.Insert(savedCellIndex, cell);
        }
      }

      data.Cell = savedCellIndex; // select new cell
    }

    //------------------------------------------------------------

    protected void SaveBscanMeasurement(MeasureBscan data, View view)
		{
			// The screenshot is skipped when no view is given, but the B-scan data is always
			// written.
			var fileBaseName = FileHelper.GetFreshFileName();
			if(view != null)
				FileHelper.SaveBscanScreenshot(view, fileBaseName);

			FileHelper.SaveBscanData(data, fileBaseName);
		}

    //------------------------------------------------------------

    protected virtual void MeasureTick(Packet packet)
		{
			// Besides storing the packet, this makes the packet's velocity the app-wide velocity
			// setting.
			Packet				= packet;
			AppSettings.Velocity	= packet.Velocity;

			Thickness = packet.ComputeThickness_mm();	
		}

		//------------------------------------------------------------
		#endregion
		//------------------------------------------------------------

		// ReSharper disable once InconsistentNaming
		private void AscanValueOnLongClick(object sender, View.LongClickEventArgs longClickEventArgs)
		{
			if(IsDebug)
				return;

			// In debug mode a long press on the value does nothing. Otherwise it flips the freeze
			// state and updates the freeze icon to match.
			MeasureToggle();
			GuiHelper.InitFreezeIcon(View, MeasureEnabled);
		}
	}

}
