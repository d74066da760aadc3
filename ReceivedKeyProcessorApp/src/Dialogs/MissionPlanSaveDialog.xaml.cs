using System.Windows;

namespace ReceivedKeyProcessorApp.Dialogs;

/// <summary>Asks for the name and description a mission plan is saved and exported under.</summary>
public partial class MissionPlanSaveDialog : Window
{
    public string MissionName { get; private set; }
    public string Description { get; private set; }

    public MissionPlanSaveDialog(string missionName, string description)
    {
        InitializeComponent();
        MissionName = missionName;
        Description = description;
        MissionNameBox.Text = missionName;
        DescriptionBox.Text = description;
    }

    private void Ok_Click(object sender, RoutedEventArgs e)
    {
        MissionName = MissionNameBox.Text.Trim();
        Description = DescriptionBox.Text;
        DialogResult = true;
    }
}
