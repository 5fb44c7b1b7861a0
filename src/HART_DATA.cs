/*
 * Holds the plain data types that the HART link and the device copy share: the link settings, the
 * addressing modes, one parsed reply, the register and device-variable numbers, the unit order of
 * the display lists and the device event delegate. They contain no logic.
 */
using System.Windows.Forms;

namespace RotameterTools
{
    /// <summary>
    /// Link settings of HART_class: preamble count, polling address, addressing mode and the
    /// identity that Command_0 fills for long-frame addressing.
    /// </summary>
    public struct HART_SETTINGS
    {
        public int PreambuleCnt;
        public byte ShortAddres;
        public _POLLING formatConnect;
        public byte Manufacturer_code;
        public byte Device_type;
        public byte Device_ID0;
        public byte Device_ID1;
        public byte Device_ID2;
        public byte HART_Software_version;
        public byte HART_Device_Revision_Level;
    }

    public enum _POLLING
    {
        Polling_addres,
        Unique_addres,
        All_device,
    }

    /// <summary>
    /// One reply as Analize_data splits it; InData holds the bytes after the two status bytes.
    /// </summary>
    public struct _INPUT_DATA
    {
        public byte CMD;
        public byte DataSize;
        public byte Status1;
        public byte Status2;
        public byte[] InData;
        public bool isDone;
        public bool Check;
    }

    /// <summary>
    /// Register numbers: the value is the register index in parameter_var.
    /// </summary>
    public enum _Rot_Var : byte
    {
        default_unit = 0x01,
        vers_device = 0x1D,
    }

    /// <summary>
    /// Device-variable numbers, as the default PV/SV assignment uses them.
    /// </summary>
    public enum _Device_VARS
    {
        flow = 0,
        counter = 1,
    }

    /// <summary>
    /// Display units in the order of GetUnitList.
    /// </summary>
    public enum _HartUnits
    {
        l_s = 0,
        l_min = 1,
        l_h = 2,
        m3_s = 3,
        m3_min = 4,
        m3_h = 5,
        l = 6,
        m3 = 7,
    }

    public delegate void Device_EventHandler(object sender, Device_EventArgs e);

    public struct _Rotameter_VarIndex
    {
    }

    public class Progress_form : Form
    {
    }
}
