/*
 * Drives two linked list views over the shared MeasureData from ApplicationCore: one of
 * measurement groups, and one of the cells in the selected group. Selection is kept as two
 * indices, Group and Cell, where -1 means nothing is selected. Clicks set these indices, rebuild
 * both lists through Update and raise GroupCellChangedEvent. Two popup menus add or delete groups,
 * toggle cell edit mode, request an A-scan view or delete cells, and every deletion waits for a
 * yes/no dialog. The A-scan variant hides both menus and the edit icon, which leaves only
 * selection.
 */
using A1207AndroidApp.Adapters;
using A1207AndroidApp.Measures;
using A1207AndroidApp.Utils;
using Android.App;
using Android.Content;
using Android.Views;
using Android.Widget;

using System;
using System.Collections.Generic;

namespace A1207AndroidApp.Fragments
{
    public class GroupCellModel
    {
        /// <summary>
        /// Raised after a group or cell click, once the indices are stored and the lists are
        /// rebuilt, so handlers see the new selection.
        /// </summary>
        public event Action GroupCellChangedEvent;
        /// <summary>
        /// Raised from the cell menu; the model does no navigation itself and leaves it to the
        /// subscriber.
        /// </summary>
        public event Action RequestForAscanViewEvent;
        
        protected Android.Content.Context _context;
        protected ImageView _imageEdit;
        protected ListView _groups;
        protected ListView _cells;
            
        public Action VibrationHandler;
            
        /// <summary>
        /// Read from ApplicationCore on every access rather than cached, so the model follows
        /// whichever data object is current at the time.
        /// </summary>
        protected MeasureData MeasureData => ApplicationCore.CurrentData;
            
        public GroupCellModel(Context context, View view, LayoutInflater inflater, bool ascanView = false)
        {
            _context = context;
                
            var menuGroup = view.FindViewById<ImageView>(Resource.Id.image_menu_group);
            menuGroup.Click += (s, e) =>
            {
                // A new popup and layout are inflated on every click, so the button handlers below
                // are attached to a fresh view each time.
                var layout = inflater.Inflate(Resource.Layout.layout_menu_groups, null);
                var window = new PopupWindow(layout, WindowManagerLayoutParams.WrapContent,
                    WindowManagerLayoutParams.WrapContent);
                // Lets a touch outside the popup close it without choosing an action.
                window.OutsideTouchable = true;
                
                var btnAdd = layout.FindViewById<TextView>(Resource.Id.button_add_group);
                btnAdd.Click += (sender, args) =>
                {   
                    AddNewGroup();
                    // Each action dismisses the popup after running; the delete actions only open
                    // their confirmation dialog here, so the popup is gone before the user
                    // answers.
                    window.Dismiss();
                };

                var btnDelete = layout.FindViewById<TextView>(Resource.Id.button_delete_group);
                btnDelete.Click += (sender, args) =>
                {
                    DeleteSelectedGroup();
                    window.Dismiss();
                };

                var btnDeleteAll = layout.FindViewById<TextView>(Resource.Id.button_delete_all_group);
                btnDeleteAll.Click += (sender, args) =>
                {
                    DeleteAllGroups();
                    window.Dismiss();
                };
                    
                window.ShowAsDropDown(menuGroup);
            };

            // In the A-scan view the menu keeps its handler but is made invisible, so it cannot be
            // tapped.
            if (ascanView)
            {
                menuGroup.Visibility = ViewStates.Invisible;
            }
                
            var menuCell = view.FindViewById<ImageView>(Resource.Id.image_menu_cell);
            menuCell.Click += (s, e) =>
            {
                var layout = inflater.Inflate(Resource.Layout.layout_menu_cells, null);
                var window = new PopupWindow(layout, WindowManagerLayoutParams.WrapContent,
                    WindowManagerLayoutParams.WrapContent);
                window.OutsideTouchable = true;
                
                var btnEdit = layout.FindViewById<TextView>(Resource.Id.button_edit);
                btnEdit.Click += (sender, args) =>
                {
                    ToggleEditCell();
                    window.Dismiss();
                };

                var btnAscan = layout.FindViewById<TextView>(Resource.Id.button_ascan);
                btnAscan.Click += (sender, args) =>
                {
                    RequestForAscanViewEvent?.Invoke();
                    window.Dismiss();
                };

                var btnDelete = layout.FindViewById<TextView>(Resource.Id.button_delete);
                btnDelete.Click += (sender, args) =>
                {
                    DeleteSelectedCell();
                    window.Dismiss();
                };

                var btnDeleteAll = layout.FindViewById<TextView>(Resource.Id.button_delete_all_cell);
                btnDeleteAll.Click += (sender, args) =>
                {
                    DeleteAllCells();
                    window.Dismiss();
                };
                window.ShowAsDropDown(menuCell);
            };

            if (ascanView)
            {
                menuCell.Visibility = ViewStates.Invisible;
            }
            
            _imageEdit = view.FindViewById<ImageView>(Resource.Id.image_cell_edit);
            // Edit mode is a persisted setting, so the icon reflects the state left by the last
            // toggle, even from an earlier session.
            _imageEdit.Visibility = SettingsHelper.GetBoolean("set_cell_edit_mode", false) ? ViewStates.Visible : ViewStates.Invisible;
            
            // Checked after the setting, so the A-scan view hides the icon whatever edit mode
            // says.
            if (ascanView)
            {
                _imageEdit.Visibility = ViewStates.Invisible;
            }
            
            _groups = view.FindViewById<ListView>(Resource.Id.listview_groups);
            _groups.ItemClick += (sender, e) =>
            {
                // The list position is used directly as the index into MeasureData.Items, so the
                // adapter order must match Items.
                MeasureData.Group = e.Position;
                Update();
                GroupCellChangedEvent?.Invoke();
            };

            _cells = view.FindViewById<ListView>(Resource.Id.listview_cells);
            _cells.ItemClick += (sender, e) =>
            {
                MeasureData.Cell = e.Position;
                Update();
                GroupCellChangedEvent?.Invoke();
            };

            // Fills both lists once at construction so they show the current selection before any
            // click.
            Update();
        }

        /// <summary>
        /// Rebuilds both adapters from scratch on every call instead of notifying them of changes,
        /// so it is valid after any add, delete or index change. With Group = -1 the cell list gets
        /// an empty list; otherwise it shows Items[Group].Cells, and SetSelection scrolls each list
        /// to its selected row when that index is not negative.
        /// </summary>
        public void Update()
        {
            _groups.Adapter = new GroupAdapter(_context, MeasureData.Items);
            if (MeasureData.Group >= 0)
            {
                _groups.SetSelection(MeasureData.Group);
            }

            // Group must be -1 or a valid index into Items here, which is why every delete path
            // below resets Group and Cell before calling Update.
            _cells.Adapter = new CellAdapter(_context, MeasureData.Group < 0
                ? new List<MeasureCell>()
                : MeasureData.Items[MeasureData.Group].Cells);
            if (MeasureData.Cell >= 0)
            {
                _cells.SetSelection(MeasureData.Cell);
            }
        }

        /// <summary>
        /// Adds an empty group at the end without selecting it; Group and Cell keep their values.
        /// </summary>
        protected void AddNewGroup()
        {
            var group = new MeasureGroup();
            MeasureData.Items.Add(group);
            Update();
            // Count is the adapter's item count after Update, so Count - 1 scrolls to the new
            // group.
            _groups.SmoothScrollToPosition(_groups.Count - 1);
        }
        
        /// <summary>
        /// Does nothing when no group is selected. Otherwise it asks for confirmation, and only the
        /// positive button changes data; the negative button and a cancel leave everything as it
        /// is.
        /// </summary>
        protected void DeleteSelectedGroup()
        {
            if (MeasureData.Group < 0)
            {
                return;
            }
            
            var builder = new AlertDialog.Builder(_context);
            builder.SetMessage(_context.GetText((Resource.String.dialog_delete_selected_group_message)));
            builder.SetCancelable(true);
            builder.SetNegativeButton(_context.GetText(Resource.String.dialog_no), delegate(object sender, DialogClickEventArgs args)
            {
                ((AlertDialog)sender).Cancel();
            });
            
            // Runs when the user confirms, so it reads MeasureData.Group at that moment, not at
            // the time the dialog was opened.
            builder.SetPositiveButton(_context.GetText(Resource.String.dialog_yes), delegate(object sender, DialogClickEventArgs args)
            {
                // The group's content is cleared before the group is removed from the list.
                MeasureData.Items[MeasureData.Group].Clear();
                MeasureData.Items.RemoveAt(MeasureData.Group);
                // Selection falls back to the first group rather than a neighbour: with 3 groups
                // and group 2 deleted, Group becomes 0, and Cell becomes 0 if group 0 has cells,
                // else -1.
                if (MeasureData.Items.Count > 0)
                {
                    MeasureData.Group = 0;
                    MeasureData.Cell = MeasureData.Items[0].Cells.Count > 0 ? 0 : -1;
                }
                else
                {
                    MeasureData.Group = -1;
                    MeasureData.Cell = -1;
                }
                
                Update();
            });

            var dialog = builder.Create();
            dialog.Show();
        }

        /// <summary>
        /// Returns at once when there are no groups, so no confirmation dialog is shown for
        /// nothing.
        /// </summary>
        protected void DeleteAllGroups()
        {
            if (MeasureData.Items.Count <= 0)
            {
                return;
            }
            
            var builder = new AlertDialog.Builder(_context);
            builder.SetMessage(_context.GetText((Resource.String.dialog_delete_all_group_message)));
            builder.SetCancelable(true);
            builder.SetNegativeButton(_context.GetText(Resource.String.dialog_no), delegate(object sender, DialogClickEventArgs args)
            {
                ((AlertDialog)sender).Cancel();
            });
            
            builder.SetPositiveButton(_context.GetText(Resource.String.dialog_yes), delegate(object sender, DialogClickEventArgs args)
            {
                foreach (var group in MeasureData.Items)
                {
                    group.Clear();
                }
                // After each group is cleared the list is emptied and both indices are set to -1,
                // the state Update treats as no selection.
                MeasureData.Items.Clear();
                MeasureData.Group = -1;
                MeasureData.Cell = -1;
                Update();
            });

            var dialog = builder.Create();
            dialog.Show();
        }

        /// <summary>
        /// Only acts while a cell is selected. It flips the persisted flag and then reads it back
        /// to set the icon, so the icon follows what was actually stored.
        /// </summary>
        protected void ToggleEditCell()
        {
            if (MeasureData.Cell < 0)
            {
                return;
            }

            var enabled = SettingsHelper.GetBoolean("set_cell_edit_mode", false);
            SettingsHelper.SetBoolean("set_cell_edit_mode", !enabled);
            _imageEdit.Visibility = SettingsHelper.GetBoolean("set_cell_edit_mode", false) ? ViewStates.Visible : ViewStates.Invisible;
        }

        /// <summary>
        /// The three guards make sure Items[Group].Cells[Cell] can be addressed before the dialog
        /// is shown.
        /// </summary>
        protected void DeleteSelectedCell()
        {
            if (MeasureData.Items.Count <= 0)
            {
                return;
            }

            if (MeasureData.Group < 0)
            {
                return;
            }

            if (MeasureData.Cell < 0)
            {
                return;
            }

            var builder = new AlertDialog.Builder(_context);
            builder.SetMessage(_context.GetText(Resource.String.dialog_delete_selected_cell_message));
            builder.SetCancelable(true);
            builder.SetNegativeButton(_context.GetText(Resource.String.dialog_no), delegate(object sender, DialogClickEventArgs args)
            {
                ((AlertDialog)sender).Cancel();
            });
            
            builder.SetPositiveButton(_context.GetText(Resource.String.dialog_yes), delegate(object sender, DialogClickEventArgs args)
            {
                MeasureData.Items[MeasureData.Group].Cells[MeasureData.Cell].Clear();
                MeasureData.Items[MeasureData.Group].Cells.RemoveAt(MeasureData.Cell);
                // Selection moves to the first remaining cell of the same group, or to -1 when the
                // group is now empty; the group stays selected.
                MeasureData.Cell = MeasureData.Items[MeasureData.Group].Cells.Count > 0 ? 0 : -1;
                Update();
            });

            var dialog = builder.Create();
            dialog.Show();
        }

        /// <summary>
        /// Returns without a dialog when there are no groups, no group is selected or the selected
        /// group has no cells.
        /// </summary>
        protected void DeleteAllCells()
        {
            if (MeasureData.Items.Count <= 0)
            {
                return;
            }

            if (MeasureData.Group < 0)
            {
                return;
            }

            if (MeasureData.Items[MeasureData.Group].Cells.Count <= 0)
            {
                return;
            }

            var builder = new AlertDialog.Builder(_context);
            builder.SetMessage(_context.GetText(Resource.String.dialog_delete_all_cell_message));
            builder.SetCancelable(true);
            builder.SetNegativeButton(_context.GetText(Resource.String.dialog_no), delegate(object sender, DialogClickEventArgs args)
            {
                ((AlertDialog)sender).Cancel();
            });
            
            builder.SetPositiveButton(_context.GetText(Resource.String.dialog_yes), delegate(object sender, DialogClickEventArgs args)
            {
                foreach (var cell in MeasureData.Items[MeasureData.Group].Cells)
                {
                    cell.Clear();
                }
                MeasureData.Items[MeasureData.Group].Cells.Clear();
                // Only the cell index is reset; the group stays selected and now shows an empty
                // cell list.
                MeasureData.Cell = -1;
                Update();
            });

            var dialog = builder.Create();
            dialog.Show();
        }
    }
}
