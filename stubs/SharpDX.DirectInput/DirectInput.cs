// Stand-in for SharpDX.DirectInput, which no registry serves: only the members the plug-in calls.
// The keyboard and mouse are the real state of the X display named by $DISPLAY, read through
// libX11. There are no joysticks here, so GetDevices lists none.
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;

namespace SharpDX.DirectInput
{
	public enum DeviceType
	{
		Device = 17,
		Mouse = 18,
		Keyboard = 19,
		Joystick = 20
	}

	public class DeviceInstance
	{
		public Guid InstanceGuid { get; set; }
		public string ProductName { get; set; }
		public DeviceType Type { get; set; }
	}

	/// <summary>Opens the X display; the devices read it.</summary>
	public class DirectInput : IDisposable
	{
		internal IntPtr Display;

		public DirectInput()
		{
			Display = XOpenDisplay(IntPtr.Zero);
			if (Display == IntPtr.Zero)
			{
				throw new InvalidOperationException("Cannot open the X display named by $DISPLAY.");
			}
		}

		public IList<DeviceInstance> GetDevices()
		{
			return new List<DeviceInstance>();
		}

		public void Dispose()
		{
			if (Display != IntPtr.Zero)
			{
				XCloseDisplay(Display);
				Display = IntPtr.Zero;
			}
		}

		[DllImport("libX11.so.6")]
		static extern IntPtr XOpenDisplay(IntPtr name);

		[DllImport("libX11.so.6")]
		static extern int XCloseDisplay(IntPtr display);

		[DllImport("libX11.so.6")]
		internal static extern int XQueryKeymap(IntPtr display, byte[] keys);

		[DllImport("libX11.so.6")]
		internal static extern IntPtr XDefaultRootWindow(IntPtr display);

		[DllImport("libX11.so.6")]
		internal static extern bool XQueryPointer(IntPtr display, IntPtr window, out IntPtr root, out IntPtr child,
			out int rootX, out int rootY, out int winX, out int winY, out uint mask);
	}

	public abstract class Device : IDisposable
	{
		protected readonly DirectInput m_DirectInput;

		protected Device(DirectInput directInput, DeviceType type)
		{
			m_DirectInput = directInput;
			Information = new DeviceInstance { InstanceGuid = Guid.NewGuid(), ProductName = type.ToString(), Type = type };
		}

		public DeviceInstance Information { get; private set; }

		public void Acquire()
		{
		}

		public void Unacquire()
		{
		}

		/// <summary>The X server is asked on every GetCurrentState, so there is nothing to poll.</summary>
		public void Poll()
		{
		}

		public void Dispose()
		{
		}
	}

	public class KeyboardState
	{
		public List<Key> PressedKeys = new List<Key>();
	}

	public class Keyboard : Device
	{
		public Keyboard(DirectInput directInput) : base(directInput, DeviceType.Keyboard)
		{
		}

		/// <summary>
		/// X keycode - 8 is the scan code for the main block (Escape 1 to F12 88); the extended
		/// keys that have a Key name are mapped one by one, and other keys are left out.
		/// </summary>
		public KeyboardState GetCurrentState()
		{
			byte[] keymap = new byte[32];
			DirectInput.XQueryKeymap(m_DirectInput.Display, keymap);
			KeyboardState state = new KeyboardState();
			for (int keycode = 8; keycode < 256; keycode++)
			{
				if ((keymap[keycode / 8] & (1 << (keycode % 8))) == 0)
				{
					continue;
				}
				Key key;
				switch (keycode)
				{
					case 104: key = Key.NumberPadEnter; break;
					case 105: key = Key.RightControl; break;
					case 108: key = Key.RightAlt; break;
					case 148: key = Key.Calculator; break;
					default: key = (Key)(keycode - 8); break;
				}
				if (Enum.IsDefined(typeof(Key), key))
				{
					state.PressedKeys.Add(key);
				}
			}
			return state;
		}
	}

	public class MouseState
	{
		public bool[] Buttons = new bool[8];
	}

	public class Mouse : Device
	{
		public Mouse(DirectInput directInput) : base(directInput, DeviceType.Mouse)
		{
		}

		/// <summary>Button 0 is the left button, 1 the right and 2 the middle.</summary>
		public MouseState GetCurrentState()
		{
			IntPtr root, child;
			int rootX, rootY, winX, winY;
			uint mask;
			IntPtr display = m_DirectInput.Display;
			DirectInput.XQueryPointer(display, DirectInput.XDefaultRootWindow(display), out root, out child,
				out rootX, out rootY, out winX, out winY, out mask);
			MouseState state = new MouseState();
			state.Buttons[0] = (mask & (1 << 8)) != 0;
			state.Buttons[1] = (mask & (1 << 10)) != 0;
			state.Buttons[2] = (mask & (1 << 9)) != 0;
			return state;
		}
	}

	public class JoystickState
	{
		public bool[] Buttons = new bool[128];
	}

	public class Joystick : Device
	{
		public Joystick(DirectInput directInput, Guid instanceGuid) : base(directInput, DeviceType.Joystick)
		{
		}

		public JoystickState GetCurrentState()
		{
			return new JoystickState();
		}
	}
}
