using System;
using System.Collections.Generic;

namespace Obtanix.DBCFile
{
    public enum ByteOrder
    {
        LittleEndian,
        BigEndian
    }

    public enum DbcValueType
    {
        Integer,
        Float,
        Double
    }

    public class DbcSignal
    {
        private string name;

        /// <summary>
        /// How this bit is interpreted depends on ByteOrder; this class stores it without
        /// converting or validating it.
        /// </summary>
        private int startBit;

        /// <summary>
        /// Size in bits; the code does not check it against the message Length or against the
        /// 64-bit limit.
        /// </summary>
        private int signalSize;

        private ByteOrder byteOrder;

        /// <summary>
        /// This is a user-selection flag held with the signal data; Clone copies it too.
        /// </summary>
        private bool selected;

        /// <summary>
        /// Stored apart from ValueType, so a Float or Double signal can still carry this flag
        /// without any check.
        /// </summary>
        private bool signed;

        private DbcValueType valueType;

        /// <summary>
        /// The physical value is raw times Factor plus Offset; for example, with a raw value of
        /// 100, a factor of 0.5 and an offset of -40, the result is 10.
        /// </summary>
        private double factor;

        private double offset;

        /// <summary>
        /// Minimum and Maximum are stored as given and are never checked against each other or used
        /// to clamp values.
        /// </summary>
        private double minimum;

        private double maximum;

        private string units;

        private string comment;

        /// <summary>
        /// A signal with this flag set selects which multiplexed signals are present; the code lets
        /// Multiplexor and Multiplexed both be true together.
        /// </summary>
        private bool multiplexor;

        private bool multiplexed;

        /// <summary>
        /// Compare against the multiplexor signal's raw value in the same message; it only matters
        /// when Multiplexed is true.
        /// </summary>
        private uint multiplexMode;

        /// <summary>
        /// Returns the Mirorix Model Name that is associated with this signal.
        /// </summary>
        public string Name
        {
            get
            {
                return this.name;
            }
            set
            {
                this.name = value;
            }
        }

        /// <summary>
        /// Returns the "StartBit" field that is defined for this signal.
        /// </summary>
        public int StartBit
        {
            get
            {
                return this.startBit;
            }
            set
            {
                this.startBit = value;
            }
        }

        /// <summary>
        /// Returns the "SignalSize" field that is defined for this signal.
        /// </summary>
        public int SignalSize
        {
            get
            {
                return this.signalSize;
            }
            set
            {
                this.signalSize = value;
            }
        }

        /// <summary>
        /// Returns the ByteOrder for this signal
        /// </summary>
        public ByteOrder ByteOrder
        {
            get
            {
                return this.byteOrder;
            }
            set
            {
                this.byteOrder = value;
            }
        }

        /// <summary>
        /// Returns true if this signal is user-selected
        /// </summary>
        public bool Selected
        {
            get
            {
                return this.selected;
            }
            set
            {
                this.selected = value;
            }
        }

        /// <summary>
        /// Returns true if this signal is signed
        /// </summary>
        public bool Signed
        {
            get
            {
                return signed;
            }
            set
            {
                signed = value;
            }
        }

        /// <summary>
        /// Returns the Mirorix Model value type.
        /// </summary>
        public DbcValueType ValueType
        {
            get
            {
                return valueType;
            }
            set
            {
                valueType = value;
            }
        }

        /// <summary>
        /// Returns the coversion factor for translating this signal value to a Model value.
        /// </summary>
        public double Factor
        {
            get
            {
                return factor;
            }
            set
            {
                factor = value;
            }
        }

        /// <summary>
        /// Returns the conversion offset for translating this signal value to a Model value.
        /// </summary>
        public double Offset
        {
            get
            {
                return offset;
            }
            set
            {
                offset = value;
            }
        }

        /// <summary>
        /// Returns the minimum value that this signal takes on.
        /// </summary>
        public double Minimum
        {
            get
            {
                return minimum;
            }
            set
            {
                minimum = value;
            }
        }

        /// <summary>
        /// Returns the maximum value that this signal takes on.
        /// </summary>
        public double Maximum
        {
            get
            {
                return maximum;
            }
            set
            {
                maximum = value;
            }
        }

        /// <summary>
        /// Returns a user-defined string that specifies the engineering units of this signal.
        /// </summary>
        public string Units
        {
            get
            {
                return units;
            }
            set
            {
                this.units = value;
            }
        }

        /// <summary>
        /// Returns a user-defined comment that is associated with this signal.
        /// </summary>
        public string Comment
        {
            get
            {
                return this.comment;
            }
            set
            {
                this.comment = value;
            }
        }

        /// <summary>
        /// Unlike the message's signal list, this starts as null, so callers must check it before
        /// enumerating.
        /// </summary>
        private List<NamedValue> valueList;

        ///<summary>
        /// Returns the named values that are defined for this signal.
        ///</summary>
        public List<NamedValue> ValueList
        {
            get
            {
                return this.valueList;
            }
            set
            {
                this.valueList = value;
            }
        }

        /// <summary>
        /// Returns true if this signal is a multiplexor
        /// </summary>
        public bool Multiplexor
        {
            get
            {
                return this.multiplexor;
            }
            set
            {
                this.multiplexor = value;
            }
        }

        /// <summary>
        /// Returns true if this signal is multiplexed
        /// </summary>
        public bool Multiplexed
        {
            get
            {
                return this.multiplexed;
            }
            set
            {
                this.multiplexed = value;
            }
        }

        /// <summary>
        /// Returns the acceptable multiplex mode of this signal
        /// </summary>
        public uint MultiplexMode
        {
            get
            {
                return this.multiplexMode;
            }
            set
            {
                this.multiplexMode = value;
            }
        }

        /// <summary>
        /// Returns a new DbcSignal with all of the same properties as this one.
        /// </summary>
        public DbcSignal Clone()
        {
            // This is a shallow copy: the clone shares the same ValueList instance, so adding or
            // removing named values on one shows on the other. The string fields are immutable, so
            // sharing them is harmless.
            return (DbcSignal)MemberwiseClone();
        }
    }
}
