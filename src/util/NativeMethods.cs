/*
 * Win32 keyboard injection through user32: the structs mirror the native INPUT layout, so one key
 * event can be passed to SendInput.
 */
using System;
using System.Runtime.InteropServices;

namespace weltator.util
{
    /// <summary>
    /// The user32 calls Keyboard makes.
    /// </summary>
    internal static class NativeMethods
    {
        /// <summary>
        /// The INPUT.type value for a keyboard event; the flags below go in KEYBDINPUT.dwFlags.
        /// </summary>
        public const int INPUT_KEYBOARD = 1;
        public const int KEYEVENTF_EXTENDEDKEY = 0x0001;
        public const int KEYEVENTF_KEYUP = 0x0002;
        /// <summary>
        /// With this flag, Windows reads wScan and ignores wVk.
        /// </summary>
        public const int KEYEVENTF_SCANCODE = 0x0008;

        /// <summary>
        /// Takes one INPUT by ref, so nInputs must be 1 and cbSize the marshaled size of INPUT; it
        /// returns how many events were inserted.
        /// </summary>
        [DllImport("user32.dll", SetLastError = true)]
        public static extern uint SendInput(uint nInputs, ref INPUT pInputs, int cbSize);

        /// <summary>
        /// The low byte is the virtual key and the high byte the shift state; -1 when no key types
        /// the character.
        /// </summary>
        [DllImport("user32.dll")]
        public static extern short VkKeyScan(char ch);

        [DllImport("user32.dll")]
        public static extern uint MapVirtualKey(int uCode, uint uMapType);

        [StructLayout(LayoutKind.Sequential)]
        public struct INPUT
        {
            public int type;
            public INPUTUNION union;
        }

        /// <summary>
        /// The mouse member only gives the union the size Windows expects.
        /// </summary>
        [StructLayout(LayoutKind.Explicit)]
        public struct INPUTUNION
        {
            [FieldOffset(0)] public MOUSEINPUT mouseInput;
            [FieldOffset(0)] public KEYBDINPUT keyboardInput;
        }

        [StructLayout(LayoutKind.Sequential)]
        public struct MOUSEINPUT
        {
            public int dx;
            public int dy;
            public int mouseData;
            public int dwFlags;
            public int time;
            public IntPtr dwExtraInfo;
        }

        [StructLayout(LayoutKind.Sequential)]
        public struct KEYBDINPUT
        {
            public short wVk;
            public short wScan;
            public int dwFlags;
            public int time;
            public IntPtr dwExtraInfo;
        }
    }
}
