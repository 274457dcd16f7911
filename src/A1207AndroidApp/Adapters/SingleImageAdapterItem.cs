namespace A1207AndroidApp.Adapters
{
    /// <summary>
    /// An entry of a one-image dialog list: the image shown depends on IsSelected.
    /// </summary>
    public class SingleImageAdapterItem
    {
        public bool IsSelected { get; set; }

        public int SelectedDrawableId { get; set; }

        public int UnselectedDrawableId { get; set; }
    }
}
