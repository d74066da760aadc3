/*
 * Fills a grid with one flat row per segment, joined to its edition and that edition's short
 * title. The rows are read once from a new KeyContext when the control is constructed.
 */
using ReceivedKeyProcessorApp.Models;
using ReceivedKeyProcessorApp.Infrastructure.Data;
using System.Linq;
using System.Windows.Controls;

namespace ReceivedKeyProcessorApp.Controls;

public partial class CombinedDBControl : UserControl
{
    public CombinedDBControl()
    {
        InitializeComponent();
        LoadData();
    }

    private void LoadData()
    {
        using (var context = new KeyContext())
        {
            // These are inner joins, so a segment with no matching edition, or whose edition has
            // no matching short title, gets no row.
            var query = from Segment in context.Segments
                        join Edition in context.Editions on Segment.EditionId equals Edition.EditionId
                        join ShortTitle in context.ShortTitles on Edition.ShortTitleId equals ShortTitle.ShortTitleId
                        select new
                        {
                            ShortTitle.NationalShortTitle,
                            Edition.EditionName,
                            Segment.Number,
                            Segment.SegmentEffectiveDate,
                            Segment.SegmentExpirationDate,
                            Segment.TextID,
                            Segment.KeySource,
                            Segment.KeyStatus,
                            Segment.EditionId,
                            Segment.SegmentId,
                        };

            // ToList runs the query while the context is still open; binding the deferred query
            // would enumerate it after disposal.
            CombinedDataGrid.ItemsSource = query.ToList();
        }
    }
}
