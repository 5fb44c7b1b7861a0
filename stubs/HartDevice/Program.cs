/*
 * Stand-in for the rotameter transmitter, which cannot be had here: a plain HART slave that reads
 * master frames on standard input and writes its replies on standard output, so that socat can put
 * it behind a pseudo-terminal (stubs/hartdevice.sh). It answers short frames to its own polling
 * address and keeps the identity, parameters, register table and calibration points in memory,
 * with a constant flow and a counter that integrates it over real time. The argument "badsum" or
 * "short" spoils every reply (a wrong checksum, or one byte fewer than the byte count says).
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;

namespace HartDevice
{
    /// <summary>
    /// Reads HART master frames from standard input and checks each one's delimiter, byte count,
    /// XOR checksum and polling address. Transmitter then builds the reply data and response code.
    /// The reply goes to standard output as a short-frame ACK with five preambles, both status
    /// bytes and a checksum. One Transmitter keeps all state between frames, so values written by
    /// one command show in later reads.
    /// </summary>
    class Program
    {
        static void Main(string[] args)
        {
            Transmitter device = new Transmitter();
            Stream input = Console.OpenStandardInput();
            Stream output = Console.OpenStandardOutput();
            string fault = args.Length > 0 ? args[0] : "";
            while (true)
            {
                // Preambles and anything else before a short-frame delimiter are skipped.
                int delimiter = input.ReadByte();
                if (delimiter < 0) return;
                // Only short frames are answered. A real HART device also answers long frames
                // (delimiter 0x82) addressed by its unique identifier, so a master that switches
                // to long-frame addressing gets no reply here.
                if (delimiter != 0x02) continue;
                byte[] head = ReadBytes(input, 3);
                byte[] data = head == null ? null : ReadBytes(input, head[2]);
                int check = input.ReadByte();
                if (data == null || check < 0) return;
                byte sum = 0x02;
                foreach (byte b in head.Concat(data)) sum ^= b;
                if (sum != check || (head[0] & 0x3F) != device.PollingAddress) continue;

                byte status1;
                byte[] reply = device.Answer(head[1], data, out status1);
                List<byte> frame = new List<byte> { 0xFF, 0xFF, 0xFF, 0xFF, 0xFF, 0x06, head[0], head[1], (byte)(reply.Length + 2), status1, device.Status };
                frame.AddRange(reply);
                sum = 0;
                for (int i = 5; i < frame.Count; i++) sum ^= frame[i];
                if (fault == "badsum") sum ^= 0xFF;
                if (fault == "short") frame.RemoveAt(frame.Count - 1);
                frame.Add(sum);
                output.Write(frame.ToArray(), 0, frame.Count);
                output.Flush();
            }
        }

        static byte[] ReadBytes(Stream input, int count)
        {
            byte[] buffer = new byte[count];
            for (int i = 0; i < count; i++)
            {
                int b = input.ReadByte();
                if (b < 0) return null;
                buffer[i] = (byte)b;
            }
            return buffer;
        }
    }

    /// <summary>
    /// The device's state and its answer to each command, in the layout the program's command
    /// wrappers read. Multi-byte values travel most significant byte first.
    /// </summary>
    class Transmitter
    {
        const byte ConfigChanged = 0x40, CurrentFixed = 0x08;
        static readonly byte[] PackedSpaces = { 0x82, 0x08, 0x20 };

        public byte PollingAddress = 0;
        byte loopCurrentMode = 1;
        bool configChanged;
        ushort configChangeCounter;
        float fixedCurrent;
        byte[] deviceId = { 0x12, 0x34, 0x56 };
        byte[] tag = Packed(6), descriptor = Packed(12), message = Packed(24);
        byte[] date = { 1, 1, 124 };
        byte[] longTag = Encoding.ASCII.GetBytes("ROTAMETER".PadRight(32));
        byte[] assemblyNumber = { 0x01, 0xE2, 0x40 };
        byte alarmCode = 0;
        float trimZero = 4, trimGain = 20;
        // Dynamic variables PV..QV and, per device variable (0 flow, 1 counter), its unit code,
        // damping and sensor limits.
        byte[] assignment = { 0, 1, 2, 3 };
        byte[] unitCode = { 138, 43 };
        float[] damping = { 1, 0 };
        float[] upperLimit = { 10000, 1e9f }, lowerLimit = { 0, 0 };
        float minimalSpan = 100;
        uint sensorSerial = 0x00A1B2;
        // PV range in the PV unit.
        float upperRange = 5000, lowerRange = 0;
        Dictionary<byte, uint> registers = new Dictionary<byte, uint>();
        List<byte> calibrationPoints = new List<byte>();
        // The flow is held in l/h; the counter in litres, integrated since the last look.
        float flow_l_h = 2500;
        double counter_l;
        DateTime counterTime = DateTime.Now;

        public Transmitter()
        {
            for (byte i = 0x01; i <= 0x1B; i++) registers[i] = 0;
            // Indicator (bit 28) and relay (bit 29); hardware version 2, software version 1.2.3.
            registers[0x1D] = (1u << 28) | (1u << 29) | 0x2123;
            for (byte i = 0x1E; i <= 0x2E; i++) registers[i] = 0;
            for (byte i = 0x37; i <= 0x41; i++) registers[i] = 0;
            registers[0xFF] = 8;
        }

        public byte Status
        {
            get { return (byte)((configChanged ? ConfigChanged : 0) | (fixedCurrent != 0 ? CurrentFixed : 0)); }
        }

        static byte[] Packed(int length)
        {
            byte[] field = new byte[length];
            for (int i = 0; i < length; i++) field[i] = PackedSpaces[i % 3];
            return field;
        }

        static byte[] Float(float value)
        {
            byte[] b = BitConverter.GetBytes(value);
            Array.Reverse(b);
            return b;
        }

        static float ToFloat(byte[] data, int at)
        {
            byte[] b = { data[at + 3], data[at + 2], data[at + 1], data[at] };
            return BitConverter.ToSingle(b, 0);
        }

        static byte[] Take(byte[] data, int at, int count)
        {
            byte[] part = new byte[count];
            Array.Copy(data, at, part, 0, count);
            return part;
        }

        void Changed()
        {
            configChanged = true;
            configChangeCounter++;
        }

        /// <summary>
        /// Value of a device variable in its unit: flow in its flow unit, counter in l or m³.
        /// </summary>
        float Value(int variable)
        {
            DateTime now = DateTime.Now;
            counter_l += flow_l_h * (now - counterTime).TotalHours;
            counterTime = now;
            if (variable == 1) return (float)(unitCode[1] == 43 ? counter_l / 1000 : counter_l);
            if (variable != 0) return 0;
            switch (unitCode[0])
            {
                case 24: return flow_l_h / 3600;
                case 17: return flow_l_h / 60;
                case 28: return flow_l_h / 3600000;
                case 131: return flow_l_h / 60000;
                case 19: return flow_l_h / 1000;
                default: return flow_l_h;
            }
        }

        byte Unit(int variable)
        {
            return variable < 2 ? unitCode[variable] : (byte)250;
        }

        float PV { get { return Value(assignment[0]); } }

        float Percent { get { return 100 * (PV - lowerRange) / (upperRange - lowerRange); } }

        float Current { get { return fixedCurrent != 0 ? fixedCurrent : 4 + 16 * (PV - lowerRange) / (upperRange - lowerRange); } }

        /// <summary>
        /// One command's reply data; status1 is the response code (64: not implemented, 2: a
        /// device variable it does not have, 5: too few data bytes).
        /// </summary>
        public byte[] Answer(byte command, byte[] d, out byte status1)
        {
            status1 = 0;
            List<byte> r = new List<byte>();
            try
            {
                switch (command)
                {
                    case 0:
                        r.AddRange(new byte[] { 254, 0x0B, 0x2B, 5, 7, 1, 3, 2 << 3, 0 });
                        r.AddRange(deviceId);
                        r.AddRange(new byte[] { 5, 1, (byte)(configChangeCounter >> 8), (byte)configChangeCounter, 0, 0x00, 0x3A, 0x00, 0x3A, 0 });
                        break;
                    case 1:
                        r.Add(Unit(assignment[0]));
                        r.AddRange(Float(PV));
                        break;
                    case 3:
                        r.AddRange(Float(Current));
                        foreach (byte v in assignment)
                        {
                            r.Add(Unit(v));
                            r.AddRange(Float(Value(v)));
                        }
                        break;
                    case 6:
                        PollingAddress = d[0];
                        if (d.Length > 1) loopCurrentMode = d[1];
                        Changed();
                        r.Add(PollingAddress);
                        r.Add(loopCurrentMode);
                        break;
                    case 7:
                        r.Add(PollingAddress);
                        r.Add(loopCurrentMode);
                        break;
                    case 9:
                        // Extended status, then a slot a code: code, class, unit, value, status.
                        r.Add(0);
                        foreach (byte code in d)
                        {
                            r.Add(code);
                            r.Add(0);
                            if (code == 0xF5) { r.Add(39); r.AddRange(Float(Current)); }
                            else if (code == 0xF4) { r.Add(57); r.AddRange(Float(Percent)); }
                            else { r.Add(Unit(code)); r.AddRange(Float(Value(code))); }
                            r.Add(0xC0);
                        }
                        break;
                    case 12:
                        r.AddRange(message);
                        break;
                    case 13:
                        r.AddRange(tag);
                        r.AddRange(descriptor);
                        r.AddRange(date);
                        break;
                    case 14:
                        r.AddRange(new byte[] { (byte)(sensorSerial >> 16), (byte)(sensorSerial >> 8), (byte)sensorSerial, unitCode[0] });
                        r.AddRange(Float(upperLimit[0]));
                        r.AddRange(Float(lowerLimit[0]));
                        r.AddRange(Float(minimalSpan));
                        break;
                    case 15:
                        r.AddRange(new byte[] { alarmCode, 0, Unit(assignment[0]) });
                        r.AddRange(Float(upperRange));
                        r.AddRange(Float(lowerRange));
                        r.AddRange(Float(assignment[0] < 2 ? damping[assignment[0]] : 0));
                        r.AddRange(new byte[] { 251, 250, 0 });
                        break;
                    case 16:
                        r.AddRange(assemblyNumber);
                        break;
                    case 17:
                        message = Take(d, 0, 24);
                        Changed();
                        r.AddRange(message);
                        break;
                    case 18:
                        tag = Take(d, 0, 6);
                        descriptor = Take(d, 6, 12);
                        date = Take(d, 18, 3);
                        Changed();
                        goto case 13;
                    case 19:
                        assemblyNumber = Take(d, 0, 3);
                        Changed();
                        goto case 16;
                    case 20:
                        r.AddRange(longTag);
                        break;
                    case 22:
                        longTag = Take(d, 0, 32);
                        Changed();
                        goto case 20;
                    case 34:
                        if (assignment[0] < 2) damping[assignment[0]] = ToFloat(d, 0);
                        Changed();
                        r.AddRange(Float(assignment[0] < 2 ? damping[assignment[0]] : 0));
                        break;
                    case 35:
                        if (assignment[0] < 2) unitCode[assignment[0]] = d[0];
                        upperRange = ToFloat(d, 1);
                        lowerRange = ToFloat(d, 5);
                        Changed();
                        r.Add(Unit(assignment[0]));
                        r.AddRange(Float(upperRange));
                        r.AddRange(Float(lowerRange));
                        break;
                    case 36:
                        upperRange = PV;
                        Changed();
                        break;
                    case 37:
                        lowerRange = PV;
                        Changed();
                        break;
                    case 38:
                        configChanged = false;
                        r.Add((byte)(configChangeCounter >> 8));
                        r.Add((byte)configChangeCounter);
                        break;
                    case 40:
                        // 0 leaves fixed-current mode.
                        fixedCurrent = ToFloat(d, 0);
                        r.AddRange(Float(fixedCurrent));
                        break;
                    // The zero and gain trims are accepted in any loop current mode and do not
                    // change the reported current. A real device refuses these trims with response
                    // code 9 unless its loop current is fixed.
                    case 45:
                        trimZero = ToFloat(d, 0);
                        Changed();
                        r.AddRange(Float(trimZero));
                        break;
                    case 46:
                        trimGain = ToFloat(d, 0);
                        Changed();
                        r.AddRange(Float(trimGain));
                        break;
                    case 48:
                        // Device-specific status (its first byte mirrors the device status), extended
                        // status, operating mode, standardized status, and "analog channel fixed".
                        r.Add(Status);
                        r.AddRange(new byte[12]);
                        r.Add((byte)(fixedCurrent != 0 ? 1 : 0));
                        break;
                    case 50:
                        r.AddRange(assignment);
                        break;
                    case 51:
                        assignment = Take(d, 0, 4);
                        Changed();
                        goto case 50;
                    case 53:
                        if (d[0] > 1) { status1 = 2; break; }
                        unitCode[d[0]] = d[1];
                        Changed();
                        r.Add(d[0]);
                        r.Add(unitCode[d[0]]);
                        break;
                    case 54:
                        if (d[0] > 1) { status1 = 2; break; }
                        r.AddRange(new byte[] { d[0], (byte)(sensorSerial >> 16), (byte)(sensorSerial >> 8), (byte)sensorSerial, unitCode[d[0]] });
                        r.AddRange(Float(upperLimit[d[0]]));
                        r.AddRange(Float(lowerLimit[d[0]]));
                        r.AddRange(Float(damping[d[0]]));
                        r.AddRange(Float(minimalSpan));
                        break;
                    case 55:
                        if (d[0] > 1) { status1 = 2; break; }
                        damping[d[0]] = ToFloat(d, 1);
                        Changed();
                        r.Add(d[0]);
                        r.AddRange(Float(damping[d[0]]));
                        break;
                    case 100:
                        alarmCode = d[0];
                        Changed();
                        r.Add(alarmCode);
                        break;
                    case 150:
                    case 151:
                        // Entries of three bytes: register, value (16 bits); 150 names registers only.
                        int step = command == 150 ? 1 : 3;
                        for (int i = 0; i + step <= d.Length; i += step)
                        {
                            if (command == 151 && registers.ContainsKey(d[i])) registers[d[i]] = (uint)(d[i + 1] << 8 | d[i + 2]);
                            uint value;
                            registers.TryGetValue(d[i], out value);
                            r.AddRange(new byte[] { d[i], (byte)(value >> 8), (byte)value });
                        }
                        if (command == 151) Changed();
                        break;
                    case 152:
                    case 153:
                        // Entries of five bytes: register, value (32 bits); 153 names registers only.
                        int size = command == 153 ? 1 : 5;
                        for (int i = 0; i + size <= d.Length; i += size)
                        {
                            if (command == 152 && registers.ContainsKey(d[i])) registers[d[i]] = (uint)(d[i + 1] << 24 | d[i + 2] << 16 | d[i + 3] << 8 | d[i + 4]);
                            uint value;
                            registers.TryGetValue(d[i], out value);
                            r.AddRange(new byte[] { d[i], (byte)(value >> 24), (byte)(value >> 16), (byte)(value >> 8), (byte)value });
                        }
                        if (command == 152) Changed();
                        break;
                    case 162:
                        // Program 91 takes a calibration point, whose number follows.
                        if (d[0] == 91 && d.Length > 1) calibrationPoints.Add(d[1]);
                        r.AddRange(d);
                        break;
                    default:
                        status1 = 64;
                        break;
                }
            }
            catch (IndexOutOfRangeException)
            {
                status1 = 5;
                r.Clear();
            }
            catch (ArgumentException)
            {
                status1 = 5;
                r.Clear();
            }
            return r.ToArray();
        }
    }
}
