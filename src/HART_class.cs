/*
 * Drives a HART exchange over a serial port: ReadWait builds a master request frame, writes it
 * with optional RTS keying, then spins until one of two timers ends the reply, and Analize_data
 * checks and splits the bytes gathered by ReceiveData. The serial event thread and the caller
 * share InputBuf and the volatile isBusy flag, so the port must be open before ReadWait is called.
 * DecodeString and CodingString convert between text and the device's packed six-bit string
 * format. When Debug is set, frames are also logged to debug_logs.txt beside the executable.
 */
using System;
using System.Timers;
using System.IO;
using System.Reflection;
using System.IO.Ports;
using System.Windows.Forms;
using System.Collections.Generic;

namespace RotameterTools
{

    /// <summary>
    /// Holds one port and one request in flight at a time. ReadWait blocks its caller until the
    /// reply is complete or has timed out.
    /// </summary>
    public class HART_class

    {
        protected SerialPort serial = new SerialPort();
        protected string portName;
        protected int baudeRate;
        protected bool RTSena;
        protected bool isOpen = false;
        /// <summary>
        /// Volatile because ReadWait spins on it while timer threads clear it.
        /// </summary>
        protected volatile bool isBusy = false;
        protected bool isTimeout = false;
        /// <summary>
        /// Set by Analize_data on every parse: true only when the checksum matched.
        /// </summary>
        public bool isDone = false;
        protected bool debug = false;

        public string ReportString;
        public string OutString;

        public HART_SETTINGS HartSettings = default(HART_SETTINGS);

        /// <summary>
        /// Filled by ReceiveData on the serial event thread and read by ReadWait once isBusy drops.
        /// It is cleared at the start of each request, and each use holds its lock.
        /// </summary>
        List<byte> InputBuf = new List<byte>();
        static readonly bool isMono = Type.GetType("Mono.Runtime") != null;
        


        private System.Timers.Timer timer;
        private System.Timers.Timer timer_Start_receive;

        /// <summary>
        /// Defaults to five preamble bytes and polling address 0. The 1500 ms timer waits for the
        /// first reply byte. The 150 ms timer ends the frame after a quiet gap.
        /// </summary>
        public HART_class()
        {
            HartSettings.PreambuleCnt = 5;
            HartSettings.ShortAddres = 0;
            baudeRate = 1200;
            RTSena = true;
           
            timer_Start_receive = new System.Timers.Timer(1500);
            timer = new System.Timers.Timer(150);
        }
        public bool IsOpen
        {
            get { return isOpen; }
        }
        public bool IsBusy
        {
            get { return isBusy; }
        }
        public bool Debug
        {
            get { return debug; }
            set { debug = value; }

        }
        public bool RTS_ena
        {
            get { return RTSena; }
            set { RTSena = value; }
        }
        public int BaudeRate
        {
            get { return baudeRate; }
            set { baudeRate = value; }
        }

        /// <summary>
        /// Writes one timestamped line, creating the log file when it is missing and appending
        /// otherwise.
        /// </summary>
        private void LogWrite_Answer(string Type, string Text)
        {
            if (File.Exists(Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location) + "\\debug_logs.txt"))
            {
                StreamWriter log = File.AppendText(Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location) + "\\debug_logs.txt");
                log.WriteLine(DateTime.Now.ToString("HH:mm:ss:fff") + "  " + Type + ":  " + Text);
                log.Close();
            }
            else
            {
                StreamWriter log = new StreamWriter(Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location) + "\\debug_logs.txt");
                log.WriteLine(DateTime.Now.ToString("HH:mm:ss:fff") + "  " + Type + ":  " + Text);
                log.Close();
            }
        }
        /// <summary>
        /// Appends raw text with no timestamp. File.AppendText creates the file if it is absent.
        /// </summary>
        private void LogWrite_data(string Text)
        {
            StreamWriter log = File.AppendText(Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location) + "\\debug_logs.txt");
            log.Write(Text);
            log.Close();
        }

        /// <summary>
        /// Fixes the line at 1200 baud, odd parity and one stop bit, with blocking reads and
        /// writes. When RTS keying is on, RTS starts low so the modem is receiving.
        /// </summary>
        public void OpenPort(string PortName)
        {
            portName = PortName;
            serial.PortName = portName;
            serial.BaudRate = 1200;
            serial.Parity = Parity.Odd;
            serial.StopBits = StopBits.One;
            serial.ReadTimeout = -1;
            serial.WriteTimeout = -1;
            serial.Handshake = Handshake.None;

            if (RTSena)
            {
                serial.Handshake = Handshake.None;
                serial.RtsEnable = false;
            }
            serial.ReadBufferSize = 256;
            try
            {
                // Timer handlers are attached here and detached in ClosePort, so each OpenPort
                // should be matched by a ClosePort; a failed open calls it itself.
                timer.Elapsed += new ElapsedEventHandler(TimerTimeoutEvent);
                timer_Start_receive.Elapsed += new ElapsedEventHandler(TimerTimeoutStartReceiveEvent);
                timer_Start_receive.Stop();
                timer.Stop();

                if (debug)
                {
                    // A debug session starts with a fresh log.
                    if (File.Exists(Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location) + "\\debug_logs.txt"))
                    {
                        File.Delete(Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location) + "\\debug_logs.txt");
                    }
                    LogWrite_Answer("[  PORT_OPEN ]", "\r\n");
                }
                serial.DataReceived += (ReceiveData);
                serial.Open();
                isOpen = true;

            }
            catch (ArgumentOutOfRangeException ex)
            {
                // Only a rejected baud rate is retried, with 64. Other range errors just show a
                // message box and leave isOpen false.
                if (ex.ParamName == "baudRate")
                {
                    serial.BaudRate = 64;
                    serial.Open();
                    isOpen = true;
                }
                else
                {
                    MessageBox.Show("Параметры выходят за границы разрешенных.\r\n" + ex.Message, "Ошибка", MessageBoxButtons.OK, MessageBoxIcon.Stop);
                    ClosePort();
                }
            }
            catch (Exception)
            {
                MessageBox.Show("Неизветный или занятый порт", "Предупреждение", MessageBoxButtons.OK, MessageBoxIcon.Warning);
                ClosePort();

                
            }
        }

        /// <summary>
        /// Stops both timers before detaching handlers, so no timeout fires after the port is
        /// closed.
        /// </summary>
        public void ClosePort()
        {
    
            timer_Start_receive.Stop();
            timer_Start_receive.Elapsed -= new ElapsedEventHandler(TimerTimeoutStartReceiveEvent);
            
            timer.Stop();
            timer.Elapsed -= new ElapsedEventHandler(TimerTimeoutEvent);
            
            serial.DataReceived -= (ReceiveData);
            serial.Close();
            isOpen = false;

        }

        /// <summary>
        /// Each chunk of bytes restarts the 150 ms gap timer and cancels the first-byte timer. A
        /// reply therefore counts as finished 150 ms after its last byte arrives.
        /// </summary>
        private void ReceiveData(object sender, SerialDataReceivedEventArgs e)
        {
            int l = 0;


            timer.Stop();
            timer.Start();
            timer_Start_receive.Stop();



            try
            {
                // Reads exactly the bytes already buffered, so the blocking ReadTimeout of -1
                // never makes this wait.
                l = serial.BytesToRead;
                byte[] a = new byte[l];

                serial.Read(a, 0, l);
                lock (InputBuf)
                {
                    for (int i = 0; i < a.Length; i++)
                    {
                        InputBuf.Add(a[i]);
                    }
                }

            }
            catch (TimeoutException)
            {
                isTimeout = true;
                isBusy = false;
            }
        }

        /// <summary>
        /// Quiet gap after data: the frame is taken as complete and ReadWait's spin loop is
        /// released.
        /// </summary>
        private void TimerTimeoutEvent(Object sender, ElapsedEventArgs e)
        {
            timer.Stop();
            timer_Start_receive.Stop();
            isBusy = false;
        }

        /// <summary>
        /// No byte arrived within 1500 ms of sending. isTimeout is set and the wait is released
        /// with InputBuf still empty.
        /// </summary>
        private void TimerTimeoutStartReceiveEvent(Object sender, ElapsedEventArgs e)
        {
            timer_Start_receive.Stop();
            timer.Stop();
            isTimeout = true;
            isBusy = false;
        }


        /// <summary>
        /// The returned value has Status2 = 128 and isDone = false unless a valid reply was parsed.
        /// That default is also what comes back when the port is not open.
        /// </summary>
        public _INPUT_DATA ReadWait(byte CMD, byte[] Buff, bool Uniq_addr)
        {
            isBusy = true;
            _INPUT_DATA result;

            result.CMD = 0;
            result.DataSize = 0;
            result.Status1 = 0;
            result.Status2 = 128;
            result.InData = new byte[0];
            result.isDone = false;
            result.Check = false;
            

            isTimeout = false;
            List<byte> send_buffer = new List<byte>();
            lock (InputBuf) InputBuf.Clear();
            // The preamble of 0xFF bytes is not part of the checksum.
            for (int i = 0; i < HartSettings.PreambuleCnt; i++)
            {
                send_buffer.Add(0xFF);
            }

            // Delimiter 0x02 is a short frame with a one-byte polling address, with bit 7 set.
            // Delimiter 0x82 is a long frame with a five-byte unique address.
            if (HartSettings.formatConnect != _POLLING.All_device)
            {
                if (Uniq_addr)
                {
                    switch (HartSettings.formatConnect)
                    {
                        case _POLLING.Polling_addres:
                            send_buffer.Add(2);
                            send_buffer.Add((byte)(HartSettings.ShortAddres | 0x80));
                            break;

                        case _POLLING.Unique_addres:
                            send_buffer.Add(0x82);
                            // Only the low six bits of the manufacturer code are sent, with bit 7
                            // set.
                            send_buffer.Add((byte)(0x80 | (HartSettings.Manufacturer_code & 0x3F)));
                            send_buffer.Add(HartSettings.Device_type);
                            send_buffer.Add(HartSettings.Device_ID0);
                            send_buffer.Add(HartSettings.Device_ID1);
                            send_buffer.Add(HartSettings.Device_ID2);
                            break;
                    }
                }
                else
                {
                    send_buffer.Add(2);
                    send_buffer.Add((byte)(HartSettings.ShortAddres | 0x80));
                }
            }
            else
            {
                // Addressing all devices sends a long frame whose five address bytes are zero.
                send_buffer.Add(0x82);
                send_buffer.Add(0);
                send_buffer.Add(0);
                send_buffer.Add(0);
                send_buffer.Add(0);
                send_buffer.Add(0);
            }
            send_buffer.Add(CMD);
            // The byte count is cast to a byte, so a payload over 255 bytes would send a wrong
            // count.
            send_buffer.Add((byte)Buff.Length);
            for (int i = 0; i < Buff.Length; i++)
            {
                send_buffer.Add(Buff[i]);
            }

            byte CHECK = 0;

            // XOR runs from the delimiter through the last data byte. Example: short frame 02 80,
            // command 00, count 00 gives 02^80^00^00 = 0x82.
            for (int i = HartSettings.PreambuleCnt; i < send_buffer.Count; i++)
            {
                CHECK ^= send_buffer[i];
            }

            send_buffer.Add(CHECK);
            OutString = "TX: [ ";
            for (int i = 0; i < send_buffer.Count; i++)
            {

                OutString += $"{send_buffer[i]:X2} ";

            }
            OutString += " ]";
            // The value isn't used, but reading BytesToRead throws IOException when the port has
            // gone away, which ends the request before anything is written.
            int rx_size = isOpen ? serial.BytesToRead : 0;
            
            if (isOpen)
            {
                if (RTSena)
                {
                    // Raising RTS and waiting 5 ms keys the modem's carrier before the first byte.
                    serial.RtsEnable = true;
                    System.Threading.Thread.Sleep(5);
                }
                if (debug)
                {
                    string send_buffer_string = "Output_data :[ ";
                    for (int i = 0; i < send_buffer.Count; i++)
                    {

                        send_buffer_string += $"{send_buffer[i]:X2} ";

                    }
                    send_buffer_string += "]\n\r\n\r";
                    LogWrite_data(send_buffer_string);
                }
                serial.Write(send_buffer.ToArray(), 0, send_buffer.Count);
                // The first-byte timer starts right after the write, so the 1500 ms also covers
                // the RTS hold below.
                timer_Start_receive.Start();
                if (RTSena)
                {
                    // At 1200 baud an 11-bit character takes about 9.2 ms, so 10 ms per byte keeps
                    // RTS high until the frame has left. Example: 5 preamble bytes plus 02 80 00
                    // 00 and the checksum make 10 bytes, so RTS is held for 100 ms.
                    int tx_end_time = (send_buffer.Count * 10);
                    System.Threading.Thread.Sleep(tx_end_time);
                    serial.RtsEnable = false;
                }

                while (isBusy)
                {
                    // Mono never raises DataReceived, so the bytes already waiting are passed on
                    // here; the gap timer then ends the frame as the event would.
                    if (isMono && serial.BytesToRead > 0) ReceiveData(serial, null);
                }

                lock (InputBuf) result = Analize_data(InputBuf.ToArray());
                
            }
            
            return result;
        }

        /// <summary>
        /// Always returns a result. Check and isDone are true only when the checksum over the
        /// located frame is zero, and any index error is caught and reported as a failed parse.
        /// </summary>
        private _INPUT_DATA Analize_data(byte[] data)
        {
            _INPUT_DATA result;
            result.CMD = 0;
            result.DataSize = 0;
            result.InData = new byte[0];
            result.Status1 = 0;
            result.Status2 = 128;
            result.isDone = false;
            result.Check = false;

            int delimiter_index = 0;
            int i = 0;
            List<byte> payload = new List<byte>();


            byte CHECK;


            // Finds the first byte whose low three bits are 6 and that follows two 0xFF bytes: the
            // reply delimiter 0x06 or 0x86. delimiter_index holds its index, and stays 0 if none is
            // found.
            for (i = 2; i < data.Length; i++)
            {
                if (((data[i] & 0x07) == 0x06) & (data[i - 1] == 0xFF) & (data[i - 2] == 0xFF))
                {
                    delimiter_index = i;
                    break;
                }
            }


            CHECK = 0x00;
            try
            {
                byte delimiter = data[delimiter_index];
                byte byte_count = data[delimiter_index + 3];
                // Short reply layout: delimiter, address, command, count, then count bytes, then
                // the checksum. So check_index = start + 5 + count is one past the checksum.
                // Example: 06 80 00 02 S1 S2 CK gives count 2 and check_index = start + 7.
                int check_index = delimiter_index + 5 + byte_count;
                // Bit 7 of the delimiter means a five-byte address, which moves the count to start
                // + 7 and the end to start + 9 + count.
                if ((delimiter & 0x80) == 0x80)
                {
                    byte_count = data[delimiter_index + 7];
                    check_index = delimiter_index + 9 + byte_count;
                }

                if (check_index <= data.Length)
                {
                    // The checksum byte is included, so a valid frame XORs to zero.
                    for (i = delimiter_index; i < check_index; i++)
                    {
                        CHECK ^= data[i];
                    }
                }
                else
                {
                    // A reply shorter than its count claims is forced to fail the check.
                    CHECK = 0xFF;
                }


                ReportString = "RX: [ ";
                for (i = 0; i < data.Length; i++)
                {
                    ReportString += $"{data[i]:X2} ";
                }
                ReportString += " ] ";
                if (debug)
                {
                    string read_buffer_string = "Input_data :[ ";
                    for (i = 0; i < data.Length; i++)
                    {
                        read_buffer_string = read_buffer_string + data[i].ToString("X2") + " ";
                    }
                    read_buffer_string += "]\n";
                    read_buffer_string += "PreambleCnt = ";
                    read_buffer_string += delimiter_index.ToString();
                    read_buffer_string += " \n";
                    read_buffer_string += "CheckSum = ";
                    read_buffer_string += CHECK.ToString("X2");
                    read_buffer_string += " \n";
                    LogWrite_data(read_buffer_string);
                }

                if (CHECK == 0)
                {
                    if (debug)
                    {
                        LogWrite_data("Done" + "\r\n" + "\r\n");
                    }
                    var form = _POLLING.Polling_addres;
                    if ((data[delimiter_index] & 0x80) == 0x80)
                    {
                        form = _POLLING.Unique_addres;
                    }
                    result.Check = true;
                    if (form == _POLLING.Polling_addres)
                    {
                        // The count includes the two status bytes, so DataSize counts them while
                        // InData starts after them. InData runs up to, but not including, the last
                        // received byte.
                        for (i = delimiter_index + 6; i < data.Length - 1; i++)
                        {
                            payload.Add(data[i]);
                        }

                        result.CMD = data[delimiter_index + 2];
                        result.DataSize = data[delimiter_index + 3];
                        result.Status1 = data[delimiter_index + 4];
                        result.Status2 = data[delimiter_index + 5];
                        result.InData = payload.ToArray();
                        result.isDone = true;
                        isDone = true;
                    }
                    else
                    {
                        // The long-frame fields sit four bytes further along, behind the five-byte
                        // address.
                        for (i = delimiter_index + 10; i < data.Length - 1; i++)
                        {
                            payload.Add(data[i]);
                        }
                        result.CMD = data[delimiter_index + 6];
                        result.DataSize = data[delimiter_index + 7];
                        result.Status1 = data[delimiter_index + 8];
                        result.Status2 = data[delimiter_index + 9];
                        result.InData = payload.ToArray();
                        result.isDone = true;
                        isDone = true;
                    }

                    return result;
                }
                else
                {
                    if (debug)
                    {
                        LogWrite_data("Error" + "\r\n" + "\r\n");
                    }
                    isDone = false;
                    return result;
                }
            }
            catch
            {
                isDone = false;
                return result;
            }


        }



        /// <summary>
        /// Unpacks every 3 bytes into four 6-bit codes. Codes 0 to 31 get 64 added and codes 32 to
        /// 63 are kept. Bytes beyond a multiple of three are dropped, and fewer than three bytes
        /// give an empty string. Example: 04 10 41 yields codes 1,1,1,1, which becomes "AAAA".
        /// </summary>
        public string DecodeString(byte[] data)
        {
            List<char> array_c = new List<char>();
            byte chr = 0;

            if (data.Length < 3)
            {
                return "";
            }

            int Len_arr = data.Length - (data.Length % 3);

            for (int i = 0; i < Len_arr - 2; i += 3)
            {
                chr = (byte)((data[i] >> 2) & 0x3F);
                if (chr < 32)
                {
                    chr += 64;
                    array_c.Add((char)chr);
                }
                else
                {
                    array_c.Add((char)chr);
                }

                // Masking with 0x3F keeps only bits 4 to 5 from the first byte's low two bits,
                // joined with the second byte's top four bits.
                chr = (byte)(((data[i] << 4) & 0x3F) | ((data[i + 1] >> 4) & 0x3F));
                if (chr < 32)
                {
                    chr += 64;
                    array_c.Add((char)chr);
                }
                else
                {
                    array_c.Add((char)chr);
                }

                chr = (byte)(((data[i + 1] << 2) & 0x3F) | ((data[i + 2] >> 6) & 0x3F));
                if (chr < 32)
                {
                    chr += 64;
                    array_c.Add((char)chr);
                }
                else
                {
                    array_c.Add((char)chr);
                }

                chr = (byte)(data[i + 2] & 0x3F);
                if (chr < 32)
                {
                    chr += 64;
                    array_c.Add((char)chr);
                }
                else
                {
                    array_c.Add((char)chr);
                }
            }
            return new string(array_c.ToArray());
        }

        /// <summary>
        /// Packs the low six bits of each character, four characters into three bytes, which
        /// reverses DecodeString.
        /// </summary>
        public byte[] CodingString(string Msg)
        {
            char[] array_c = Msg.ToCharArray();
            // This always equals 3 bytes per started group of four characters. Example: 5
            // characters give 15/4 + 15%4 = 3 + 3 = 6, and 8 give 6 + 0 = 6.
            int size_arr = ((array_c.Length * 3) / 4) + ((array_c.Length * 3) % 4);
            byte[] array_b = new byte[size_arr];

            for (int i = 0, j = 0; j < array_c.Length; j += 4)
            {
                byte d_i = (byte)array_c[j];

                array_b[i] = (byte)((d_i & 0x3F) << 2); // 1

                if (j + 1 < array_c.Length)
                    d_i = (byte)array_c[j + 1];
                else d_i = 0x20; // пустота: пробел, как в HART packed ASCII
                array_b[i] |= (byte)((d_i & 0x30) >> 4);//7 d1:2 ->1:0 
                array_b[i + 1] |= (byte)((d_i & 0x0F) << 4);//1 d1:2 ->2:3

                if (j + 2 < array_c.Length)
                    d_i = (byte)array_c[j + 2];
                else d_i = 0x20;
                array_b[i + 1] |= (byte)((d_i & 0x3C) >> 2);//1 d1:2 ->3:5
                array_b[i + 2] |= (byte)((d_i << 6) & 0xFF);//2 d1:2 ->6:7

                if (j + 3 < array_c.Length)
                    d_i = (byte)array_c[j + 3];
                else d_i = 0x20;
                array_b[i + 2] |= (byte)(d_i & 0x3F);//2 d1:2 ->0:5

                // Each group of four characters uses exactly three output bytes.
                i += 3;
            }

            return array_b;
        }


    }
}
