using System.Collections.Generic;

namespace Obtanix.DBCFile
{
    /// <summary>
    /// A class that represents an identifier and a collection of signals
    /// </summary>
    public class DbcMessage
    {
        private string name;

        private string comment;

        private uint identifier;

        /// <summary>
        /// Null means no cycle time was given, which is not the same as a cycle time of zero.
        /// </summary>
        private double? genMsgCycleTime;
        
        /// <summary>
        /// Starts as an empty list, so HasMultiplexedSignals works on a new message; assigning null
        /// through Signals makes that method throw.
        /// </summary>
        private List<DbcSignal> signals = new List<DbcSignal>();

        /// <summary>
        /// Nothing ties this flag to the identifier value, so keeping the two consistent is up to
        /// the caller.
        /// </summary>
        private bool extended;
        
        /// <summary>
        /// Length is stored as given and is not checked against the signals' bit positions or the
        /// CAN FD setting.
        /// </summary>
        private int length;

        private bool useCanFD;
        /// <summary>
        /// Nullable so an unspecified bit rate switch setting stays distinct from an explicit
        /// false.
        /// </summary>
        private bool? canFD_BRS;

        /// <summary>
        /// Returns true if the identifier is an extended CAN message identifier
        /// </summary>
        public bool Extended
        {
            get
            {
                return this.extended;
            }
            set
            {
                this.extended = value;
            }
        }

        /// <summary>
        /// Returns the comment associated with this CAN message
        /// </summary>
        public string Comment
        {
            get
            {
                return comment;
            }

            set
            {
                comment = value;
            }
        }

        /// <summary>
        /// Returns the CAN message cycle time
        /// </summary>
        public double? GenMsgCycleTime
        {
            get
            {
                return genMsgCycleTime;
            }

            set
            {
                genMsgCycleTime = value;
            }
        }

        /// <summary>
        /// Returns the CAN message identifier
        /// </summary>
        public uint Identifier
        {
            get
            {
                return this.identifier;
            }
            set
            {
                this.identifier = value;
            }
        }

        /// <summary>
        /// Returns the length (in bytes) of the CAN message
        /// </summary>
        public int Length
        {
            get
            {
                return this.length;
            }
            set
            {
                this.length = value;
            }
        }

        /// <summary>
        /// Returns the name that is associated with this CAN message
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
        /// Collection of signals associated with this message.
        /// </summary>
        public List<DbcSignal> Signals
        {
            get
            {
                return this.signals;
            }
            set
            {
                this.signals = value;
            }
        }

        /// <summary>
        /// Returns true is this is a CAN FD message
        /// </summary>
        public bool UseCanFD
        {
            get
            {
                return this.useCanFD;
            }
            set
            {
                this.useCanFD = value;
            }
        }

        /// <summary>
        /// Returns true if the CAN FD baud rate switch is enabled.
        /// Returns null if the value is not specified.
        /// </summary>
        public bool? CanFD_BRS
        {
            get
            {
                return this.canFD_BRS;
            }
            set
            {
                this.canFD_BRS = value;
            }
        }

        /// <summary>
        /// Returns true if the message has multiplexed signals
        /// </summary>
        public bool HasMultiplexedSignals()
        {
            // Only the Multiplexed flag counts here; a message whose only special signal is the
            // multiplexor itself returns false.
            DbcSignal result = Signals.Find(delegate(DbcSignal s) { return s.Multiplexed == true; });

            // Find returns null when no signal matches, including when the list is empty.
            return result != null;
        }

    }
}
