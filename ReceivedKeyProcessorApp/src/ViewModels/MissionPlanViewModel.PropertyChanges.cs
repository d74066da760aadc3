using CommunityToolkit.Mvvm.ComponentModel;
using ReceivedKeyProcessorApp.Core.Contracts;
using ReceivedKeyProcessorApp.Domain.Models;
using ReceivedKeyProcessorApp.Helpers;

namespace ReceivedKeyProcessorApp.ViewModels
{
    /// <summary>
    /// ViewModel for managing a MissionPlan object.
    /// </summary>
    public partial class MissionPlanViewModel : ObservableObject
    {
        #region -- Fields --

        // Path of the debug log file in the temp folder
        private static readonly string _debugLogFilePath =
            Path.Combine(Path.GetTempPath(), "ReceivedKeyProcessorApp_Debug.log");

        // Load sequences of key types per equipment family
        private static readonly Dictionary<string, List<string>> _loadSequences = new Dictionary<string, List<string>>
        {
            { "AN/PRC-161", new List<string> { "MKEK", "MANUAL_CONTINUE", "BTEK", "KEK", "EFEK", "GPS" } },
            { "L3Harris", new List<string> { "BTEK", "WKEK" } },
            { "Collins/Raytheon", new List<string> { "BTEK", "WBKEK", "KS0" } }
        };
        #endregion

        #region -- Property Changed Methods --

        //***************************************************************
        //
        // Method: OnSelectedMissionPlanChanged()
        //
        // Purpose: Update the UI with the newly selected MissionPlan,
        //          or start a new mission if none is selected
        //
        //***************************************************************
        partial void OnSelectedMissionPlanChanged(MissionPlan? oldValue, MissionPlan? newValue)
        {
            // A null selection means no plan is chosen, so a new mission is started instead.
            if (newValue is not null)
            {
                // The UI is updated before MissionName is assigned, because the assignment raises
                // OnMissionNameChanged, which re-runs RevalidateExecuteEnabled.
                UpdateMissionUI(newValue.MissionName);
                MissionName = newValue.MissionName;
                // A missing description is shown as an empty string rather than null.
                Description = newValue.Description ?? string.Empty;
            }
            else
                InitializeNewMission();

            // Runs after both branches, so the execute state reflects either the loaded plan or
            // the fresh mission.
            AllowedToExecute();
        }

        //***************************************************************
        //
        // Method: OnMissionNameChanged()
        //
        // Purpose: Re-check whether execution is allowed
        //
        //***************************************************************
        partial void OnMissionNameChanged(string oldValue, string newValue)
        {
            // Only called when the name differs from its previous value.
            RevalidateExecuteEnabled();
        }

        //***************************************************************
        //
        // Method: OnEquipmentProfileChanged()
        //
        // Purpose: Store the new profile globally and refresh the
        //          equipment settings
        //
        //***************************************************************
        partial void OnEquipmentProfileChanged(INEWProfile oldValue, INEWProfile newValue)
        {
            // A null profile is not written to the global carrier, so the global keeps the
            // previous profile while the view below still refreshes.
            if (newValue is not null)
                Global.CarrierObject.EquipmentProfile = newValue;

            ShowEquipType();
            // KS0 visibility is refreshed only when the profile changes, not when a selected key
            // changes.
            RefreshKS0VisibilityForAllGroups();
        }

        //***************************************************************
        //
        // Method: OnSelectedZALROZAKeyChanged()
        //
        // Purpose: Refresh the equipment settings
        //
        //***************************************************************
        partial void OnSelectedZALROZAKeyChanged(IL3HKey oldValue, IL3HKey newValue)
        {
            // A new key selection can change which equipment settings apply, so the view is
            // refreshed.
            ShowEquipType();
        }

        //***************************************************************
        //
        // Method: OnSelectedRTXKeyChanged()
        //
        // Purpose: Refresh the equipment settings
        //
        //***************************************************************
        partial void OnSelectedRTXKeyChanged(IRTXKey oldValue, IRTXKey newValue)
        {
            ShowEquipType();
        }

        partial void OnEncryptionTypeChanged(IEncryption oldValue, IEncryption newValue)
        {
        }

        // Keep the global visibility flags in step with the ViewModel
        partial void OnL3HRTXVisibleChanged(bool oldValue, bool newValue)
        {
            // The generated setter calls these handlers only when the value actually changes, so a
            // global flag is not written until its property first changes.
            Global.CarrierObject.L3HRTXVisible = newValue;
        }

        partial void OnZalroZaVisibleChanged(bool oldValue, bool newValue)
        {
            Global.CarrierObject.ZALROZAKeysVisible = newValue;
        }

        partial void OnRTXVisibleChanged(bool oldValue, bool newValue)
        {
            Global.CarrierObject.RTXKeysVisible = newValue;
        }

        partial void OnDailySetVisibleChanged(bool oldValue, bool newValue)
        {
            Global.CarrierObject.DailySetVisible = newValue;
        }

        //***************************************************************
        //
        // Method: OnFileOutputChanged()
        //
        // Purpose: Save the new output directory in the configuration
        //
        //***************************************************************
        partial void OnFileOutputChanged(string oldValue, string newValue)
        {
            // Every new FileOutput value is saved to the configuration as soon as it is set, with
            // no check on it here.
            ConfigurationHelper.SetMissionPlanOutputDirectory(newValue);
        }
        #endregion
    }
}
