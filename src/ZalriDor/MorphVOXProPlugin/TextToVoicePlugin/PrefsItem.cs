/*
 * Holds one preference as text so that XmlSerializer can store each of the four supported types
 * the same way. Each typed constructor formats its value with the invariant culture and records
 * the type's short name. The typed getters parse Value back with the same culture, so a stored
 * number reads back the same whatever the current culture is.
 */
using System;
using System.Globalization;
using System.Xml.Serialization;

namespace ZalriDor.MorphVOXProPlugin.TextToVoicePlugin {
    /// <summary>
    /// One preference: its key, its value as invariant text and the name of the value's type.
    /// </summary>
    public class PrefsItem {
        private string m_key;
        private string m_value;
        private string m_valueType;

        /// <summary>
        /// For XmlSerializer.
        /// </summary>
        public PrefsItem() {
        }

        public PrefsItem(string key, bool value) : this(key, value.ToString(), typeof(bool)) {
        }

        public PrefsItem(string key, int value) : this(key, value.ToString(CultureInfo.InvariantCulture), typeof(int)) {
        }

        /// <summary>
        /// "R" round-trips the double: 0.1 is written as "0.1" and parses back to exactly the same
        /// value.
        /// </summary>
        public PrefsItem(string key, double value) : this(key, value.ToString("R", CultureInfo.InvariantCulture), typeof(double)) {
        }

        public PrefsItem(string key, string value) : this(key, value, typeof(string)) {
        }

        private PrefsItem(string key, string value, Type valueType) {
            m_key = key;
            m_value = value;
            // This is Type.Name, so ValueType holds names such as "Int32", "Double", "Boolean" or
            // "String".
            m_valueType = valueType.Name;
        }

        public string Key {
            get { return m_key; }
            set { m_key = value; }
        }

        public string Value {
            get { return m_value; }
            set { m_value = value; }
        }

        public string ValueType {
            get { return m_valueType; }
            set { m_valueType = value; }
        }

        [XmlIgnore]
        public bool BoolValue {
            // bool.ToString gives "True" or "False", which bool.Parse accepts; text that is not a
            // boolean throws.
            get { return bool.Parse(m_value); }
        }

        [XmlIgnore]
        public int IntValue {
            get { return int.Parse(m_value, CultureInfo.InvariantCulture); }
        }

        [XmlIgnore]
        public double DoubleValue {
            get { return double.Parse(m_value, CultureInfo.InvariantCulture); }
        }
    }
}
