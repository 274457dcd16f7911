using AndroidX.Fragment.App;

namespace A1207AndroidApp.Adapters
{
    /// <summary>
    /// One pager page: its fragment and the string id of its title.
    /// </summary>
    public class ViewPageInfo
    {
        public Fragment Fragment { get; set; }

        public int TitleID { get; set; }
    }
}
