/*
 * Holds plain property bags for one device's identity, ranges, damping, units and process values,
 * and a smaller flow and counter view. It also holds indexed variables that notify listeners when
 * their value changes. _GENERIC_DEVICE_DATA and VIEW_DEVICE_VARS contain no logic, so callers fill
 * and read their properties directly. _VARIABLE objects can be sorted by Index and observed
 * through PropertyChanged, while Device_EventArgs carries a one-byte type code with an event.
 */
using System;
using System.ComponentModel;
using System.Windows.Forms;

namespace RotameterTools
{
    /// <summary>
    /// Almacena todos los datos de un solo dispositivo, no se uso la libreria del device por posible futura retrocompatibilidad.
    /// </summary>
    public class _GENERIC_DEVICE_DATA
    {
        public string TAG { get; set; } //tag del dispositivo vacio si no tiene
        public string DESCRIPTION { get; set; } //descripción
        public DateTime date { get; set; } // Fecha

        public string MESSAGE { get; set; } //mensaje
        public ushort ManufacturerCode { get; set; } //codigo del fabricante
        public ushort DeviceType { get; set; } //tipo de dispositivo
        public uint SerialNumber { get; set; } //numero de serie
        public uint AssemblyNumber { get; set; } //numero de ensamblaje
        public byte Hardware_Vers { get; set; } //version del hardware
        public byte Software_Vers { get; set; } //version del sotware
        public string LONG_TAG { get; set; } //Etiqueta larga
        public uint SerialNumSensor { get; set; } //numero de serial del sensor primcipal
        public byte DevVar_count { get; set; } //numero de sensores secundarios
        /// <summary>
        /// These per-variable arrays start null because the constructor sets nothing, so callers
        /// must allocate them; this class does not tie DevVar_count to their lengths.
        /// </summary>
        public float[] DevVar_UpperLimit { get; set; } //limite superior de cada sensor secundario
        public float[] DevVar_LowerLimit { get; set; } //limite inferior de cada sensor secundario
        public float PV_Dempfing { get; set; } //presentacion de amortiguación principal
        public float SV_Dempfing { get; set; } //presentacion de amortiguación secundaria
        public float[] DevVar_MinimalDempfLimit { get; set; } //amortiguamiento minimo
        public byte[] DevVar_units_Limit { get; set; } //unidades para los limites ?
        public float PV_UpperRange { get; set; } //limite supeior de rango principal
        public float PV_LowerRange { get; set; } //limite inferior de rango principal
        public byte PVunitsRange { get; set; } //unidad de mapeo del sensos principal
        public float Current { get; set; } //corriente
        public float Pircent { get; set; } //porcentaje
        public float PV_value { get; set; } //PV
        public float SV_value { get; set; } //SV
        public float TV_value { get; set; } //TV
        public float QV_value { get; set; } //QV
        public byte PV_unit_code { get; set; } //codigo de unidad para PV
        public byte SV_unit_code { get; set; } //codigo de unidad para SV
        public byte TV_unit_code { get; set; } //codigo de unidad para TV
        public byte QV_unit_code { get; set; } //codigo de unidad para QV
        public byte PV_index { get; set; } // indice interno del PV
        public byte SV_index { get; set; } //indice interno del SV
        public byte TV_index { get; set; } //indice interno del Tv
        public byte QV_index { get; set; } //indice interno del QV
        public byte LastVariableCode { get; set; } // ultimo codigo de la variable
        public byte AlarmCode { get; set; } //codigo de la alarma
        public byte PollingAddres { get; set; } // direccion de polinzación
        public byte CurrentEna { get; set; } // configuración de la corriente de salida como activada
        public ushort ConfigChangeCount { get; set; } //numero de cambios en la configuración

        /// <summary>
        /// The constructor is empty: strings and arrays stay null, numbers stay zero and date stays
        /// DateTime.MinValue until they are assigned.
        /// </summary>
        public _GENERIC_DEVICE_DATA()
        {
        }
    }

    /// <summary>
    /// Holds only flow, counter and the flow limits; no check here keeps Flow_Value between
    /// Flow_LowerLimit and Flow_UpperLimit.
    /// </summary>
    public class VIEW_DEVICE_VARS
    {
        public float Flow_Value { get; set; } //flwo
        public float Counter_Value { get; set; } //counter
        public float Flow_LowerLimit { get; set; } //flow limit inferior
        public float Flow_UpperLimit { get; set; } //flow limit crecimiento
    }

    public class _VARIABLE : INotifyPropertyChanged, IComparable<_VARIABLE>
    {
        /// <summary>
        /// Only the Data setter raises this event; changes to Index, Type or Update notify no one.
        /// </summary>
        public event PropertyChangedEventHandler PropertyChanged;
        private object data;

        public byte Index { get; set; }

        public string Type { get; set; }

        /// <summary>
        /// Stores the value and notifies only when != between the stored and new object reports a
        /// difference; the event names Data and passes this instance as the sender.
        /// </summary>
        public object Data { get => data; set { if (data != value) { data = value; PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(Data))); } } }

        public bool Update { get; set; }

        public _VARIABLE(byte index, string type, float data, bool update)
        {
            Index = index;
            Type = type;
            // Assigning through the property boxes the float into object; no handler can be
            // attached yet, so the event it raises reaches nobody.
            Data = data;
            Update = update;
        }

        public int CompareTo(_VARIABLE other)
        {
            // Orders by Index ascending, so sorting puts index 0 before index 1, and equal indexes
            // give 0; other must not be null because its Index is read directly.
            return this.Index.CompareTo(other.Index);
        }
    }

    public class Device_EventArgs : EventArgs
    {
        /// <summary>
        /// Public field holding the byte given to the constructor, so handlers can tell events
        /// apart by this code.
        /// </summary>
        public byte typeData;
        public Device_EventArgs(byte type)
        {
            typeData = type;
        }
    }
}
