/*
 * A modal window that lets the user pick a brightness mode and level for one DMS entity, seeded
 * from that entity's stored status. The constructor loads the status through the engine and fills
 * the mode list, then builds the view and sets the current mode and level. The static ShowDialog
 * runs the window and returns the chosen values only after the OK handler sets DialogResult to
 * true. Setters raise a change with an empty name, so bindings re-read every property, including
 * CanSubmit and ShowBrightnessLevel.
 */
using System;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Runtime.CompilerServices;
using System.Windows;
using System.Windows.Controls;
using Lantedor.ITS.DMS.Common.Dms;
using Lantedor.Sdk;
using Lantedor.Sdk.Entities;
using ITSCommon.Serialization;
using DMSComms;

namespace Lantedor.ITS.DMS.Client.Components.Dialogs;

public partial class SetBrightnessDialog : Window, INotifyPropertyChanged
{
    private readonly IEngine m_engine;
    private readonly Guid m_dmsGuid;

    private string m_selectedBrightnessMode;
    private int m_selectedBrightnessLevel;
    
    /// <summary>
    /// Stays null if the entity's XML is blank or either document fails to deserialize; later reads
    /// then fall back to photocell, level 1 and a maximum of 255.
    /// </summary>
    private DMSStatus m_status;

    public SetBrightnessDialog(IEngine engine, Guid dmsGuid)
    {
        m_engine = engine;

        m_dmsGuid = dmsGuid;

        ModeList = [];

        DataContext = this;

        // Must run before the mode and level are set below, because both read m_status.
        LoadStatus();

        LoadBrightnessModeList();

        InitializeComponent();

        // Goes through the setter, so the raw value is stored and the getter normalizes it on the
        // next read.
        SelectedBrightnessModeName = m_status?.CurrentBrightnessStatus?.Mode.ToString() ?? BrightnessMode.photocell.ToString();

        SelectedBrightnessLevel = m_status?.CurrentBrightnessStatus?.Level ?? 1;
    }

    public event PropertyChangedEventHandler PropertyChanged;

    public static bool ShowDialog(IEngine engine, Guid dmsGuid, out BrightnessMode mode, out int level)
    {
        SetBrightnessDialog dialog = new(engine, dmsGuid);
        
        bool? dialogResult = dialog.ShowDialog();
        
        // Cancel or closing the window gives false or null; the out values are then photocell and
        // -1 and should be ignored.
        if (dialogResult != true)
        {
            mode = BrightnessMode.photocell;
            level = -1;
            return false;
        }

        mode = dialog.SelectedBrightnessMode;
        level = dialog.SelectedBrightnessLevel;

        return true;
    }

    public ObservableCollection<BrightnessModeListItem> ModeList { get; }

    public string SelectedBrightnessModeName
    {
        // Reads normalize the stored text: "manual", "manualDirect" or "manualIndexed" (any case)
        // read back as "manualIndexed", and anything else, including null, reads as "photocell".
        get => Enum.TryParse(m_selectedBrightnessMode, true, out BrightnessMode mode) switch
        {
            true when mode is BrightnessMode.manual or BrightnessMode.manualDirect or BrightnessMode.manualIndexed => "manualIndexed",

            _ => "photocell"
        };

        set
        {
            // Compares against the raw stored text, not the normalized getter value.
            if (value == m_selectedBrightnessMode)
            {
                return;
            }

            m_selectedBrightnessMode = value;
            // An empty property name tells bindings that all properties may have changed.
            OnPropertyChanged(string.Empty);
        }
    }

    /// <summary>
    /// The getter only yields those two names, so this returns manualIndexed or photocell.
    /// </summary>
    public BrightnessMode SelectedBrightnessMode => !Enum.TryParse(SelectedBrightnessModeName, true, out BrightnessMode mode)
        ? BrightnessMode.photocell
        : mode;

    public int SelectedBrightnessLevel
    {
        get => m_selectedBrightnessLevel;
        set
        {
            if (value == m_selectedBrightnessLevel)
            {
                return;
            }

            m_selectedBrightnessLevel = value;
            OnPropertyChanged(string.Empty);
        }
    }

    public int MaximumBrightnessLevel => m_status?.MaxManualBrightnessLevel ?? 255;

    /// <summary>
    /// False only when the raw stored text is exactly empty; null still counts as submittable.
    /// </summary>
    public bool CanSubmit => m_selectedBrightnessMode != string.Empty;

    /// <summary>
    /// Tests the raw text, so only manual or manualIndexed (any case) show the level, and
    /// manualDirect hides it even though the getter maps it to manualIndexed.
    /// </summary>
    public bool ShowBrightnessLevel => string.Compare(m_selectedBrightnessMode, BrightnessMode.manual.ToString(), StringComparison.InvariantCultureIgnoreCase) == 0 || string.Compare(m_selectedBrightnessMode, BrightnessMode.manualIndexed.ToString(), StringComparison.InvariantCultureIgnoreCase) == 0;

    private void OnOkButtonClick(object sender, RoutedEventArgs e) => DialogResult = true;

    private void LoadBrightnessModeList()
    {
        ModeList.Add(new BrightnessModeListItem { ModeName = BrightnessMode.manual.ToString(), DisplayName = "Manual" });
        ModeList.Add(new BrightnessModeListItem { ModeName = BrightnessMode.photocell.ToString(), DisplayName = "Photocell" });
    }

    private void LoadStatus()
    {
        // Any other result, such as a non-custom entity, leaves an empty DMSStatus instead of
        // null.
        if (m_engine.GetEntity(m_dmsGuid) is CustomEntity entity)
        {
            if (string.IsNullOrWhiteSpace(entity.Xml))
            {
                return;
            }

            DMSConfiguration configuration = SerializationHelper.Deserialize<DMSConfiguration>(entity.Xml);

            // The configuration comes from Xml and the status from State, and both must parse for
            // the status to be kept.
            DMSStatus status = SerializationHelper.Deserialize<DMSStatus>(entity.State);

            if (configuration == null || status == null)
            {
                return;
            }

            m_status = status;
        }
        else
        {
            m_status = new DMSStatus();
        }
    }

    protected virtual void OnPropertyChanged([CallerMemberName] string propertyName = null)
    {
        PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
    }

    public class BrightnessModeListItem
    {
        public string ModeName { get; set; }
        public string DisplayName { get; set; }
    }
}
