/*
 * Binds two native entry points from MeetingLogo.dll: one returns a module handle as IntPtr, the
 * other an unsigned 32-bit icon ID.
 */
using System;
using System.Runtime.InteropServices;

namespace SydaTia.Service
{
    public static class MeetingLogoLibrary
    {
        [DllImport(@"MeetingLogo.dll", CallingConvention = CallingConvention.Cdecl)]
        public static extern IntPtr GetLogoModuleHandle();

        [DllImport(@"MeetingLogo.dll", CallingConvention = CallingConvention.Cdecl)]
        public static extern UInt32 GetLogoIconID();
    }
}
