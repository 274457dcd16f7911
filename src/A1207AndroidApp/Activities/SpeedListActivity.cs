/*
 * Shows a list of named materials, each with a sound velocity, lets the user pick one, and
 * applies, adds, edits, deletes or resets entries from a popup menu. The list is loaded from the
 * setting "set_materials", with the materials.json asset as the fallback, and is written back on
 * every stop. _materials, _selectedIndex and _currentMaterial form shared selection state.
 * Selecting, editing, deleting and resetting each copy the selected material into
 * AppSettings.Material. Only ApplySpeed copies a material's value into AppSettings.Velocity and
 * the speed text. Values typed in inch mode are converted to metric before they are stored.
 */
using System;
using System.Collections.Generic;
using System.IO;
using A1207AndroidApp.Activities;
using A1207AndroidApp.Adapters;
using A1207AndroidApp.Controls;
using A1207AndroidApp.Measures;
using A1207AndroidApp.Utils;
using Android.App;
using Android.Content;
using Android.Content.PM;
using Android.OS;
using Android.Runtime;
using Android.Views;
using Android.Widget;
using AndroidX.AppCompat.App;
using AndroidX.AppCompat.Widget;
using Math = System.Math;
using Toolbar = AndroidX.AppCompat.Widget.Toolbar;
using AlertDialog = AndroidX.AppCompat.App.AlertDialog;

namespace A1207AndroidApp.Activities
{
    /// <summary>
    /// Rotation, screen size, keyboard and locale changes do not recreate the activity, so the
    /// fields below keep their values without saved state.
    /// </summary>
    [Activity(ConfigurationChanges = ConfigChanges.Orientation | ConfigChanges.ScreenSize | ConfigChanges.KeyboardHidden | ConfigChanges.Locale)]
    public class SpeedListActivity : ActivityBase
    {
        protected TextView _textSpeedValue;
        protected ListView _listMaterial;

        /// <summary>
        /// OnCreate replaces this list with the stored or default one, and OnStop persists whatever
        /// it holds then.
        /// </summary>
        protected IList<Material> _materials = new List<Material>();

        /// <summary>
        /// Row index into _materials that edit and delete act on, so it must stay inside the list;
        /// OnCreate, reset and delete always set it to a valid index.
        /// </summary>
        protected int _selectedIndex;
        protected Material _currentMaterial;

        /// <summary>
        /// Changes only when ApplySpeed runs, never when a row is merely selected.
        /// </summary>
        protected double _currentSpeed;

        protected override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);

            SetContentView(Resource.Layout.material);
            // Nothing in this class sets another result, so the caller always receives Canceled.
            SetResult(Result.Canceled);

            var toolbar = FindViewById<Toolbar>(Resource.Id.toolbar);
            toolbar.SetTitle(Resource.String.velocity);
            SetSupportActionBar(toolbar);
            toolbar.NavigationClick += (s, e) =>
            {
                OnBackPressed();
            };

            _currentSpeed = AppSettings.Velocity;
            _textSpeedValue = FindViewById<TextView>(Resource.Id.textMaterialValue);
            _textSpeedValue.Text = _currentSpeed.FormatSpeedAuto(AppSettings.Unit);
            var textUnit = FindViewById<TextView>(Resource.Id.textMaterialValueUnit);
            textUnit.Text = this.GetSpeedUnitText(AppSettings.Unit);

            var menuSpeed = FindViewById<ImageView>(Resource.Id.imageMenu);
            menuSpeed.Click += (s, e) =>
            {
                // The popup and its five handlers are built anew on each tap of the menu image,
                // and every handler dismisses the popup after its action.
                var popupView = this.LayoutInflater.Inflate(Resource.Layout.speed_popup, null);
                var popupWindow = new PopupWindow(popupView, ViewGroup.LayoutParams.WrapContent, ViewGroup.LayoutParams.WrapContent)
                {
                    OutsideTouchable = true
                };

                var buttonApply = popupView.FindViewById<TextView>(Resource.Id.apply);
                buttonApply.Click += (sender, args) =>
                {
                    ApplySpeed();
                    popupWindow.Dismiss();
                };

                var buttonReset = popupView.FindViewById<TextView>(Resource.Id.reset);
                buttonReset.Click += (sender, args) =>
                {
                    ResetMaterials();
                    popupWindow.Dismiss();
                };

                var buttonSave = popupView.FindViewById<TextView>(Resource.Id.save);
                buttonSave.Click += (sender, args) =>
                {
                    // False means a new material is added rather than the selected one being
                    // replaced.
                    SaveMaterial(false);
                    popupWindow.Dismiss();
                };

                var buttonEdit = popupView.FindViewById<TextView>(Resource.Id.edit);
                buttonEdit.Click += (sender, args) =>
                {
                    SaveMaterial(true);
                    popupWindow.Dismiss();
                };

                var buttonDelete = popupView.FindViewById<TextView>(Resource.Id.delete);
                buttonDelete.Click += (sender, args) =>
                {
                    DeleteMaterial();
                    popupWindow.Dismiss();
                };

                popupWindow.ShowAsDropDown(menuSpeed);
            };

            _listMaterial = FindViewById<ListView>(Resource.Id.listMaterial);
            _listMaterial.ItemClick += (sender, args) =>
            {
                SelectItem(args.Position);
            };

            // The second argument is the fallback value; as an argument it is evaluated, so the
            // asset is read, even when a stored list exists.
            _materials = SettingsHelper.GetStringAs<List<Material>>("set_materials", GetDefaultMaterials());
            // An empty list gets one default entry so the indexing at the end of OnCreate cannot
            // go out of range.
            if (_materials.Count == 0)
            {
                _materials.Add(Material.DefaultMaterial);
            }
            _listMaterial.Adapter = new MaterialAdapter(this, _materials);

            // The saved material is matched by Id. If no row matches, for example a saved Id
            // missing from a 3-item list, the index stays -1, becomes 0, and the first row is
            // saved back as the current material.
            _currentMaterial = AppSettings.Material;
            _selectedIndex = -1;
            for (var index = 0; index < _materials.Count; index++)
            {
                if (_materials[index].Id == _currentMaterial.Id)
                {
                    _selectedIndex = index;
                    break;
                }
            }

            if (_selectedIndex == -1)
            {
                _selectedIndex = 0;
            }

            _currentMaterial = _materials[_selectedIndex];
            AppSettings.Material = _currentMaterial;
        }

        protected override void OnStop()
        {
            // Writes adds, edits and deletions back under the same key each time the activity
            // stops.
            SettingsHelper.SetString("set_materials", _materials);
            base.OnStop();
        }

        /// <summary>
        /// Reads the whole materials.json asset and deserializes it into a fresh list; used both at
        /// creation and on reset.
        /// </summary>
        private List<Material> GetDefaultMaterials()
        {
            string jsonRes;
            using (var reader = new StreamReader(Assets.Open("materials.json")))
            {
                jsonRes = reader.ReadToEnd();
            }

            return JsonSerializer.Deserialize<List<Material>>(jsonRes);
        }

        /// <summary>
        /// Tapping the already selected row returns early. Otherwise the new row becomes the
        /// current material and the list rows are refreshed.
        /// </summary>
        private void SelectItem(int position)
        {
            if (_selectedIndex == position)
            {
                return;
            }

            _selectedIndex = position;
            _currentMaterial = _materials[_selectedIndex];
            AppSettings.Material = _currentMaterial;
            (_listMaterial.Adapter as MaterialAdapter)?.NotifyDataSetChanged();
        }

        /// <summary>
        /// After confirmation, the list is replaced by the asset defaults and the first row is
        /// selected. The applied velocity stays unchanged until Apply is used.
        /// </summary>
        protected void ResetMaterials()
        {
            var dialog = new AlertDialog.Builder(this);
            dialog.SetCancelable(true);
            dialog.SetMessage(GetText(Resource.String.q_reset_material));
            dialog.SetNegativeButton(GetText(Resource.String.no), (sender, args) => { ((Dialog)sender).Cancel(); });
            dialog.SetPositiveButton(GetText(Resource.String.yes), (sender, args) =>
            {
                _materials = GetDefaultMaterials();
                _listMaterial.Adapter = new MaterialAdapter(this, _materials);
                _selectedIndex = 0;
                _currentMaterial = _materials[_selectedIndex];
                AppSettings.Material = _currentMaterial;
            });
            dialog.Create().Show();
        }

        /// <summary>
        /// One dialog serves both add (false) and edit (true). Edit mode prefills the fields from
        /// the selected row, with the title normalized and the value formatted in the current unit.
        /// </summary>
        protected void SaveMaterial(Boolean bReplaceSelected)
        {
            var view = LayoutInflater.Inflate(Resource.Layout.save_material, null);

            if(bReplaceSelected)
            {
                var material = _materials[_selectedIndex];

                var editMaterialName = view.FindViewById<EditText>(Resource.Id.editMaterialName);
                var editMaterialValue = view.FindViewById<EditNumber>(Resource.Id.editMaterialValue);
                editMaterialName.Text = GetMaterialTitle(material.Title);
                editMaterialValue.Text = material.Value.FormatSpeedAuto(AppSettings.Unit);
            }

            var builder = new AlertDialog.Builder(this);
            builder.SetTitle(GetText(Resource.String.select_material));
            builder.SetView(view);
            builder.SetCancelable(true);
            builder.SetNegativeButton(GetText(Resource.String.cancel), (sender, args) => { ((Dialog)sender).Cancel(); });
            // The empty handler only creates the button. The real click handler is attached after
            // Show, because GetButton needs a shown dialog; this keeps the dialog open when
            // validation fails.
            builder.SetPositiveButton(GetText(Resource.String.save), (sender, args) => { });

            var dialog = builder.Create();
            dialog.Show();
            var okButton = dialog.GetButton((int)DialogButtonType.Positive);
            okButton.Click += (s, e) =>
            {
                var editMaterialName = view.FindViewById<EditText>(Resource.Id.editMaterialName);
                var editMaterialValue = view.FindViewById<EditNumber>(Resource.Id.editMaterialValue);

                // The title is trimmed first, so a name of only spaces counts as empty.
                var title = editMaterialName.Text.Trim();
                var isError = false;

                if (string.IsNullOrEmpty(title))
                {
                    isError = true;
                    editMaterialName.Error = GetText(Resource.String.q_necessarily_to_fill_field);
                }

                if (string.IsNullOrEmpty(editMaterialValue.Text))
                {
                    isError = true;
                    editMaterialValue.Error = GetText(Resource.String.q_necessarily_to_fill_field);
                }

                // Checks the typed value, before any unit conversion, for 1000 ≤ value < 10000.
                // For example, 5920 passes and 10000 fails. If this check fails too, its message,
                // set second, replaces the empty-field one.
                if (editMaterialValue.Value < 1000f || 10000f <= editMaterialValue.Value)
                {
                    isError = true;
                    editMaterialValue.Error = GetText(Resource.String.q_range_speed_incorrect);
                }

                if (!isError)
                {
                    // The dialog is dismissed by hand because the custom click handler bypasses
                    // automatic dismissal.
                    dialog.Dismiss();

                    if (bReplaceSelected)
                    {
                        UpdateItem(title, editMaterialValue.Value);
                        return;
                    }

                    AddItem(title, editMaterialValue.Value);
                }

            };
        }

        /// <summary>
        /// After confirmation, the selected row is removed, an emptied list is refilled with the
        /// default material, and selection moves to the first row. For example, deleting row 2 of 3
        /// selects row 0.
        /// </summary>
        protected void DeleteMaterial()
        {
            var dialog = new AlertDialog.Builder(this);
            dialog.SetCancelable(true);
            dialog.SetMessage(GetText(Resource.String.q_delete_material));
            dialog.SetNegativeButton(GetText(Resource.String.no), (sender, args) => { ((Dialog)sender).Cancel(); });
            dialog.SetPositiveButton(GetText(Resource.String.yes), (sender, args) =>
            {
                _materials.RemoveAt(_selectedIndex);
                if (_materials.Count == 0)
                {
                    _materials.Add(Material.DefaultMaterial);
                }

                _listMaterial.Adapter = new MaterialAdapter(this, _materials);
                _selectedIndex = 0;
                _currentMaterial = _materials[_selectedIndex];
                AppSettings.Material = _currentMaterial;
            });
            dialog.Create().Show();
        }

        /// <summary>
        /// A new entry gets a fresh hyphenated GUID as its Id, a normalized title and a metric,
        /// rounded value. The selection and AppSettings stay unchanged.
        /// </summary>
        private void AddItem(String title, float value)
        {
            var item = new Material()
            {
                Id = Guid.NewGuid().ToString("D"),
                Title = GetMaterialTitle(title),
                Value = GetMaterialValue(value)
            };

            _materials.Add(item);

            _listMaterial.Adapter = new MaterialAdapter(this, _materials);
        }

        /// <summary>
        /// Edits the selected entry in place, keeping its Id, then re-publishes it as the current
        /// material.
        /// </summary>
        private void UpdateItem(String title, float value)
        {
            var item = _materials[_selectedIndex];
            item.Title = GetMaterialTitle(title);
            item.Value = GetMaterialValue(value);

            _listMaterial.Adapter = new MaterialAdapter(this, _materials);

            _currentMaterial = _materials[_selectedIndex];
            AppSettings.Material = _currentMaterial;
        }

        /// <summary>
        /// Uppercases the first character and lowercases the rest, so "sTEEL" becomes "Steel". The
        /// title must be non-empty; the save path ensures this through validation.
        /// </summary>
        private string GetMaterialTitle(string title)
        {
            return char.ToUpper(title[0]) + title.Substring(1).ToLower();
        }

        /// <summary>
        /// Inch input is converted with VelocityAmericanToMetric, then the value is rounded to a
        /// whole number, so a metric 5920.4 is stored as 5920.
        /// </summary>
        private double GetMaterialValue(float value)
        {
            return (float)Math.Round(AppSettings.Unit == MeasureUnit.Inch ? 
                value.VelocityAmericanToMetric() : value);
        }

        /// <summary>
        /// This is the only place the working velocity changes; it is saved to settings and shown
        /// in the current unit.
        /// </summary>
        private void ApplySpeed()
        {
            _currentSpeed = _currentMaterial.Value;
            AppSettings.Velocity = _currentSpeed;
            _textSpeedValue.Text = _currentSpeed.FormatSpeedAuto(AppSettings.Unit);
        }
    }
}
