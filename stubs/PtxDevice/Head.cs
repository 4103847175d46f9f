// Stand-in for the PT-LAN50 pan/tilt head: its state and the command set Lanviza_Cmd uses in COM_MODE_PT_PULSE.
using System.Diagnostics;
using System.Text;

namespace PtxDevice
{
    /// <summary>One motor axis: position in pulses, moving while triggered, stopped at its limits.</summary>
    class Axis
    {
        public const byte Stop = 1, Moving = 2, Limit = 3;
        const int PulsesPerSpeedStep = 200;     // pulses per second for each speed step

        public readonly short MotorMin, MotorMax;
        readonly short firstModeSign;

        public Axis(short motorMin, short motorMax, short firstModeSign)
        {
            MotorMin = motorMin;
            MotorMax = motorMax;
            this.firstModeSign = firstModeSign;
            RangeMin = motorMin;
            RangeMax = motorMax;
        }

        public double Position;
        public byte State = Stop;
        public bool RangeOn;
        public short RangeMin, RangeMax;
        int direction, speed;

        public short Pulses => (short)Math.Round(Position);
        int Low => RangeOn ? RangeMin : MotorMin;
        int High => RangeOn ? RangeMax : MotorMax;

        public void Advance(double seconds)
        {
            if (direction == 0) return;
            Position += direction * speed * PulsesPerSpeedStep * seconds;
            if (direction < 0 ? Position <= Low : Position >= High)
            {
                Position = Math.Clamp(Position, Low, High);
                direction = 0;
                State = Limit;
            }
        }

        /// <summary>Trigger mode: 0 stop, 1 left/up, 2 right/down, 3 origin.</summary>
        public void Trigger(int mode, int newSpeed)
        {
            switch (mode)
            {
                case 0: direction = 0; State = Stop; break;
                case 1: direction = firstModeSign; speed = newSpeed; State = Moving; break;
                case 2: direction = -firstModeSign; speed = newSpeed; State = Moving; break;
                case 3: MoveTo(0); break;
            }
            Advance(0);
        }

        public void MoveTo(int pulses)
        {
            direction = 0;
            Position = Math.Clamp(pulses, Low, High);
            State = Stop;
        }

        public void SetRange(int mode, short max, short min)
        {
            if (mode == 0x0F) return;
            RangeOn = mode == 0x01;
            RangeMax = RangeOn ? max : MotorMax;
            RangeMin = RangeOn ? min : MotorMin;
        }
    }

    class Head
    {
        const byte ACK = 0x20, NAK_NO_CMD = 0x81, NAK_STATE = 0x83, NAK_LENGTH = 0x84, NAK_PARAMETER = 0x85;
        const ushort StepAngle = 1800, GearRatio = 100;    // angle = pulses * 1800 / 100 / 1000 = 0.018 degree a pulse
        const byte MaxSpeed = 15;
        static readonly byte[] DefaultButtons = { 4, 8, 12 };

        /// <summary>Commands the head knows, with the data lengths each accepts.</summary>
        static readonly Dictionary<int, int[]> DataLengths = new()
        {
            [0x8001] = [0], [0x8005] = [0], [0x8002] = [0], [0x8006] = [0], [0x8501] = [0], [0x8520] = [0],
            [0x8504] = [0], [0x8505] = [0], [0x8503] = [0], [0x8502] = [0], [0x8506] = [0], [0x8507] = [1],
            [0x8524] = [0], [0x8526] = [1], [0x0521] = [0, 3],
            [0x0002] = [12], [0x0501] = [1], [0x0504] = [3], [0x0505] = [1], [0x0506] = [9], [0x0507] = [4],
            [0x0520] = [3], [0x0522] = [0], [0x0523] = [6], [0x0524] = [1, 5], [0x0525] = [0, 1], [0x0526] = [1],
            [0x0527] = [2], [0x0528] = [1], [0x000F] = [1], [0x0000] = [0],
        };

        readonly int port;
        readonly Stopwatch clock = Stopwatch.StartNew();
        double lastSeconds;

        Axis pan, tilt;
        byte[] network;
        byte mount, ctrlMode;
        byte[] speed;
        byte[] panButtons, tiltButtons;
        bool tally;
        byte userHome;
        short userPan, userTilt;
        short[,] presets;

        public Head(int port)
        {
            this.port = port;
            Reset();
        }

        /// <summary>The starting state, also restored by a factory reset.</summary>
        void Reset()
        {
            pan = new Axis(-10000, 10000, -1);      // 1 = left (towards the left limit)
            tilt = new Axis(-5000, 5000, 1);        // 1 = up (towards the up limit)
            network = [127, 0, 0, 1, 255, 0, 0, 0, 127, 0, 0, 1];
            mount = 0;
            ctrlMode = 0;
            speed = [MaxSpeed, MaxSpeed, 0];
            panButtons = (byte[])DefaultButtons.Clone();
            tiltButtons = (byte[])DefaultButtons.Clone();
            tally = false;
            userHome = 0;
            userPan = userTilt = 0;
            presets = new short[16, 2];
        }

        /// <summary>Carries out one command; returns the status byte, and for a read the data to send back.</summary>
        public byte Handle(int command, byte[] d, out byte[] reply)
        {
            reply = null;
            if (!DataLengths.TryGetValue(command, out int[] lengths)) return NAK_NO_CMD;
            if (Array.IndexOf(lengths, d.Length) < 0) return NAK_LENGTH;

            double now = clock.Elapsed.TotalSeconds;
            pan.Advance(now - lastSeconds);
            tilt.Advance(now - lastSeconds);
            lastSeconds = now;

            switch (command)
            {
                case 0x8001: reply = [0x01, 0x02, 0x00, 0x05]; break;
                case 0x8005: reply = [.. Padded("PT"), .. Padded("LAN50"), .. new byte[8]]; break;
                case 0x8002: reply = [.. network, 0x02, 0x00, 0x00, 0x00, 0x00, 0x01, .. Word(port)]; break;
                case 0x8006: reply = Encoding.ASCII.GetBytes("PT0000001"); break;
                case 0x8501: reply = [mount]; break;
                case 0x8520: reply = Status(); break;
                case 0x8504: reply = (byte[])speed.Clone(); break;
                case 0x8505: reply = [ctrlMode]; break;
                case 0x8503:
                    reply = [.. Word(StepAngle), .. Word(GearRatio), .. Word(pan.MotorMax), .. Word(pan.MotorMin),
                             .. Word(StepAngle), .. Word(GearRatio), .. Word(tilt.MotorMax), .. Word(tilt.MotorMin)];
                    break;
                case 0x8502: reply = [MaxSpeed]; break;
                case 0x8506:
                    reply = [(byte)((pan.RangeOn ? 0x01 : 0) | (tilt.RangeOn ? 0x10 : 0)),
                             .. Word(pan.RangeMax), .. Word(pan.RangeMin), .. Word(tilt.RangeMax), .. Word(tilt.RangeMin)];
                    break;
                case 0x8507:
                    if (d[0] == 0x01) reply = (byte[])panButtons.Clone();
                    else if (d[0] == 0x02) reply = (byte[])tiltButtons.Clone();
                    else return NAK_PARAMETER;
                    break;
                case 0x8524: reply = [userHome, .. Word(userPan), .. Word(userTilt)]; break;
                case 0x8526:
                    if (d[0] > 15) return NAK_PARAMETER;
                    reply = [.. Word(presets[d[0], 0]), .. Word(presets[d[0], 1])];
                    break;
                case 0x0521:
                    if (d.Length == 3) Trigger(d);
                    reply = Status();
                    break;

                case 0x0002: Array.Copy(d, network, 12); break;
                case 0x0501: mount = d[0]; break;
                case 0x0504: speed = d; break;
                case 0x0505: ctrlMode = d[0]; break;
                case 0x0506:
                    int panMode = d[0] & 0x0F, tiltMode = d[0] >> 4;
                    if (panMode > 1 && panMode != 0x0F || tiltMode > 1 && tiltMode != 0x0F) return NAK_PARAMETER;
                    pan.SetRange(panMode, Short(d, 1), Short(d, 3));
                    tilt.SetRange(tiltMode, Short(d, 5), Short(d, 7));
                    break;
                case 0x0507:
                    switch (d[0])
                    {
                        case 0x01: panButtons = d[1..4]; break;
                        case 0x02: tiltButtons = d[1..4]; break;
                        case 0x11: panButtons = (byte[])DefaultButtons.Clone(); break;
                        case 0x12: tiltButtons = (byte[])DefaultButtons.Clone(); break;
                        default: return NAK_PARAMETER;
                    }
                    break;
                case 0x0520: Trigger(d); break;
                case 0x0522: pan.MoveTo(0); tilt.MoveTo(0); break;
                case 0x0523:
                    if ((d[0] & 0x01) != 0) pan.MoveTo(Short(d, 2));
                    if ((d[0] & 0x02) != 0) tilt.MoveTo(Short(d, 4));
                    break;
                case 0x0524:
                    if (d[0] == 0x00 && d.Length == 1) { userHome = 0; userPan = userTilt = 0; }
                    else if (d[0] == 0x01 && d.Length == 1) { userHome = 1; userPan = pan.Pulses; userTilt = tilt.Pulses; }
                    else if (d[0] == 0x02 && d.Length == 5) { userHome = 1; userPan = Short(d, 1); userTilt = Short(d, 3); }
                    else return d[0] > 0x02 ? NAK_PARAMETER : NAK_LENGTH;
                    break;
                case 0x0525:
                    if (userHome == 0) return NAK_STATE;
                    pan.MoveTo(userPan);
                    tilt.MoveTo(userTilt);
                    break;
                case 0x0526:
                    if (d[0] > 15) return NAK_PARAMETER;
                    presets[d[0], 0] = pan.Pulses;
                    presets[d[0], 1] = tilt.Pulses;
                    break;
                case 0x0527:
                    if (d[0] > 15) return NAK_PARAMETER;
                    pan.MoveTo(presets[d[0], 0]);
                    tilt.MoveTo(presets[d[0], 1]);
                    break;
                case 0x0528: tally = d[0] == 0x01; break;
                case 0x000F: Reset(); break;
                case 0x0000: pan.Trigger(0, 0); tilt.Trigger(0, 0); break;
            }
            return ACK;
        }

        /// <summary>Trigger byte 0x44 | pan &lt;&lt; 4 | tilt: 0x40 validates pan, 0x04 tilt.</summary>
        void Trigger(byte[] d)
        {
            if ((d[0] & 0x40) != 0) pan.Trigger((d[0] >> 4) & 0x03, d[1]);
            if ((d[0] & 0x04) != 0) tilt.Trigger(d[0] & 0x03, d[2]);
        }

        byte[] Status()
        {
            byte status = (byte)(pan.State << 4 | tilt.State << 2 | (tally ? 0x40 : 0));
            return [status, .. Word(pan.Pulses), .. Word(tilt.Pulses)];
        }

        static byte[] Word(int value) => [(byte)(value >> 8), (byte)value];

        static short Short(byte[] d, int index) => (short)(d[index] << 8 | d[index + 1]);

        static byte[] Padded(string text)
        {
            byte[] field = new byte[8];
            Encoding.ASCII.GetBytes(text).CopyTo(field, 0);
            return field;
        }
    }
}
