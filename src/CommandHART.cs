/*
 * Wraps individual HART commands for the transmitter. Each method packs a request payload from
 * values held in main.deviceData, sends it through HART_CMD_Transmitt with the command number, and
 * on a completed reply whose Status1 is zero copies the device's echoed or read values back into
 * deviceData. Multi-byte values travel most significant byte first, so floats and integers are
 * byte-reversed around BitConverter, which lays them out least significant byte first on a
 * little-endian host. After most accepted replies, Status2 goes to UpdateDeviceStatus through
 * main.Invoke, so that UI update runs on the thread that owns the form. Write methods take their
 * input from deviceData, so callers set the value there first and read the device-confirmed value
 * back afterwards.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data;
using System.IO.Ports;
using System.Text;
using System.Windows.Forms;
using System.Xml.Serialization;
using WeifenLuo.WinFormsUI.Docking;

namespace RotameterTools
{
    /// <summary>
    /// Holds no state besides the form reference. Every command reads and writes the shared
    /// parameter store reached through main.deviceData, so the order in which callers issue reads
    /// and writes decides what the store finally holds.
    /// </summary>
    public class CommandHART
    {
        /// <summary>
        /// Form whose deviceData carries the transport and the parameter store, and whose Invoke
        /// and UpdateDeviceStatus are used after replies; set once by the constructor.
        /// </summary>
        private MainForm main;
        /// <summary>
        /// Stores the form; every command dereferences main.deviceData, so that object must exist
        /// before any command is called.
        /// </summary>
        public CommandHART(MainForm Main)
        {
            main = Main;
        }

        #region Commanden Dynamic Variable

        /// <summary>
        /// Reads the four device-variable indexes mapped to the dynamic slots; reply bytes 0 to 3
        /// go to slots 0 to 3 in order. Unlike most commands here it does not refresh the device
        /// status.
        /// </summary>
        public void Command_50_Read_Dynamic_Var_Assigments()
        {
            var data_to_write = new byte[0];
            var indat = main.deviceData.HART_CMD_Transmitt(50, data_to_write);
            // The non-short-circuit & evaluates Status1 even when isDone is false; only a finished
            // reply with a zero first status byte is taken.
            if (indat.isDone & indat.Status1 == 0)
            {
                main.deviceData.Set_DevVar_index(0, indat.InData[0]);
                main.deviceData.Set_DevVar_index(1, indat.InData[1]);
                main.deviceData.Set_DevVar_index(2, indat.InData[2]);
                main.deviceData.Set_DevVar_index(3, indat.InData[3]);
            }
        }


        /// <summary>
        /// Sends the four slot assignments currently held in deviceData and stores back whatever
        /// indexes the device echoes, so the store ends up with the assignments the device returned
        /// rather than the requested ones.
        /// </summary>
        public void Command_51_Write_Dynamic_Var_Assigments()
        {
            var sendData = new byte[4];
            sendData[0] = main.deviceData.Get_DevVar_index(0);
            sendData[1] = main.deviceData.Get_DevVar_index(1);
            sendData[2] = main.deviceData.Get_DevVar_index(2);
            sendData[3] = main.deviceData.Get_DevVar_index(3);
            var indat = main.deviceData.HART_CMD_Transmitt(51, sendData);
            if (indat.isDone & indat.Status1 == 0)
            {
                main.deviceData.Set_DevVar_index(0, indat.InData[0]);
                main.deviceData.Set_DevVar_index(1, indat.InData[1]);
                main.deviceData.Set_DevVar_index(2, indat.InData[2]);
                main.deviceData.Set_DevVar_index(3, indat.InData[3]);
                // Invoke runs the status refresh on the form's UI thread and blocks until it has
                // finished.
                main.Invoke(new EventHandler(delegate
                {
                    main.UpdateDeviceStatus(indat.Status2);
                }));
            }

        }


        /// <summary>
        /// Sends the variable index followed by the unit code already placed in deviceData for that
        /// index.
        /// </summary>
        public void Command_53_Write_DEVICE_VAR_UNITS(byte var_indx)
        {
            var sendData = new byte[2];
            sendData[0] = var_indx;
            sendData[1] = main.deviceData.Get_DevVar_unitCode(var_indx);

            var indat = main.deviceData.HART_CMD_Transmitt(53, sendData);
            if (indat.isDone & indat.Status1 == 0)
            {
                // The index comes from the reply, not from var_indx, so the echoed unit lands on
                // whichever variable the device names.
                main.deviceData.Set_DevVar_unitCode(indat.InData[0], indat.InData[1]);
                main.Invoke(new EventHandler(delegate
                {
                    main.UpdateDeviceStatus(indat.Status2);
                }));
            }
        }


        /// <summary>
        /// Reads limits and damping of one device variable. Reply layout: byte 0 index, bytes 1-3 a
        /// 24-bit serial number, byte 4 unit code, then four big-endian floats at 5-8 upper limit,
        /// 9-12 lower limit, 13-16 damping and 17-20 minimal damping.
        /// </summary>
        public void Command_54_ReadDeviceVarInfo(byte var_indx)
        {
            var sendData = new byte[1];
            sendData[0] = var_indx;

            var indat = main.deviceData.HART_CMD_Transmitt(54, sendData);
            if (indat.isDone & indat.Status1 == 0)
            {
                var databyte = new byte[4];
                var tmp_indx = indat.InData[0];
                // The serial number has only three bytes, so the top byte of the little-endian
                // buffer is cleared; reply bytes 0x01 0x02 0x03 give 0x010203.
                databyte[3] = 0x00;
                databyte[2] = indat.InData[1];
                databyte[1] = indat.InData[2];
                databyte[0] = indat.InData[3];
                // SerialNumber is also written by Command_0 and Command_14, so whichever of these
                // succeeds last decides its value.
                main.deviceData.generic_device_params.SerialNumber = BitConverter.ToUInt32(databyte, 0);
                main.deviceData.Set_DevVar_unitCode(tmp_indx, indat.InData[4]);
                // The same buffer is reused for each float; all four bytes are overwritten each
                // time, including the byte cleared for the serial number.
                databyte[3] = indat.InData[5];
                databyte[2] = indat.InData[6];
                databyte[1] = indat.InData[7];
                databyte[0] = indat.InData[8];
                // Limits are stored under the index the reply carries, not the one requested.
                main.deviceData.generic_device_params.DevVar_UpperLimit[tmp_indx] = BitConverter.ToSingle(databyte, 0);
                databyte[3] = indat.InData[9];
                databyte[2] = indat.InData[10];
                databyte[1] = indat.InData[11];
                databyte[0] = indat.InData[12];
                main.deviceData.generic_device_params.DevVar_LowerLimit[tmp_indx] = BitConverter.ToSingle(databyte, 0);
                databyte[3] = indat.InData[13];
                databyte[2] = indat.InData[14];
                databyte[1] = indat.InData[15];
                databyte[0] = indat.InData[16];
                // Damping goes through Set_DevVar_dempfing while the limits are written straight
                // into the arrays of generic_device_params.
                main.deviceData.Set_DevVar_dempfing(tmp_indx, BitConverter.ToSingle(databyte, 0));
                databyte[3] = indat.InData[17];
                databyte[2] = indat.InData[18];
                databyte[1] = indat.InData[19];
                databyte[0] = indat.InData[20];
                main.deviceData.generic_device_params.DevVar_MinimalDempfLimit[tmp_indx] = BitConverter.ToSingle(databyte, 0);
                main.Invoke(new EventHandler(delegate
                {
                    main.UpdateDeviceStatus(indat.Status2);
                }));

            }
        }


        /// <summary>
        /// Writes the damping held in deviceData for var_indx as an index byte followed by a
        /// big-endian float, then stores the echoed damping under the index the reply names.
        /// </summary>
        public void Command_55_Write_DEVICE_VAR_DUMPING_VALUE(byte var_indx)
        {
            var sendData = new byte[5];
            sendData[0] = var_indx;
            // BitConverter yields the float least significant byte first, so bytes 3 down to 0 are
            // copied to put the most significant byte on the wire first.
            var databyte = BitConverter.GetBytes(main.deviceData.Get_DevVar_dempfing(var_indx));
            sendData[1] = databyte[3];
            sendData[2] = databyte[2];
            sendData[3] = databyte[1];
            sendData[4] = databyte[0];
            var indat = main.deviceData.HART_CMD_Transmitt(55, sendData);
            if (indat.isDone & indat.Status1 == 0)
            {
                databyte = new byte[4];
                databyte[3] = indat.InData[1];
                databyte[2] = indat.InData[2];
                databyte[1] = indat.InData[3];
                databyte[0] = indat.InData[4];
                // Reply byte 0 selects the variable and bytes 1-4 hold the damping, mirroring the
                // request layout.
                main.deviceData.Set_DevVar_dempfing(indat.InData[0], BitConverter.ToSingle(databyte, 0));
                main.Invoke(new EventHandler(delegate
                {
                    main.UpdateDeviceStatus(indat.Status2);
                }));
            }
        }
        #endregion

        #region Commanden CurrentLoop

        /// <summary>
        /// Asks the device to fix its loop current at the given value and returns the current the
        /// device reports back. Returns -1 when the reply is not completed with a zero Status1 or
        /// is too short to decode.
        /// </summary>
        public float Command_40_Set_FIXED_CurrentLoop(float current)
        {
            float curr = -1;
            var sendData = new byte[4];
            var databyte = BitConverter.GetBytes(current);
            sendData[0] = databyte[3];
            sendData[1] = databyte[2];
            sendData[2] = databyte[1];
            sendData[3] = databyte[0];
            var indat = main.deviceData.HART_CMD_Transmitt(40, sendData);
            if (indat.isDone & indat.Status1 == 0)
            {
                // A reply shorter than four bytes throws on indexing; the empty catch leaves curr
                // at -1.
                try
                {
                    databyte = new byte[4];
                    databyte[3] = indat.InData[0];
                    databyte[2] = indat.InData[1];
                    databyte[1] = indat.InData[2];
                    databyte[0] = indat.InData[3];
                    curr = BitConverter.ToSingle(databyte, 0);
                }
                catch { }
            }
            // The status refresh runs even when the command was not accepted, using whatever
            // Status2 the reply holds.
            main.Invoke(new EventHandler(delegate
            {
                main.UpdateDeviceStatus(indat.Status2);
            }));
            return curr;
        }

        /// <summary>
        /// Same exchange as Command_40 under command 45: sends the float big-endian and returns the
        /// echoed value, or -1.
        /// </summary>
        public float Command_45_Trim_LoopCurrent_Zero(float current)
        {
            float curr = -1;
            var sendData = new byte[4];
            var databyte = BitConverter.GetBytes(current);
            sendData[0] = databyte[3];
            sendData[1] = databyte[2];
            sendData[2] = databyte[1];
            sendData[3] = databyte[0];
            var indat = main.deviceData.HART_CMD_Transmitt(45, sendData);
            if (indat.isDone & indat.Status1 == 0)
            {
                try
                {
                    databyte = new byte[4];
                    databyte[3] = indat.InData[0];
                    databyte[2] = indat.InData[1];
                    databyte[1] = indat.InData[2];
                    databyte[0] = indat.InData[3];
                    curr = BitConverter.ToSingle(databyte, 0);
                }
                catch { }
            }
            main.Invoke(new EventHandler(delegate
            {
                main.UpdateDeviceStatus(indat.Status2);
            }));
            return curr;
        }

        /// <summary>
        /// Same exchange as Command_40 and Command_45 under command 46, returning the echoed float
        /// or -1.
        /// </summary>
        public float Command_46_Trim_LoopCurrent_Gain(float current)
        {
            float curr = -1;
            var sendData = new byte[4];
            var databyte = BitConverter.GetBytes(current);
            sendData[0] = databyte[3];
            sendData[1] = databyte[2];
            sendData[2] = databyte[1];
            sendData[3] = databyte[0];
            var indat = main.deviceData.HART_CMD_Transmitt(46, sendData);
            if (indat.isDone & indat.Status1 == 0)
            {
                try
                {
                    databyte = new byte[4];
                    databyte[3] = indat.InData[0];
                    databyte[2] = indat.InData[1];
                    databyte[1] = indat.InData[2];
                    databyte[0] = indat.InData[3];
                    curr = BitConverter.ToSingle(databyte, 0);
                }
                catch { }
            }
            main.Invoke(new EventHandler(delegate
            {
                main.UpdateDeviceStatus(indat.Status2);
            }));
            return curr;
        }

        /// <summary>
        /// Sends the low three bytes of MSA_status least significant first, as BitConverter gives
        /// them, and rebuilds a 24-bit result from the first three reply bytes in the same order.
        /// For MSA_status 0x00ABCDEF the payload is EF CD AB. Returns 0 when the reply is not
        /// accepted or too short.
        /// </summary>
        public UInt32 Command_48_Read_Additional_Device_Status(UInt32 MSA_status)
        {
            UInt32 stat = 0;
            var sendData = new byte[3];
            var databyte = BitConverter.GetBytes(MSA_status);
            sendData[0] = databyte[0];
            sendData[1] = databyte[1];
            sendData[2] = databyte[2];
            var indat = main.deviceData.HART_CMD_Transmitt(48, sendData);
            if (indat.isDone & indat.Status1 == 0)
            {
                try
                {
                    databyte = new byte[4];
                    databyte[0] = indat.InData[0];
                    databyte[1] = indat.InData[1];
                    databyte[2] = indat.InData[2];
                    // The fourth byte is cleared so the result never exceeds 24 bits.
                    databyte[3] = 0x00;
                    stat = BitConverter.ToUInt32(databyte, 0);
                }
                catch { }
                // Here the status refresh runs only on an accepted reply, unlike the loop-current
                // commands above.
                main.Invoke(new EventHandler(delegate
                {
                    main.UpdateDeviceStatus(indat.Status2);
                }));
            }
            return stat;
        }

        #endregion

        /// <summary>
        /// Writes PV_Dempfing as a big-endian float and replaces it with the value the device
        /// echoes, so the store holds the device's value rather than the requested one.
        /// </summary>
        public void Command_34_Write_PV_DUMPING_VALUE()
        {
            var sendData = new byte[4];
            var databyte = BitConverter.GetBytes(main.deviceData.generic_device_params.PV_Dempfing);
            sendData[0] = databyte[3];
            sendData[1] = databyte[2];
            sendData[2] = databyte[1];
            sendData[3] = databyte[0];
            var indat = main.deviceData.HART_CMD_Transmitt(34, sendData);
            if (indat.isDone & indat.Status1 == 0)
            {
                databyte = new byte[4];
                databyte[3] = indat.InData[0];
                databyte[2] = indat.InData[1];
                databyte[1] = indat.InData[2];
                databyte[0] = indat.InData[3];
                main.deviceData.generic_device_params.PV_Dempfing = BitConverter.ToSingle(databyte, 0);
                main.Invoke(new EventHandler(delegate
                {
                    main.UpdateDeviceStatus(indat.Status2);
                }));
            }
        }

        /// <summary>
        /// The payload is 9 bytes: the PV unit code, then upper range and lower range as big-endian
        /// floats. The reply in the same layout overwrites all three stored values.
        /// </summary>
        public void Command_35_Write_PV_RANGE_VALUE()
        {
            var sendData = new byte[9];
            sendData[0] = main.deviceData.generic_device_params.PV_unit_code;
            var databyte = BitConverter.GetBytes(main.deviceData.generic_device_params.PV_UpperRange);
            sendData[1] = databyte[3];
            sendData[2] = databyte[2];
            sendData[3] = databyte[1];
            sendData[4] = databyte[0];
            databyte = BitConverter.GetBytes(main.deviceData.generic_device_params.PV_LowerRange);
            sendData[5] = databyte[3];
            sendData[6] = databyte[2];
            sendData[7] = databyte[1];
            sendData[8] = databyte[0];

            // Reply byte 0 is the unit code, bytes 1-4 the upper range and bytes 5-8 the lower
            // range.
            var indat = main.deviceData.HART_CMD_Transmitt(35, sendData);
            if (indat.isDone & indat.Status1 == 0)
            {
                main.deviceData.generic_device_params.PV_unit_code = indat.InData[0];
                databyte = new byte[4];
                databyte[3] = indat.InData[1];
                databyte[2] = indat.InData[2];
                databyte[1] = indat.InData[3];
                databyte[0] = indat.InData[4];
                main.deviceData.generic_device_params.PV_UpperRange = BitConverter.ToSingle(databyte, 0);
                databyte[3] = indat.InData[5];
                databyte[2] = indat.InData[6];
                databyte[1] = indat.InData[7];
                databyte[0] = indat.InData[8];
                main.deviceData.generic_device_params.PV_LowerRange = BitConverter.ToSingle(databyte, 0);
                main.Invoke(new EventHandler(delegate
                {
                    main.UpdateDeviceStatus(indat.Status2);
                }));
            }
        }

        /// <summary>
        /// Sends an empty request and returns true when the device accepted it; neither the store
        /// nor the status display changes.
        /// </summary>
        public bool Command_36_Set_PV_Upper_Range()
        {
            var buff = new byte[0];
            var indat = main.deviceData.HART_CMD_Transmitt(36, buff);
            return indat.isDone & indat.Status1 == 0;
        }

        /// <summary>
        /// Same pattern as Command_36 under command 37: empty payload, true when the device
        /// accepted it.
        /// </summary>
        public bool Command_37_Set_PV_Lower_Range()
        {
            var buff = new byte[0];
            var indat = main.deviceData.HART_CMD_Transmitt(37, buff);
            return indat.isDone & indat.Status1 == 0;
        }

        /// <summary>
        /// Runs command 38 twice: first with two zero bytes, then, if that is accepted, again with
        /// the two bytes the device returned, so the second request carries the device's own reply
        /// back to it. Nothing is stored and no status refresh follows.
        /// </summary>
        public void Command_38_ResetConfigurationFlag()
        {
            var buff = new byte[2];
            buff[0] = 0x00;
            buff[1] = 0x00;
            var indat = main.deviceData.HART_CMD_Transmitt(38, buff);
            if (indat.isDone & indat.Status1 == 0)
            {
                buff[0] = indat.InData[0];
                buff[1] = indat.InData[1];
                indat = main.deviceData.HART_CMD_Transmitt(38, buff);
            }
        }

        /// <summary>
        /// Packs tag, description and date into a 23-byte request: bytes 0-5 encoded tag, 6-17
        /// encoded description, 18 day, 19 month, 20 year offset; bytes 21 and 22 stay zero. The
        /// reply, read in the same layout, replaces TAG, DESCRIPTION and date.
        /// </summary>
        public void Command_18_Write_TAG_DESCR_DATE()
        {
            // Both strings are upper-cased before CodingString encodes them.
            var Tag = main.deviceData.hart.CodingString(main.deviceData.generic_device_params.TAG.ToUpper());
            var Description = main.deviceData.hart.CodingString(main.deviceData.generic_device_params.DESCRIPTION.ToUpper());
            // The fill buffers start with a repeated three-byte pattern; encoded text overwrites
            // them from the front, and slots the text doesn't reach keep the pattern.
            var TS2 = new byte[] { 0x82, 0x08, 0x20, 0x82, 0x08, 0x20 };
            var DS2 = new byte[] { 0x82, 0x08, 0x20, 0x82, 0x08, 0x20, 0x82, 0x08, 0x20, 0x82, 0x08, 0x20 };
            // Copies at most the buffer length: a shorter encoding fills only its own bytes, a
            // longer one is cut to 6 bytes for the tag and 12 for the description.
            if (Tag.Length < TS2.Length)
            {
                for (int i = 0; i < Tag.Length; i++)
                    TS2[i] = Tag[i];
            }
            else
            {
                for (int i = 0; i < TS2.Length; i++)
                    TS2[i] = Tag[i];
            }
            if (Description.Length < DS2.Length)
            {
                for (int i = 0; i < Description.Length; i++)
                    DS2[i] = Description[i];
            }
            else
            {
                for (int i = 0; i < DS2.Length; i++)
                    DS2[i] = Description[i];
            }
            var buff = new byte[23];
            for (int i = 0; i < 6; i++)
                buff[i] = TS2[i];
            for (int i = 0; i < 12; i++)
                buff[i + 6] = DS2[i];
            buff[18] = (byte)main.deviceData.generic_device_params.date.Day;
            buff[19] = (byte)main.deviceData.generic_device_params.date.Month;
            // Subtracting 2000 and adding 100 equals subtracting 1900, the same base the reply
            // decoding adds back; the cast to byte keeps only the low eight bits.
            buff[20] = (byte)(main.deviceData.generic_device_params.date.Year - 2000 + 100);
            var indat = main.deviceData.HART_CMD_Transmitt(18, buff);
            if (indat.isDone & indat.Status1 == 0)
            {
                var rTag = new byte[6];
                var rDes = new byte[12];
                var rDate = new byte[3];
                for (int i = 0; i < 6; i++)
                    rTag[i] = indat.InData[i];
                for (int i = 0; i < 12; i++)
                    rDes[i] = indat.InData[i + 6];
                for (int i = 0; i < 3; i++)
                    rDate[i] = indat.InData[i + 18];
                // The date is rebuilt as year byte plus 1900, then month and day from the next
                // bytes.
                var newdate = new DateTime(rDate[2] + 1900, rDate[1], rDate[0]);
                // Tag, description and date all come from the reply, so the store holds what the
                // device returned, decoded by DecodeString.
                main.deviceData.generic_device_params.TAG = main.deviceData.hart.DecodeString(rTag);
                main.deviceData.generic_device_params.DESCRIPTION = main.deviceData.hart.DecodeString(rDes);
                main.deviceData.generic_device_params.date = newdate;
                main.Invoke(new EventHandler(delegate
                {
                    main.UpdateDeviceStatus(indat.Status2);
                }));
            }
        }

        /// <summary>
        /// Sends AssemblyNumber as three bytes, most significant first, and replaces it with the
        /// 24-bit value in the reply; AssemblyNumber 0x00123456 is sent as 12 34 56.
        /// </summary>
        public void Command_19_Write_AssemblyNum()
        {
            var sendData = new byte[3];
            var databyte = BitConverter.GetBytes(main.deviceData.generic_device_params.AssemblyNumber);
            sendData[2] = databyte[0];
            sendData[1] = databyte[1];
            // Only the low three bytes are sent; any bits above 24 are dropped.
            sendData[0] = databyte[2];

            var indat = main.deviceData.HART_CMD_Transmitt(19, sendData);
            if (indat.isDone & indat.Status1 == 0)
            {
                // A reply shorter than three bytes throws on indexing and is swallowed, leaving
                // AssemblyNumber unchanged, while the status refresh still follows.
                try
                {
                    databyte = new byte[4];
                    databyte[3] = 0x00;
                    databyte[2] = indat.InData[0];
                    databyte[1] = indat.InData[1];
                    databyte[0] = indat.InData[2];
                    main.deviceData.generic_device_params.AssemblyNumber = BitConverter.ToUInt32(databyte, 0);
                }
                catch { }
                main.Invoke(new EventHandler(delegate
                {
                    main.UpdateDeviceStatus(indat.Status2);
                }));
            }
        }

        /// <summary>
        /// Encodes MESSAGE into a 24-byte buffer pre-filled with the same three-byte pattern as tag
        /// and description, truncating longer encodings, and sends it as command 17. Unlike
        /// Command_18, the text is not upper-cased first.
        /// </summary>
        public void Command_17_Write_Message()
        {
            var TS2 = new byte[] { 0x82, 0x08, 0x20, 0x82, 0x08, 0x20,
            0x82, 0x08, 0x20, 0x82, 0x08, 0x20,
            0x82, 0x08, 0x20, 0x82, 0x08, 0x20,
            0x82, 0x08, 0x20, 0x82, 0x08, 0x20 };
            var tmp = main.deviceData.hart.CodingString(main.deviceData.generic_device_params.MESSAGE);
            if (tmp.Length < TS2.Length)
            {
                for (int i = 0; i < tmp.Length; i++)
                    TS2[i] = tmp[i];
            }
            else
            {
                for (int i = 0; i < TS2.Length; i++)
                    TS2[i] = tmp[i];
            }
            var indat = main.deviceData.HART_CMD_Transmitt(17, TS2);
            if (indat.isDone & indat.Status1 == 0)
            {
                // The whole reply payload is decoded, not a fixed 24-byte slice as in Command_12.
                main.deviceData.generic_device_params.MESSAGE = main.deviceData.hart.DecodeString(indat.InData);
                main.Invoke(new EventHandler(delegate
                {
                    main.UpdateDeviceStatus(indat.Status2);
                }));
            }
        }

        /// <summary>
        /// Reads the 24-bit assembly number from reply bytes 0-2, most significant first; bytes
        /// 0x00 0x01 0x02 give 0x000102.
        /// </summary>
        public void Command_16_ReadAssemblyNum()
        {
            var buff = new byte[0];
            var indat = main.deviceData.HART_CMD_Transmitt(16, buff);
            if (indat.isDone & indat.Status1 == 0)
            {
                var data = new byte[4];

                data[3] = 0x00;
                data[2] = indat.InData[0];
                data[1] = indat.InData[1];
                data[0] = indat.InData[2];
                main.deviceData.generic_device_params.AssemblyNumber = BitConverter.ToUInt32(data, 0);
                main.Invoke(new EventHandler(delegate
                {
                    main.UpdateDeviceStatus(indat.Status2);
                }));
            }
        }

        /// <summary>
        /// Reply layout used here: byte 0 alarm code, byte 2 PV unit code, then upper range at 3-6,
        /// lower range at 7-10 and damping at 11-14 as big-endian floats. Byte 1 and anything after
        /// byte 14 are not read.
        /// </summary>
        public void Command_15_ReadDeviceInfo()
        {
            var buff = new byte[0];
            var indat = main.deviceData.HART_CMD_Transmitt(15, buff);
            if (indat.isDone & indat.Status1 == 0)
            {
                var data = new byte[4];

                main.deviceData.generic_device_params.AlarmCode = indat.InData[0];

                main.deviceData.generic_device_params.PV_unit_code = indat.InData[2];
                data[3] = indat.InData[3];
                data[2] = indat.InData[4];
                data[1] = indat.InData[5];
                data[0] = indat.InData[6];

                main.deviceData.generic_device_params.PV_UpperRange = BitConverter.ToSingle(data, 0);
                data[3] = indat.InData[7];
                data[2] = indat.InData[8];
                data[1] = indat.InData[9];
                data[0] = indat.InData[10];
                main.deviceData.generic_device_params.PV_LowerRange = BitConverter.ToSingle(data, 0);
                data[3] = indat.InData[11];
                data[2] = indat.InData[12];
                data[1] = indat.InData[13];
                data[0] = indat.InData[14];
                main.deviceData.generic_device_params.PV_Dempfing = BitConverter.ToSingle(data, 0);
                main.Invoke(new EventHandler(delegate
                {
                    main.UpdateDeviceStatus(indat.Status2);
                }));
            }
        }

        /// <summary>
        /// Reads sensor data for device variable 0: a 24-bit serial number from bytes 0-2, a unit
        /// code at byte 3, then upper limit, lower limit and minimal damping as big-endian floats
        /// at 4-7, 8-11 and 12-15.
        /// </summary>
        public void Command_14_ReadSensorInfo()
        {
            var buff = new byte[0];
            var indat = main.deviceData.HART_CMD_Transmitt(14, buff);
            if (indat.isDone & indat.Status1 == 0)
            {
                var data = new byte[4];
                data[3] = 0x00;
                data[2] = indat.InData[0];
                data[1] = indat.InData[1];
                data[0] = indat.InData[2];
                main.deviceData.generic_device_params.SerialNumber = BitConverter.ToUInt32(data, 0);

                // The unit byte is kept both as the limit unit and as the unit code of variable 0.
                main.deviceData.generic_device_params.DevVar_units_Limit[0] = indat.InData[3];
                main.deviceData.Set_DevVar_unitCode(0, indat.InData[3]);
                data[3] = indat.InData[4];
                data[2] = indat.InData[5];
                data[1] = indat.InData[6];
                data[0] = indat.InData[7];

                main.deviceData.generic_device_params.DevVar_UpperLimit[0] = BitConverter.ToSingle(data, 0);
                data[3] = indat.InData[8];
                data[2] = indat.InData[9];
                data[1] = indat.InData[10];
                data[0] = indat.InData[11];
                main.deviceData.generic_device_params.DevVar_LowerLimit[0] = BitConverter.ToSingle(data, 0);
                data[3] = indat.InData[12];
                data[2] = indat.InData[13];
                data[1] = indat.InData[14];
                data[0] = indat.InData[15];

                main.deviceData.generic_device_params.DevVar_MinimalDempfLimit[0] = BitConverter.ToSingle(data, 0);

                main.Invoke(new EventHandler(delegate
                {
                    main.UpdateDeviceStatus(indat.Status2);
                }));
            }
        }

        /// <summary>
        /// Reads tag, description and date in the same 21-byte layout that Command_18 writes,
        /// decoding them the same way.
        /// </summary>
        public void Command_13_ReadTagDescrDate()
        {
            var rData = new byte[0];
            var indat = main.deviceData.HART_CMD_Transmitt(13, rData);
            if (indat.isDone & indat.Status1 == 0)
            {
                var rTag = new byte[6];
                var rDes = new byte[12];
                var rDate = new byte[3];
                for (int i = 0; i < 6; i++)
                    rTag[i] = indat.InData[i];
                for (int i = 0; i < 12; i++)
                    rDes[i] = indat.InData[i + 6];
                for (int i = 0; i < 3; i++)
                    rDate[i] = indat.InData[i + 18];
                DateTime newdate;
                // Day, month or year bytes that don't form a valid date make the DateTime
                // constructor throw; the fixed fallback keeps the read going, so tag and
                // description are still stored.
                try
                {
                    newdate = new DateTime(rDate[2] + 1900, rDate[1], rDate[0]);
                }
                catch
                {
                    newdate = new DateTime(1900, 1, 1);
                }
                main.deviceData.generic_device_params.TAG = main.deviceData.hart.DecodeString(rTag);
                main.deviceData.generic_device_params.DESCRIPTION = main.deviceData.hart.DecodeString(rDes);
                main.deviceData.generic_device_params.date = newdate;
                main.Invoke(new EventHandler(delegate
                {
                    main.UpdateDeviceStatus(indat.Status2);
                }));
            }
        }

        /// <summary>
        /// Decodes the first 24 reply bytes as the message; a shorter reply throws on indexing.
        /// </summary>
        public void Command_12_ReadMessage()
        {
            var rData = new byte[0];
            var indat = main.deviceData.HART_CMD_Transmitt(12, rData);
            if (indat.isDone & indat.Status1 == 0)
            {
                var rMsg = new byte[24];
                for (int i = 0; i < 24; i++)
                    rMsg[i] = indat.InData[i];
                main.deviceData.generic_device_params.MESSAGE = main.deviceData.hart.DecodeString(rMsg);
                main.Invoke(new EventHandler(delegate
                {
                    main.UpdateDeviceStatus(indat.Status2);
                }));
            }
        }

        /// <summary>
        /// Writes AlarmCode as a single byte and stores the echoed byte; no status refresh follows.
        /// </summary>
        public void Command_100_Write_PV_ALARMCODE()
        {
            var sendData = new byte[1];
            sendData[0] = main.deviceData.generic_device_params.AlarmCode;
            var indat = main.deviceData.HART_CMD_Transmitt(100, sendData);
            if (indat.isDone & indat.Status1 == 0)
            {
                try
                {
                    main.deviceData.generic_device_params.AlarmCode = indat.InData[0];
                }
                catch { }
            }
        }

        /// <summary>
        /// Sends LONG_TAG as exactly 32 ISO-8859-1 bytes, one byte per character. Longer tags are
        /// cut at 32 characters; shorter ones are padded with the spaces appended before encoding.
        /// </summary>
        public void Command_22_Write_LongTag()
        {
            var txtDescr = new string[1];
            var OutData = new byte[32];
            System.Text.Encoding enc = System.Text.Encoding.GetEncoding("ISO-8859-1");
            // The appended run of spaces is longer than 32, so the copy below always finds 32
            // bytes, even for an empty or null tag, since string concatenation treats null as
            // empty.
            byte[] databuf = enc.GetBytes(main.deviceData.generic_device_params.LONG_TAG + "                                                                       ");
            for (int i = 0; i < OutData.Length; i++)
            {
                OutData[i] = databuf[i];
            }

            var indat = main.deviceData.HART_CMD_Transmitt(22, OutData);
            if (indat.isDone & indat.Status1 == 0)
            {
                try
                {
                    // The reply is decoded in full, so any trailing spaces it carries stay part of
                    // LONG_TAG.
                    main.deviceData.generic_device_params.LONG_TAG = enc.GetString(indat.InData);
                }
                catch
                { }
            }
            // No status refresh happens after this command; the invoked delegate is empty and only
            // waits for the UI thread.
            main.Invoke(new EventHandler(delegate
            {

            }));
        }

        /// <summary>
        /// Decodes the entire reply as ISO-8859-1 into LONG_TAG, so its length follows the reply
        /// length and any padding is kept.
        /// </summary>
        public void Command_20_ReadLongTag()
        {
            var buffer = new byte[0];

            var indat = main.deviceData.HART_CMD_Transmitt(20, buffer);
            if (indat.isDone & indat.Status1 == 0)
            {
                System.Text.Encoding enc = System.Text.Encoding.GetEncoding("ISO-8859-1");
                main.deviceData.generic_device_params.LONG_TAG = enc.GetString(indat.InData);
                main.Invoke(new EventHandler(delegate
                {
                    main.UpdateDeviceStatus(indat.Status2);
                }));
            }
        }

        /// <summary>
        /// Reads device identity. The reply is accepted on isDone and a length of at least 12
        /// bytes, without checking Status1. Device type comes from bytes 1-2, software version from
        /// byte 6, hardware revision from the top five bits of byte 7, and a 24-bit serial number
        /// from ID bytes 9-11.
        /// </summary>
        public void Command_0_Read_ID()
        {
            var buffer = new byte[0];

            var indat = main.deviceData.HART_CMD_Transmitt(0, buffer);
            if (indat.isDone && indat.InData.Length >= 12)
            {
                // Bytes 0x26 and 0x0A give device type 0x260A; the same two bytes are also stored
                // separately in HartSettings below.
                main.deviceData.generic_device_params.DeviceType = (UInt16)((indat.InData[1] << 8) + indat.InData[2]);
                main.deviceData.generic_device_params.Software_Vers = indat.InData[6];
                // Shifting right by 3 keeps the top five bits: byte 0x2A gives 5.
                main.deviceData.generic_device_params.Hardware_Vers = (byte)(indat.InData[7] >> 3);

                main.deviceData.hart.HartSettings.Manufacturer_code = indat.InData[1];
                main.deviceData.hart.HartSettings.Device_type = indat.InData[2];
                main.deviceData.hart.HartSettings.HART_Software_version = indat.InData[6];
                main.deviceData.hart.HartSettings.HART_Device_Revision_Level = (byte)(indat.InData[7] >> 3);
                main.deviceData.hart.HartSettings.Device_ID2 = indat.InData[9];
                main.deviceData.hart.HartSettings.Device_ID1 = indat.InData[10];
                main.deviceData.hart.HartSettings.Device_ID0 = indat.InData[11];

                // ID bytes 0x12, 0x34 and 0x56 give serial number 0x123456.
                main.deviceData.generic_device_params.SerialNumber =
                    (UInt32)((main.deviceData.hart.HartSettings.Device_ID2 << 16)
                    + (main.deviceData.hart.HartSettings.Device_ID1 << 8)
                    + main.deviceData.hart.HartSettings.Device_ID0);
                // Bytes 13 to 18 are read inside the try. A shorter reply throws, and the catch
                // resets LastVariableCode and ConfigChangeCount to zero while ManufacturerCode
                // keeps its previous value.
                try
                {
                    main.deviceData.generic_device_params.LastVariableCode = indat.InData[13];
                    if (main.deviceData.generic_device_params.LastVariableCode > 0)
                    {
                    }
                    main.deviceData.generic_device_params.ManufacturerCode = (UInt16)((indat.InData[17] << 8) + indat.InData[18]);
                    // A big-endian 16-bit counter from bytes 14-15: 0x01 and 0x02 give 258.
                    main.deviceData.generic_device_params.ConfigChangeCount = (UInt16)(indat.InData[14] * 0x100 + indat.InData[15]);
                }
                catch
                {
                    main.deviceData.generic_device_params.LastVariableCode = 0;
                    main.deviceData.generic_device_params.ConfigChangeCount = 0;
                }
                main.Invoke(new EventHandler(delegate
                {
                    main.UpdateDeviceStatus(indat.Status2);
                }));
            }
        }

        /// <summary>
        /// Reads the primary value as a big-endian float from reply bytes 1-4; byte 0 is not read.
        /// </summary>
        public void Command_1_Read_PV()
        {
            var buffer = new byte[0];

            var indat = main.deviceData.HART_CMD_Transmitt(1, buffer);
            if (indat.isDone & indat.Status1 == 0)
            {
                byte[] data = new byte[4];
                data[3] = indat.InData[1];
                data[2] = indat.InData[2];
                data[1] = indat.InData[3];
                data[0] = indat.InData[4];
                main.deviceData.generic_device_params.PV_value = BitConverter.ToSingle(data, 0);
                main.Invoke(new EventHandler(delegate
                {
                    main.UpdateDeviceStatus(indat.Status2);
                }));
            }
        }

        /// <summary>
        /// Reply layout: loop current as a big-endian float at 0-3, then four groups of one unit
        /// byte and one float for PV, SV, TV and QV, starting at 4, 9, 14 and 19. Each unit byte is
        /// stored under slot index 0 to 3.
        /// </summary>
        public void Command_3_ReadDynamicVar_and_Current()
        {
            var buffer = new byte[0];
            var indat = main.deviceData.HART_CMD_Transmitt(3, buffer);
            if (indat.isDone & indat.Status1 == 0)
            {
                byte[] data = new byte[4];
                data[3] = indat.InData[0];
                data[2] = indat.InData[1];
                data[1] = indat.InData[2];
                data[0] = indat.InData[3];
                Single value = BitConverter.ToSingle(data, 0);
                main.deviceData.generic_device_params.Current = value;
                main.deviceData.Set_DevVar_unitCode(0, indat.InData[4]);
                data[3] = indat.InData[5];
                data[2] = indat.InData[6];
                data[1] = indat.InData[7];
                data[0] = indat.InData[8];
                value = BitConverter.ToSingle(data, 0);
                main.deviceData.generic_device_params.PV_value = value;
                main.deviceData.Set_DevVar_unitCode(1, indat.InData[9]);
                data[3] = indat.InData[10];
                data[2] = indat.InData[11];
                data[1] = indat.InData[12];
                data[0] = indat.InData[13];
                value = BitConverter.ToSingle(data, 0);
                main.deviceData.generic_device_params.SV_value = value;
                main.deviceData.Set_DevVar_unitCode(2, indat.InData[14]);
                data[3] = indat.InData[15];
                data[2] = indat.InData[16];
                data[1] = indat.InData[17];
                data[0] = indat.InData[18];
                value = BitConverter.ToSingle(data, 0);
                main.deviceData.generic_device_params.TV_value = value;
                main.deviceData.Set_DevVar_unitCode(3, indat.InData[19]);
                data[3] = indat.InData[20];
                data[2] = indat.InData[21];
                data[1] = indat.InData[22];
                data[0] = indat.InData[23];
                value = BitConverter.ToSingle(data, 0);
                main.deviceData.generic_device_params.QV_value = value;
                main.Invoke(new EventHandler(delegate
                {
                    main.UpdateDeviceStatus(indat.Status2);
                }));
            }
        }

        /// <summary>
        /// Requests device variables with status. The request is two fixed code bytes followed by
        /// the four slot indexes from deviceData. Only fixed reply offsets are read: current at
        /// 4-7, Pircent at 12-15, then unit and float pairs at 19 and 20-23, 27 and 28-31, 35 and
        /// 36-39, 43 and 44-47, one pair every 8 bytes. No status refresh follows.
        /// </summary>
        public void Command_9_Read_DeviceVariablewhisStatus()
        {
            var rData = new byte[6];
            rData[0] = 0xF5;
            rData[1] = 0xF4;
            rData[2] = main.deviceData.Get_DevVar_index(0);
            rData[3] = main.deviceData.Get_DevVar_index(1);
            rData[4] = main.deviceData.Get_DevVar_index(2);
            rData[5] = main.deviceData.Get_DevVar_index(3);
            //Send Command to Device
            _INPUT_DATA outdat = main.deviceData.HART_CMD_Transmitt(9, rData);
            //Proccess Receivd Data
            if (outdat.isDone & outdat.Status1 == 0)
            {
                byte[] data = new byte[4];
                data[3] = outdat.InData[4];
                data[2] = outdat.InData[5];
                data[1] = outdat.InData[6];
                data[0] = outdat.InData[7];
                Single value = BitConverter.ToSingle(data, 0);
                main.deviceData.generic_device_params.Current = value;
                data[3] = outdat.InData[12];
                data[2] = outdat.InData[13];
                data[1] = outdat.InData[14];
                data[0] = outdat.InData[15];
                value = BitConverter.ToSingle(data, 0);
                main.deviceData.generic_device_params.Pircent = value;
                // Unit codes go to slots 0 to 3 in the order of the requested indexes.
                main.deviceData.Set_DevVar_unitCode(0, outdat.InData[19]);
                data[3] = outdat.InData[20];
                data[2] = outdat.InData[21];
                data[1] = outdat.InData[22];
                data[0] = outdat.InData[23];
                value = BitConverter.ToSingle(data, 0);
                main.deviceData.generic_device_params.PV_value = value;
                main.deviceData.Set_DevVar_unitCode(1, outdat.InData[27]);
                data[3] = outdat.InData[28];
                data[2] = outdat.InData[29];
                data[1] = outdat.InData[30];
                data[0] = outdat.InData[31];
                value = BitConverter.ToSingle(data, 0);
                main.deviceData.generic_device_params.SV_value = value;
                main.deviceData.Set_DevVar_unitCode(2, outdat.InData[35]);
                data[3] = outdat.InData[36];
                data[2] = outdat.InData[37];
                data[1] = outdat.InData[38];
                data[0] = outdat.InData[39];
                value = BitConverter.ToSingle(data, 0);
                main.deviceData.generic_device_params.TV_value = value;
                main.deviceData.Set_DevVar_unitCode(3, outdat.InData[43]);
                data[3] = outdat.InData[44];
                data[2] = outdat.InData[45];
                data[1] = outdat.InData[46];
                data[0] = outdat.InData[47];
                value = BitConverter.ToSingle(data, 0);
                main.deviceData.generic_device_params.QV_value = value;
            }
        }

        /// <summary>
        /// Reads the polling address from byte 0 and CurrentEna from byte 1. A one-byte reply
        /// throws on the second index, and the catch leaves CurrentEna unchanged.
        /// </summary>
        public void Command_7_ReadLoopConfiguration()
        {
            var buffer = new byte[0];
            var indat = main.deviceData.HART_CMD_Transmitt(7, buffer);
            if (indat.isDone & indat.Status1 == 0)
            {
                main.deviceData.generic_device_params.PollingAddres = indat.InData[0];
                try
                {
                    main.deviceData.generic_device_params.CurrentEna = indat.InData[1];
                }
                catch { }
                main.Invoke(new EventHandler(delegate
                {
                    main.UpdateDeviceStatus(indat.Status2);
                }));
            }
        }

        /// <summary>
        /// Writes PollingAddres and CurrentEna from deviceData and stores the echoed values; a
        /// one-byte reply updates only the polling address.
        /// </summary>
        public void Command_6_Write_PollingAddres()
        {
            var outdata = new byte[2];
            outdata[0] = main.deviceData.generic_device_params.PollingAddres;
            outdata[1] = main.deviceData.generic_device_params.CurrentEna;
            var indat = main.deviceData.HART_CMD_Transmitt(6, outdata);
            if (indat.isDone & indat.Status1 == 0)
            {
                main.deviceData.generic_device_params.PollingAddres = indat.InData[0];
                try
                {
                    main.deviceData.generic_device_params.CurrentEna = indat.InData[1];
                }
                catch { }
                main.Invoke(new EventHandler(delegate
                {
                    main.UpdateDeviceStatus(indat.Status2);
                }));
            }
        }

        /// <summary>
        /// Raw register read: Data is passed through as the payload. Decoding the reply is left to
        /// ParseDeviceVariableData, which runs on the UI thread together with the status refresh.
        /// </summary>
        public void Command_150_READ_INT_REGISTER(byte[] Data)
        {
            var indat = main.deviceData.HART_CMD_Transmitt(150, Data);
            if (indat.isDone & indat.Status1 == 0)
            {
                main.Invoke(new EventHandler(delegate
                {
                    main.deviceData.ParseDeviceVariableData(indat);
                    main.UpdateDeviceStatus(indat.Status2);
                }));
            }

        }
        /// <summary>
        /// Sends the same request but also returns the reply as a list of _VARIABLE entries; the
        /// bool only selects this overload.
        /// </summary>
        public _VARIABLE[] Command_150_READ_INT_REGISTER(byte[] Data, bool none)
        {
            var indat = main.deviceData.HART_CMD_Transmitt(150, Data);
            var var_list = new System.Collections.Generic.List<_VARIABLE>();
            if (indat.isDone & indat.Status1 == 0)
            {
                main.Invoke(new EventHandler(delegate
                {
                    // Parsing runs on the UI thread before the local loop, and Invoke waits for it
                    // to finish.
                    main.deviceData.ParseDeviceVariableData(indat);
                }));

                // Each entry is three bytes: a register index and a big-endian 16-bit value. The
                // loop's i++ plus the i += 2 below step by 3, and the bound is three times the
                // request length, so a 2-byte Data reads entries at offsets 0 and 3.
                for (int i = 0; i < Data.Length * 3; i++)
                {
                    var tmp_index = indat.InData[i];
                    var tmp_data = new byte[2];
                    tmp_data[1] = indat.InData[i + 1];
                    tmp_data[0] = indat.InData[i + 2];
                    var val_uint = BitConverter.ToUInt16(tmp_data, 0);
                    // Each entry carries the unsigned 16-bit reading with the "hex" tag.
                    var dev_var = new _VARIABLE(tmp_index, "hex", val_uint, false);
                    var_list.Add(dev_var);
                    i += 2;
                }
                main.Invoke(new EventHandler(delegate
                {
                    main.UpdateDeviceStatus(indat.Status2);
                }));
            }
            return var_list.ToArray();
        }

        /// <summary>
        /// Parses the write echo like the read, three bytes per entry, but the bound is Data.Length
        /// itself, so a 6-byte Data reads entries at offsets 0 and 3.
        /// </summary>
        public _VARIABLE[] Command_151_WRITE_INT_REGISTER(byte[] Data, bool none)
        {
            var indat = main.deviceData.HART_CMD_Transmitt(151, Data);
            var var_list = new System.Collections.Generic.List<_VARIABLE>();
            if (indat.isDone & indat.Status1 == 0)
            {
                main.Invoke(new EventHandler(delegate
                {
                    main.deviceData.ParseDeviceVariableData(indat);
                }));

                for (int i = 0; i < Data.Length; i++)
                {
                    var tmp_index = indat.InData[i];
                    var tmp_data = new byte[2];
                    tmp_data[1] = indat.InData[i + 1];
                    tmp_data[0] = indat.InData[i + 2];
                    var val_uint = BitConverter.ToUInt16(tmp_data, 0);
                    var dev_var = new _VARIABLE(tmp_index, "hex", val_uint, false);
                    var_list.Add(dev_var);
                    i += 2;
                }
                main.Invoke(new EventHandler(delegate
                {
                    main.UpdateDeviceStatus(indat.Status2);
                }));
            }
            return var_list.ToArray();
        }

        /// <summary>
        /// Raw register write without a returned list: payload passed through, reply parsed and
        /// status refreshed on the UI thread.
        /// </summary>
        public void Command_151_WRITE_INT_REGISTER(byte[] Data)
        {
            var indat = main.deviceData.HART_CMD_Transmitt(151, Data);
            if (indat.isDone & indat.Status1 == 0)
            {
                main.Invoke(new EventHandler(delegate
                {
                    main.deviceData.ParseDeviceVariableData(indat);
                    main.UpdateDeviceStatus(indat.Status2);
                }));
            }

        }

        /// <summary>
        /// Float register write: payload passed through, reply parsed by ParseDeviceVariableData on
        /// the UI thread along with the status refresh.
        /// </summary>
        public void Command_152_WRITE_FLOAT_REGISTER(byte[] Data)
        {
            var indat = main.deviceData.HART_CMD_Transmitt(152, Data);
            if (indat.isDone & indat.Status1 == 0)
            {
                main.Invoke(new EventHandler(delegate
                {
                    main.deviceData.ParseDeviceVariableData(indat);
                    main.UpdateDeviceStatus(indat.Status2);
                }));
            }

        }
        /// <summary>
        /// Each reply entry is five bytes: an index and a big-endian 32-bit value. The loop steps
        /// by 5, i++ plus i += 4, up to Data.Length, so a 10-byte Data reads entries at offsets 0
        /// and 5.
        /// </summary>
        public _VARIABLE[] Command_152_WRITE_FLOAT_REGISTER(byte[] Data, bool none)
        {
            var indat = main.deviceData.HART_CMD_Transmitt(152, Data);
            var var_list = new System.Collections.Generic.List<_VARIABLE>();
            if (indat.isDone & indat.Status1 == 0)
            {

                for (int i = 0; i < Data.Length; i++)
                {
                    var tmp_index = indat.InData[i];
                    var tmp_data = new byte[4];
                    tmp_data[3] = indat.InData[i + 1];
                    tmp_data[2] = indat.InData[i + 2];
                    tmp_data[1] = indat.InData[i + 3];
                    tmp_data[0] = indat.InData[i + 4];
                    var val_float = BitConverter.ToSingle(tmp_data, 0);
                    // The entry gets the decoded single: bytes 3F 80 00 00 give 1.0.
                    var dev_var = new _VARIABLE(tmp_index, "hex", val_float, false);
                    var_list.Add(dev_var);
                    i += 4;
                }
                main.Invoke(new EventHandler(delegate
                {
                    // Here ParseDeviceVariableData and the status refresh run after the local
                    // loop, in one UI-thread call.
                    main.deviceData.ParseDeviceVariableData(indat);
                    main.UpdateDeviceStatus(indat.Status2);
                }));
            }
            return var_list.ToArray();
        }

        /// <summary>
        /// Float register read: payload passed through, reply parsed and status refreshed on the UI
        /// thread.
        /// </summary>
        public void Command_153_READ_FLOAT_REGISTER(byte[] Data)
        {
            var indat = main.deviceData.HART_CMD_Transmitt(153, Data);
            if (indat.isDone & indat.Status1 == 0)
            {
                main.Invoke(new EventHandler(delegate
                {
                    main.deviceData.ParseDeviceVariableData(indat);
                    main.UpdateDeviceStatus(indat.Status2);
                }));
            }
        }
        /// <summary>
        /// Read counterpart with five-byte entries. The bound is five times the request length, so
        /// a 2-byte Data reads entries at offsets 0 and 5; ParseDeviceVariableData and a status
        /// refresh run before the local parsing.
        /// </summary>
        public _VARIABLE[] Command_153_READ_FLOAT_REGISTER(byte[] Data, bool none)
        {
            var indat = main.deviceData.HART_CMD_Transmitt(153, Data);
            var var_list = new System.Collections.Generic.List<_VARIABLE>();
            if (indat.isDone & indat.Status1 == 0)
            {
                main.Invoke(new EventHandler(delegate
                {
                    main.deviceData.ParseDeviceVariableData(indat);
                    main.UpdateDeviceStatus(indat.Status2);
                }));

                for (int i = 0; i < Data.Length * 5; i++)
                {
                    var tmp_index = indat.InData[i];
                    var tmp_data = new byte[4];
                    tmp_data[3] = indat.InData[i + 1];
                    tmp_data[2] = indat.InData[i + 2];
                    tmp_data[1] = indat.InData[i + 3];
                    tmp_data[0] = indat.InData[i + 4];
                    var val_float = BitConverter.ToSingle(tmp_data, 0);
                    // As in the write above, the stored value is the decoded single.
                    var dev_var = new _VARIABLE(tmp_index, "hex", val_float, false);
                    var_list.Add(dev_var);
                    i += 4;
                }
                main.Invoke(new EventHandler(delegate
                {
                    main.UpdateDeviceStatus(indat.Status2);
                }));
            }
            return var_list.ToArray();
        }

        /// <summary>
        /// Starts an internal device program with Cmd as the payload. No status refresh follows,
        /// because the invoked delegate is empty.
        /// </summary>
        public void Command_162_Start_Internal_Programm(byte[] Cmd)
        {
            var indat = main.deviceData.HART_CMD_Transmitt(162, Cmd);
            if (indat.isDone & indat.Status1 == 0)
            {
                main.Invoke(new EventHandler(delegate
                {

                }));
            }
        }

        /// <summary>
        /// Sends the same command, but refreshes the status on an accepted reply and returns the
        /// raw reply, so the caller can inspect isDone, the status bytes and InData itself; the
        /// bool only selects this overload.
        /// </summary>
        public _INPUT_DATA Command_162_Start_Internal_Programm(byte[] Cmd, bool none)
        {
            var indat = main.deviceData.HART_CMD_Transmitt(162, Cmd);
            if (indat.isDone & indat.Status1 == 0)
            {
                main.Invoke(new EventHandler(delegate
                {
                    main.UpdateDeviceStatus(indat.Status2);
                }));
            }
            return indat;
        }
    }
}
