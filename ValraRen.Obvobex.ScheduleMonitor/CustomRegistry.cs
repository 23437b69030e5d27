/*
 * Keeps per-user viewer settings as named values in one registry key under the current user's
 * hive, creating the key path on first use. Every property and plug-in accessor calls
 * GetRegistryKey afresh, reading or writing one value, so nothing is cached and each access sees
 * the current registry contents. Boolean settings are stored as DWORD 1 or 0, and the date
 * interval is stored as the enum member's name in a string value. Getters turn a missing, mistyped
 * or unreadable value into a default (false or None), while setters let any exception reach the
 * caller.
 */
using Microsoft.Win32;
using static ValraRen.Obvobex.ScheduleMonitor.Menu;
using System;


namespace ValraRen.Obvobex.ScheduleMonitor
{
    /// <summary>
    /// Per-user display preferences stored as values under the current user's
    /// Software\ValraRen\Obvobex\JobViewer key.
    /// </summary>
    public class CustomRegistry
    {
        #region --- Private Methods -----------------------------------------

        /// <summary>
        /// Walks Software, ValraRen, Obvobex and JobViewer one level at a time, returning the
        /// deepest key opened for writing, so callers can both read and set values on it.
        /// </summary>
        private static RegistryKey GetRegistryKey()
        {
            RegistryKey SoftwareKey = Registry.CurrentUser.OpenSubKey(@"Software", true);
            // CreateSubKey opens an existing key or creates a missing one, so on a first run this
            // builds the chain and afterwards leaves it as it is; the following writable
            // OpenSubKey then gets the next level.
            SoftwareKey.CreateSubKey("ValraRen");
            RegistryKey ValraRenKey = SoftwareKey.OpenSubKey(@"ValraRen", true);
            ValraRenKey.CreateSubKey("Obvobex");
            RegistryKey ObvobexKey = ValraRenKey.OpenSubKey("Obvobex", true);
            ObvobexKey.CreateSubKey("JobViewer");
            return ObvobexKey.OpenSubKey("JobViewer", true);
        }

        #endregion

        #region --- Public Methods -----------------------------------------

        /// <summary>
        /// Round-trips through the member's name: the setter writes value.ToString(), and the
        /// getter turns that text back into the enum.
        /// </summary>
        public static DateChangeEventArgs.PredifinedDateInterval DateInterval
        {
            get
            {
                try
                {
                    // The cast fails if the value was stored as a non-string kind, and Enum.Parse
                    // fails on text that names no member; both land in the catch below.
                    string Value = (string)GetRegistryKey().GetValue("DateInterval");

                    if (Value == null)
                        return DateChangeEventArgs.PredifinedDateInterval.None;
                    else
                        return (DateChangeEventArgs.PredifinedDateInterval)Enum.Parse(typeof(DateChangeEventArgs.PredifinedDateInterval), Value);
                }
                catch (Exception)
                {
                    // Any failure, including an unreadable key or an unparsable name, falls back
                    // to None, the same as when no value is stored.
                    return DateChangeEventArgs.PredifinedDateInterval.None;
                }
            }
            set
            {
                // Writes the name as a string value, overwriting any earlier value of that name
                // whatever its kind.
                GetRegistryKey().SetValue("DateInterval", value.ToString(), RegistryValueKind.String);
            }
        }

        /// <summary>
        /// Every boolean setting below follows this same pattern and differs only in the value
        /// name.
        /// </summary>
        public static bool AutoRefresh
        {
            get
            {
                try
                {
                    // When the value is absent, GetValue gives null and unboxing it to int throws,
                    // so a never-saved setting reads as false through the catch; a string value
                    // fails the cast the same way.
                    int IntValue = (int)GetRegistryKey().GetValue("AutoRefresh");
                    // Only exactly 1 counts as true, so a DWORD such as 2 written by hand reads as
                    // false.
                    return (IntValue == 1);
                }
                catch (Exception)
                {
                    return false;
                }
            }
            set
            {
                // Stores true as 1 and false as 0, which matches the getter's test against 1.
                GetRegistryKey().SetValue("AutoRefresh", value == true ? 1 : 0, RegistryValueKind.DWord);
            }
        }

        public static bool PreviewDetails
        {
            get
            {
                try
                {
                    int IntValue = (int)GetRegistryKey().GetValue("PreviewDetails");
                    return (IntValue == 1);
                }
                catch (Exception)
                {
                    return false;
                }
            }
            set
            {
                GetRegistryKey().SetValue("PreviewDetails", value == true ? 1 : 0, RegistryValueKind.DWord);
            }
        }

        public static bool IncludeAgent
        {
            get
            {
                try
                {
                    int IntValue = (int)GetRegistryKey().GetValue("IncludeAgent");
                    return (IntValue == 1);
                }
                catch (Exception)
                {
                    return false;
                }
            }
            set
            {
                GetRegistryKey().SetValue("IncludeAgent", value == true ? 1 : 0, RegistryValueKind.DWord);
            }
        }

        public static bool IncludeSsisPackage
        {
            get
            {
                try
                {
                    int IntValue = (int)GetRegistryKey().GetValue("IncludeSsisPackage");
                    return (IntValue == 1);
                }
                catch (Exception)
                {
                    return false;
                }
            }
            set
            {
                GetRegistryKey().SetValue("IncludeSsisPackage", value == true ? 1 : 0, RegistryValueKind.DWord);
            }
        }

        public static bool IncludeErrorLogs
        {
            get
            {
                try
                {
                    int IntValue = (int)GetRegistryKey().GetValue("IncludeErrorLogs");
                    return (IntValue == 1);
                }
                catch (Exception)
                {
                    return false;
                }
            }
            set
            {
                GetRegistryKey().SetValue("IncludeErrorLogs", value == true ? 1 : 0, RegistryValueKind.DWord);
            }
        }

        public static bool IncludeDiskUsage
        {
            get
            {
                try
                {
                    int IntValue = (int)GetRegistryKey().GetValue("IncludeDiskUsage");
                    return (IntValue == 1);
                }
                catch (Exception)
                {
                    return false;
                }
            }
            set
            {
                GetRegistryKey().SetValue("IncludeDiskUsage", value == true ? 1 : 0, RegistryValueKind.DWord);
            }
        }

        public static bool IncludeSsisTasks
        {
            get
            {
                try
                {
                    int IntValue = (int)GetRegistryKey().GetValue("IncludeSsisTasks");
                    return (IntValue == 1);
                }
                catch (Exception)
                {
                    return false;
                }
            }
            set
            {
                GetRegistryKey().SetValue("IncludeSsisTasks", value == true ? 1 : 0, RegistryValueKind.DWord);
            }
        }

        public static bool IncludeSqlMemory
        {
            get
            {
                try
                {
                    int IntValue = (int)GetRegistryKey().GetValue("IncludeSqlMemory");
                    return (IntValue == 1);
                }
                catch (Exception)
                {
                    return false;
                }
            }
            set
            {
                GetRegistryKey().SetValue("IncludeSqlMemory", value == true ? 1 : 0, RegistryValueKind.DWord);
            }
        }

        public static bool IncludeMaintenancePlanLog
        {
            get
            {
                try
                {
                    int IntValue = (int)GetRegistryKey().GetValue("IncludeMaintenancePlanLog");
                    return (IntValue == 1);
                }
                catch (Exception)
                {
                    return false;
                }
            }
            set
            {
                GetRegistryKey().SetValue("IncludeMaintenancePlanLog", value == true ? 1 : 0, RegistryValueKind.DWord);
            }
        }

        public static bool IncludeIo
        {
            get
            {
                try
                {
                    int IntValue = (int)GetRegistryKey().GetValue("IncludeIo");
                    return (IntValue == 1);
                }
                catch (Exception)
                {
                    return false;
                }
            }
            set
            {
                GetRegistryKey().SetValue("IncludeIo", value == true ? 1 : 0, RegistryValueKind.DWord);
            }
        }

        public static bool IncludeAttunity
        {
            get
            {
                try
                {
                    int IntValue = (int)GetRegistryKey().GetValue("IncludeAttunity");
                    return (IntValue == 1);
                }
                catch (Exception)
                {
                    return false;
                }
            }
            set
            {
                GetRegistryKey().SetValue("IncludeAttunity", value == true ? 1 : 0, RegistryValueKind.DWord);
            }
        }

        public static bool IncludeAttunityTableDetails
        {
            get
            {
                try
                {
                    int IntValue = (int)GetRegistryKey().GetValue("IncludeAttunityTableDetails");
                    return (IntValue == 1);
                }
                catch (Exception)
                {
                    return false;
                }
            }
            set
            {
                GetRegistryKey().SetValue("IncludeAttunityTableDetails", value == true ? 1 : 0, RegistryValueKind.DWord);
            }
        }

        public static bool IncludePowerBI
        {
            get
            {
                try
                {
                    int IntValue = (int)GetRegistryKey().GetValue("IncludePowerBI");
                    return (IntValue == 1);
                }
                catch (Exception)
                {
                    return false;
                }
            }
            set
            {
                GetRegistryKey().SetValue("IncludePowerBI", value == true ? 1 : 0, RegistryValueKind.DWord);
            }
        }

        public static bool IncludeTesseract
        {
            get
            {
                try
                {
                    int IntValue = (int)GetRegistryKey().GetValue("IncludeTesseract");
                    return (IntValue == 1);
                }
                catch (Exception)
                {
                    return false;
                }
            }
            set
            {
                GetRegistryKey().SetValue("IncludeTesseract", value == true ? 1 : 0, RegistryValueKind.DWord);
            }
        }

        public static bool IncludeNovitchok
        {
            get
            {
                try
                {
                    int IntValue = (int)GetRegistryKey().GetValue("IncludeNovitchok");
                    return (IntValue == 1);
                }
                catch (Exception)
                {
                    return false;
                }
            }
            set
            {
                GetRegistryKey().SetValue("IncludeNovitchok", value == true ? 1 : 0, RegistryValueKind.DWord);
            }
        }

        public static bool IncludeTalend
        {
            get
            {
                try
                {
                    int IntValue = (int)GetRegistryKey().GetValue("IncludeTalend");
                    return (IntValue == 1);
                }
                catch (Exception)
                {
                    return false;
                }
            }
            set
            {
                GetRegistryKey().SetValue("IncludeTalend", value == true ? 1 : 0, RegistryValueKind.DWord);
            }
        }

        /// <summary>
        /// Per-plug-in flag whose value name is built from the plug-in name, e.g. "Csv" gives
        /// IncludePlugIn_Csv; plug-ins never saved read as false, like the fixed settings above.
        /// </summary>
        public static bool GetIncludePlugIn(string PlugInName)
        {
            try
            {
                // A null name formats as an empty string here, so it maps to the plain
                // IncludePlugIn_ value.
                int IntValue = (int)GetRegistryKey().GetValue(string.Format("IncludePlugIn_{0}", PlugInName));
                return (IntValue == 1);
            }
            catch (Exception)
            {
                return false;
            }
        }

        /// <summary>
        /// Uses the same name format as GetIncludePlugIn, so a value written here is read back
        /// there under the same name.
        /// </summary>
        public static void SetIncludePlugIn(string PlugInName, bool Value)
        {
            // Writes 1 for true and 0 for false as a DWORD, overwriting any earlier value of that
            // name.
            GetRegistryKey().SetValue(string.Format("IncludePlugIn_{0}", PlugInName), Value == true ? 1 : 0, RegistryValueKind.DWord);
        }

        #endregion
    }
}
