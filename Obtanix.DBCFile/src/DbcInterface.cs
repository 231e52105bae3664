/*
 * Loads a native DBC parser library at run time, calls its can_db_read export to parse a CAN
 * database file, and turns the linked lists of messages, signals and value descriptions it returns
 * into DbcMessage, DbcSignal and NamedValue objects. ParseDbcFile uses the library's file version
 * to pick one of two export signatures and one of two sets of struct layouts. It then allocates
 * the output pointer slots and hands the message and attribute-definition slots to the generic
 * ProcessMessages. ProcessMessages walks the lists through the can_message, can_signal and
 * can_enumeration interfaces, so one loop serves both layouts. All diagnostics go through
 * UserMessageCallback, which must be assigned before parsing.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Runtime.InteropServices;

namespace Obtanix.DBCFile
{
    /// <summary>
    /// Holds no state apart from UserMessageCallback: each ParseDbcFile call loads and frees its
    /// own library handle, so separate calls share no native state through this object.
    /// </summary>
    public class DbcInterface
    {
        /// <summary>
        /// Receives every error and warning text produced while parsing. ParseDbcFile throws
        /// InvalidProgramException if it is null, so it must be assigned before the first call.
        /// ProcessMessages invokes it without its own null check and relies on that earlier guard.
        /// </summary>
        public UserMessage UserMessageCallback;

        /// <summary>
        /// Parses sourceDbcFile with the parser library at vectorParserPath and returns its
        /// messages. It returns null, after reporting through UserMessageCallback, when the library
        /// file is missing, cannot be loaded or lacks can_db_read, or when the parser returns
        /// anything but M_CDB_OK. It returns an empty list when ProcessMessages finds no messages
        /// or a missing helper export, so callers have to tell null from empty.
        /// </summary>
        public List<DbcMessage> ParseDbcFile(string vectorParserPath, string sourceDbcFile)
        {
            // Stays null on every early return, which is how failure reaches the caller.
            List<DbcMessage> messageList = null;

            // Checked first so that every later failure has somewhere to be reported; when this
            // throws, no file or library work has happened yet.
            if(UserMessageCallback == null)
            {
                throw new InvalidProgramException("Error: Unable to generate user messages. See UserMessageCallback.");
            }

            // A missing path is reported rather than thrown, and nothing has been allocated yet,
            // so a plain return is enough.
            if (!File.Exists(vectorParserPath))
            {
                UserMessageCallback("Error: Failed to access DLL at " + vectorParserPath);
                return messageList;
            }

            // determining which function pointer signature to use
            FileVersionInfo versionInfo = FileVersionInfo.GetVersionInfo(vectorParserPath);
            Version checkVersion = new Version(versionInfo.FileMajorPart, versionInfo.FileMinorPart);
            // This one flag picks both the can_db_read signature without extra_param and the
            // structs with inline 33-character names. A wrong choice would misalign every field
            // read from the parser's output.
            bool useLegacyParser = checkVersion < new Version(3, 2);

            // Once loaded, the library handle is released on every return, as are the output slots.
            IntPtr pDll = NativeMethods.LoadLibrary(vectorParserPath);
            // Nothing has been allocated before this point, so returning here leaves nothing
            // behind.
            if (pDll == IntPtr.Zero)
            {
                UserMessageCallback("Error: Failed to load the DLL");
                return messageList;
            }

            // The export is looked up by name. The same handle is used again in ProcessMessages to
            // find the attribute query exports.
            IntPtr pAddressOfFunctionToCall = NativeMethods.GetProcAddress(pDll, "can_db_read");
            if (pAddressOfFunctionToCall == IntPtr.Zero)
            {
                UserMessageCallback("Error: Failed to load the DLL");
                // The handle is freed here by hand because the try/finally that normally releases
                // it has not been entered yet.
                NativeMethods.FreeLibrary(pDll);
                return messageList;
            }
            
            // output parameter setup
            IntPtr ptr_can_db_sym_list = Marshal.AllocHGlobal(IntPtr.Size);
            // Zeroing the slot first means a list the parser leaves untouched reads back as
            // IntPtr.Zero. ProcessMessages treats that as empty instead of following an arbitrary
            // value.
            Marshal.WriteIntPtr(ptr_can_db_sym_list, IntPtr.Zero);
            
            IntPtr ptr_can_msg_list = Marshal.AllocHGlobal(IntPtr.Size);
            Marshal.WriteIntPtr(ptr_can_msg_list, IntPtr.Zero);
            
            IntPtr ptr_can_ev_list = Marshal.AllocHGlobal(IntPtr.Size);
            Marshal.WriteIntPtr(ptr_can_ev_list, IntPtr.Zero);
            
            IntPtr ptr_can_btl_list = Marshal.AllocHGlobal(IntPtr.Size);
            Marshal.WriteIntPtr(ptr_can_btl_list, IntPtr.Zero);
            
            IntPtr ptr_can_db_attr_def_list = Marshal.AllocHGlobal(IntPtr.Size);
            Marshal.WriteIntPtr(ptr_can_db_attr_def_list, IntPtr.Zero);
            
            IntPtr ptr_can_db_attr_list = Marshal.AllocHGlobal(IntPtr.Size);
            Marshal.WriteIntPtr(ptr_can_db_attr_list, IntPtr.Zero);
            
            IntPtr ptr_can_db_category_list = Marshal.AllocHGlobal(IntPtr.Size);
            Marshal.WriteIntPtr(ptr_can_db_category_list, IntPtr.Zero);
            
            // The filter argument gets no slot and is passed as a null pointer, which is why it is
            // absent from the cleanup array below.
            IntPtr ptr_can_db_filter = IntPtr.Zero;
            
            IntPtr ptr_can_db_file_comment = Marshal.AllocHGlobal(IntPtr.Size);
            Marshal.WriteIntPtr(ptr_can_db_file_comment, IntPtr.Zero);
            
            IntPtr ptr_can_db_user_data = Marshal.AllocHGlobal(IntPtr.Size);
            Marshal.WriteIntPtr(ptr_can_db_user_data, IntPtr.Zero);
            
            IntPtr ptr_can_db_sigtype_list = Marshal.AllocHGlobal(IntPtr.Size);
            Marshal.WriteIntPtr(ptr_can_db_sigtype_list, IntPtr.Zero);
            
            IntPtr ptr_can_db_valtable_list = Marshal.AllocHGlobal(IntPtr.Size);
            Marshal.WriteIntPtr(ptr_can_db_valtable_list, IntPtr.Zero);
            
            IntPtr ptr_can_db_extra_param = Marshal.AllocHGlobal(IntPtr.Size);
            Marshal.WriteIntPtr(ptr_can_db_extra_param, IntPtr.Zero);
            
            // The try starts only after all twelve slots exist, so the finally block never frees a
            // slot that was not allocated.
            try
            {
                cdbError_t result;
                if (useLegacyParser)
                {
                    // GetDelegateForFunctionPointer wraps the raw export address in the Cdecl
                    // delegate type. That delegate type fixes how many arguments are passed, so it
                    // has to match the export's real thirteen-parameter signature.
                    can_db_read3p1 funcToCall = (can_db_read3p1) Marshal.GetDelegateForFunctionPointer(pAddressOfFunctionToCall, typeof (can_db_read3p1));
                    result = funcToCall(
                        sourceDbcFile,
                        ptr_can_db_sym_list,
                        ptr_can_msg_list,
                        ptr_can_ev_list,
                        ptr_can_btl_list,
                        ptr_can_db_attr_def_list,
                        ptr_can_db_attr_list,
                        ptr_can_db_category_list,
                        ptr_can_db_filter,
                        ptr_can_db_file_comment,
                        ptr_can_db_user_data,
                        ptr_can_db_sigtype_list,
                        ptr_can_db_valtable_list);

                    // Any nonzero code is treated as failure and nothing is converted, including
                    // M_CDB_NEW_SYMBOLS and M_CDB_SYMBOL_SHORTENED_ON_READ.
                    if (result != cdbError_t.M_CDB_OK)
                    {
                        // Enum.GetName returns null for a code not listed in cdbError_t, and null
                        // concatenates as an empty string, so an unknown code yields the message
                        // with no name after it.
                        UserMessageCallback("Error: Could not parse DBC file, returned result " + Enum.GetName(typeof (cdbError_t), result));
                        return messageList;
                    }
                    else
                    {
                        // Only the message list and the attribute definition list are read back.
                        // The three legacy structs go together because all three match the legacy
                        // parser's layout.
                        messageList = ProcessMessages<can_db_msg_t_3p1, can_db_sig_t_3p1, can_db_val_t_3p1>(pDll, ptr_can_msg_list, ptr_can_db_attr_def_list);
                    }
                }
                else
                {
                    // Same flow as the legacy branch, but the newer export takes a fourteenth
                    // extra_param slot and its lists are read with the pointer-name layouts.
                    can_db_read funcToCall = (can_db_read)Marshal.GetDelegateForFunctionPointer(pAddressOfFunctionToCall, typeof(can_db_read));
                    result = funcToCall(
                        sourceDbcFile,
                        ptr_can_db_sym_list,
                        ptr_can_msg_list,
                        ptr_can_ev_list,
                        ptr_can_btl_list,
                        ptr_can_db_attr_def_list,
                        ptr_can_db_attr_list,
                        ptr_can_db_category_list,
                        ptr_can_db_filter,
                        ptr_can_db_file_comment,
                        ptr_can_db_user_data,
                        ptr_can_db_sigtype_list,
                        ptr_can_db_valtable_list,
                        ptr_can_db_extra_param);

                    if (result != cdbError_t.M_CDB_OK)
                    {
                        UserMessageCallback("Error: Could not parse DBC file, returned result " + Enum.GetName(typeof(cdbError_t), result));
                        return messageList;
                    }
                    else
                    {
                        // Runs inside the try, so the library is still loaded while its lists are
                        // walked and its attribute functions are called.
                        messageList = ProcessMessages<can_db_msg_t, can_db_sig_t, can_db_val_t>(pDll, ptr_can_msg_list, ptr_can_db_attr_def_list);
                    }
                }
            }
            finally
            {
                // By this point ProcessMessages has copied everything it needs into managed
                // objects, so the returned list does not depend on the library staying loaded.
                NativeMethods.FreeLibrary(pDll);
                foreach (IntPtr slot in new[] { ptr_can_db_sym_list, ptr_can_msg_list, ptr_can_ev_list, ptr_can_btl_list,
                    ptr_can_db_attr_def_list, ptr_can_db_attr_list, ptr_can_db_category_list, ptr_can_db_file_comment,
                    ptr_can_db_user_data, ptr_can_db_sigtype_list, ptr_can_db_valtable_list, ptr_can_db_extra_param })
                {
                    // Freed even when the parser never wrote to a slot, since every slot in this
                    // array was allocated above.
                    Marshal.FreeHGlobal(slot);
                }
            }

            // Reached only after a successful parse; holds the list built by ProcessMessages,
            // which may be empty.
            return messageList;
        }

        /// <summary>
        /// Converts the native message list into DbcMessage objects. T1, T2 and T3 are the struct
        /// layouts for messages, signals and value descriptions. PtrToStructure copies each native
        /// node into one of them, and the interface constraints let the same code read name, id,
        /// next and the rest from either layout. msg_list_ptr and attr_def_list_ptr are the slots
        /// filled by can_db_read, not the lists themselves, so each is dereferenced once.
        /// </summary>
        private List<DbcMessage> ProcessMessages<T1, T2, T3>(IntPtr pDll, IntPtr msg_list_ptr, IntPtr attr_def_list_ptr)
            where T1 : can_message
            where T2 : can_signal
            where T3 : can_enumeration
        {
            // Created up front so each early return hands back an empty list rather than null.
            List<DbcMessage> messageList = new List<DbcMessage>();

            if (pDll != IntPtr.Zero)
            {
                if (msg_list_ptr != IntPtr.Zero)
                {
                    // All four attribute exports are fetched before any message is read. If one is
                    // missing, the whole conversion is abandoned with an empty list, even when the
                    // file has messages.
                    IntPtr pIsMsgAttributeDefined = NativeMethods.GetProcAddress(pDll, "can_db_is_msg_attribute_defined");
                    IntPtr pGetMsgAttrval = NativeMethods.GetProcAddress(pDll, "can_db_get_msg_attrval");
                    IntPtr pIsAttributeDefinedForType = NativeMethods.GetProcAddress(pDll, "can_db_is_attribute_defined_for_type");
                    IntPtr pGetAttrdefault = NativeMethods.GetProcAddress(pDll, "can_db_get_attrdefault");

                    if (pIsMsgAttributeDefined == IntPtr.Zero)
                    {
                        // Each missing export gets its own message, so the user sees exactly which
                        // function the library lacks.
                        UserMessageCallback("Error: Parser method not defined for \"can_db_is_msg_attribute_defined\"");
                        return messageList;
                    }

                    if (pGetMsgAttrval == IntPtr.Zero)
                    {
                        UserMessageCallback("Error: Parser method not defined for \"can_db_get_msg_attrval\"");
                        return messageList;
                    }

                    if (pIsAttributeDefinedForType == IntPtr.Zero)
                    {
                        UserMessageCallback("Error: Parser method not defined for \"can_db_is_attribute_defined_for_type\"");
                        return messageList;
                    }

                    if (pGetAttrdefault == IntPtr.Zero)
                    {
                        UserMessageCallback("Error: Parser method not defined for \"can_db_get_attrdefault\"");
                        return messageList;
                    }

                    // Delegates are built only once all four addresses are known to be nonzero,
                    // since GetDelegateForFunctionPointer rejects a zero pointer with an
                    // exception.
                    can_db_is_msg_attribute_defined isMsgAttributeDefined = (can_db_is_msg_attribute_defined)Marshal.GetDelegateForFunctionPointer(pIsMsgAttributeDefined, typeof(can_db_is_msg_attribute_defined));
                    can_db_get_msg_attrval getMsgAttrval = (can_db_get_msg_attrval)Marshal.GetDelegateForFunctionPointer(pGetMsgAttrval, typeof(can_db_get_msg_attrval));
                    can_db_is_attribute_defined_for_type isAttributeDefinedForType = (can_db_is_attribute_defined_for_type) Marshal.GetDelegateForFunctionPointer(pIsAttributeDefinedForType, typeof(can_db_is_attribute_defined_for_type));
                    can_db_get_attrdefault getAttrdefault= (can_db_get_attrdefault) Marshal.GetDelegateForFunctionPointer(pGetAttrdefault, typeof(can_db_get_attrdefault));

                    // Dereferencing the slot yields the list head; a zero head means the file
                    // defines no messages.
                    IntPtr firstMsgPtr = Marshal.ReadIntPtr(msg_list_ptr);
                    // Needed only for the CANFD_BRS default below, but read unconditionally.
                    // Whatever pointer the slot holds, zero included, is passed on to the native
                    // query as it is.
                    IntPtr attrDefList = Marshal.ReadIntPtr(attr_def_list_ptr);

                    // Asks whether CANFD_BRS is defined for message objects at file level, so its
                    // default can stand in for messages that do not set it themselves.
                    int brsDefaultDefined = isAttributeDefinedForType(attrDefList, can_db_obj_t.kObjMessage, "CANFD_BRS");
                    bool brsDefault = false;
                    if (brsDefaultDefined > 0)
                    {
                        // The default is read through the sval half of the attribute value union,
                        // as a pointer to an ANSI string. It counts as true only when that text
                        // starts with 1: "1" gives true and "0" gives false.
                        can_db_attr_value_t result = getAttrdefault(attrDefList, "CANFD_BRS");
                        string defValue = Marshal.PtrToStringAnsi(result.sval);
                        brsDefault = defValue.StartsWith("1");
                    }

                    // This check lets the do-while below run its first pass without testing the
                    // head.
                    if (firstMsgPtr != IntPtr.Zero)
                    {
                        T1 msg;

                        // declare a pointer variable to hold the address of the node
                        IntPtr curMsgPtr = firstMsgPtr;

                        // keep fetching messages until we encounter a null one
                        do
                        {
                            // PtrToStructure copies the native node into a boxed T1 and converts
                            // the name and comment into managed strings. The managed copy holds
                            // those strings itself rather than pointers to them.
                            msg = (T1)Marshal.PtrToStructure(curMsgPtr, typeof(T1));

                            DbcMessage currentMessage = new DbcMessage();
                            messageList.Add(currentMessage);

                            currentMessage.Name = msg.name;
                            currentMessage.Identifier = msg.id & (uint) EXTENDED_ID.MASK; // last 29 bits are for the message id
                            currentMessage.Comment = msg.comment;
                            currentMessage.Length = msg.bytcnt;
                            // Extended comes from the top bit alone. An id of 0x80000123 gives
                            // Identifier 0x123 with Extended true, while 0x00000123 gives the same
                            // Identifier with Extended false.
                            currentMessage.Extended = (msg.id & (uint) EXTENDED_ID.BIT) == (uint) EXTENDED_ID.BIT;
                            
                            // Each attribute query takes the native node address, not the managed
                            // copy, so curMsgPtr must not be advanced before these calls. When
                            // GenMsgCycleTime is undefined, the property keeps whatever DbcMessage
                            // starts with.
                            int exists = isMsgAttributeDefined(curMsgPtr, "GenMsgCycleTime");
                            if (exists != 0)
                            {
                                can_db_attr_value_t result = getMsgAttrval(curMsgPtr, "GenMsgCycleTime");
                                currentMessage.GenMsgCycleTime = result.dval;
                            }

                            exists = isMsgAttributeDefined(curMsgPtr, "VFrameFormat");
                            if (exists != 0)
                            {
                                can_db_attr_value_t result = getMsgAttrval(curMsgPtr, "VFrameFormat");
                                // Only values above 1 turn on CAN FD: a VFrameFormat of 0 or 1
                                // gives false, and 2 or more gives true.
                                currentMessage.UseCanFD = result.dval > 1.0;

                                if (currentMessage.UseCanFD)
                                {
                                    // BRS is examined only for CAN FD messages; for classic frames
                                    // CanFD_BRS is never assigned here.
                                    exists = isMsgAttributeDefined(curMsgPtr, "CANFD_BRS");
                                    if (exists != 0)
                                    {
                                        can_db_attr_value_t result2 = getMsgAttrval(curMsgPtr, "CANFD_BRS");
                                        // The per-message value is read as a number through dval,
                                        // and any positive value means true. The file-level
                                        // default, by contrast, is parsed from text.
                                        currentMessage.CanFD_BRS = result2.dval > 0.0;
                                    }
                                    else
                                    {
                                        // Falls back to the file default computed before the loop,
                                        // which is false when the attribute has no definition at
                                        // all.
                                        currentMessage.CanFD_BRS = brsDefault;
                                    }
                                }
                            }
                            else
                            {
                                currentMessage.UseCanFD = false;
                            }

                            // The next pointer is taken from the copy now. The signals below are
                            // reached through msg.siglist, so advancing here does not affect them.
                            curMsgPtr = msg.next;

                            // A positive sigcnt with no list is reported and the message is kept
                            // with no signals. The count is not used otherwise, so a list whose
                            // length differs from sigcnt is accepted as it is.
                            if (msg.sigcnt > 0 && msg.siglist == IntPtr.Zero)
                            {
                                UserMessageCallback(string.Format("DBC Message \"{0}\" data integrity issue.  Expects ({1}) signals, but signal list is empty.",
                                    msg.name, msg.sigcnt));
                            }
                            else if (msg.siglist != IntPtr.Zero)
                            {
                                IntPtr curSigPtr = msg.siglist;
                                do
                                {
                                    // The pointer advances right after the copy, and the loop ends
                                    // when a node's next is zero.
                                    T2 signal = (T2)Marshal.PtrToStructure(curSigPtr, typeof(T2));
                                    curSigPtr = signal.next;

                                    // Writes a trace line per signal to the console, separately
                                    // from UserMessageCallback.
                                    Console.WriteLine("    Signal name: " + signal.name + " starting bit: " + signal.bitstart);

                                    DbcSignal currentSignal = new DbcSignal();
                                    currentMessage.Signals.Add(currentSignal);

                                    currentSignal.Comment = signal.comment;
                                    currentSignal.Factor = signal.factor;
                                    currentSignal.Maximum = signal.max;
                                    currentSignal.Minimum = signal.min;
                                    // Each flag is tested by masking bitflags. With bitflags
                                    // 0x0003 the signal is Motorola-ordered and signed, but
                                    // neither multiplexed nor a multiplexor. 0x0004 sets
                                    // Multiplexed and 0x0008 sets Multiplexor.
                                    currentSignal.Multiplexed = (signal.bitflags & (ushort) can_signal_bitfield.ismode) == (ushort) can_signal_bitfield.ismode;
                                    currentSignal.Multiplexor = (signal.bitflags & (ushort) can_signal_bitfield.modeflag) == (ushort) can_signal_bitfield.modeflag;
                                    currentSignal.Name = signal.name;
                                    currentSignal.Offset = signal.offset;
                                    currentSignal.StartBit = signal.bitstart;
                                    currentSignal.SignalSize = signal.bitcount;
                                    currentSignal.Signed = (signal.bitflags & (ushort)can_signal_bitfield.issigned) == (ushort)can_signal_bitfield.issigned;
                                    currentSignal.Units = signal.unit;

                                    // Any val_type outside the three known values leaves ValueType
                                    // as DbcSignal created it.
                                    switch (signal.val_type)
                                    {
                                        case can_db_sigval_t.kSigvalInteger:
                                            currentSignal.ValueType = DbcValueType.Integer;
                                            break;
                                        case can_db_sigval_t.kSigvalFloat:
                                            currentSignal.ValueType = DbcValueType.Float;
                                            break;
                                        case can_db_sigval_t.kSigvalDouble:
                                            currentSignal.ValueType = DbcValueType.Double;
                                            break;
                                    }

                                    // A set ismotorola bit maps to BigEndian, and a clear bit to
                                    // LittleEndian.
                                    if ((signal.bitflags & (ushort) can_signal_bitfield.ismotorola) == (ushort)can_signal_bitfield.ismotorola)
                                        currentSignal.ByteOrder = ByteOrder.BigEndian;
                                    else
                                        currentSignal.ByteOrder = ByteOrder.LittleEndian;

                                    // ValueList stays null, not empty, when the signal has no
                                    // value descriptions, so consumers must check for null.
                                    if (signal.value_list != IntPtr.Zero)
                                    {
                                        IntPtr curValPtr = signal.value_list;
                                        currentSignal.ValueList = new List<NamedValue>();

                                        do
                                        {
                                            T3 val = (T3)Marshal.PtrToStructure(curValPtr, typeof(T3));
                                            // The unsigned value is cast to int. In the default
                                            // unchecked context, values above int.MaxValue wrap,
                                            // so 0xFFFFFFFF becomes -1.
                                            currentSignal.ValueList.Add(new NamedValue(val.text, (int) val.value));
                                            curValPtr = val.next;
                                        } while (curValPtr != IntPtr.Zero);
                                    }

                                } while (curSigPtr != IntPtr.Zero);
                            }

                        } while (curMsgPtr != IntPtr.Zero);
                    }
                }
            }

            return messageList;
        }

        #region Unmanaged Structures

        /// <summary>
        /// Message node layout for parsers below version 3.2. Sequential layout means field order
        /// and sizes must match the native struct exactly. Here the name is an inline 33-character
        /// array, whereas the newer layout holds a pointer.
        /// </summary>
        [StructLayout(LayoutKind.Sequential)]
        private struct can_db_msg_t_3p1 : can_message
        {
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 33)]
            private string _name;

            [MarshalAs(UnmanagedType.U4)]
            private uint _id;

            [MarshalAs(UnmanagedType.U2)]
            public ushort _bytcnt;

            [MarshalAs(UnmanagedType.U2)]
            private ushort _sigcnt;

            /// <summary>
            /// station, category, siggrouplist and txlist keep the later fields at their native
            /// offsets even though the conversion reads none of them.
            /// </summary>
            public IntPtr station;
            private IntPtr _siglist;
            private IntPtr _next;

            [MarshalAs(UnmanagedType.LPStr)]
            public string _comment;

            private IntPtr _attr_list;

            public IntPtr category;
            public IntPtr siggrouplist;
            public IntPtr txlist;

            #region wrapper methods

            /// <summary>
            /// The properties only forward to the backing fields, so the struct satisfies
            /// can_message; no conversion happens in getters or setters.
            /// </summary>
            public string name
            {
                get { return _name; }
                set { _name = value; }
            }

            public uint id
            {
                get { return _id; }
                set { _id = value; }
            }

            public ushort bytcnt
            {
                get { return _bytcnt; }
                set { _bytcnt = value; }
            }

            public ushort sigcnt
            {
                get { return _sigcnt; }
                set { _sigcnt = value; }
            }

            public IntPtr siglist
            {
                get { return _siglist; }
                set { _siglist = value; }
            }

            public IntPtr next
            {
                get { return _next; }
                set { _next = value; }
            }

            public string comment
            {
                get { return _comment; }
                set { _comment = value; }
            }

            public IntPtr attr_list
            {
                get { return _attr_list; }
                set { _attr_list = value; }
            }
            #endregion
        }

        /// <summary>
        /// Message node layout for version 3.2 and later. It differs from the legacy one in _name,
        /// which is a string pointer rather than an inline array, and that shifts every field after
        /// it.
        /// </summary>
        [StructLayout(LayoutKind.Sequential)]
        private struct can_db_msg_t : can_message
        {
            [MarshalAs(UnmanagedType.LPStr)]
            private string _name;

            [MarshalAs(UnmanagedType.U4)]
            private uint _id;

            [MarshalAs(UnmanagedType.U2)]
            public ushort _bytcnt;

            [MarshalAs(UnmanagedType.U2)]
            private ushort _sigcnt;

            public IntPtr station;
            private IntPtr _siglist;
            private IntPtr _next;

            [MarshalAs(UnmanagedType.LPStr)]
            public string _comment;

            private IntPtr _attr_list;

            public IntPtr category;
            public IntPtr siggrouplist;
            public IntPtr txlist;

            #region wrapper methods

            public string name
            {
                get { return _name; }
                set { _name = value; }
            }

            public uint id
            {
                get { return _id; }
                set { _id = value; }
            }

            public ushort bytcnt
            {
                get { return _bytcnt; }
                set { _bytcnt = value; }
            }

            public ushort sigcnt
            {
                get { return _sigcnt; }
                set { _sigcnt = value; }
            }

            public IntPtr siglist
            {
                get { return _siglist; }
                set { _siglist = value; }
            }

            public IntPtr next
            {
                get { return _next; }
                set { _next = value; }
            }

            public string comment
            {
                get { return _comment; }
                set { _comment = value; }
            }

            public IntPtr attr_list
            {
                get { return _attr_list; }
                set { _attr_list = value; }
            }
            #endregion
        }

        /// <summary>
        /// Legacy signal node layout. Besides the inline name, it has a 32-bit mode field after the
        /// bit flags that the newer layout lacks, so the two cannot share one definition.
        /// </summary>
        [StructLayout(LayoutKind.Sequential)]
        private struct can_db_sig_t_3p1 : can_signal
        {
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 33)]
            private string _name;

            [MarshalAs(UnmanagedType.U2)]
            private ushort _bitstart;

            [MarshalAs(UnmanagedType.U2)]
            private ushort _bitcount;

            [MarshalAs(UnmanagedType.U2)]
            public ushort _bitflags;

            /// <summary>
            /// Must stay between _bitflags and _offset so the doubles after it line up with the
            /// native record.
            /// </summary>
            [MarshalAs(UnmanagedType.U4)]
            public uint mode;

            private double _offset;
            private double _factor;

            /// <summary>
            /// _unit is an inline 33-character array in both signal layouts, unlike _name.
            /// </summary>
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 33)]
            public string _unit;

            private double _min;
            private double _max;
            private IntPtr _next;

            [MarshalAs(UnmanagedType.U2)]
            public ushort rxcount;

            public IntPtr rxlist;

            [MarshalAs(UnmanagedType.LPStr)]
            public string _comment;

            public IntPtr attr_list;

            private IntPtr _value_list;

            public IntPtr sig_type;

            /// <summary>
            /// Marshalled at the size of its uint underlying type, four bytes.
            /// </summary>
            private can_db_sigval_t _val_type;

            public IntPtr message;

            #region wrapper methods

            public string name
            {
                get { return _name; }
                set { _name = value; }
            }

            public ushort bitstart
            {
                get { return _bitstart; }
                set { _bitstart = value; }
            }

            public ushort bitcount
            {
                get { return _bitcount; }
                set { _bitcount = value; }
            }

            public ushort bitflags
            {
                get { return _bitflags; }
                set { _bitflags = value; }
            }

            public double offset
            {
                get { return _offset; }
                set { _offset = value; }
            }

            public double factor
            {
                get { return _factor; }
                set { _factor = value; }
            }

            public string unit
            {
                get { return _unit; }
                set { _unit = value; }
            }

            public double min
            {
                get { return _min; }
                set { _min = value; }
            }

            public double max
            {
                get { return _max; }
                set { _max = value; }
            }

            public IntPtr next
            {
                get { return _next; }
                set { _next = value; }
            }

            public string comment
            {
                get { return _comment; }
                set { _comment = value; }
            }

            public IntPtr value_list
            {
                get { return _value_list; }
                set { _value_list = value; }
            }

            public can_db_sigval_t val_type
            {
                get { return _val_type; }
                set { _val_type = value; }
            }

            #endregion
        }

        /// <summary>
        /// Signal node layout for version 3.2 and later. It has a pointer name and no mode field,
        /// plus a two-byte field between _next and rxcount.
        /// </summary>
        [StructLayout(LayoutKind.Sequential)]
        private struct can_db_sig_t : can_signal
        {
            [MarshalAs(UnmanagedType.LPStr)]
            private string _name;

            [MarshalAs(UnmanagedType.U2)]
            private ushort _bitstart;

            [MarshalAs(UnmanagedType.U2)]
            private ushort _bitcount;

            [MarshalAs(UnmanagedType.U2)]
            public ushort _bitflags;

            private double _offset;
            private double _factor;

            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 33)]
            public string _unit;

            private double _min;
            private double _max;
            private IntPtr _next;

            /// <summary>
            /// Kept so rxcount and the pointers after it sit at their native offsets.
            /// </summary>
            [MarshalAs(UnmanagedType.U2)]
            public ushort unknown2Bytes;

            [MarshalAs(UnmanagedType.U2)]
            public ushort rxcount;

            public IntPtr rxlist;

            [MarshalAs(UnmanagedType.LPStr)]
            public string _comment;

            public IntPtr attr_list;

            private IntPtr _value_list;

            public IntPtr sig_type;

            private can_db_sigval_t _val_type;

            public IntPtr message;

            #region wrapper methods

            public string name
            {
                get { return _name; }
                set { _name = value; }
            }

            public ushort bitstart
            {
                get { return _bitstart; }
                set { _bitstart = value; }
            }

            public ushort bitcount
            {
                get { return _bitcount; }
                set { _bitcount = value; }
            }

            public ushort bitflags
            {
                get { return _bitflags; }
                set { _bitflags = value; }
            }

            public double offset
            {
                get { return _offset; }
                set { _offset = value; }
            }

            public double factor
            {
                get { return _factor; }
                set { _factor = value; }
            }

            public string unit
            {
                get { return _unit; }
                set { _unit = value; }
            }

            public double min
            {
                get { return _min; }
                set { _min = value; }
            }

            public double max
            {
                get { return _max; }
                set { _max = value; }
            }

            public IntPtr next
            {
                get { return _next; }
                set { _next = value; }
            }

            public string comment
            {
                get { return _comment; }
                set { _comment = value; }
            }

            public IntPtr value_list
            {
                get { return _value_list; }
                set { _value_list = value; }
            }

            public can_db_sigval_t val_type
            {
                get { return _val_type; }
                set { _val_type = value; }
            }

            #endregion
        }

        /// <summary>
        /// Value description node for the newer parser: a numeric value, a pointer to its text, and
        /// the next node.
        /// </summary>
        [StructLayout(LayoutKind.Sequential)]
        private struct can_db_val_t : can_enumeration
        {
            [MarshalAs(UnmanagedType.U4)]
            private uint _value;

            [MarshalAs(UnmanagedType.LPStr)]
            private string _text;

            private IntPtr _next;

            #region wrapper methods

            public uint value
            {
                get { return _value; }
                set { _value = value; }
            }

            public string text
            {
                get { return _text; }
                set { _text = value; }
            }

            public IntPtr next
            {
                get { return _next; }
                set { _next = value; }
            }

            #endregion

        }

        /// <summary>
        /// Legacy value description node. It has the same fields, but the text is an inline
        /// 33-character array.
        /// </summary>
        [StructLayout(LayoutKind.Sequential)]
        private struct can_db_val_t_3p1 : can_enumeration
        {
            [MarshalAs(UnmanagedType.U4)]
            private uint _value;

            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 33)]
            private string _text;

            private IntPtr _next; 

            #region wrapper methods

            public uint value
            {
                get { return _value; }
                set { _value = value; }
            }

            public string text
            {
                get { return _text; }
                set { _text = value; }
            }

            public IntPtr next
            {
                get { return _next; }
                set { _next = value; }
            }

            #endregion

        }

        #endregion

        #region enums

        /// <summary>
        /// The identifier bits and the extended-frame flag of a message id.
        /// </summary>
        private enum EXTENDED_ID : uint
        {
            /// <summary>
            /// Keeps the low 29 bits, the width of an extended identifier, so an 11-bit standard id
            /// passes through unchanged.
            /// </summary>
            MASK = 0x1FFFFFFF,
            /// <summary>
            /// Lies outside MASK, so masking removes it from Identifier while the flag test still
            /// sees it.
            /// </summary>
            BIT = 0x80000000
        }
        /// <summary>
        /// Object kinds for the attribute definition query; ProcessMessages passes kObjMessage to
        /// look for message-level definitions.
        /// </summary>
        private enum can_db_obj_t : uint
        {
            kObjDatabase    = 0,           /* database object */
            kObjNode        = 1,           /* node object (ECU) */
            kObjMessage     = 2,           /* message object */
            kObjSignal      = 3,           /* signal object */
            kObjEnvironment = 4,           /* environment variable */
            kObjSignaltype  = 5,           /* signal type   */
            kRelNodeRxSig   = 6,           /* relation node rx signal          */
            kRelNodeTxMsg   = 7,           /* relation node tx message         */
            kRelNodeEnvVar  = 8             /* relation node environment variable */
        }
        /// <summary>
        /// Bit values inside a signal's bitflags. Several can be set at once, and each is tested
        /// separately.
        /// </summary>
        private enum can_signal_bitfield : ushort
        {
            ismotorola = 0x0001,            /* motorola byte order */
            issigned   = 0x0002,            /* signed signal */
            ismode     = 0x0004,            /* multiplexed signal */
            modeflag   = 0x0008             /* multiplexor signal */
        }
        /// <summary>
        /// Declared as uint so it marshals as a four-byte field inside the signal structs.
        /// </summary>
        private enum can_db_sigval_t : uint
        {
            kSigvalInteger  = 0,            /* 16 or 32 bit signed  */
            kSigvalFloat    = 1,            /* 32 bit float         */
            kSigvalDouble   = 2             /* 64 bit real          */
        }
        /// <summary>
        /// Data type tag of an attribute definition, held in can_db_attr_def_t.dtyp.
        /// </summary>
        private enum can_db_data_t : Int32
        {
            kDtypUndef  = -1,   /* no type introduced */
            kDtypInt    = 0,    /* type integer */
            kDtypFloat  = 1,    /* type float */
            kDtypString = 2,    /* type string */
            kDtypEnum   = 3,    /* type enumerated */
            kDtypHex    = 4,    /* type hex */
        }
        /// <summary>
        /// Result codes of can_db_read. Only M_CDB_OK lets conversion go ahead, and the member
        /// names appear verbatim in error messages.
        /// </summary>
        private enum cdbError_t : uint
        {
            M_CDB_OK = 0,                   /* no errors                          */
            M_CDB_YYERROR = 1,              /* yacc syntax error                  */
            M_CDB_ERROR = 2,                /* program error                      */
            M_CDB_ASSERT = 3,               /* program error                      */
            M_CDB_MDFLIB_ERROR = 4,         /* program error in library           */
            M_CDB_MDFLIB_ASSERT = 5,        /* program error in library           */
            M_CDB_COMMANDLINE = 6,          /* error in parsing command line      */
            M_CDB_BAD_OPTION = 7,           /* unknown command line option        */
            M_CDB_DIFF_OUTPUT = 8,          /* cannot output in 2 formats         */
            M_CDB_NO_FILE = 9,              /* no output file supplied            */
            M_CDB_MISSING_PAR = 10,         /* missing program parameters         */
            M_CDB_ILLEGAL_MODE = 11,        /* illegal file mode                  */
            M_CDB_BAD_SEGMENT = 12,         /* bad segment type                   */
            M_CDB_WRITE_ERROR = 13,         /* write error on alias output file   */
            M_CDB_CAN_DB_SYNTAX = 14,       /* syntax error in can database file  */
            M_CDB_CAN_DB_FORMAT = 15,       /* unknown can database file format   */
            M_CDB_CAN_DB_OPEN = 16,         /* cannot open can database file      */
            M_CDB_CAN_DBC_FORMAT = 17,      /* unknown dbc can database file format */
            M_CDB_CAN_DBC_CONVERT = 18,     /* error converting dbc database file */
            M_CDB_MULTIPLE_SYMBOL = 19,     /* multiple symbols with same name    */
            M_CDB_UNKNOWN_SYMBOL = 20,      /* definition of unknown symbol       */
            M_CDB_UNKNOWN_ATTR = 21,        /* definition of unknown attribute    */
            M_CDB_NO_LOG = 22,              /* cannot open log file for writing   */
            M_CDB_FILE_OPEN = 23,           /* cannot open file for writing       */
            M_CDB_NO_MEMORY = 24,           /* cannot complete due to lack memory */
            M_CDB_BAD_ENVVAR_TYPE= 25,      /* bad prototype for environment var  */
            M_CDB_NEW_SYMBOLS= 26,          /* new symbols added in db            */
            M_CDB_BAD_CHAR= 27,             /* bad character in database          */
            M_CDB_UNKNOWN_CATEGORY = 28,    /* unknown category                   */
            M_CDB_UNKNOWN_ENVVAR_DATA = 29, /* unknown data type specification    */
            M_CDB_SYMBOL_SHORTENED_ON_READ = 30,
        }

        #endregion

        #region interfaces

        /// <summary>
        /// Common view of both value description layouts, so ProcessMessages can read either one
        /// through T3.
        /// </summary>
        private interface can_enumeration
        {
            IntPtr next { get; set; }
            string text { get; set; }
            uint value { get; set; }
        }

        /// <summary>
        /// Common view of both message layouts. ProcessMessages reads name, id, comment, bytcnt,
        /// sigcnt, siglist and next through it.
        /// </summary>
        private interface can_message
        {
            IntPtr attr_list { get; set; }
            ushort bytcnt { get; set; }
            string comment { get; set; }
            uint id { get; set; }
            string name { get; set; }
            IntPtr next { get; set; }
            ushort sigcnt { get; set; }
            IntPtr siglist { get; set; }
        }

        /// <summary>
        /// Common view of both signal layouts. Fields outside it, such as mode or rxcount, cannot
        /// be reached through T2.
        /// </summary>
        private interface can_signal
        {
            ushort bitcount { get; set; }
            ushort bitflags { get; set; }
            ushort bitstart { get; set; }
            string comment { get; set; }
            double factor { get; set; }
            double max { get; set; }
            double min { get; set; }
            string name { get; set; }
            IntPtr next { get; set; }
            double offset { get; set; }
            string unit { get; set; }
            can_db_sigval_t val_type { get; set; }
            IntPtr value_list { get; set; }
        } 
        #endregion

        #region DllFunctions

        // Special Attribute Definition Query

        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        private delegate int can_db_is_msg_attribute_defined(IntPtr msg, [MarshalAs(UnmanagedType.LPStr)]string attrName);

        /// <summary>
        /// Same shape as the message query, but keyed on an attribute list pointer instead of a
        /// message node.
        /// </summary>
        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        private delegate int can_db_is_db_attribute_defined(IntPtr attr_list, [MarshalAs(UnmanagedType.LPStr)]string attrName);

        // Special Attribute Value Query

        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        private delegate can_db_attr_value_t can_db_get_msg_attrval(IntPtr msg, [MarshalAs(UnmanagedType.LPStr)]string attrName);

        /// <summary>
        /// Returns the default value of a named attribute from the definition list. The result is a
        /// union, so the caller must know whether to read sval or dval.
        /// </summary>
        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        private delegate can_db_attr_value_t can_db_get_attrdefault(IntPtr attr_def_list, [MarshalAs(UnmanagedType.LPStr)]string attrName);

        // Attribute Definition Query
        
        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        private delegate int can_db_is_attribute_defined_for_type(IntPtr attr_def_list, can_db_obj_t objType, [MarshalAs(UnmanagedType.LPStr)]string attrName);

        #endregion

        /// <summary>
        /// Signature of can_db_read for version 3.2 and later. Each list argument is the address of
        /// a slot the parser writes into, and the filename is passed as an ANSI string. Under Cdecl
        /// the caller pops the arguments, so the parameter list must match the export exactly.
        /// </summary>
        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        private delegate cdbError_t can_db_read(
            [MarshalAs(UnmanagedType.LPStr)] string filename,
            IntPtr sym_list,
            IntPtr msg_list,
            IntPtr ev_list,
            IntPtr btl_list,
            IntPtr attr_def_list,
            IntPtr attr_list,
            IntPtr category_list,
            IntPtr filter,
            IntPtr file_comment,
            IntPtr user_data,
            IntPtr sigtype_list,
            IntPtr valtable_list,
            IntPtr extra_param);

        /// <summary>
        /// Legacy signature, identical to can_db_read except that it has no extra_param.
        /// </summary>
        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        private delegate cdbError_t can_db_read3p1(
            [MarshalAs(UnmanagedType.LPStr)] string filename,
            IntPtr sym_list,
            IntPtr msg_list,
            IntPtr ev_list,
            IntPtr btl_list,
            IntPtr attr_def_list,
            IntPtr attr_list,
            IntPtr category_list,
            IntPtr filter,
            IntPtr file_comment,
            IntPtr user_data,
            IntPtr sigtype_list,
            IntPtr valtable_list);

        #region SubstructuresForCanDbAttrDef

        /// <summary>
        /// Native attribute definition record: owning object kind, inline name, data type, range,
        /// default value and next link.
        /// </summary>
        [StructLayout(LayoutKind.Sequential)]
        private struct can_db_attr_def_t
        {
            public can_db_obj_t obj;
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 33)]
            public string name;
            public can_db_data_t dtyp;
            public can_db_attr_def_t_range range;
            public can_db_attr_value_t defval;
            public IntPtr next;
        }
        
        /// <summary>
        /// Union of a string pointer and a numeric range. sval and min share offset 0 and max sits
        /// at offset 8, so which fields mean anything depends on the definition's dtyp.
        /// </summary>
        [StructLayout(LayoutKind.Explicit)]
        private struct can_db_attr_def_t_range
        {
            [FieldOffset(0)] public IntPtr sval;
            [FieldOffset(0)] public double min;
            [FieldOffset(8)] public double max;
        }

        #endregion

        #region CanDbAttr
        /// <summary>
        /// Attribute instance: a pointer to its definition, a numeric value and a next link.
        /// </summary>
        [StructLayout(LayoutKind.Sequential)]
        private struct can_db_attr_t
        {
            public IntPtr def;
            public double value;
            public IntPtr next;
        }
        
        /// <summary>
        /// Union returned by the attribute queries. sval reads the bytes at offset 0 as a string
        /// pointer and dval reads them as a double, so reading the other view just reinterprets the
        /// same bytes.
        /// </summary>
        [StructLayout(LayoutKind.Explicit)]
        private struct can_db_attr_value_t
        {
            [FieldOffset(0)] public IntPtr sval;
            [FieldOffset(0), MarshalAs(UnmanagedType.R8)] public double dval;
        }
        #endregion

        #region Structure

        /// <summary>
        /// Symbol record with an inline name, a next link, a comment, an attribute list and a
        /// category.
        /// </summary>
        [StructLayout(LayoutKind.Sequential)]
        private struct can_db_sym_t
        {
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 33)]
            public string name;

            [MarshalAs(UnmanagedType.U1)]
            public IntPtr next;

            [MarshalAs(UnmanagedType.LPStr)]
            public string comment;

            public IntPtr attr_list;

            public IntPtr category;
        }

        #endregion
    }
}
