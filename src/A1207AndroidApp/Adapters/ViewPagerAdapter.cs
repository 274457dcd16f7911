using System.Collections.Generic;
using A1207AndroidApp.Utils;
using AndroidX.Fragment.App;

namespace A1207AndroidApp.Adapters
{
    /// <summary>
    /// Pages are kept by their Page value, so the position is (int)Page. GetItem returns the
    /// fragment that was added, never a new one.
    /// </summary>
    public class ViewPagerAdapter : FragmentPagerAdapter
    {
        private readonly Dictionary<Page, ViewPageInfo> _pages = new Dictionary<Page, ViewPageInfo>();

        public ViewPagerAdapter(FragmentManager fm) : base(fm)
        {
        }

        public override int Count => _pages.Count;

        public void AddPage(Page page, ViewPageInfo info)
        {
            _pages[page] = info;
        }

        public override Fragment GetItem(int position)
        {
            return _pages[(Page)position].Fragment;
        }

        public int GetTitle(int position)
        {
            return _pages[(Page)position].TitleID;
        }
    }
}
