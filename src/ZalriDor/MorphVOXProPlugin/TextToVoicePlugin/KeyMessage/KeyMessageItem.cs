/*
 * Holds one message together with the input that triggers it: a list of integer codes and the kind
 * of device they come from. In keyboard mode the codes are read as DirectInput key values, and in
 * mouse, joystick and pedal modes as zero-based button indexes. DisplayKeys turns the codes into
 * readable text on that basis. StoreXML and LoadXML write and read the same element layout, so an
 * item saved by one reads back through the other.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Xml;

namespace ZalriDor.MorphVOXProPlugin.TextToVoicePlugin.KeyMessage
{
    [Serializable]
    public class KeyMessageItem
    {
        private string _message;
        /// <summary>
        /// Integer input codes. KeyList hands out this same list object, while Keys returns a copy
        /// of its contents and copies new values in.
        /// </summary>
        private List<int> _keys;

        public KeyMessageItem()
        {
            _keys = new List<int>();
        }
        public KeyMessageItem(string message, List<int> keys, DeviceMode mode)
        {
            _message = message;
            _keys = keys;
            Mode = mode;
        }

        public string Message
        {
            get { return _message; }
            set { _message = value; }
        }
        public List<int> KeyList
        {
            get { return _keys; }
            set { _keys = value; }
        }
        public int[] Keys
        {
            get
            {
                return _keys.ToArray();
            }
            // Copies the values into the existing list rather than replacing it, so a list
            // obtained earlier through KeyList sees the change.
            set
            {
                _keys.Clear();
                _keys.AddRange(value);
            }
        }
        public DeviceMode Mode { get; set; }

        public string DisplayKeys()
        {
            return DisplayKeys(_keys, Mode);
        }

        /// <summary>
        /// Keyboard codes are cast to DirectInput key names and joined with " + ". The other modes
        /// show only the first code, shifted to one-based, so a stored 2 gives "Mouse Button 3". An
        /// empty list, or a mode matching none of the four branches, yields an empty string.
        /// </summary>
        public static string DisplayKeys(List<int> keys, DeviceMode mode)
        {
            StringBuilder sb = new StringBuilder();
            if (DeviceMode.Keyboard == mode)
            {
                foreach (SharpDX.DirectInput.Key key in keys)
                {
                    if (sb.Length > 0)
                    {
                        sb.Append(" + ");
                    }
                    sb.Append(key.ToString());
                }
            }
            else if (DeviceMode.Mouse == mode)
            {
                if (keys.Count() > 0)
                {
                    int buttonnum = keys.First() + 1;
                    sb.Append("Mouse Button " + buttonnum);
                }
            }
            else if (DeviceMode.Joystick == mode)
            {
                if (keys.Count() > 0)
                {
                    int buttonnum = keys.First() + 1;
                    sb.Append("Joystick Button " + buttonnum);
                }

            }
            else if (DeviceMode.Pedal == mode)
            {
                if (keys.Count() > 0)
                {
                    int buttonnum = keys.First() + 1;
                    sb.Append("Pedal Button " + buttonnum);
                }
            }
            return sb.ToString();
        }

        /// <summary>
        /// Appends one Message element holding MessageText, a KeyList of Key children in list
        /// order, and Mode written as the enum name that LoadXML parses back.
        /// </summary>
        public void StoreXML(XmlDocument xmlDoc, XmlNode topNode)
        {
            XmlElement Nmsg = xmlDoc.CreateElement("Message");

            XmlElement Nmessage = xmlDoc.CreateElement("MessageText");
            Nmessage.InnerText = _message;
            Nmsg.AppendChild(Nmessage);

            XmlElement NkeyList = xmlDoc.CreateElement("KeyList");
            foreach (int k in Keys)
            {
                XmlElement NK = xmlDoc.CreateElement("Key");
                NK.InnerText = k.ToString();
                NkeyList.AppendChild(NK);
            }
            Nmsg.AppendChild(NkeyList);

            XmlElement Nmode = xmlDoc.CreateElement("Mode");
            Nmode.InnerText = Mode.ToString();
            Nmsg.AppendChild(Nmode);

            topNode.AppendChild(Nmsg);

        }

        public void LoadXML(XmlNode keyMessageItemNode)
        {
            // Keys are cleared first so reloading into a used item replaces them rather than
            // adding to them. A missing MessageText or Mode element leaves the old message or mode
            // in place.
            this.KeyList.Clear();
            XmlNode Nmsg = keyMessageItemNode.SelectSingleNode("MessageText");
            if (Nmsg != null)
            {
                _message = Nmsg.InnerText;
            }
            XmlNode Nkeys = keyMessageItemNode.SelectSingleNode("KeyList");
            if (Nkeys != null)
            {
                XmlNodeList keynodes = Nkeys.SelectNodes("Key");
                foreach (XmlNode keynode in keynodes)
                {
                    int key = -1;
                    // Entries that are not integers, or are negative, are skipped, so a bad entry
                    // drops only that key.
                    if (Int32.TryParse(keynode.InnerText, out key) == true)
                    {
                        if (key >= 0)
                        {
                            this.KeyList.Add(key);
                        }
                    }
                }
            }
            XmlNode Nmode = keyMessageItemNode.SelectSingleNode("Mode");
            if (Nmode != null)
            {
                // Enum.Parse throws on a name that is not a DeviceMode member.
                Mode = (DeviceMode)Enum.Parse(typeof(DeviceMode), Nmode.InnerText);
            }
        }

    }
}
