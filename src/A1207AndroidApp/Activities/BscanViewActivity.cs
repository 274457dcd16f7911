/*
 * Lists the saved B-scan files in name order and shows the chosen one as a preview image, with
 * deletion behind a yes/no dialog. OnCreate wires the toolbar, the delete button and the list,
 * then calls LoadList. _files and _selectedIndex are shared state: a list position indexes _files,
 * and each time the selection changes a new BscanAdapter is built from both, since the adapter
 * keeps the index it was given. Deleting resets the index to -1 before reloading, so the fresh
 * list marks no row.
 */
using System.IO;
using System.Linq;
using A1207AndroidApp.Adapters;
using A1207AndroidApp.Utils;
using Android.App;
using Android.Content.PM;
using Android.OS;
using Android.Widget;
using Toolbar = AndroidX.AppCompat.Widget.Toolbar;
using AlertDialog = AndroidX.AppCompat.App.AlertDialog;

namespace A1207AndroidApp.Activities
{
    /// <summary>
    /// Lists the saved B-scans, oldest first. Tapping one shows its screenshot; the selected one
    /// can be deleted after a confirmation.
    /// </summary>
    [Activity(ConfigurationChanges = ConfigChanges.Orientation | ConfigChanges.ScreenSize | ConfigChanges.KeyboardHidden | ConfigChanges.Locale)]
    public class BscanViewActivity : ActivityBase
    {
        protected ListView _listBscans;
        protected ImageView _imagePreview;

        /// <summary>
        /// The files as last loaded and sorted; list positions and _selectedIndex index into this
        /// array, so it changes only in LoadList.
        /// </summary>
        protected FileInfo[] _files;
        // -1 while no B-scan is selected.
        protected int _selectedIndex = -1;

        protected override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);

            SetContentView(Resource.Layout.activity_bscan_view);

            var toolbar = FindViewById<Toolbar>(Resource.Id.toolbar);
            toolbar.SetTitle(Resource.String.b_scan);
            SetSupportActionBar(toolbar);
            toolbar.NavigationClick += (s, e) =>
            {
                OnBackPressed();
            };

            _imagePreview = FindViewById<ImageView>(Resource.Id.image_bscan_preview);

            var buttonDelete = FindViewById<Button>(Resource.Id.button_delete_bscan);
            buttonDelete.Click += (s, e) =>
            {
                DeleteSelectedBscan();
            };

            _listBscans = FindViewById<ListView>(Resource.Id.listview_bscans);
            _listBscans.ItemClick += (sender, args) =>
            {
                SelectItem(args.Position);
            };

            // Runs with _selectedIndex still -1, so no row starts marked.
            LoadList();
        }

        private void LoadList()
        {
            // File names are Unix seconds of equal length, so name order is date order.
            _files = FileHelper.GetBscanList().OrderBy(f => f.Name).ToArray();
            _listBscans.Adapter = new BscanAdapter(this, _files, _selectedIndex);
        }

        private void SelectItem(int position)
        {
            _selectedIndex = position;
            // The listed file itself is decoded into the preview bitmap.
            _imagePreview.SetImageBitmap(Android.Graphics.BitmapFactory.DecodeFile(_files[position].FullName));
            // BscanAdapter keeps the index it was built with, so a new adapter is how the mark
            // moves to this row.
            _listBscans.Adapter = new BscanAdapter(this, _files, _selectedIndex);
        }

        protected void DeleteSelectedBscan()
        {
            if (_selectedIndex < 0)
            {
                return;
            }

            var dialog = new AlertDialog.Builder(this);
            dialog.SetCancelable(true);
            dialog.SetMessage(GetText(Resource.String.dialog_delete_selected_bscan_message));
            dialog.SetNegativeButton(GetText(Resource.String.no), (sender, args) => { ((Dialog)sender).Cancel(); });
            dialog.SetPositiveButton(GetText(Resource.String.yes), (sender, args) =>
            {
                // Removes both the csv and the png, then clears the selection and the preview.
                FileHelper.RemoveBscanFiles(_files[_selectedIndex].Name);
                // Reset before LoadList, because the old index would otherwise mark, and later
                // delete, whatever file now sits at that position in the shorter list.
                _selectedIndex = -1;
                _imagePreview.SetImageBitmap(null);
                LoadList();
            });
            dialog.Create().Show();
        }
    }
}
