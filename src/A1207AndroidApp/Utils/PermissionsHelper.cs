/*
 * Checks and requests Android runtime permissions for storage, location and Bluetooth. Below API
 * 23 every check and request passes, and CheckPermission also treats Bluetooth scan and connect as
 * granted below API 31. On API 30 and later, storage means all-files access, which is requested
 * through a system settings screen instead of the permission dialog. Request methods return true
 * only when everything is already granted; otherwise they return false, and the outcome of any
 * request reaches the activity's result callback under the given PermissionRequest code.
 */
using Android.App;
using Android.Content;
using Android.Content.PM;
using Android.Net;
using Android.OS;
using Android.Views;
using AndroidX.AppCompat.App;
using AndroidX.Core.App;
using AndroidX.Core.Content;
using Google.Android.Material.Snackbar;
using System;
using System.Collections.Generic;
using System.Linq;

namespace A1207AndroidApp.Utils
{
    public static class PermissionsHelper
    {
        public static bool CheckAndRequestStoragePermission(Activity context)
        {
            if (BuildHelper.IsAtLeastAPI30())
            {
                if (Android.OS.Environment.IsExternalStorageManager)
                    return true;
                // Opens the all-files access settings screen and returns false; the result comes
                // back as an activity result with the Storage code.
                RequestManageExternalStoragePermission(context);
                return false;
            }
            return CheckAndRequestPermission(context, Android.Manifest.Permission.WriteExternalStorage, PermissionRequest.Storage, context.GetText(Resource.String.explanation_storage));
        }

        public static bool CheckStoragePermission(Activity context)
        {
            if (BuildHelper.IsAtLeastAPI30())
            {
                // Check-only counterpart, which never opens a prompt or a settings screen.
                return Android.OS.Environment.IsExternalStorageManager;
            }
            return CheckPermission(context, Android.Manifest.Permission.WriteExternalStorage);
        }

        //ACTION_MANAGE_APP_ALL_FILES_ACCESS_PERMISSION requires API 30
        [AndroidX.Annotations.RequiresApi(Api = 30)]
        public static void RequestManageExternalStoragePermission(Activity context)
        {
            Intent intent = new Intent("android.settings.MANAGE_APP_ALL_FILES_ACCESS_PERMISSION");
            intent.AddCategory("android.intent.category.DEFAULT");
            // The package URI points the settings screen at this app's own entry.
            intent.SetData(Android.Net.Uri.FromParts("package", context.PackageName, null));
            context.StartActivityForResult(intent, (int)PermissionRequest.Storage);
        }

        public static bool CheckAndRequestAccessLocationPermission(Activity context)
        {
            // Location is requested under the BluetoothDevice code, so its result arrives with the
            // same code as Bluetooth requests.
            return CheckAndRequestPermission(context, Android.Manifest.Permission.AccessFineLocation, PermissionRequest.BluetoothDevice, context.GetText(Resource.String.explanation_gps));
        }

        public static bool CheckAccessLocationPermission(Activity context)
        {
            return CheckPermission(context, Android.Manifest.Permission.AccessFineLocation);
        }

        /// <summary>
        /// The API checks run before the null test, so a null context still passes below API 23,
        /// and also for Bluetooth scan or connect below API 31.
        /// </summary>
        public static bool CheckPermission(Context context, string permission)
        {
            //Without any permission in a pre Marshmallow world, (API < 23)
            if (!BuildHelper.IsAtLeastAPI23())
                return true;

            //Bluetooth is not a dangerous permission, it is auto granted in a pre Android 12 world
            if (!BuildHelper.IsAtLeastAPI31())
            {
                if (permission == Android.Manifest.Permission.BluetoothScan || permission == Android.Manifest.Permission.BluetoothConnect)
                    return true;
            }

            if (context == null)
                return false;

            return ContextCompat.CheckSelfPermission(context, permission) == Permission.Granted;
        }

        /// <summary>
        /// Returns true only when the permission is already granted. Otherwise it returns false and
        /// either shows the explanation with the request behind its OK button, when a rationale is
        /// due, or requests directly.
        /// </summary>
        public static bool CheckAndRequestPermission(Activity context, string permission, PermissionRequest code, string explanation = "")
        {
            //Without any permission in a pre Marshmallow world, (API < 23)
            if (!BuildHelper.IsAtLeastAPI23())
                return true;

            if (context == null)
                return false;

            var permissions = new string[] { permission };
            //permission access granted
            if (ContextCompat.CheckSelfPermission(context, permission) == Permission.Granted)
            {
                return true;
            }
            else
            {
                if (ActivityCompat.ShouldShowRequestPermissionRationale(context, permission))
                {
                    if (!string.IsNullOrEmpty(explanation))
                    {
                        //diplay explanation
                        var layout = context.Window.DecorView.RootView;
                        // The indefinite Snackbar stays until acted on, and the request runs only
                        // when OK is tapped.
                        Snackbar.Make(layout, explanation, Snackbar.LengthIndefinite).SetAction("OK", v => ActivityCompat.RequestPermissions(context, permissions, (int)code)).Show();
                    }
                }
                else
                {
                    //request permissions release
                    ActivityCompat.RequestPermissions(context, permissions, (int)code);
                }
                return false;
            }
        }

        public static bool CheckAndRequestMultiplePermissions(Activity context, string[] permissions, PermissionRequest code, string explanation = "")
        {
            //Without any permission in a pre Marshmallow world, (API < 23)
            if (!BuildHelper.IsAtLeastAPI23())
                return true;

            // An empty permission list returns false, although on devices below API 23 the earlier
            // check returns true first.
            if (context == null || permissions.Length == 0)
                return false;

            List<string> permissionsNeeded = new List<string>();
            foreach (var permission in permissions)
            {
                //Bluetooth is not a dangerous permission, it is auto granted in a pre Android 12 world
                if (!BuildHelper.IsAtLeastAPI31() && code == PermissionRequest.BluetoothDevice)
                {
                    if (permission == Android.Manifest.Permission.BluetoothScan || permission == Android.Manifest.Permission.BluetoothConnect)
                        continue;
                }

                // Only missing permissions are collected, so the request never repeats ones
                // already granted.
                if (ContextCompat.CheckSelfPermission(context, permission) != Permission.Granted)
                    permissionsNeeded.Add(permission);
            }
            //permission access granted
            if (permissionsNeeded.Count <= 0)
            {
                return true;
            }
            else
            {
                // One permission that needs a rationale is enough to show the explanation for the
                // whole set.
                bool mustExplain = false;
                foreach (var permission in permissionsNeeded)
                {
                    if (ActivityCompat.ShouldShowRequestPermissionRationale(context, permission))
                    {
                        mustExplain = true;
                        break;
                    }
                }
                // If a rationale is due but no explanation was given, this version still requests
                // directly.
                if (mustExplain && !string.IsNullOrEmpty(explanation))
                {
                    //diplay explanation
                    var layout = context.Window.DecorView.RootView;
                    Snackbar.Make(layout, explanation, Snackbar.LengthIndefinite).SetAction("OK", v => ActivityCompat.RequestPermissions(context, permissionsNeeded.ToArray(), (int)code)).Show();
                }
                else
                {
                    //request permissions release
                    ActivityCompat.RequestPermissions(context, permissionsNeeded.ToArray(), (int)code);
                }
                return false;
            }
        }
    }
}
