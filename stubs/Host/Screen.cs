// Stand-in for the phone: what the screen shows (the top activity, its dialogs and popups) and where a finger lands.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using Android.App;
using Android.Platform;
using Android.Views;
using Android.Widget;
using AndroidX.AppCompat.Widget;
using AndroidX.Preference;
using AndroidX.ViewPager.Widget;
using Google.Android.Material.Snackbar;

namespace A1207.Host
{
    internal static class Screen
    {
        // The window over the top activity: its last shown dialog, popup or snackbar.
        internal static object TopWindow => Phone.Windows.LastOrDefault(w => Phone.Owner(w) == Phone.Top || Phone.Owner(w) == null);

        private static IEnumerable<View> Roots()
        {
            switch (TopWindow)
            {
                case Android.App.AlertDialog d when !(d is ProgressDialog):
                    return DialogViews(d.Params);
                case AndroidX.AppCompat.App.AlertDialog d:
                    return DialogViews(d.Params);
                case PopupWindow p:
                    return new[] { p.ContentView };
                case null:
                    return Phone.Top == null ? new View[0] : new[] { Phone.Top.Window.DecorView };
                // A snackbar on top leaves no view findable in this stub, unlike Android, where a
                // snackbar does not block touches on the activity's views around it.
                default:
                    return new View[0];
            }
        }

        private static IEnumerable<View> DialogViews(AlertParams p) => new[] { p.View, p.ItemList }.Where(v => v != null);

        // The view with that id in the top window, as a finger can reach it (shown, on the current page).
        internal static View Find(string idName)
        {
            int id = ResourceTable.Id("id", idName);
            if (id == 0)
                throw new ArgumentException("no id " + idName);
            return Roots().Select(r => Visit(r, id)).FirstOrDefault(v => v != null)
                ?? throw new ArgumentException("no view " + idName + " on screen");
        }

        private static View Visit(View view, int id)
        {
            if (view.Visibility != ViewStates.Visible)
                return null;
            if (view.Id == id)
                return view;
            if (view is ViewPager pager)
                return pager.CurrentPage == null ? null : Visit(pager.CurrentPage, id);
            if (view is ViewGroup group)
                return group.Children.Select(c => Visit(c, id)).FirstOrDefault(v => v != null);
            return null;
        }

        internal static Preference FindPreference(string key)
        {
            var list = Roots().Select(Preferences).FirstOrDefault(l => l != null) ?? throw new InvalidOperationException("no preference screen is shown");
            return list.Fragment.PreferenceScreen?.FindPreference(key);
        }

        private static PreferenceListView Preferences(View view)
        {
            if (view.Visibility != ViewStates.Visible)
                return null;
            if (view is PreferenceListView list)
                return list;
            if (view is ViewPager pager)
                return pager.CurrentPage == null ? null : Preferences(pager.CurrentPage);
            return (view as ViewGroup)?.Children.Select(Preferences).FirstOrDefault(l => l != null);
        }

        internal static string Describe()
        {
            var sb = new StringBuilder();
            var top = Phone.Top;
            if (top == null)
            {
                sb.AppendLine("activity: (none)");
            }
            else
            {
                sb.AppendLine("activity: " + top.GetType().Name);
                View(sb, top.Window.DecorView, 1);
                foreach (var window in Phone.Windows.Where(w => Phone.Owner(w) == top || Phone.Owner(w) == null))
                    Window(sb, window);
            }
            if (Phone.PendingPicker != null)
                sb.AppendLine("system: file picker (pick PATH / back)");
            lock (Phone.Toasts)
            {
                foreach (var toast in Phone.Toasts)
                    sb.AppendLine("toast: " + Quote(toast));
                Phone.Toasts.Clear();
            }
            lock (Phone.LoadingTexts)
            {
                foreach (var text in Phone.LoadingTexts.Where(t => t.Length > 0))
                    sb.AppendLine("loading: " + Quote(text));
                Phone.LoadingTexts.Clear();
            }
            return sb.ToString();
        }

        private static string Quote(string text) => "\"" + (text ?? "").Replace("\n", "\\n") + "\"";

        private static string Indent(int depth) => new string(' ', depth * 2);

        private static void Window(StringBuilder sb, object window)
        {
            switch (window)
            {
                case ProgressDialog progress:
                    sb.AppendLine("loader: " + Quote(progress.Message));
                    break;
                case Android.App.AlertDialog d:
                    Dialog(sb, d.Params);
                    break;
                case AndroidX.AppCompat.App.AlertDialog d:
                    Dialog(sb, d.Params);
                    break;
                case PopupWindow p:
                    sb.AppendLine("popup:");
                    View(sb, p.ContentView, 1);
                    break;
                case Snackbar s:
                    sb.AppendLine("snackbar: " + Quote(s.Text) + (s.ActionText != null ? " [positive: " + s.ActionText + "]" : ""));
                    break;
            }
        }

        private static void Dialog(StringBuilder sb, AlertParams p)
        {
            sb.Append("dialog:");
            if (p.Title != null)
                sb.Append(" title=" + Quote(p.Title));
            if (p.Message != null)
                sb.Append(" message=" + Quote(p.Message));
            sb.AppendLine();
            if (p.View != null)
                View(sb, p.View, 1);
            if (p.Items != null)
            {
                for (int i = 0; i < p.Items.Count; i++)
                    sb.AppendLine(Indent(1) + "item " + i + (i == p.CheckedItem ? " (checked)" : "") + ": " + Row(p.Items.GetView(i, null, p.ItemList)));
            }
            foreach (var button in p.Buttons)
                sb.AppendLine(Indent(1) + (button.Key == -1 ? "positive" : button.Key == -2 ? "negative" : "neutral") + ": " + Quote(button.Value.Text));
        }

        // The texts and images of a list row, in order.
        private static string Row(View row)
        {
            var parts = new List<string>();
            void Collect(View v)
            {
                if (v.Visibility != ViewStates.Visible)
                    return;
                if (v is TextView t && t.Text.Length > 0)
                    parts.Add(Quote(t.Text));
                if (v is ImageView img && img.Drawable != null)
                    parts.Add("image=" + img.Drawable.Name);
                if (v is ICheckable c)
                    parts.Add(c.Checked ? "checked" : "unchecked");
                if (v is ViewGroup g)
                {
                    foreach (var child in g.Children)
                        Collect(child);
                }
            }
            Collect(row);
            string highlight = row.Background != null && row.Background.StartsWith("#") && !row.Background.StartsWith("#00") ? " (highlighted)" : "";
            return string.Join(" ", parts) + highlight;
        }

        private static void View(StringBuilder sb, View view, int depth)
        {
            var flags = new List<string>();
            string name = view.Id != Android.Views.View.NoId ? ResourceTable.NameOf(view.Id) : null;
            if (view is TextView text)
            {
                if (text.Text.Length > 0)
                    flags.Add(Quote(text.Text));
                if (text.Error != null)
                    flags.Add("error=" + Quote(text.Error));
            }
            if (view is Toolbar toolbar && toolbar.Title != null)
                flags.Add("title=" + Quote(toolbar.Title));
            if (view is ImageView image && image.Drawable != null)
                flags.Add("image=" + image.Drawable.Name);
            if (view is ICheckable checkable)
                flags.Add(checkable.Checked ? "checked" : "unchecked");
            if (!view.Enabled)
                flags.Add("disabled");
            if (view.Visibility != ViewStates.Visible)
                flags.Add(view.Visibility == ViewStates.Gone ? "gone" : "invisible");
            bool print = name != null || flags.Count > 0 || view is ListView || view is PreferenceListView;
            if (print)
                sb.AppendLine(Indent(depth) + (name != null ? name + " " : "") + view.GetType().Name + (flags.Count > 0 ? " " + string.Join(" ", flags) : ""));
            int inner = print ? depth + 1 : depth;
            if (view.Visibility != ViewStates.Visible)
                return;
            switch (view)
            {
                case ListView list:
                    for (int i = 0; i < list.Count; i++)
                        sb.AppendLine(Indent(inner) + "row " + i + ": " + Row(list.RowView(i)));
                    return;
                case PreferenceListView prefs:
                    if (prefs.Fragment.PreferenceScreen != null)
                        Preferences(sb, prefs.Fragment.PreferenceScreen, inner);
                    return;
                case ViewPager pager:
                    var page = pager.CurrentPage;
                    sb.AppendLine(Indent(inner) + "page " + pager.CurrentItem + (page != null ? "" : " (none)"));
                    if (page != null)
                        View(sb, page, inner + 1);
                    return;
                case ViewGroup group:
                    foreach (var child in group.Children)
                        View(sb, child, inner);
                    return;
            }
        }

        private static void Preferences(StringBuilder sb, PreferenceGroup group, int depth)
        {
            foreach (var p in group.Children)
            {
                if (p is PreferenceCategory category)
                {
                    sb.AppendLine(Indent(depth) + "[" + (category.Title ?? category.Key) + "]" + (category.Key != null ? " " + category.Key : ""));
                    Preferences(sb, category, depth + 1);
                    continue;
                }
                string value = p.ShownValue;
                string summary = p.Summary;
                sb.AppendLine(Indent(depth) + (p.Key ?? "-") + " " + p.GetType().Name + " " + Quote(p.Title)
                    + (value != null ? " = " + Quote(value) : "") + (summary != null ? " : " + Quote(summary) : ""));
            }
        }
    }
}
