using System;
using System.Xml.Serialization;

namespace LorlaVex.ASAP2.DataModel
{
    /// <summary>
    /// Formats addresses as unsigned hex, so that 0x80000000 and above, which the model holds as
    /// negative ints, print as ASAP2 expects.
    /// </summary>
    public static class AddressText
    {
        public static string Format(int address)
        {
            // The uint cast keeps the bits, so -1 prints as "0xFFFFFFFF" and 4096 as "0x00001000".
            // The output is always 8 digits.
            return String.Format("0x{0:X8}", (uint)address);
        }

        public static int Parse(string text)
        {
            // The prefix check ignores case. Convert.ToUInt32 in base 16 accepts the prefix
            // itself. Text above 4294967295, or a negative decimal, throws OverflowException. The
            // int cast wraps, so "4294967295" reads as -1.
            return (int)Convert.ToUInt32(text, text.ToLower().StartsWith("0x") ? 16 : 10);
        }
    }

    public class ByteOrderDefinition
    {
        [XmlAttribute]
        public ByteOrder ByteOrder { get; set; }
    }

    public class AlignmentDefinition
    {
        /// <summary>
        /// The parameterless constructors in this file are the ones XmlSerializer uses when
        /// reading.
        /// </summary>
        public AlignmentDefinition()
        {
        }

        public AlignmentDefinition(int alignmentBorder)
        {
            AlignmentBorder = alignmentBorder;
        }

        [XmlAttribute]
        public int AlignmentBorder { get; set; }
    }

    /// <summary>
    /// MAX_REFRESH: the value is refreshed at most every Rate units of ScalingUnit.
    /// </summary>
    public class MaxRefresh
    {
        public MaxRefresh()
        {
        }

        public MaxRefresh(int scalingUnit, int rate)
        {
            ScalingUnit = scalingUnit;
            Rate = rate;
        }

        [XmlAttribute]
        public int ScalingUnit { get; set; }

        [XmlAttribute]
        public int Rate { get; set; }
    }

    /// <summary>
    /// Present (READ_ONLY) or absent.
    /// </summary>
    public class ReadOnly
    {
    }

    /// <summary>
    /// Present (READ_WRITE) or absent.
    /// </summary>
    public class ReadWrite
    {
    }

    public class MatrixDim
    {
        public MatrixDim()
        {
        }

        public MatrixDim(short x, short y)
        {
            X = x;
            Y = y;
        }

        /// <summary>
        /// Dimensions are shorts, so each is limited to 32767.
        /// </summary>
        [XmlAttribute]
        public short X { get; set; }

        [XmlAttribute]
        public short Y { get; set; }
    }

    public class Number
    {
        public Number()
        {
        }

        public Number(short value)
        {
            Value = value;
        }

        [XmlAttribute]
        public short Value { get; set; }
    }

    public class BitMask
    {
        public BitMask()
        {
        }

        public BitMask(long mask)
        {
            Mask = mask;
        }

        [XmlIgnore]
        public long Mask { get; set; }

        [XmlAttribute("Mask")]
        public string MaskText
        {
            // No padding, so 255 prints as "0xFF". A negative mask prints all 16 hex digits.
            get { return String.Format("0x{0:X}", Mask); }
            // Always read as base 16, so "10" reads as 16, not 10. Sixteen F digits read back as
            // -1, so negative masks round-trip.
            set { Mask = Convert.ToInt64(value, 16); }
        }
    }

    public class EcuAddress
    {
        public EcuAddress()
        {
        }

        public EcuAddress(int address)
        {
            Address = address;
        }

        [XmlIgnore]
        public int Address { get; set; }

        [XmlAttribute("Address")]
        public string Text
        {
            get { return AddressText.Format(Address); }
            set { Address = AddressText.Parse(value); }
        }
    }

    /// <summary>
    /// COEFFS_LINEAR: physical = A * raw + B.
    /// </summary>
    public class Coeffs
    {
        public Coeffs()
        {
        }

        public Coeffs(double a, double b)
        {
            A = a;
            B = b;
        }

        [XmlAttribute]
        public double A { get; set; }

        [XmlAttribute]
        public double B { get; set; }
    }

    public class FixAxisParList
    {
        public FixAxisParList()
        {
        }

        public FixAxisParList(double[] values)
        {
            Values = values;
        }

        [XmlElement("Value")]
        public double[] Values { get; set; }
    }
}
