using System.Collections.ObjectModel;
using ReceivedKeyProcessorApp.Core.Contracts;
using ReceivedKeyProcessorApp.Core.Models;

namespace ReceivedKeyProcessorApp.Models;

/// <summary>
/// The state of the main and mission plan pages, kept in Global.CarrierObject so that it survives
/// navigation. The communication values are the text the page shows.
/// </summary>
public class Carrier
{
    public string? FilePath8727 { get; set; }
    public string? FilePath8727Short { get; set; }
    public string? FileOutput { get; set; }
    public string? FileDirectory { get; set; }
    public string? CtsDirectory { get; set; }

    public string? SecondaryAddress { get; set; }
    public string? Timer1 { get; set; }
    public string? Timer2 { get; set; }
    public string? ConnectionRetries { get; set; }
    public string? ReceiveSessionTimeoutSeconds { get; set; }
    public string? StationId { get; set; }
    public bool Wakeup { get; set; }
    public bool PrintCommandLine { get; set; }

    public bool Output723 { get; set; }
    public bool OutputSpirent { get; set; }
    public bool OutputKeyFDU { get; set; }
    public bool OutputKeyWithTag { get; set; }
    public bool OutputTier3XML { get; set; }
    public bool OutputToDatabase { get; set; }
    public bool OutputNoTag { get; set; }

    public bool CanRunExecute { get; set; }
    public bool ExecuteEnabled { get; set; }
    /// <summary>
    /// The collection reference itself is stored, so a page that restores it shares the same list.
    /// </summary>
    public ObservableCollection<string>? ListboxResults { get; set; }

    public IBaudRate? SelectedBaudRate { get; set; }
    public IProtocol? SelectedProtocol { get; set; }
    public ITaskItem? SelectedTask { get; set; }
    /// <summary>
    /// SelectedTaskId and SelectedTask are separate properties, and nothing here keeps them in
    /// step.
    /// </summary>
    public TasksEnum SelectedTaskId { get; set; }

    public INEWProfile? EquipmentProfile { get; set; }
    /// <summary>
    /// These visibility flags are stored values. They are not derived from EquipmentProfile in this
    /// class.
    /// </summary>
    public bool L3HRTXVisible { get; set; }
    public bool ZALROZAKeysVisible { get; set; }
    public bool RTXKeysVisible { get; set; }
    public bool DailySetVisible { get; set; }
}
