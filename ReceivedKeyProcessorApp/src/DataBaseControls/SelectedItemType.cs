namespace ReceivedKeyProcessorApp.DataBaseControls;

/// <summary>
/// Type of selected item in the ShortTitle/Edition hierarchical DataGrid
/// </summary>
public enum SelectedItemType
{
    None,
    ShortTitle,
    Edition,
    Segment,
    /// <summary>
    /// Not a tree level; it stands for the option that covers every item.
    /// </summary>
    All // Special type for "All" option
}
