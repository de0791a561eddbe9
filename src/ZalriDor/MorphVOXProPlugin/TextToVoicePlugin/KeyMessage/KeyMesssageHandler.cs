/*
 * Keeps the single, process-wide list of key messages and reads and writes it as XML under the
 * user's application data folder. It also watches DirectInput devices to spot when a stored input
 * combination is pressed. InitKeyWatchers must run before polling: it acquires the keyboard, the
 * mouse, each joystick-type device and each device whose product name mentions a pedal. Until it
 * runs, PollKeywatchers returns null. Each poll folds the current device state into the shared
 * Keys list and the remembered mode and device, PollAndCheckForMessages looks up a stored item
 * matching that poll, and ShutdownKeyWatchers releases the devices and stops polling.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using System.Xml;

namespace ZalriDor.MorphVOXProPlugin.TextToVoicePlugin.KeyMessage
{
    public class KeyMesssageHandler
    {
        const string XMLFILENAME = "Messsages.xml";

        private List<KeyMessageItem> _items;
        /// <summary>
        /// Set only by InitKeyWatchers and cleared first by ShutdownKeyWatchers; PollKeywatchers
        /// does nothing while it is false.
        /// </summary>
        private bool _initialized = false;

        private SharpDX.DirectInput.DirectInput _dinput;
        private SharpDX.DirectInput.Keyboard _keyboard;
        private SharpDX.DirectInput.Mouse _mouse;
        /// <summary>
        /// _mode and _keyDevice remember which device kind and instance produced the current Keys,
        /// so input from a different one starts a fresh combination.
        /// </summary>
        private DeviceMode _mode;
        private List<SharpDX.DirectInput.Joystick> _joysticks;
        private List<SharpDX.DirectInput.Joystick> _pedals;
        private System.Guid _keyDevice = System.Guid.Empty;

        /// <summary>
        /// The combination built across polls. In keyboard mode the latest non-modifier key sits at
        /// index 0, followed by the held modifiers; in the other modes it holds a single button
        /// index.
        /// </summary>
        public List<int> Keys;

        /// <summary>
        /// Alt, Control and Shift on both sides are the modifiers that combine with one main key.
        /// </summary>
        private SharpDX.DirectInput.Key[] ignoredKeys = new SharpDX.DirectInput.Key[] { SharpDX.DirectInput.Key.LeftAlt, SharpDX.DirectInput.Key.RightAlt,
            SharpDX.DirectInput.Key.LeftControl, SharpDX.DirectInput.Key.RightControl, SharpDX.DirectInput.Key.LeftShift, SharpDX.DirectInput.Key.RightShift };

        /// <summary>
        /// These keys are removed from the pressed set before anything else, so they never enter a
        /// combination, though pressing them still counts as keyboard activity.
        /// </summary>
        private SharpDX.DirectInput.Key[] NavKeys = new SharpDX.DirectInput.Key[] { SharpDX.DirectInput.Key.Return, SharpDX.DirectInput.Key.NumberPadEnter, SharpDX.DirectInput.Key.Tab,
            SharpDX.DirectInput.Key.Back, SharpDX.DirectInput.Key.Escape, SharpDX.DirectInput.Key.Space, SharpDX.DirectInput.Key.NumberLock, SharpDX.DirectInput.Key.Calculator,
            SharpDX.DirectInput.Key.Capital};

        /// <summary>
        /// Created once when the type is first used; with the constructor private, Instance is the
        /// only way to reach the handler.
        /// </summary>
        static readonly KeyMesssageHandler _instance = new KeyMesssageHandler();

        private KeyMesssageHandler()
        {
            _items = new List<KeyMessageItem>();
        }

        public List<KeyMessageItem> Items { get { return _items; } }

        public static KeyMesssageHandler Instance { get { return _instance; } }

        /// <summary>
        /// Reads from the versioned folder without creating it. The list is emptied first, so a
        /// missing file or a missing KeyMessages root leaves no items.
        /// </summary>
        public void Load()
        {
            string path = Path.Combine(GetDirectory(false), XMLFILENAME);

            _items.Clear();

            XmlDocument doc = new XmlDocument();

            if (File.Exists(path) == true)
            {
                doc.Load(path);

                XmlNode NKeyMessages = doc.SelectSingleNode("KeyMessages");
                if (NKeyMessages != null)
                {
                    foreach (XmlNode NKeyMessage in NKeyMessages.SelectNodes("Message"))
                    {
                        KeyMessageItem newitem = new KeyMessageItem();
                        newitem.LoadXML(NKeyMessage);
                        _items.Add(newitem);
                    }
                }

            }
        }
        /// <summary>
        /// Writes the whole list into a new document, replacing any earlier file.
        /// GetDirectory(true) makes sure each folder level exists before the save.
        /// </summary>
        public void Save()
        {
            string path = Path.Combine(GetDirectory(true), XMLFILENAME);

            XmlDocument doc = new XmlDocument();
            XmlNode NKeyMessages = doc.CreateElement("KeyMessages");
            foreach (KeyMessageItem item in _items)
            {
                item.StoreXML(doc, NKeyMessages);
            }
            doc.AppendChild(NKeyMessages);

            doc.Save(path);
        }
        /// <summary>
        /// Builds ApplicationData\VoxSpeaker\&lt;version&gt;\KeyMessages\KeyMessages, where the
        /// version segment comes from VoiceItem.GetVersionString. With createDirs false, only the
        /// path is computed.
        /// </summary>
        public string GetDirectory(bool createDirs)
        {
            string directory = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), "VoxSpeaker");
            if (createDirs == true) { if (Directory.Exists(directory) == false) { Directory.CreateDirectory(directory); } }
            string versionsDirectory = Path.Combine(directory, VoiceItem.GetVersionString());
            if (createDirs == true) { if (Directory.Exists(versionsDirectory) == false) { Directory.CreateDirectory(versionsDirectory); } }
            string moduleDirectory = Path.Combine(versionsDirectory, "KeyMessages");
            if (createDirs == true) { if (!Directory.Exists(moduleDirectory)) { Directory.CreateDirectory(moduleDirectory); } }
            string modulePluginDirectory = Path.Combine(moduleDirectory, "KeyMessages");
            if (createDirs == true) { if (Directory.Exists(modulePluginDirectory) == false) { Directory.CreateDirectory(modulePluginDirectory); } }
            return modulePluginDirectory;
        }

        public void InitKeyWatchers()
        {
            this.Keys = new List<int>();
            _joysticks = new List<SharpDX.DirectInput.Joystick>();
            _pedals = new List<SharpDX.DirectInput.Joystick>();
            // Initialize DirectInput
            _dinput = new SharpDX.DirectInput.DirectInput();
            _keyboard = new SharpDX.DirectInput.Keyboard(_dinput);
            _mouse = new SharpDX.DirectInput.Mouse(_dinput);

            _keyboard.Acquire();
            _mouse.Acquire();
            // A joystick-type device whose name also contains "pedal" is opened twice and lands in
            // both lists.
            foreach (SharpDX.DirectInput.DeviceInstance device in _dinput.GetDevices())
            {
                if (device.Type == SharpDX.DirectInput.DeviceType.Joystick)
                {
                    SharpDX.DirectInput.Joystick joystick = new SharpDX.DirectInput.Joystick(_dinput, device.InstanceGuid);
                    joystick.Acquire();
                    _joysticks.Add(joystick);
                }
                // The product name is lowered before the test, so "Pedal" and "PEDAL" match as
                // well.
                if (device.ProductName.ToLower().Contains("pedal"))
                {
                    SharpDX.DirectInput.Joystick pedal = new SharpDX.DirectInput.Joystick(_dinput, device.InstanceGuid);
                    pedal.Acquire();
                    _pedals.Add(pedal);
                }
            }
            _initialized = true;
        }
        public void ShutdownKeyWatchers()
        {
            // Cleared before any device is released, so a poll that runs meanwhile does nothing.
            // DirectInput itself is disposed last, after the devices created from it.
            _initialized = false;
            if (_keyboard != null)
            {
                _keyboard.Unacquire();
                _keyboard.Dispose();
                _keyboard = null;
            }
            if (_mouse != null)
            {
                _mouse.Unacquire();
                _mouse.Dispose();
                _mouse = null;
            }
            if (_joysticks.Count() > 0)
            {
                foreach (SharpDX.DirectInput.Joystick js in _joysticks)
                {
                    js.Unacquire();
                    js.Dispose();
                }
                _joysticks.Clear();
            }
            if (_pedals.Count() > 0)
            {
                foreach (SharpDX.DirectInput.Joystick pedal in _pedals)
                {
                    pedal.Unacquire();
                    pedal.Dispose();
                }
                _pedals.Clear();
            }
            if (_dinput != null)
            {
                _dinput.Dispose();
                _dinput = null;
            }
        }

        /// <summary>
        /// Polls without sticky keys and returns the first stored item, in list order, whose mode
        /// matches and whose keys equal the polled keys in any order. Returns null when nothing is
        /// pressed or nothing matches.
        /// </summary>
        public KeyMessageItem PollAndCheckForMessages()
        {
            KeyMessageItem ret = null;
            KeyMessageItem pollitem = PollKeywatchers(false);
            if (pollitem != null)
            {
                foreach (KeyMessageItem item in _items)
                {
                    if (item.Mode == pollitem.Mode)
                    {
                        if (item.Keys.Length == pollitem.Keys.Length)
                        {
                            // Both key arrays are compared as sorted copies, so stored [30, 29]
                            // and polled [29, 30] both become [29, 30] and match. The equal-length
                            // check above keeps the index walk inside tmpPoll.
                            List<int> tmplist = new List<int>();
                            tmplist.AddRange(item.Keys);
                            tmplist.Sort();
                            List<int> tmpPoll = new List<int>();
                            tmpPoll.AddRange(pollitem.Keys);
                            tmpPoll.Sort();
                            bool pollMatches = true;
                            for (int i = 0; i < tmplist.Count; i++)
                            {
                                if (tmplist[i] != tmpPoll[i])
                                {
                                    pollMatches = false;
                                    break;
                                }
                            }
                            if (pollMatches == true)
                            {
                                ret = item;
                                break;
                            }
                        }
                    }
                }
            }

            return ret;
        }
        /// <summary>
        /// Devices are checked in the order keyboard, mouse, joysticks, pedals. Each device is
        /// still polled on every call, but once one reports input the later ones are not read into
        /// Keys. An item is returned only when this call saw input and Keys is not empty, and it
        /// wraps the Keys list itself rather than a copy, so its keys follow later polls. With
        /// stickyKeys true the combination survives the release of all inputs; with false it is
        /// cleared then.
        /// </summary>
        public KeyMessageItem PollKeywatchers(bool stickyKeys)
        {
            KeyMessageItem ret = null;
            if (_initialized == true)
            {
                bool newkeyfound = false;
                if (_keyboard != null)
                {
                    _keyboard.Poll();
                    SharpDX.DirectInput.KeyboardState state = _keyboard.GetCurrentState();
                    // Pressing only keys from NavKeys still counts as keyboard activity and
                    // switches the mode, even though no key is added.
                    if (state.PressedKeys.Count() > 0)
                    {
                        newkeyfound = true;
                        // Switching into keyboard mode from another device discards that device's
                        // button.
                        if (DeviceMode.Keyboard != _mode)
                        {
                            this.Keys.Clear();
                            _mode = DeviceMode.Keyboard;
                        }
                        _keyDevice = _keyboard.Information.InstanceGuid;
                        List<SharpDX.DirectInput.Key> currentkeys = new List<SharpDX.DirectInput.Key>();
                        foreach (SharpDX.DirectInput.Key key in state.PressedKeys)
                        {
                            bool keepKey = true;
                            foreach (SharpDX.DirectInput.Key navkey in NavKeys)
                            {
                                if (key == navkey)
                                {
                                    keepKey = false;
                                    break;
                                }
                            }
                            if (keepKey == true)
                            {
                                currentkeys.Add(key);
                            }
                        }
                        // Zero marks "none found". newKey becomes the first non-modifier already
                        // in Keys, which is the previous main key.
                        SharpDX.DirectInput.Key newKey = (SharpDX.DirectInput.Key)0;
                        foreach (SharpDX.DirectInput.Key oldkey in this.Keys)
                        {
                            bool ignoreold = false;
                            foreach (SharpDX.DirectInput.Key ig in ignoredKeys)
                            {
                                if (ig == oldkey)
                                {
                                    ignoreold = true;
                                    break;
                                }
                            }
                            if (ignoreold == false)
                            {
                                newKey = oldkey;
                                break;
                            }
                        }
                        // newInput ends as the last non-modifier in the pressed set, so when
                        // several main keys are held only one is kept.
                        SharpDX.DirectInput.Key newInput = (SharpDX.DirectInput.Key)0;
                        foreach (SharpDX.DirectInput.Key curr in currentkeys)
                        {
                            bool isModifier = false;
                            foreach (SharpDX.DirectInput.Key ign in ignoredKeys)
                            {
                                if (ign == curr)
                                {
                                    isModifier = true;
                                    break;
                                }
                            }
                            if (isModifier == false)
                            {
                                newInput = curr;
                            }
                        }
                        // A new main key replaces the old one at the front. Example: with Keys
                        // [LeftControl] and Control and A now held, newKey is none and newInput is
                        // A, so Keys becomes [A, LeftControl]. Pressing B instead of A then
                        // removes A and yields [B, LeftControl].
                        if ((int)newInput != 0)
                        {
                            if ((int)newKey != 0)
                            {
                                this.Keys.Remove((int)newKey);
                            }
                            this.Keys.Insert(0, (int)newInput);
                        }

                        // Keep only the modifiers in the currentKeys collection
                        for (int i = currentkeys.Count() - 1; i >= 0; i--)
                        {
                            bool isModifier = false;
                            SharpDX.DirectInput.Key current = currentkeys[i];
                            foreach (SharpDX.DirectInput.Key ign in ignoredKeys)
                            {
                                if (current == ign)
                                {
                                    isModifier = true;
                                    break;
                                }
                            }
                            if (isModifier == false)
                            {
                                currentkeys.RemoveAt(i);
                            }
                        }
                        // drop the modifiers let go since, unless the caller keeps the keys sticky
                        if (stickyKeys == false)
                        {
                            // Example: with Keys [A, LeftControl], releasing Control while A stays
                            // held gives [A]. A main key is never dropped by this step.
                            this.Keys.RemoveAll(k => ignoredKeys.Contains((SharpDX.DirectInput.Key)k) && !currentkeys.Contains((SharpDX.DirectInput.Key)k));
                        }
                        // append current keys not in Keys to Keys
                        foreach (SharpDX.DirectInput.Key currk in currentkeys)
                        {
                            // Each held modifier is appended once, after the main key, so repeated
                            // polls with Control down do not grow the list.
                            bool isnew = true;
                            foreach (int keyeval1 in Keys)
                            {
                                if (keyeval1 == (int)currk)
                                {
                                    isnew = false;
                                    break;
                                }
                            }
                            if (isnew == true)
                            {
                                this.Keys.Add((int)currk);
                            }
                        }
                    }
                }
                if (_mouse != null)
                {
                    _mouse.Poll();
                    SharpDX.DirectInput.MouseState state = _mouse.GetCurrentState();
                    // Mouse buttons are read only when the keyboard gave nothing on this call.
                    if (newkeyfound == false)
                    {
                        //at index 0 and 1 are the left and right buttons. these count as normal inputs so we are going to not allow them to be snap actions
                        //index 2 = middle mouse? index 3 =mouse 4 ... 
                        bool newinput = false;
                        // Only the first eight buttons are read, and indexes 0 and 1 never count,
                        // so clicking with those two alone is not input here.
                        for (int i = 0; (i < state.Buttons.Length) && (i < 8); i++)
                        {
                            if ((state.Buttons[i] == true) && (i != 0) && (i != 1))
                            {
                                newinput = true;
                            }
                        }
                        if (newinput == true)
                        {
                            newkeyfound = true;
                            if (DeviceMode.Mouse != _mode)
                            {
                                this.Keys.Clear();
                                _mode = DeviceMode.Mouse;
                            }
                            _keyDevice = _mouse.Information.InstanceGuid;
                            // Keys is reset to the lowest pressed index from 2 up, so holding
                            // buttons 3 and 4 stores [3], shown as "Mouse Button 4".
                            for (int i = 0; (i < state.Buttons.Length) && (i < 8); i++)
                            {
                                if ((state.Buttons[i] == true) && (i != 0) && (i != 1))
                                {
                                    this.Keys.Clear();
                                    this.Keys.Add(i);
                                    break;
                                }
                            }
                        }
                    }
                }
                // Each joystick is polled even after one has reported, but only the first in list
                // order with any of its first 128 buttons down sets Keys.
                if (_joysticks.Count() > 0)
                {
                    foreach (SharpDX.DirectInput.Joystick js in _joysticks)
                    {
                        js.Poll();
                        SharpDX.DirectInput.JoystickState jstate = js.GetCurrentState();
                        if (newkeyfound == false)
                        {
                            bool newinput = false;
                            for (int i = 0; (i < jstate.Buttons.Length) && (i < 128); i++)
                            {
                                if (jstate.Buttons[i] == true)
                                {
                                    newinput = true;
                                }
                            }
                            if (newinput == true)
                            {
                                newkeyfound = true;
                                // A different joystick instance restarts the combination even when
                                // the mode is already Joystick.
                                if ((DeviceMode.Joystick != _mode) || (_keyDevice != js.Information.InstanceGuid))
                                {
                                    this.Keys.Clear();
                                    _mode = DeviceMode.Joystick;
                                }
                                _keyDevice = js.Information.InstanceGuid;
                                // As with the mouse, only the lowest pressed index is kept, so
                                // buttons 5 and 9 held together store [5].
                                for (int i = 0; (i < jstate.Buttons.Length) && (i < 128); i++)
                                {
                                    if (jstate.Buttons[i] == true)
                                    {
                                        this.Keys.Clear();
                                        this.Keys.Add(i);
                                        break;
                                    }
                                }
                            }
                        }
                    }
                }
                // Pedals follow the joystick rules but use Pedal mode. A pressed pedal that is
                // also in the joystick list is claimed by the joystick pass above and reports as
                // Joystick.
                if (_pedals.Count() > 0)
                {
                    foreach (SharpDX.DirectInput.Joystick pedal in _pedals)
                    {
                        pedal.Poll();
                        SharpDX.DirectInput.JoystickState jstate = pedal.GetCurrentState();
                        if (newkeyfound == false)
                        {
                            bool newinput = false;
                            for (int i = 0; (i < jstate.Buttons.Length) && (i < 128); i++)
                            {
                                if (jstate.Buttons[i] == true)
                                {
                                    newinput = true;
                                }
                            }
                            if (newinput == true)
                            {
                                newkeyfound = true;
                                if ((DeviceMode.Pedal != _mode) || (_keyDevice != pedal.Information.InstanceGuid))
                                {
                                    this.Keys.Clear();
                                    _mode = DeviceMode.Pedal;
                                }
                                _keyDevice = pedal.Information.InstanceGuid;
                                for (int i = 0; (i < jstate.Buttons.Length) && (i < 128); i++)
                                {
                                    if (jstate.Buttons[i] == true)
                                    {
                                        this.Keys.Clear();
                                        this.Keys.Add(i);
                                        break;
                                    }
                                }
                            }
                        }
                    }
                }
                // When this call saw no input, a non-sticky poll wipes Keys so that a released
                // combination does not linger.
                if ((this.Keys.Count > 0) & (newkeyfound == true))
                {
                    ret = new KeyMessageItem(string.Empty, this.Keys, _mode);
                }
                else
                {
                    if (stickyKeys == false)
                    {
                        this.Keys.Clear();
                    }
                }
            }
            return ret;
        }
    }
}
