/*
 * Turns off a set of Windows visual effects for the current user and can put them back. Activate
 * reads each current value into a field, writes the "off" value, then saves every captured value
 * through Persistence under keys of the form Name + ":" + suffix. The settings are HKCU registry
 * values plus two boolean system properties read and written through OptHelper with SPI_ codes.
 * Deactivate writes the captured fields back and deletes the saved entries, while ResetDefault
 * writes fixed "on" values instead. RestoreCrash only reloads the fields from Persistence, so
 * after a restart it has to run before Deactivate for the original values to come back.
 */
using AlmeNia.OnAir.Library.Properties;
using Microsoft.Win32;
using System;

namespace AlmeNia.OnAir.Library.Optimizers {
    [OptimizerItem(OptCategory.Actions, true, true)]
    public class Animations : OptItem {

        const string VisualFXKey = @"Software\Microsoft\Windows\CurrentVersion\Explorer\VisualEffects";
        const string VisualFXValue = "VisualFXSetting";
        const int WINDOWS_DECIDE_VALUE = 0;
        const int CUSTOM_VALUE = 3;

        /// <summary>
        /// Starts at 0, so Deactivate without a prior Activate or RestoreCrash writes 0 back.
        /// </summary>
        int previousFxValue = WINDOWS_DECIDE_VALUE;
        
        /// <summary>
        /// Filled through ref by Activate. The initial true means Deactivate without a capture
        /// switches both properties on.
        /// </summary>
        bool previousClientAnimationAreaValue = true;
        bool previousUiEffectsValue = true;

        const string AdvancedKey = @"Software\Microsoft\Windows\CurrentVersion\Explorer\Advanced";
        const string WindowMetricsKey = @"Control Panel\Desktop\WindowMetrics";
        const string MinMaxValue = "MinAnimate";
        /// <summary>
        /// Kept as a string because MinAnimate is read with ToString and written as "0" or "1".
        /// </summary>
        string previousMinMaxValue = ON_STR;

        /// <summary>
        /// Index i of this array pairs with previousAdvancedValues[i], and both have 5 slots.
        /// DisablePreviewDesktop works the other way round from the rest: Activate writes 1 to it
        /// and 0 to the others.
        /// </summary>
        readonly string[] AdvValues = new string[] {
            "TaskbarAnimations", "DisablePreviewDesktop", "IconsOnly","ListviewAlphaSelect","ListviewShadow"
        };

        int[] previousAdvancedValues = new int[5];

        // Desktop and dragging/resizing
        const string DesktopKey = @"Control Panel\Desktop";
        const string DragFullWindowsValue = "DragFullWindows";

        const string DWMKey = @"SOFTWARE\Microsoft\Windows\DWM";
        const string AeroPeekValue = "EnableAeroPeek";

        /// <summary>
        /// The AeroPeek value is handled as an int, but DragFullWindows is handled as a string,
        /// matching how each is read and written below.
        /// </summary>
        int previousAeroPeekValue = ON_INT;
        string previousDragFullValue = ON_STR;
        const string OFF_STR = "0",ON_STR = "1";
        const int OFF_INT = 0, ON_INT = 1;

        /// <summary>
        /// Suffixes for the persistence keys. The AdvValues names serve directly as suffixes for
        /// the five Advanced values.
        /// </summary>
        const string FXVALUE = "FxValue";
        const string CLIENT_AREA_ANIMATION = "ClientAreaAnimation";
        const string UI_EFFECTS = "UiEffects";
        const string MINMAX = "MinMax";
        const string AEROPEEK= "AeroPeek";
        const string DRAGFULLWINDOWS = "DragFullWindows";

        const uint SPI_GETUIEFFECTS = 0x103E, SPI_SETUIEFFECTS = 0x103F;
        const uint SPI_GETCLIENTAREAANIMATION = 0x1042, SPI_SETCLIENTAREAANIMATION = 0x1043;
        /// <summary>
        /// Deactivate and ResetDefault pass this flag so the change is broadcast. Activate passes
        /// 0.
        /// </summary>
        const uint SPIF_SENDWININICHANGE = 0x02;

        public Animations() {
            Title = Resources.ANIMATIONS_DESC;
            HelpText = Resources.ANIMATIONS_HELP;
        }
        /// <summary>
        /// If any step throws, it returns false before RemovePrefixEntries runs, so the saved
        /// values stay in persistence. A key that OpenSubKey cannot find is skipped, and its value
        /// is not restored.
        /// </summary>
        public override bool Deactivate() {
            

            try {
                RegistryKey rfxkey = Registry.CurrentUser.OpenSubKey(VisualFXKey, true);
                if (rfxkey != null) {
                    rfxkey.SetValue(VisualFXValue, previousFxValue);
                    rfxkey.Close();
                }

                OptHelper.SetBoolSystemProperties(SPI_SETCLIENTAREAANIMATION, OFF_INT,
                    previousClientAnimationAreaValue, SPIF_SENDWININICHANGE);

                OptHelper.SetBoolSystemProperties(SPI_SETUIEFFECTS, OFF_INT,
                    previousUiEffectsValue, SPIF_SENDWININICHANGE);

                RegistryKey rmmkey = Registry.CurrentUser.OpenSubKey(WindowMetricsKey, true);
                if (rmmkey != null) {
                    rmmkey.SetValue(MinMaxValue, previousMinMaxValue);
                    rmmkey.Close();
                }

                RegistryKey rkey = Registry.CurrentUser.OpenSubKey(AdvancedKey, true);
                if (rkey != null) {

                    // ndx steps through previousAdvancedValues in the same order as AdvValues.
                    int ndx = 0;
                    foreach (string s in AdvValues) {
                        rkey.SetValue(s, previousAdvancedValues[ndx++]);
                    }                  

                    rkey.Close();
                }

                RegistryKey dkey = Registry.CurrentUser.OpenSubKey(DWMKey, true);
                if (dkey != null) {
                    dkey.SetValue(AeroPeekValue, previousAeroPeekValue);
                    dkey.Close();
                }

                dkey = Registry.CurrentUser.OpenSubKey(DesktopKey, true);
                if (dkey != null) {
                    dkey.SetValue(DragFullWindowsValue, previousDragFullValue);
                    dkey.Close();
                }
            }
            catch (Exception) {
                return false;
            }


            // Every key Activate saved starts with Name, so this one prefix delete removes all of
            // them.
            Persistence.RemovePrefixEntries(Name);

            return true;
        }
        public override string DeactivateText() {
            return Resources.ANIMATE_DEACTIVATE;
        }
        /// <summary>
        /// If a key is missing, its field keeps whatever it held before. An exception returns false
        /// and nothing is persisted, and values already written before the exception stay written.
        /// </summary>
        public override bool Activate() {

            

            try {

                // VisualFXSetting registry value: 3 = custom, 0 = let Windows choose

                RegistryKey rfxkey = Registry.CurrentUser.OpenSubKey(VisualFXKey, true);
                if (rfxkey != null) {
                    object oval = rfxkey.GetValue(VisualFXValue);
                    if (oval != null) {
                        // Convert.ToInt32 accepts both a DWORD value and a numeric string. A
                        // non-numeric value throws, and the method then returns false.
                        previousFxValue = Convert.ToInt32(oval);
                    }
                    else {
                        previousFxValue = WINDOWS_DECIDE_VALUE;
                    }                    
                    rfxkey.SetValue(VisualFXValue, CUSTOM_VALUE);
    
                    rfxkey.Close();
                }

                // controls client area animation
                if (OptHelper.GetBoolSystemProperties(SPI_GETCLIENTAREAANIMATION,OFF_INT, 
                    ref previousClientAnimationAreaValue, 0)) {
                    OptHelper.SetBoolSystemProperties(SPI_SETCLIENTAREAANIMATION,
                        OFF_INT, false, 0);
                }
                // controls showing transparencies, animations, dragging
                if (OptHelper.GetBoolSystemProperties(SPI_GETUIEFFECTS,OFF_INT, 
                    ref previousUiEffectsValue, 0)) {
                    OptHelper.SetBoolSystemProperties(SPI_SETUIEFFECTS,
                        OFF_INT, false, 0);
                }

                // Minimize/Maximize window animation

                RegistryKey rmmkey = Registry.CurrentUser.OpenSubKey(WindowMetricsKey, true);
                if (rmmkey != null) {
                    var oval = rmmkey.GetValue(MinMaxValue);
                    if (oval!=null) {
                        // When MinAnimate is absent, "1" is saved, so a later Deactivate turns the
                        // animation on.
                        previousMinMaxValue = oval.ToString();
                    }
                    else {
                        previousMinMaxValue = ON_STR;
                    }
                     rmmkey.SetValue(MinMaxValue, OFF_STR);

                    rmmkey.Close();
                }



                RegistryKey rkey = Registry.CurrentUser.OpenSubKey(AdvancedKey, true);
                if (rkey != null) {
                    int ndx = 0;
                    foreach (string s in AdvValues) {
                        // Example: if TaskbarAnimations is absent, 1 is saved and 0 is written. If
                        // DisablePreviewDesktop is absent, 0 is saved and 1 is written.
                        bool off = s.Equals("DisablePreviewDesktop");
                        object oval = rkey.GetValue(s);
                        if (oval!=null) {
                            previousAdvancedValues[ndx++] = Convert.ToInt32(oval);
                        }
                        else {
                            previousAdvancedValues[ndx++] = (off ? OFF_INT : ON_INT);
                        }
                        
                        if (off) {
                            rkey.SetValue(s, ON_INT);
                        }
                        else {
                            rkey.SetValue(s, OFF_INT);
                        }
                        
                    }

                    rkey.Close();
                }

                RegistryKey dkey = Registry.CurrentUser.OpenSubKey(DWMKey, true);
                if (dkey != null) {

                    object oval = dkey.GetValue(AeroPeekValue);
                    if (oval!=null) {
                        previousAeroPeekValue = Convert.ToInt32(oval);
                    }
                    else {
                        // When EnableAeroPeek is absent, 1 is saved.
                        previousAeroPeekValue = ON_INT;
                    }
                    dkey.SetValue(AeroPeekValue, OFF_INT);

                    dkey.Close();
                }

                dkey = Registry.CurrentUser.OpenSubKey(DesktopKey, true);
                if (dkey != null) {

                    object oval = dkey.GetValue(DragFullWindowsValue);
                    if (oval!=null) {
                        previousDragFullValue = oval.ToString();
                    }
                    else {
                        previousDragFullValue = ON_STR;
                    }
                    
                    dkey.SetValue(DragFullWindowsValue, OFF_STR);

                    dkey.Close();
                }
                                
            }
            catch (Exception) {
                return false;
            }

            // Each captured value gets its own entry. PersistId is overwritten on every call, so
            // it ends with the id from the last AdvValues upsert.
            string valuekey = Name + ":" + FXVALUE;
            PersistId = Persistence.UpsertEntry(valuekey, previousFxValue.ToString());

            valuekey = Name + ":" + CLIENT_AREA_ANIMATION;
            // bool.ToString produces "True" or "False", which RestoreCrash turns back into a bool
            // with Convert.ToBoolean.
            PersistId = Persistence.UpsertEntry(valuekey, previousClientAnimationAreaValue.ToString());
            valuekey = Name + ":" + UI_EFFECTS;
            PersistId = Persistence.UpsertEntry(valuekey, previousUiEffectsValue.ToString());

            valuekey = Name + ":" + MINMAX;
            PersistId = Persistence.UpsertEntry(valuekey, previousMinMaxValue);

            valuekey = Name + ":" + AEROPEEK;
            PersistId = Persistence.UpsertEntry(valuekey, previousAeroPeekValue.ToString());
            valuekey = Name + ":" + DRAGFULLWINDOWS;
            PersistId = Persistence.UpsertEntry(valuekey, previousDragFullValue);

            int advNdx = 0;
            foreach (string s in AdvValues) {
                valuekey = Name + ":" + s;
                PersistId = Persistence.UpsertEntry(valuekey, previousAdvancedValues[advNdx++].ToString());
            }

            return true;
        }
        public override string ActivateText() {
            return Resources.ANIMATE_ACTIVATE;
        }

        /// <summary>
        /// Writes fixed values whatever was captured: FX 0, both system properties true, MinAnimate
        /// "1", every Advanced value 1 except DisablePreviewDesktop 0, AeroPeek 1 and
        /// DragFullWindows "1". It then clears the saved entries.
        /// </summary>
        public override bool ResetDefault() {

            try {
                RegistryKey rfxkey = Registry.CurrentUser.OpenSubKey(VisualFXKey, true);
                if (rfxkey != null) {                   
                    rfxkey.SetValue(VisualFXValue, WINDOWS_DECIDE_VALUE);
                    rfxkey.Close();
                }

                OptHelper.SetBoolSystemProperties(SPI_SETCLIENTAREAANIMATION, OFF_INT, 
                    true, SPIF_SENDWININICHANGE);

                OptHelper.SetBoolSystemProperties(SPI_SETUIEFFECTS, OFF_INT,
                    true, SPIF_SENDWININICHANGE);

                RegistryKey rmmkey = Registry.CurrentUser.OpenSubKey(WindowMetricsKey, true);
                if (rmmkey != null) {
                    rmmkey.SetValue(MinMaxValue, ON_STR);

                    rmmkey.Close();
                }

                RegistryKey rkey = Registry.CurrentUser.OpenSubKey(AdvancedKey, true);
                if (rkey != null) {
                    foreach (string s in AdvValues) {
                        bool off = s.Equals("DisablePreviewDesktop");                       
                        rkey.SetValue(s, (off ? OFF_INT : ON_INT));
                    }
                    rkey.Close();
                }

                RegistryKey dkey = Registry.CurrentUser.OpenSubKey(DWMKey, true);
                if (dkey != null) {
                    dkey.SetValue(AeroPeekValue, ON_INT);
                    dkey.Close();
                }

                dkey = Registry.CurrentUser.OpenSubKey(DesktopKey, true);
                if (dkey != null) {
                    dkey.SetValue(DragFullWindowsValue, ON_STR);
                    dkey.Close();
                }
            }
            catch (Exception) {
                return false;
            }

            Persistence.RemovePrefixEntries(Name);

            return true;
        }

        /// <summary>
        /// Changes no system setting and only refills the fields. An entry that is not found leaves
        /// its field unchanged. The Convert calls are not inside a try, so a malformed stored value
        /// throws out of this method.
        /// </summary>
        public override bool RestoreCrash() {

            Tuple<int, string> t;

            string valuekey = Name + ":" + FXVALUE;
            t = Persistence.ReadEntry(valuekey);
            if (t!=null) {
                previousFxValue = Convert.ToInt32(t.Item2);
            }

            valuekey = Name + ":" + CLIENT_AREA_ANIMATION;
            t = Persistence.ReadEntry(valuekey);
            if (t != null) {
                previousClientAnimationAreaValue = Convert.ToBoolean(t.Item2);
            }
            valuekey = Name + ":" + UI_EFFECTS;
            t = Persistence.ReadEntry(valuekey);
            if (t != null) {
                previousUiEffectsValue = Convert.ToBoolean(t.Item2);
            }


            valuekey = Name + ":" + MINMAX;
            t = Persistence.ReadEntry(valuekey);
            if (t != null) {
                previousMinMaxValue = t.Item2;
            }

            valuekey = Name + ":" + AEROPEEK;
            t = Persistence.ReadEntry(valuekey);
            if (t != null) {
                previousAeroPeekValue = Convert.ToInt32(t.Item2);
            }
            valuekey = Name + ":" + DRAGFULLWINDOWS;
            t = Persistence.ReadEntry(valuekey);
            if (t != null) {
                previousDragFullValue = t.Item2;
            }


            // Looks up each AdvValues name as a key suffix under Name.
            int ndx = 0;
            foreach (string s in AdvValues) {
                valuekey = Name + ":" + s;
                t = Persistence.ReadEntry(valuekey);
                if (t != null) {
                    previousAdvancedValues[ndx++] = Convert.ToInt32(t.Item2);
                }
            }

            

            return true;
        }

    }
}
