namespace VroomDash
{
    /// <summary>
    /// The user's settings, saved by the host under the "GeneralSettings" key. Defaults match the
    /// fallbacks the published properties give before Settings is read.
    /// </summary>
    public class DataPluginDemoSettings
    {
        // Speed in km/h at which DataUpdate raises SpeedWarning
        public int SpeedWarningLevel { get; set; }

        // Rev lights version, 1 or 2
        public int SelectedRevLights { get; set; } = 1;

        // ── Display features ──────────────────────────────────────────────
        public bool IsRpmDisplayEnabled { get; set; } = true;
        public bool IsOfficialLedsStyleDimmed { get; set; }
        public bool IsOfficialLedsStyleTraditionnal { get; set; }
        public bool IsIdleScreenActivated { get; set; }
        public bool IsDeltaPredActivated { get; set; }
        public bool IsCustomDayColorsActivated { get; set; }
        public int InputTraceSize { get; set; } = 3;
        public int InputTracePointsCount { get; set; } = 150;
        public bool InputSteeringDisplay { get; set; }
        public bool isSterringDisplayActivated { get; set; }
        public bool isLiftLedsEnabled { get; set; } = true;

        // ── Night mode ────────────────────────────────────────────────────
        public bool IsNightModeEnabled { get; set; }
        public bool IsNightModeWarmActivated { get; set; } = true;
        public bool IsNightModeColdActivated { get; set; }
        public bool IsNightModeCustomColorsActivated { get; set; }
        public bool IsNightModeAutomatic { get; set; }
        public int AmbiantLightLevelThreshold { get; set; } = 35;
        public bool IsNightModeManualEnabled { get; set; } = true;
        public bool IsNightModeManuallyActivated { get; set; }

        // ── Custom colours ────────────────────────────────────────────────
        // The settings panel finds each one by its name, the Tag of its text box.
        public string BackgroundDayCustom { get; set; } = "#FFFFFF";
        public string BackgroundNightCustom { get; set; } = "#FFFFFF";
        public string BackgroundAltDayCustom { get; set; } = "#FFFFFF";
        public string BackgroundAltNightCustom { get; set; } = "#FFFFFF";
        public string BackgroundAlt2DayCustom { get; set; } = "#FFFFFF";
        public string BackgroundAlt2NightCustom { get; set; } = "#FFFFFF";
        public string BorderDayCustom { get; set; } = "#FFFFFF";
        public string BorderNightCustom { get; set; } = "#FFFFFF";
        public string BorderAltDayCustom { get; set; } = "#FFFFFF";
        public string BorderAltNightCustom { get; set; } = "#FFFFFF";
        public string BorderAlt2DayCustom { get; set; } = "#FFFFFF";
        public string BorderAlt2NightCustom { get; set; } = "#FFFFFF";
        public string DataDayCustom { get; set; } = "#FFFFFF";
        public string DataNightCustom { get; set; } = "#FFFFFF";
        public string DataAltDayCustom { get; set; } = "#FFFFFF";
        public string DataAltNightCustom { get; set; } = "#FFFFFF";
        public string DataAlt2DayCustom { get; set; } = "#FFFFFF";
        public string DataAlt2NightCustom { get; set; } = "#FFFFFF";
        public string BrakesDayCustom { get; set; } = "#FFFFFF";
        public string BrakesNightCustom { get; set; } = "#FFFFFF";
        public string ElectronicsDayCustom { get; set; } = "#FFFFFF";
        public string ElectronicsNightCustom { get; set; } = "#FFFFFF";
        public string EnergyDayCustom { get; set; } = "#FFFFFF";
        public string EnergyNightCustom { get; set; } = "#FFFFFF";
        public string FuelDayCustom { get; set; } = "#FFFFFF";
        public string FuelNightCustom { get; set; } = "#FFFFFF";
        public string HybridDayCustom { get; set; } = "#FFFFFF";
        public string HybridNightCustom { get; set; } = "#FFFFFF";
        public string FuelBackgroundDayCustom { get; set; } = "#FFFFFF";
        public string FuelBackgroundNightCustom { get; set; } = "#FFFFFF";
        public string EnergyBackgroundDayCustom { get; set; } = "#FFFFFF";
        public string EnergyBackgroundNightCustom { get; set; } = "#FFFFFF";
        public string HybridBackgroundDayCustom { get; set; } = "#FFFFFF";
        public string HybridBackgroundNightCustom { get; set; } = "#FFFFFF";
        public string TyreBackgroundDayCustom { get; set; } = "#FFFFFF";
        public string TyreBackgroundNightCustom { get; set; } = "#FFFFFF";
        public string DataTextHeaderDayCustom { get; set; } = "#FFFFFF";
        public string DataTextHeaderNightCustom { get; set; } = "#FFFFFF";
        public string EnergyTextHeaderDayCustom { get; set; } = "#FFFFFF";
        public string EnergyTextHeaderNightCustom { get; set; } = "#FFFFFF";
        public string FuelTextHeaderDayCustom { get; set; } = "#FFFFFF";
        public string FuelTextHeaderNightCustom { get; set; } = "#FFFFFF";
        public string HybridTextHeaderDayCustom { get; set; } = "#FFFFFF";
        public string HybridTextHeaderNightCustom { get; set; } = "#FFFFFF";
        public string HighlightDayCustom { get; set; } = "#FFFFFF";
        public string HighlightNightCustom { get; set; } = "#FFFFFF";
        public string HighlightAltDayCustom { get; set; } = "#FFFFFF";
        public string HighlightAltNightCustom { get; set; } = "#FFFFFF";
        public string HighlightAlt2DayCustom { get; set; } = "#FFFFFF";
        public string HighlightAlt2NightCustom { get; set; } = "#FFFFFF";
        public string PitLimiterDayCustom { get; set; } = "#FFFFFF";
        public string PitLimiterNightCustom { get; set; } = "#FFFFFF";
        public string PitRequestDayCustom { get; set; } = "#FFFFFF";
        public string PitRequestNightCustom { get; set; } = "#FFFFFF";
        public string PopupBackgroundDayCustom { get; set; } = "#FFFFFF";
        public string PopupBackgroundNightCustom { get; set; } = "#FFFFFF";
        public string PopupDataDayCustom { get; set; } = "#FFFFFF";
        public string PopupDataNightCustom { get; set; } = "#FFFFFF";
        public string RpmDefaultBackgroundDayCustom { get; set; } = "#FFFFFF";
        public string RpmDefaultBackgroundNightCustom { get; set; } = "#FFFFFF";
        public string RpmDefaultMeterDayCustom { get; set; } = "#FFFFFF";
        public string RpmDefaultMeterNightCustom { get; set; } = "#FFFFFF";
        public string RpmDefaultLimiterDayCustom { get; set; } = "#FFFFFF";
        public string RpmDefaultLimiterNightCustom { get; set; } = "#FFFFFF";
        public string RpmOfficialBackgroundDayCustom { get; set; } = "#FFFFFF";
        public string RpmOfficialBackgroundNightCustom { get; set; } = "#FFFFFF";
        public string RpmOfficialLed1DayCustom { get; set; } = "#FFFFFF";
        public string RpmOfficialLed1NightCustom { get; set; } = "#FFFFFF";
        public string RpmOfficialLed2DayCustom { get; set; } = "#FFFFFF";
        public string RpmOfficialLed2NightCustom { get; set; } = "#FFFFFF";
        public string RpmOfficialLed3DayCustom { get; set; } = "#FFFFFF";
        public string RpmOfficialLed3NightCustom { get; set; } = "#FFFFFF";
        public string RpmOfficialLimiterDayCustom { get; set; } = "#FFFFFF";
        public string RpmOfficialLimiterNightCustom { get; set; } = "#FFFFFF";
        public string WarningDayCustom { get; set; } = "#FFFFFF";
        public string WarningNightCustom { get; set; } = "#FFFFFF";
        public string WarningAltDayCustom { get; set; } = "#FFFFFF";
        public string WarningAltNightCustom { get; set; } = "#FFFFFF";
        public string WarningAlt2DayCustom { get; set; } = "#FFFFFF";
        public string WarningAlt2NightCustom { get; set; } = "#FFFFFF";
    }
}
