// Stand-in for Managed DirectX 9 DirectInput (a device library served by no registry).
// It holds only the members PTX control calls and reports no game controller attached,
// so JoyStickInit leaves the joystick off. On Windows the real Microsoft.DirectX.DirectInput.dll replaces it.
using System;
using System.Collections.Generic;

namespace Microsoft.DirectX
{
    public class DirectXException : Exception
    {
        public DirectXException() { }
        public DirectXException(string message) : base(message) { }
    }
}

namespace Microsoft.DirectX.DirectInput
{
    public enum DeviceClass { All = 0, Device = 1, Pointer = 2, Keyboard = 3, GameControl = 4 }

    public enum EnumDevicesFlags { AllDevices = 0, AttachedOnly = 1 }

    public enum DeviceType { Device = 17, Mouse = 18, Keyboard = 19, Joystick = 20, Gamepad = 21 }

    public enum DeviceDataFormat { Mouse, Keyboard, Joystick }

    public class InputLostException : DirectXException { }

    public struct DeviceInstance
    {
        public Guid InstanceGuid { get; set; }
        public string InstanceName { get; set; }
        public DeviceType DeviceType { get; set; }
    }

    public class DeviceList : List<DeviceInstance> { }

    public static class Manager
    {
        /// <summary>No game controller is attached to this stand-in: the list is always empty.</summary>
        public static DeviceList GetDevices(DeviceClass deviceClass, EnumDevicesFlags flags)
        {
            // Class and flags are ignored here, unlike DirectInput, which lists the attached
            // devices that match them.
            return new DeviceList();
        }
    }

    public struct DeviceCaps
    {
        public int NumberAxes { get; set; }
        public int NumberButtons { get; set; }
        public int NumberPointOfViews { get; set; }
    }

    public class Device : IDisposable
    {
        /// <summary>
        /// The GUID is ignored and no device is opened, unlike DirectInput.
        /// </summary>
        public Device(Guid instanceGuid) { }

        public DeviceCaps Caps { get; } = new DeviceCaps();

        public JoystickState CurrentJoystickState { get; } = new JoystickState();

        public void SetDataFormat(DeviceDataFormat format) { }

        public void Acquire() { }

        public void Poll() { }

        /// <summary>The stand-in holds no native handle to release.</summary>
        public void Dispose() { }
    }

    public struct JoystickState
    {
        public int ARx { get; set; }
        public int ARy { get; set; }
        public int ARz { get; set; }
        public int AX { get; set; }
        public int AY { get; set; }
        public int AZ { get; set; }
        public int FRx { get; set; }
        public int FRy { get; set; }
        public int FRz { get; set; }
        public int FX { get; set; }
        public int FY { get; set; }
        public int FZ { get; set; }
        public int Rx { get; set; }
        public int Ry { get; set; }
        public int Rz { get; set; }
        public int VRx { get; set; }
        public int VRy { get; set; }
        public int VRz { get; set; }
        public int VX { get; set; }
        public int VY { get; set; }
        public int VZ { get; set; }
        public int X { get; set; }
        public int Y { get; set; }
        public int Z { get; set; }

        public byte[] GetButtons() { return new byte[128]; }

        public int[] GetPointOfView() { return new int[] { -1, -1, -1, -1 }; }

        public int[] GetSlider() { return new int[2]; }
    }
}
