/*
 * Backs a SimHub plugin settings panel. It copies the plugin's Settings object into checkboxes,
 * text boxes and color editors, and writes each edit back before calling SaveSettings. It also
 * lists dashboard and plugin components with install or update buttons, all driven by the plugin's
 * UpdateManager. The plugin-taking constructor loads settings while _isLoading mutes toggle
 * events, then on Loaded fills the color boxes and fetches the manifest and patch notes. Each
 * color editor relies on its TextBox Tag naming a string settings property, which is read and
 * written by reflection. The color's pick button and preview Border sit beside the TextBox in the
 * same StackPanel.
 */
using System;
using System.Diagnostics;
using System.Net.Http;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using Newtonsoft.Json;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Windows.Threading;
using Newtonsoft.Json.Linq;
using SimHub.Plugins.UI;
using System.Threading.Tasks;
using System.Windows.Input;

namespace VroomDash
{
    /// <summary>
    /// Logique d'interaction pour SettingsControlDemo.xaml
    /// </summary>
    public partial class SettingsControlDemo : System.Windows.Controls.UserControl
    {
        /// <summary>
        /// Null when the parameterless constructor is used, so every handler that touches settings
        /// or updates checks it first and does nothing in that case.
        /// </summary>
        public VroomDash Plugin { get; }
        /// <summary>
        /// True while the report-bug button shows its confirmation text, so repeated clicks during
        /// those three seconds are ignored.
        /// </summary>
        private bool _reportBugCooldown = false;

        /// <summary>
        /// Sets up the visual tree and a SettingsModule data context without a plugin, so nothing
        /// is loaded and the Loaded handler below is never attached.
        /// </summary>
        public SettingsControlDemo()
        {
            // Must run first, so that the named controls exist before anything reads or writes
            // them.
            InitializeComponent();
            DataContext = new SettingsModule();
        }

        /// <summary>
        /// Field initializers run inside the chained parameterless constructor, so this is already
        /// true while LoadCurrentSettings sets the checkboxes.
        /// </summary>
        private bool _isLoading = true;  // <<-- Empêche les events au démarrage

        /// <summary>
        /// The settings are copied into the controls at once, but the network work waits for Loaded
        /// so construction does not block on the update server.
        /// </summary>
        public SettingsControlDemo(VroomDash plugin) : this()
        {
            Plugin = plugin;
            // Runs while _isLoading is still true, so the IsChecked writes inside it cannot
            // trigger FeatureToggle_Changed and save half-filled settings.
            LoadCurrentSettings();

            // The manifest is fetched before the patch notes, one after the other. Each await
            // returns to the UI thread, so the panels can be filled directly.
            Loaded += async (s, e) =>
            {
                // Runs before the awaits, so the color boxes and previews show stored values
                // before any network delay.
                LoadAllColorTextBoxes();
                await LoadManifestAndPopulateUI();
                await LoadPatchNotesAsync();
            };

            // Reached only after the synchronous loading above, while the Loaded work still runs
            // later on its own.
            _isLoading = false;  // On permet les events APRÈS chargement
        }

        /// <summary>
        /// Selects the current rev-lights version and then turns the apply button off, so a freshly
        /// opened panel has nothing pending to apply.
        /// </summary>
        private void LoadCurrentSettings()
        {
            // Both checks are needed because the combo box may not exist yet if this runs before
            // the visual tree is built.
            if (Plugin != null && RevLightsComboBox != null)
            {
                //0 based index so -1 to match
                RevLightsComboBox.SelectedIndex = Plugin.GetCurrentRevLightsVersion() - 1;

                // Comes after SelectedIndex is set. If that assignment raises SelectionChanged,
                // its handler turns the button on, and this line turns it back off.
                if (ApplyRevLightsButton != null)
                {
                    ApplyRevLightsButton.IsEnabled = false;
                }
            }

            LoadCustomizationSettings();
        }

        /// <summary>
        /// Mirrors each stored flag into its checkbox and each number into its text box as text,
        /// using the same property set that FeatureToggle_Changed and the LostFocus handlers write
        /// back.
        /// </summary>
        private void LoadCustomizationSettings()
        {
            if (Plugin?.Settings == null) return;

            RpmDisplayCheckBox.IsChecked = Plugin.Settings.IsRpmDisplayEnabled;
            OfficialLedsStyleDimmedCheckBox.IsChecked = Plugin.Settings.IsOfficialLedsStyleDimmed;
            OfficialLedsStyleTraditionnalCheckBox.IsChecked = Plugin.Settings.IsOfficialLedsStyleTraditionnal;
            IdleScreenCheckBox.IsChecked = Plugin.Settings.IsIdleScreenActivated;
            DeltaPredCheckBox.IsChecked = Plugin.Settings.IsDeltaPredActivated;
            CustomDayColorsCheckBox.IsChecked = Plugin.Settings.IsCustomDayColorsActivated;
            NightModeEnabledCheckBox.IsChecked = Plugin.Settings.IsNightModeEnabled;
            NightModeWarmCheckBox.IsChecked = Plugin.Settings.IsNightModeWarmActivated;
            NightModeColdCheckBox.IsChecked = Plugin.Settings.IsNightModeColdActivated;
            NightModeCustomColorsCheckBox.IsChecked = Plugin.Settings.IsNightModeCustomColorsActivated;
            NightModeAutomaticCheckBox.IsChecked = Plugin.Settings.IsNightModeAutomatic;
            AmbiantLightThresholdTextBox.Text = Plugin.Settings.AmbiantLightLevelThreshold.ToString();
            NightModeManualEnabledCheckBox.IsChecked = Plugin.Settings.IsNightModeManualEnabled;
            InputTraceSizeTextBox.Text = Plugin.Settings.InputTraceSize.ToString();
            InputTracePointsCountTextBox.Text = Plugin.Settings.InputTracePointsCount.ToString();
            LiftLedsCheckBox.IsChecked = Plugin.Settings.isLiftLedsEnabled;
        }

        /// <summary>
        /// For every Tag-bearing TextBox, reads the settings property the tag names and refreshes
        /// the sibling preview. A missing property leaves the text as the layout set it, and a
        /// non-string or null value shows as "#FFFFFF".
        /// </summary>
        private void LoadAllColorTextBoxes()
        {
            if (Plugin?.Settings == null) return;

            foreach (var textBox in FindAllColorTextBoxes())
            {
                string tag = textBox.Tag as string;
                if (string.IsNullOrEmpty(tag)) continue;

                PropertyInfo property = Plugin.Settings.GetType().GetProperty(tag);
                if (property != null)
                {
                    textBox.Text = property.GetValue(Plugin.Settings) as string ?? "#FFFFFF";
                }
                // Called even when no property matched, so the preview always reflects whatever
                // text the box holds. Unparseable text gives a transparent preview.
                UpdatePreviewFromTextBox(textBox);
            }
        }

        /// <summary>
        /// One shared handler for all feature checkboxes. It keeps the three night-mode color
        /// styles exclusive, then rewrites every flag from the current checkbox states in one pass
        /// and saves once.
        /// </summary>
        private void FeatureToggle_Changed(object sender, RoutedEventArgs e)
        {
            if (_isLoading || Plugin?.Settings == null) return;

            // Gérer exclusivité NightMode
            var checkbox = sender as System.Windows.Controls.CheckBox;
            // Exclusivity applies only on checking. Unchecking the active style leaves all three
            // off, for example Warm checked, then Warm unchecked, leaves Warm, Cold and Custom all
            // false.
            if (checkbox == NightModeWarmCheckBox && checkbox.IsChecked == true)
            {
                NightModeColdCheckBox.IsChecked = false;
                NightModeCustomColorsCheckBox.IsChecked = false;
            }
            else if (checkbox == NightModeColdCheckBox && checkbox.IsChecked == true)
            {
                NightModeWarmCheckBox.IsChecked = false;
                NightModeCustomColorsCheckBox.IsChecked = false;
            }
            else if (checkbox == NightModeCustomColorsCheckBox && checkbox.IsChecked == true)
            {
                NightModeWarmCheckBox.IsChecked = false;
                NightModeColdCheckBox.IsChecked = false;
            }

            // A null IsChecked (three-state box) falls back per flag. RPM display, idle screen,
            // manual night mode and lift LEDs default to true, and the others default to false.
            Plugin.Settings.IsRpmDisplayEnabled = RpmDisplayCheckBox.IsChecked ?? true;
            Plugin.Settings.IsOfficialLedsStyleDimmed = OfficialLedsStyleDimmedCheckBox.IsChecked ?? false;
            Plugin.Settings.IsOfficialLedsStyleTraditionnal = OfficialLedsStyleTraditionnalCheckBox.IsChecked ?? false;
            Plugin.Settings.IsIdleScreenActivated = IdleScreenCheckBox.IsChecked ?? true;
            Plugin.Settings.IsDeltaPredActivated = DeltaPredCheckBox.IsChecked ?? false;
            Plugin.Settings.IsCustomDayColorsActivated = CustomDayColorsCheckBox.IsChecked ?? false;
            Plugin.Settings.IsNightModeEnabled = NightModeEnabledCheckBox.IsChecked ?? false;
            Plugin.Settings.IsNightModeWarmActivated = NightModeWarmCheckBox.IsChecked ?? false;
            Plugin.Settings.IsNightModeColdActivated = NightModeColdCheckBox.IsChecked ?? false;
            Plugin.Settings.IsNightModeCustomColorsActivated = NightModeCustomColorsCheckBox.IsChecked ?? false;
            Plugin.Settings.IsNightModeAutomatic = NightModeAutomaticCheckBox.IsChecked ?? false;
            Plugin.Settings.IsNightModeManualEnabled = NightModeManualEnabledCheckBox.IsChecked ?? true;
            Plugin.Settings.isLiftLedsEnabled = LiftLedsCheckBox.IsChecked ?? true;

            // Every checkbox change writes and saves the whole set, so the order of these
            // assignments does not matter.
            Plugin.SaveSettings();
        }

        /// <summary>
        /// Applies the trace size only when the trimmed text is an integer of at least 1. For
        /// example " 42 " is stored as 42 and shown back as "42", while "0" or "abc" restores the
        /// stored value.
        /// </summary>
        private void InputTraceSize_LostFocus(object sender, RoutedEventArgs e)
        {
            if (Plugin?.Settings == null) return;

            // Validate the input
            if (int.TryParse(InputTraceSizeTextBox.Text.Trim(), out int value) && value >= 1)
            {
                Plugin.Settings.InputTraceSize = value;
                InputTraceSizeTextBox.Text = value.ToString();
                Plugin.SaveSettings();
            }
            else
            {
                // Reset to current value if invalid
                InputTraceSizeTextBox.Text = Plugin.Settings.InputTraceSize.ToString();
            }
        }

        /// <summary>
        /// Same rule as the trace size, an integer of at least 1, with invalid text replaced by the
        /// stored points count and nothing saved.
        /// </summary>
        private void InputTracePointsCount_LostFocus(object sender, RoutedEventArgs e)
        {
            if (Plugin?.Settings == null) return;

            if (int.TryParse(InputTracePointsCountTextBox.Text.Trim(), out int value) && value >= 1)
            {
                Plugin.Settings.InputTracePointsCount = value;
                InputTracePointsCountTextBox.Text = value.ToString();
                Plugin.SaveSettings();
            }
            else
            {
                // Reset to current value if invalid
                InputTracePointsCountTextBox.Text = Plugin.Settings.InputTracePointsCount.ToString();
            }
        }

        /// <summary>
        /// Accepts an integer from 0 to 100 inclusive. For example "100" is kept, while "101" or
        /// "-1" reverts the box to the stored threshold without saving.
        /// </summary>
        private void AmbiantLightThreshold_LostFocus(object sender, RoutedEventArgs e)
        {
            if (Plugin?.Settings == null) return;

            // Validate the input
            if (int.TryParse(AmbiantLightThresholdTextBox.Text.Trim(), out int value) && value >= 0 && value <= 100)
            {
                Plugin.Settings.AmbiantLightLevelThreshold = value;
                AmbiantLightThresholdTextBox.Text = value.ToString();
                Plugin.SaveSettings();
            }
            else
            {
                // Reset to current value if invalid
                AmbiantLightThresholdTextBox.Text = Plugin.Settings.AmbiantLightLevelThreshold.ToString();
            }
        }

        /// <summary>
        /// Finds the target TextBox as the first TextBox among the button's siblings in its parent
        /// StackPanel. A button placed anywhere else does nothing.
        /// </summary>
        private void ColorPick_Click(object sender, RoutedEventArgs e)
        {
            if (Plugin?.Settings == null) return;

            var button = sender as Button;
            var parentStackPanel = button?.Parent as StackPanel;
            var targetTextBox = parentStackPanel?.Children.OfType<TextBox>().FirstOrDefault();

            if (targetTextBox == null) return;

            OpenColorDialog(targetTextBox);
        }

        /// <summary>
        /// Normalizes typed color text. "ff8800" becomes "#ff8800", passes validation and is stored
        /// as "#FF8800". Invalid text is replaced by the value currently stored under the box's
        /// Tag.
        /// </summary>
        private void ColorTextBox_LostFocus(object sender, RoutedEventArgs e)
        {
            if (Plugin?.Settings == null) return;

            var textBox = sender as TextBox;
            if (textBox == null) return;

            string color = textBox.Text.Trim();

            // Adds the leading # so users may type bare hex digits. Text that already starts with
            // # is left alone.
            if (!color.StartsWith("#")) color = "#" + color;

            if (IsValidHexColor(color))
            {
                // Upper-casing happens before the save, so the stored string matches what the box
                // shows.
                textBox.Text = color.ToUpper();
                SaveColorFromTextBox(textBox);
                UpdatePreviewFromTextBox(textBox);
            }
            else
            {
                // On invalid input nothing is saved, and the box and preview go back to the stored
                // setting. If the Tag names no property, the bad text stays as typed.
                string tag = textBox.Tag as string;
                if (!string.IsNullOrEmpty(tag))
                {
                    PropertyInfo property = Plugin.Settings.GetType().GetProperty(tag);
                    if (property != null)
                    {
                        textBox.Text = property.GetValue(Plugin.Settings) as string ?? "#FFFFFF";
                        UpdatePreviewFromTextBox(textBox);
                    }
                }
            }
        }

        /// <summary>
        /// Opens the WinForms color dialog, seeded with the box's current color when that parses
        /// and with white otherwise. Cancelling leaves the box and the setting unchanged.
        /// </summary>
        private void OpenColorDialog(TextBox targetTextBox)
        {
            using (var colorDialog = new System.Windows.Forms.ColorDialog())
            {
                colorDialog.FullOpen = true;
                colorDialog.Color = System.Drawing.Color.White;

                // PRÉREMPLISSEMENT avec la valeur actuelle
                try
                {
                    var currentColor = (System.Windows.Media.Color)System.Windows.Media.ColorConverter.ConvertFromString(targetTextBox.Text);
                    // Only red, green and blue are carried over, so any alpha in the text is
                    // dropped when seeding the dialog.
                    colorDialog.Color = System.Drawing.Color.FromArgb(currentColor.R, currentColor.G, currentColor.B);
                }
                catch
                {
                    // Si la valeur est invalide, garde blanc par défaut
                }

                if (colorDialog.ShowDialog() == System.Windows.Forms.DialogResult.OK)
                {
                    // Formats each channel as two upper-case hex digits, for example R=255, G=136,
                    // B=0 gives "#FF8800". That always passes IsValidHexColor.
                    targetTextBox.Text = $"#{colorDialog.Color.R:X2}{colorDialog.Color.G:X2}{colorDialog.Color.B:X2}";
                    SaveColorFromTextBox(targetTextBox);
                    UpdatePreviewFromTextBox(targetTextBox);
                }
            }
        }

        /// <summary>
        /// Writes the box text into the settings property named by the Tag via reflection and
        /// saves. Callers check Plugin.Settings before calling, and the property must accept a
        /// string.
        /// </summary>
        private void SaveColorFromTextBox(TextBox textBox)
        {
            string tag = textBox.Tag as string;
            if (string.IsNullOrEmpty(tag))
            {
                return;
            }

            PropertyInfo property = Plugin.Settings.GetType().GetProperty(tag);
            if (property != null)
            {
                property.SetValue(Plugin.Settings, textBox.Text);
                Plugin.SaveSettings();
            }
        }

        /// <summary>
        /// Locates the preview as the first Border in the same StackPanel as the TextBox. If there
        /// is none, nothing changes.
        /// </summary>
        private void UpdatePreviewFromTextBox(TextBox textBox)
        {
            var panel = textBox.Parent as StackPanel;
            var preview = panel?.Children.OfType<Border>().FirstOrDefault();
            if (preview != null)
            {
                SetPreviewColor(preview, textBox.Text);
            }
        }

        /// <summary>
        /// Any text ColorConverter rejects, such as "#12", gives a transparent preview instead of
        /// an exception.
        /// </summary>
        private void SetPreviewColor(Border preview, string hex)
        {
            try
            {
                preview.Background = new SolidColorBrush((System.Windows.Media.Color)ColorConverter.ConvertFromString(hex));
            }
            catch
            {
                preview.Background = new SolidColorBrush(Colors.Transparent);
            }
        }

        /// <summary>
        /// Accepts only "#" plus six characters that ColorConverter can parse. "#FFF", alpha forms
        /// like "#80FF8800" and names like "Red" (which becomes "#Red") are all rejected by the
        /// length check.
        /// </summary>
        private bool IsValidHexColor(string hex)
        {
            if (string.IsNullOrEmpty(hex) || !hex.StartsWith("#") || hex.Length != 7)
                return false;

            try
            {
                ColorConverter.ConvertFromString(hex);
                return true;
            }
            catch
            {
                return false;
            }
        }

        /// <summary>
        /// Treats every TextBox with a non-empty string Tag as a color editor. A Tag that names no
        /// settings property is skipped later by the property lookup.
        /// </summary>
        private IEnumerable<TextBox> FindAllColorTextBoxes()
        {
            return FindLogicalChildren<TextBox>(this)
                .Where(tb => tb.Tag is string tag && !string.IsNullOrEmpty(tag));
        }

        /// <summary>
        /// Walks the logical tree depth-first and lazily, yielding a matching node before its own
        /// descendants, and it still descends into matched nodes.
        /// </summary>
        private static IEnumerable<T> FindLogicalChildren<T>(DependencyObject parent) where T : DependencyObject
        {
            if (parent == null) yield break;

            foreach (var child in LogicalTreeHelper.GetChildren(parent).OfType<DependencyObject>())
            {
                if (child is T typedChild)
                    yield return typedChild;

                foreach (var descendant in FindLogicalChildren<T>(child))
                    yield return descendant;
            }
        }


        /// <summary>
        /// Any selection change, including one made from code, marks the rev-lights choice as
        /// pending by turning the apply button on.
        /// </summary>
        private void RevLightsComboBox_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (ApplyRevLightsButton != null)
            {
                ApplyRevLightsButton.IsEnabled = true;
            }
        }

        /// <summary>
        /// The selected item's Tag holds the version number as text. After it is applied the button
        /// turns off until the selection changes again.
        /// </summary>
        private void ApplyRevLightsButton_Click(object sender, RoutedEventArgs e)
        {
            if (RevLightsComboBox.SelectedItem is ComboBoxItem selectedItem && Plugin != null)
            {
                int version = int.Parse(selectedItem.Tag.ToString());
                Plugin.SetRevLightsVersion(version);
                ApplyRevLightsButton.IsEnabled = false;
            }
        }

        // ============================================================
        // REFRESH
        // ============================================================

        private async void RefreshButton_Click(object sender, RoutedEventArgs e)
        {
            // Disabled for the whole fetch so that overlapping refreshes cannot fill the same
            // panels at the same time.
            RefreshButton.IsEnabled = false;
            ManifestStatusText.Text = "Connecting to update server...";
            ManifestStatusText.Foreground = new SolidColorBrush((System.Windows.Media.Color)ColorConverter.ConvertFromString("#808080"));
            await LoadManifestAndPopulateUI();
            RefreshButton.IsEnabled = true;
        }

        // ============================================================
        // MANIFEST LOAD + UI POPULATION
        // ============================================================

        private async Task LoadManifestAndPopulateUI()
        {
            // Checks the installed dashboards, shows rows from local state at once, then fetches
            // the manifest and rebuilds the rows with remote versions. The status line reports
            // whether the fetch succeeded.
            if (Plugin?.UpdateManager == null) return;

            Plugin.UpdateManager.ValidateInstalledDashboards();

            // Populate before fetching remote versions
            PopulateComponentRows("dashboard", DashboardRowsPanel);
            // Each PopulateComponentRows call clears its panel first, so calling it before and
            // after the fetch never duplicates rows.
            PopulateComponentRows("plugin", PluginRowsPanel);

            await Plugin.UpdateManager.FetchManifestAsync();

            if (Plugin.UpdateManager.ManifestLoaded)
            {
                ManifestStatusText.Text = "Connected to update server";
                ManifestStatusText.Foreground = new SolidColorBrush((System.Windows.Media.Color)ColorConverter.ConvertFromString("#28A745"));
            }
            else
            {
                ManifestStatusText.Text = "Unable to reach update server";
                ManifestStatusText.Foreground = new SolidColorBrush((System.Windows.Media.Color)ColorConverter.ConvertFromString("#DC3545"));
            }

            // Repopulate with remote versions
            PopulateComponentRows("dashboard", DashboardRowsPanel);
            // Runs whether or not the manifest loaded, so after a failed fetch the rows show
            // whatever remote data the update manager still holds.
            PopulateComponentRows("plugin", PluginRowsPanel);
        }

        // --- PATCH NOTES ---

        private async Task LoadPatchNotesAsync()
        {
            // Fetches the notes, clears the panel, and then either reports failure or adds one
            // card per release, newest date first.
            if (Plugin?.UpdateManager == null) return;

            await Plugin.UpdateManager.FetchPatchNotesAsync();

            PatchNotesPanel.Children.Clear();

            var notes = Plugin.UpdateManager.PatchNotes;
            // A null list and an empty list both read as an unreachable server, and the panel is
            // left empty.
            if (notes == null || notes.Count == 0)
            {
                PatchNotesStatusText.Text = "Unable to reach update server";
                PatchNotesStatusText.Foreground = new SolidColorBrush((System.Windows.Media.Color)ColorConverter.ConvertFromString("#DC3545"));
                return;
            }

            PatchNotesStatusText.Text = $"{notes.Count} release(s)";
            PatchNotesStatusText.Foreground = new SolidColorBrush((System.Windows.Media.Color)ColorConverter.ConvertFromString("#808080"));

            foreach (var note in notes.OrderByDescending(n => n.Date))
            {
                PatchNotesPanel.Children.Add(BuildPatchNoteBlock(note));
            }
        }

        /// <summary>
        /// Builds one card with a header grid, where the version fills the star column and the
        /// yyyy-MM-dd date sits in the auto-width column on the right.
        /// </summary>
        private UIElement BuildPatchNoteBlock(PatchNote note)
        {
            var card = new Border
            {
                Background = new SolidColorBrush((System.Windows.Media.Color)ColorConverter.ConvertFromString("#1A1A1A")),
                BorderBrush = new SolidColorBrush((System.Windows.Media.Color)ColorConverter.ConvertFromString("#505050")),
                BorderThickness = new Thickness(1),
                Padding = new Thickness(16),
                Margin = new Thickness(0, 0, 0, 12)
            };

            var stack = new StackPanel();

            // Version + date header
            var header = new Grid { Margin = new Thickness(0, 0, 0, 12) };
            header.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });
            header.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });

            var versionText = new TextBlock
            {
                Text = note.Version ?? "",
                FontSize = 16,
                FontWeight = FontWeights.Bold,
                Foreground = new SolidColorBrush((System.Windows.Media.Color)ColorConverter.ConvertFromString("#f39200"))
            };
            Grid.SetColumn(versionText, 0);
            header.Children.Add(versionText);

            var dateText = new TextBlock
            {
                Text = note.Date.ToString("yyyy-MM-dd"),
                FontSize = 12,
                Foreground = new SolidColorBrush((System.Windows.Media.Color)ColorConverter.ConvertFromString("#808080")),
                VerticalAlignment = System.Windows.VerticalAlignment.Center
            };
            Grid.SetColumn(dateText, 1);
            header.Children.Add(dateText);

            stack.Children.Add(header);

            // Note lines — split on newlines, render "## " headings, bullets with •, regular paragraphs as plain text
            var lines = note.Text.Split('\n');
            foreach (var line in lines)
            {
                // Prefixes must start the raw line. "- Fixed X" becomes "• Fixed X", while "  - x"
                // has leading spaces, so it falls through to plain text and shows as "- x".
                if (line.StartsWith("## "))
                {
                    stack.Children.Add(new TextBlock
                    {
                        Text = line.Substring(3).Trim(),
                        FontSize = 14,
                        FontWeight = FontWeights.SemiBold,
                        Foreground = new SolidColorBrush(Colors.White),
                        TextWrapping = TextWrapping.Wrap,
                        Margin = new Thickness(0, 4, 0, 4)
                    });
                }
                else if (line.StartsWith("- "))
                {
                    stack.Children.Add(new TextBlock
                    {
                        Text = "• " + line.Substring(2).Trim(),
                        FontSize = 12,
                        Foreground = new SolidColorBrush(Colors.White),
                        TextWrapping = TextWrapping.Wrap,
                        Margin = new Thickness(12, 2, 0, 2)
                    });
                }
                else
                {
                    stack.Children.Add(new TextBlock
                    {
                        Text = line.Trim(),
                        FontSize = 12,
                        Foreground = new SolidColorBrush(Colors.White),
                        TextWrapping = TextWrapping.Wrap,
                        Margin = new Thickness(0, 2, 0, 2)
                    });
                }
            }

            card.Child = stack;
            return card;
        }

        // --- COMPONENT ROWS ---

        private void PopulateComponentRows(string type, StackPanel panel)
        {
            panel.Children.Clear();

            var components = Plugin.UpdateManager.GetByType(type);

            foreach (var comp in components)
            {
                var row = new Grid { Margin = new Thickness(0, 4, 0, 4) };
                row.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });
                row.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(100) });
                row.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(100) });
                row.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(90) });


                var nameText = new TextBlock
                {
                    Text = comp.Name.Replace(".simhubdash", ""),
                    FontSize = 14,
                    Foreground = new SolidColorBrush(Colors.White),
                    VerticalAlignment = System.Windows.VerticalAlignment.Center
                };
                Grid.SetColumn(nameText, 0);
                row.Children.Add(nameText);

                var localText = new TextBlock
                {
                    Text = comp.LocalVersion ?? "—",
                    FontSize = 14,
                    Foreground = new SolidColorBrush(Colors.White),
                    HorizontalAlignment = HorizontalAlignment.Center,
                    VerticalAlignment = System.Windows.VerticalAlignment.Center
                };
                Grid.SetColumn(localText, 1);
                row.Children.Add(localText);

                // An update with no local version counts as a fresh install, which gets a blue
                // INSTALL button and a transparent badge. Otherwise the row gets a green UPDATE
                // button and a green badge behind the remote version.
                if (comp.HasUpdate)
                {
                    bool isNewInstall = string.IsNullOrEmpty(comp.LocalVersion);
                    string actionLabel = isNewInstall ? "INSTALL" : "UPDATE";
                    string actionColorHex = isNewInstall ? "#0078D4" : "#28A745";
                    string actionHoverHex = isNewInstall ? "#1A8FE0" : "#34CE57";

                    var badge = new Border
                    {
                        Background = isNewInstall ? System.Windows.Media.Brushes.Transparent : new SolidColorBrush((System.Windows.Media.Color)ColorConverter.ConvertFromString(actionColorHex)),
                        Padding = new Thickness(8, 2, 8, 2),
                        HorizontalAlignment = HorizontalAlignment.Center,
                        VerticalAlignment = System.Windows.VerticalAlignment.Center
                    };
                    badge.Child = new TextBlock
                    {
                        Text = comp.RemoteVersion,
                        FontSize = 14,
                        FontWeight = FontWeights.SemiBold,
                        Foreground = new SolidColorBrush(Colors.White)
                    };
                    Grid.SetColumn(badge, 2);
                    row.Children.Add(badge);

                    var updateButton = new Button
                    {
                        Content = actionLabel,
                        Background = new SolidColorBrush((System.Windows.Media.Color)ColorConverter.ConvertFromString(actionColorHex)),
                        Foreground = new SolidColorBrush(Colors.White),
                        BorderThickness = new Thickness(1),
                        BorderBrush = new SolidColorBrush((System.Windows.Media.Color)ColorConverter.ConvertFromString(actionHoverHex)),
                        Padding = new Thickness(8, 3, 8, 3),
                        FontSize = 11,
                        FontWeight = FontWeights.SemiBold,
                        Cursor = System.Windows.Input.Cursors.Hand,
                        HorizontalAlignment = HorizontalAlignment.Center,
                        VerticalAlignment = System.Windows.VerticalAlignment.Center,
                        Tag = comp
                    };
                    updateButton.Click += PerRowUpdateButton_Click;
                    Grid.SetColumn(updateButton, 3);
                    row.Children.Add(updateButton);
                }
                else
                {
                    // Rows with no pending update show the remote version greyed and leave the
                    // action column empty. A missing version on either side shows as a dash.
                    var remoteText = new TextBlock
                    {
                        Text = comp.RemoteVersion ?? "—",
                        FontSize = 14,
                        Foreground = new SolidColorBrush((System.Windows.Media.Color)ColorConverter.ConvertFromString("#808080")),
                        HorizontalAlignment = HorizontalAlignment.Center,
                        VerticalAlignment = VerticalAlignment.Center
                    };
                    Grid.SetColumn(remoteText, 2);
                    row.Children.Add(remoteText);
                }

                panel.Children.Add(row);
            }
        }

        // ============================================================
        // INSTALLATION / UPDATE
        // ============================================================

        private async void PerRowUpdateButton_Click(object sender, RoutedEventArgs e)
        {
            // Downloads one component with live progress, commits the version on success, tells
            // the user to restart SimHub, and rebuilds that type's rows. The progress bar hides
            // three seconds later.
            if (Plugin?.UpdateManager == null) return;

            var btn = sender as Button;
            var comp = btn?.Tag as ComponentState;
            if (comp == null) return;

            bool isNewInstall = string.IsNullOrEmpty(comp.LocalVersion);
            string actionVerb = isNewInstall ? "Installing" : "Updating";

            btn.IsEnabled = false;
            btn.Content = "...";
            UpdateProgressContainer.Visibility = Visibility.Visible;
            UpdateProgressBar.Value = 0;
            UpdatePercentageText.Text = "0%";
            UpdateStatusText.Text = $"{actionVerb} {comp.Name.Replace(".simhubdash", "")}... ";

            // Progress<T> posts its callback to the context it was created on, here the UI thread,
            // so the download can report from any thread.
            var progress = new Progress<int>(p =>
            {
                UpdateProgressBar.Value = p;
                UpdatePercentageText.Text = $"{p}%";
            });

            bool success = await Plugin.UpdateManager.DownloadComponentAsync(comp, progress);

            // Forced to 100% after the download returns, whether or not it succeeded.
            UpdateProgressBar.Value = 100;
            UpdatePercentageText.Text = "100%";

            if (success)
            {
                // The installed version is recorded only after a successful download, so a failed
                // attempt leaves the local version as it was.
                Plugin.UpdateManager.CommitInstalledVersion(comp);
                string actionPast = isNewInstall ? "installed" : "updated";
                UpdateStatusText.Text = (comp.Type == "plugin")
                    ? $"{comp.Name} staged — restart SimHub to apply. "
                    : $"{comp.Name.Replace(".simhubdash", "")} {actionPast}! ";

                // Ask user to restart SimHub
                string cleanName = comp.Name.Replace(".simhubdash", "").Replace(".dll", "");
                await SimHub.Plugins.Styles.SHMessageBox.Show(
                    cleanName + " has been properly " + actionPast + ".\n\nPlease restart SimHub once you have installed/updated everything you need.",
                    cleanName + " — Success",
                    MessageBoxButton.OK,
                    MessageBoxImage.Asterisk
                );
            }
            else
            {
                string actionLower = isNewInstall ? "install" : "update";
                UpdateStatusText.Text = $"Failed to {actionLower} {comp.Name.Replace(".simhubdash", "")}. ";
                string cleanName = comp.Name.Replace(".simhubdash", "").Replace(".dll", "");
                await SimHub.Plugins.Styles.SHMessageBox.Show(
                    $"Failed to {actionLower} {cleanName}.\n\nPlease check your connection and try again.",
                    cleanName + " — Error",
                    MessageBoxButton.OK,
                    MessageBoxImage.Hand);
            }

            var panelForType = comp.Type == "dashboard" ? DashboardRowsPanel : PluginRowsPanel;
            // Rebuilding the rows replaces the disabled "..." button. A success usually drops the
            // action, and a failure offers it again.
            PopulateComponentRows(comp.Type, panelForType);

            // Keeps the final status readable for three seconds before hiding it. A second install
            // started meanwhile shares the same progress controls.
            await Task.Delay(3000);
            UpdateProgressContainer.Visibility = Visibility.Collapsed;
        }

        private void DonateButton_Click(object sender, RoutedEventArgs e)
        {
            // Hands a fixed donation URL to Process.Start to open it outside SimHub.
            Process.Start("https://paypal.me/exampledonor");
        }

        private void ReportBugButton_Click(object sender, RoutedEventArgs e)
        {
            // The flag is cleared only by the timer tick below, so clicks within the three-second
            // window do nothing.
            if (_reportBugCooldown) return;

            // Copy email to clipboard
            Clipboard.SetText("contact@support.example");
            _reportBugCooldown = true;

            // Change button appearance
            var btn = sender as Button;
            // The original content and brush are captured so the tick can restore them exactly.
            object originalContent = btn.Content;
            System.Windows.Media.Brush originalBackground = btn.Background;

            btn.Content = "EMAIL COPIED TO CLIPBOARD ✓";
            btn.Background = new SolidColorBrush((System.Windows.Media.Color)ColorConverter.ConvertFromString("#E6007E"));

            // Reset after 3 seconds
            var timer = new DispatcherTimer { Interval = TimeSpan.FromSeconds(3) };
            // DispatcherTimer ticks on the UI thread, so the button can be restored here directly.
            // Stopping in the first tick makes the timer fire once.
            timer.Tick += (s, args) =>
            {
                btn.Content = originalContent;
                btn.Background = originalBackground;
                _reportBugCooldown = false;
                timer.Stop();
            };
            timer.Start();
        }

        private void DiscordButton_Click(object sender, RoutedEventArgs e)
        {
            // Opens a fixed community invite link through Process.Start.
            Process.Start("https://discord.gg/EXAMPLEINVITE");
        }

        private void PatreonButton_Click(object sender, RoutedEventArgs e)
        {
            // Opens a fixed supporter page through Process.Start.
            Process.Start("https://www.patreon.com/c/examplecreator/");
        }

        private void Hyperlink_RequestNavigate(object sender, System.Windows.Navigation.RequestNavigateEventArgs e)
        {
            Process.Start(e.Uri.AbsoluteUri);
            // Marking the event handled keeps WPF from also trying to navigate to the link itself.
            e.Handled = true;
        }

        private async void StyledMessageBox_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            // Shows a styled question box, then a second box naming the button picked, such as
            // "OK" or "Cancel".
            MessageBoxResult result = await SimHub.Plugins.Styles.SHMessageBox.Show("Message box", "Hello", MessageBoxButton.OKCancel, MessageBoxImage.Question);
            await SimHub.Plugins.Styles.SHMessageBox.Show(result.ToString());
        }

        private void DemoWindow_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            var demoWindow = new DemoWindow();
            // Shown without an owner and not modal, so the settings panel stays usable while it is
            // open.
            demoWindow.Show();
        }

        private async void DemodialogWindow_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            DemoDialogWindow demoDialogWindow = new DemoDialogWindow();
            // Passes this control as the dialog's owner and awaits the WinForms result, which is
            // then shown by name.
            System.Windows.Forms.DialogResult dialogresult = await demoDialogWindow.ShowDialogWindowAsync(this);
            await SimHub.Plugins.Styles.SHMessageBox.Show(dialogresult.ToString());
        }

        private void SHToggleCheckbox_Checked()
        {
            
        }
    }
}
