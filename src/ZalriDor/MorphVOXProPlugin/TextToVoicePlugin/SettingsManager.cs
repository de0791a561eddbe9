/*
 * Keeps the plugin's preferences in a process-wide singleton and persists them as one XML file
 * under the user's application-data folder. In memory, entries live in a Hashtable of PrefsItem
 * objects keyed by string. The typed public properties read and write that table through the
 * private lookup and update helpers. A getter whose key is missing stores its default in the
 * table, so the next Save writes that default to disk. Load replaces the table from the file, Save
 * writes the table back, and Clear deletes only the file.
 */
using System;
using System.Collections;
using System.Drawing;
using System.IO;
using System.Windows.Forms;
using System.Xml;
using System.Xml.Serialization;

namespace ZalriDor.MorphVOXProPlugin.TextToVoicePlugin {
    public class SettingsManager {
        /// <summary>
        /// These three names form the path under the company folder, as
        /// CompanyName\Plugins\Settings\SBTTVPlugin.xml; GetXMLFile creates each folder level on
        /// demand.
        /// </summary>
        private const string C_PLUGIN_FOLDER = "Plugins";
        private const string C_PREFS_FOLDER = "Settings";
        private const string C_PREFS_FILE = "SBTTVPlugin.xml";

        // attributes
        private Hashtable m_htPrefs = new Hashtable();

        // singleton
        private static SettingsManager sm_instance;

        /// <summary>
        /// The constructor is private so that the static constructor's instance is the only one,
        /// and every caller shares one table.
        /// </summary>
        private SettingsManager() {
        }

        /// <summary>
        /// The runtime runs the static constructor once, before the first use of Instance, so
        /// Instance is never null.
        /// </summary>
        static SettingsManager() {
            sm_instance = new SettingsManager();
        }

        public static SettingsManager Instance {
            get {
                return sm_instance;
            }
        }

        #region I/O methods

        /// <summary>
        /// Only the file is deleted; the in-memory table keeps its entries, so a later Save writes
        /// them back. A missing file or a failed delete is ignored.
        /// </summary>
        public void Clear() {
            string filename = GetXMLFile();
            if (File.Exists(filename)) {
                try {
                    File.Delete(filename);
                } catch (Exception) {
                }
            }
        }

        /// <summary>
        /// On failure no exception reaches the caller: if the file cannot be opened for writing, or
        /// writing fails, the method just returns.
        /// </summary>
        public void Save() {
            string filename = GetXMLFile();
            
            TextWriter textWriter;
            try {
                textWriter = new StreamWriter(filename);
            } catch (Exception) {
                textWriter = null;
            }
            if (textWriter == null) {
                return;
            }

            try {
                XmlWriterSettings xmlWriterSettings = new XmlWriterSettings();
                xmlWriterSettings.Encoding = System.Text.Encoding.UTF8;
                xmlWriterSettings.Indent = true;
                // With CloseOutput set, disposing the XmlWriter at the end of the using block also
                // closes the StreamWriter it wraps.
                xmlWriterSettings.CloseOutput = true;
                using (XmlWriter writer = XmlWriter.Create(textWriter, xmlWriterSettings)) {
                    writer.WriteStartDocument();
                    // root node
                    writer.WriteStartElement(SettingsXml.Config);
                    // prefs collection
                    if (m_htPrefs.Count > 0) {
                        // The Hashtable values are copied into an array because XmlSerializer is
                        // built for PrefsItem[], not for a Hashtable. The order of the array
                        // follows Hashtable enumeration and is not guaranteed.
                        PrefsItem[] arItems = new PrefsItem[m_htPrefs.Count];
                        int nIndex = 0;
                        IDictionaryEnumerator enumerator = m_htPrefs.GetEnumerator();
                        while (enumerator.MoveNext()) {
                            PrefsItem prefsItem = enumerator.Value as PrefsItem;
                            arItems[nIndex] = prefsItem;
                            nIndex++;
                        }
                        XmlSerializer xmlSerializer = new XmlSerializer(typeof(PrefsItem[]));
                        // The serialized array is nested inside the Prefs element, and Load
                        // deserializes that element's InnerXml, so both methods must keep this
                        // nesting the same. With an empty table no Prefs element is written, and
                        // Load then leaves the table unchanged.
                        writer.WriteStartElement(SettingsXml.Prefs);
                        xmlSerializer.Serialize(writer, arItems);
                        writer.WriteEndElement();
                    }
                    // end root node
                    writer.WriteEndElement();
                    writer.WriteEndDocument();
                }
            } catch (Exception) {
            }
        }

        /// <summary>
        /// A missing file leaves the table as it is. A file that cannot be parsed, or has no Config
        /// root, is handled by the branches below.
        /// </summary>
        public void Load() {
            string filename = GetXMLFile();
            if (File.Exists(filename)) {
                XmlDocument xmlDoc = new XmlDocument();
                // A null resolver stops XmlDocument from loading external resources, such as DTDs
                // or external entities, that the file names.
                xmlDoc.XmlResolver = null;
                try {
                    xmlDoc.Load(filename);
                    XmlNode xmlRoot = xmlDoc.SelectSingleNode(SettingsXml.Config);
                    if (xmlRoot != null) {
                        XmlNode xmlPrefs = xmlRoot.SelectSingleNode(SettingsXml.Prefs);
                        if (xmlPrefs != null) {
                            try {
                                // A second serializer reads the array from the Prefs element's
                                // inner markup, which is exactly what Save's serializer wrote.
                                StringReader stringReader = new StringReader(xmlPrefs.InnerXml);
                                XmlSerializer xmlSerializer = new XmlSerializer(typeof(PrefsItem[]));
                                PrefsItem[] arItems = (PrefsItem[])xmlSerializer.Deserialize(stringReader);
                                // The table is cleared only after deserialization succeeds, so a
                                // bad Prefs section leaves the current values in place. Items then
                                // go through PrefsItemUpdate, which skips a duplicate key whose
                                // value type differs from the first one stored under it.
                                PrefsItemsClear();
                                foreach (PrefsItem prefsItem in arItems) {
                                    PrefsItemUpdate(prefsItem);
                                }
                            } catch (Exception) {
                            }
                        }
                    }
                } catch (Exception) {
                    // invalid file, salt it and move on...
                    try {
                        // Only a file that XmlDocument cannot load ends up here; deserialization
                        // errors are caught by the inner handler and keep the file.
                        File.Delete(filename);
                    } catch (Exception) {
                    }
                }
            }
        }

        #endregion

        #region XML handling

        /// <summary>
        /// Each call checks for, and creates if needed, the three nested folders, so the returned
        /// path always has an existing parent directory. The file itself may not exist.
        /// </summary>
        private string GetXMLFile() {
            // app data folder
            string appDataFolder = Path.Combine(
                Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData),
                Application.CompanyName);
            if (Directory.Exists(appDataFolder) == false) {
                Directory.CreateDirectory(appDataFolder);
            }
            // plugin folder
            string pluginFolder = Path.Combine(appDataFolder, SettingsManager.C_PLUGIN_FOLDER);
            if (Directory.Exists(pluginFolder) == false) {
                Directory.CreateDirectory(pluginFolder);
            }
            // prefs folder
            pluginFolder = Path.Combine(pluginFolder, SettingsManager.C_PREFS_FOLDER);
            if (Directory.Exists(pluginFolder) == false) {
                Directory.CreateDirectory(pluginFolder);
            }
            // file
            return Path.Combine(pluginFolder, SettingsManager.C_PREFS_FILE);
        }

        #endregion

        #region Prefs management

        private void PrefsItemsClear() {
            m_htPrefs.Clear();
        }

        /// <summary>
        /// A missing key gives null, because the Hashtable indexer returns null and the as cast
        /// passes it through.
        /// </summary>
        private PrefsItem PrefsItemLookUp(string key) {
            return m_htPrefs[key] as PrefsItem;
        }

        /// <summary>
        /// The PrefKey overloads all use pk.ToString() as the table key, so a PrefKey and its
        /// string form reach the same entry.
        /// </summary>
        private PrefsItem PrefsItemLookUp(PrefKey pk) {
            return PrefsItemLookUp(pk.ToString());
        }

        /// <remarks>
        /// If the require value type differs from the current stored type, do not update.
        /// </remarks>
        private void PrefsItemUpdate(PrefsItem prefsItem) {
            // A new key is always added. An existing key is replaced only when the value types
            // match; for example, writing an int under a key that holds a double is silently
            // ignored.
            if (m_htPrefs.ContainsKey(prefsItem.Key) == false) {
                m_htPrefs.Add(prefsItem.Key, prefsItem);
            } else {
                if ((m_htPrefs[prefsItem.Key] as PrefsItem).ValueType == prefsItem.ValueType) {
                    m_htPrefs[prefsItem.Key] = prefsItem;
                }
            }
        }

        void PrefsItemUpdate(PrefKey pk, bool value) {
            PrefsItemUpdate(pk.ToString(), value);
        }
        void PrefsItemUpdate(string key, bool value) {
            PrefsItem prefsItem = new PrefsItem(key, value);
            PrefsItemUpdate(prefsItem);
        }
        bool PrefsItemLookUpBool(PrefKey pk) {
            return PrefsItemLookUpBool(pk, false);
        }
        bool PrefsItemLookUpBool(PrefKey pk, bool defaultValue) {
            return PrefsItemLookUpBool(pk.ToString(), defaultValue);
        }
        bool PrefsItemLookUpBool(string key) {
            return PrefsItemLookUpBool(key, false);
        }
        /// <summary>
        /// A missing key is not only given the default but also stored. For example, with an empty
        /// table, KeyboardFeedback returns false and adds a false entry, which the next Save
        /// writes.
        /// </summary>
        bool PrefsItemLookUpBool(string key, bool defaultValue) {
            bool value = defaultValue;
            PrefsItem prefsItem = PrefsItemLookUp(key);
            if (prefsItem != null) {
                value = prefsItem.BoolValue;
            } else {
                prefsItem = new PrefsItem(key, value);
                PrefsItemUpdate(prefsItem);
            }
            return value;
        }

        void PrefsItemUpdate(PrefKey pk, int value) {
            PrefsItemUpdate(pk.ToString(), value);
        }
        void PrefsItemUpdate(string key, int value) {
            PrefsItem prefsItem = new PrefsItem(key, value);
            PrefsItemUpdate(prefsItem);
        }
        int PrefsItemLookUpInt(PrefKey pk) {
            return PrefsItemLookUpInt(pk, 0);
        }
        int PrefsItemLookUpInt(PrefKey pk, int defaultValue) {
            return PrefsItemLookUpInt(pk.ToString(), defaultValue);
        }
        int PrefsItemLookUpInt(string key) {
            return PrefsItemLookUpInt(key, 0);
        }
        /// <summary>
        /// Same pattern as the bool lookup. For example, VoiceVolume on an empty table returns 100
        /// and stores 100, so later reads return 100 even if the default in the getter changes.
        /// </summary>
        int PrefsItemLookUpInt(string key, int defaultValue) {
            int value = defaultValue;
            PrefsItem prefsItem = PrefsItemLookUp(key);
            if (prefsItem != null) {
                value = prefsItem.IntValue;
            } else {
                prefsItem = new PrefsItem(key, value);
                PrefsItemUpdate(prefsItem);
            }
            return value;
        }

        void PrefsItemUpdate(PrefKey pk, double value) {
            PrefsItemUpdate(pk.ToString(), value);
        }
        void PrefsItemUpdate(string key, double value) {
            PrefsItem prefsItem = new PrefsItem(key, value);
            PrefsItemUpdate(prefsItem);
        }
        double PrefsItemLookUpDouble(PrefKey pk) {
            return PrefsItemLookUpDouble(pk, 0.0);
        }
        double PrefsItemLookUpDouble(PrefKey pk, double defaultValue) {
            return PrefsItemLookUpDouble(pk.ToString(), defaultValue);
        }
        double PrefsItemLookUpDouble(string key) {
            return PrefsItemLookUpDouble(key, 0.0);
        }
        /// <summary>
        /// A missing key stores the default as a double entry, so a later int write to the same key
        /// is rejected by the type check in PrefsItemUpdate.
        /// </summary>
        double PrefsItemLookUpDouble(string key, double defaultValue) {
            double value = defaultValue;
            PrefsItem prefsItem = PrefsItemLookUp(key);
            if (prefsItem != null) {
                value = prefsItem.DoubleValue;
            } else {
                prefsItem = new PrefsItem(key, value);
                PrefsItemUpdate(prefsItem);
            }
            return value;
        }

        void PrefsItemUpdate(PrefKey pk, string value) {
            PrefsItemUpdate(pk.ToString(), value);
        }
        void PrefsItemUpdate(string key, string value) {
            PrefsItem prefsItem = new PrefsItem(key, value);
            PrefsItemUpdate(prefsItem);
        }
        string PrefsItemLookUpString(PrefKey pk) {
            return PrefsItemLookUpString(pk.ToString());
        }
        string PrefsItemLookUpString(PrefKey pk, string defaultValue) {
            return PrefsItemLookUpString(pk.ToString(), defaultValue);
        }
        string PrefsItemLookUpString(string key) {
            return PrefsItemLookUpString(key, string.Empty);
        }
        /// <summary>
        /// The default stored for a missing key may be string.Empty, or the system font name or
        /// style passed in by the font getters.
        /// </summary>
        string PrefsItemLookUpString(string key, string defaultValue) {
            string value = defaultValue;
            PrefsItem prefsItem = PrefsItemLookUp(key);
            if (prefsItem != null) {
                value = prefsItem.Value;
            } else {
                prefsItem = new PrefsItem(key, value);
                PrefsItemUpdate(prefsItem);
            }
            return value;
        }

        void PrefsItemUpdate(PrefKey pk, Color value) {
            PrefsItemUpdate(pk.ToString(), value);
        }
        /// <summary>
        /// A color is stored as four int entries, key_a, key_r, key_g and key_b, not as one item.
        /// For example, Color.Black is saved as 255, 0, 0, 0.
        /// </summary>
        void PrefsItemUpdate(string key, Color value) {
            PrefsItemUpdate(key + "_a", (int)value.A);
            PrefsItemUpdate(key + "_r", (int)value.R);
            PrefsItemUpdate(key + "_g", (int)value.G);
            PrefsItemUpdate(key + "_b", (int)value.B);
        }
        Color PrefsItemLookUpColor(PrefKey pk) {
            return PrefsItemLookUpColor(pk.ToString());
        }
        /// <summary>
        /// This is the only public color reader; it returns the stored components, using
        /// defaultColor for any that are missing.
        /// </summary>
        public Color LoadColor(PrefKey key, Color defaultColor) {
            return PrefsItemLookUpColor(key.ToString(), defaultColor);
        }
        /// <summary>
        /// Each missing component defaults to 0, so a color that was never saved comes back as
        /// 0,0,0,0, transparent black, and those zeros are stored. Each value must lie between 0
        /// and 255, or Color.FromArgb throws.
        /// </summary>
        Color PrefsItemLookUpColor(string key) {
            int a = PrefsItemLookUpInt(key + "_a");
            int r = PrefsItemLookUpInt(key + "_r");
            int g = PrefsItemLookUpInt(key + "_g");
            int b = PrefsItemLookUpInt(key + "_b");
            Color color = Color.FromArgb(a, r, g, b);
            return color;
        }
        /// <summary>
        /// Missing components are filled one by one from defaultColor and stored. A partly saved
        /// color therefore mixes saved and default channels.
        /// </summary>
        Color PrefsItemLookUpColor(string key, Color defaultColor) {
            int a = this.PrefsItemLookUpInt(key + "_a", (int)defaultColor.A);
            int r = this.PrefsItemLookUpInt(key + "_r", (int)defaultColor.R);
            int g = this.PrefsItemLookUpInt(key + "_g", (int)defaultColor.G);
            int b = this.PrefsItemLookUpInt(key + "_b", (int)defaultColor.B);
            Color color = Color.FromArgb(a, r, g, b);
            return color;
        }

        #endregion

        #region Getters and setters

        public string LastTTSVoice {
            get { return PrefsItemLookUpString(PrefKey.LastTTSVoice); }
            set { PrefsItemUpdate(PrefKey.LastTTSVoice, value); }
        }

        public int VoiceSpeed {
            get { return PrefsItemLookUpInt(PrefKey.VoiceSpeed); }
            set { PrefsItemUpdate(PrefKey.VoiceSpeed, value); }
        }

        public int VoiceVolume {
            // Unlike VoiceSpeed, whose default is 0, volume defaults to 100 when nothing is
            // stored.
            get { return PrefsItemLookUpInt(PrefKey.VoiceVolume, 100); }
            set { PrefsItemUpdate(PrefKey.VoiceVolume, value); }
        }

        public double OutputFontSize {
            get { return PrefsItemLookUpDouble(PrefKey.OutputFontSize, 11.0); }
            set { PrefsItemUpdate(PrefKey.OutputFontSize, value); }
        }

        public string OutputFontFamily {
            // The default depends on the machine's system font when the key is first read. Once
            // stored, that name persists even if the system font changes later.
            get { return PrefsItemLookUpString(PrefKey.OutputFontFamily, SystemFonts.DefaultFont.Name); }
            set { PrefsItemUpdate(PrefKey.OutputFontFamily, value); }
        }

        public string OutputFontStyle {
            get { return PrefsItemLookUpString(PrefKey.OutputFontStyle, SystemFonts.DefaultFont.Style.ToString()); }
            set { PrefsItemUpdate(PrefKey.OutputFontStyle, value); }
        }

        /// <summary>
        /// The getter reads through LoadColor with Color.Black as the fallback. The setter splits
        /// the value into the four per-channel int entries.
        /// </summary>
        public Color OutputColor {
            get { return LoadColor(PrefKey.OutputColor, Color.Black); }
            set { PrefsItemUpdate(PrefKey.OutputColor, value); }
        }

        public double InputFontSize {
            get { return PrefsItemLookUpDouble(PrefKey.InputFontSize, 11.0); }
            set { PrefsItemUpdate(PrefKey.InputFontSize, value); }
        }

        public string InputFontFamily {
            get { return PrefsItemLookUpString(PrefKey.InputFontFamily, SystemFonts.DefaultFont.Name); }
            set { PrefsItemUpdate(PrefKey.InputFontFamily, value); }
        }

        public string InputFontStyle {
            get { return PrefsItemLookUpString(PrefKey.InputFontStyle, SystemFonts.DefaultFont.Style.ToString()); }
            set { PrefsItemUpdate(PrefKey.InputFontStyle, value); }
        }

        public Color InputColor {
            get { return LoadColor(PrefKey.InputColor, Color.Black); }
            set { PrefsItemUpdate(PrefKey.InputColor, value); }
        }
        
        /// <summary>
        /// Like every setter here, this changes only the in-memory table; Save must be called for
        /// the value to reach the file.
        /// </summary>
        public bool KeyboardFeedback {
            get { return this.PrefsItemLookUpBool(PrefKey.KeyboardFeedback, false); }
            set { this.PrefsItemUpdate(PrefKey.KeyboardFeedback, value); }
        }

        #endregion
    }
}
