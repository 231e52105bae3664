/*
 * Converts a MotoTuneDll variable list into an A2l object model with one project and one module.
 * Each VarDec becomes a characteristic, axis-points object or measurement, depending on its class
 * and on either its write access or its storage. Conversion methods, value tables and record
 * layouts are created on demand and shared through keyed caches. Function groups are built into a
 * parent/child tree as items are added. The functions are attached to the module only after every
 * VarDec is processed, and curve and map axes are linked last, so a prelookup may appear after the
 * curve or map that uses it. Warnings go to an optional message collector.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using LorlaVex.ASAP2.DataModel;
using LorlaVex.TDB.DataModel;

namespace LorlaVex.ASAP2 {
    /// <summary>
    /// Every field below is reset at the start of Transform, so one instance can run conversions
    /// one after another. Overlapping calls would share and overwrite the same state.
    /// </summary>
    internal class MotoTuneDLLTransform {


        /// <summary>
        /// Source of the current conversion; AddModule reads its DLL name.
        /// </summary>
        MotoTuneDll motoTuneDll;
        /// <summary>
        /// Model under construction. Every Add* method writes into a2l.Project.Modules[0], so
        /// AddModule must have run first.
        /// </summary>
        A2l a2l;

        /// <summary>
        /// May be null; the Log helpers then drop their messages.
        /// </summary>
        IMessageCollector messages;

        /// <summary>
        /// Names already converted by AddVarDecs. A later VarDec with a listed name is skipped, and
        /// a name is listed only when its class was handled.
        /// </summary>
        List<string> asap2Names;
        /// <summary>
        /// Curves and maps waiting for their prelookup axes. They are resolved in
        /// AddAxisDescriptions after all VarDecs, because a prelookup can come later in the array
        /// than its user.
        /// </summary>
        List<CharacteristicToAxes> needsAxisDesc;

        /// <summary>
        /// Keyed by gain, offset, exponent, units, format and value-table name, so VarDecs with
        /// identical scaling share one CompuMethod.
        /// </summary>
        Dictionary<string, CompuMethod> compuMethodLookup;
        /// <summary>
        /// Keyed by element type plus an axis/value marker; one layout serves every item of that
        /// type and role.
        /// </summary>
        Dictionary<string, RecordLayout> recordLayoutLookup;
        /// <summary>
        /// Keyed by the enumeration's names and values joined in order, so identical enumerations
        /// share one CompuVtab.
        /// </summary>
        Dictionary<string, CompuVtab> compuVtabLookup;
        /// <summary>
        /// Keyed by the unique group path from GroupWithUniqueFields. A function created here keeps
        /// gaining sub-functions and members until AddFunctions emits it.
        /// </summary>
        Dictionary<string, Function> functionLookup;
        /// <summary>
        /// Prelookup name to its AxisPts, used to resolve curve and map axes.
        /// </summary>
        Dictionary<string, AxisPts> axisLookup;

        /// <summary>
        /// Maps a path of identifier segments, joined with " | ", to the unique function name
        /// chosen for the last segment of that path.
        /// </summary>
        Dictionary<string, string> groupToFunctionName;
        /// <summary>
        /// Number of extra times a segment name was reused under a different path. It is 0 after
        /// first use and drives the _1, _2 suffixes.
        /// </summary>
        Dictionary<string, int> functionNameUsage;

        /// <summary>
        /// When true, write access selects characteristics and MaxRefresh is never set. When false,
        /// Flash storage selects characteristics.
        /// </summary>
        bool useVirtualAddressCharateristicSelection;

        /// <summary>
        /// Builds and returns a new A2l each call. A null source throws. A null messageCollector
        /// only disables logging.
        /// </summary>
        public A2l Transform(MotoTuneDll source, IMessageCollector messageCollector, ByteOrder byteOrder, bool usingVirtualAddressing) {

            if (source == null)
                throw new ArgumentNullException("source");

            useVirtualAddressCharateristicSelection = usingVirtualAddressing;

            motoTuneDll = source;
            messages = messageCollector;
            asap2Names = new List<string>();
            compuMethodLookup = new Dictionary<string, CompuMethod>();
            recordLayoutLookup = new Dictionary<string, RecordLayout>();
            compuVtabLookup = new Dictionary<string, CompuVtab>();
            functionLookup = new Dictionary<string, Function>();
            axisLookup = new Dictionary<string, AxisPts>();
            needsAxisDesc = new List<CharacteristicToAxes>();

            functionNameUsage = new Dictionary<string, int>();
            groupToFunctionName = new Dictionary<string, string>();

            // The order matters. The project must exist before the module, and the module before
            // any item is added. Functions are added after all VarDecs because AddFunction keeps
            // changing the Function objects. Axis descriptions come last so that every prelookup
            // is already in axisLookup.
            a2l = new A2l();
            AddProject();
            AddModule(byteOrder);
            AddVarDecs(motoTuneDll.VarDecs);
            AddFunctions();
            AddAxisDescriptions();

            // Return 'A2l' if conversion was successful
            return a2l;
        }

        /// <summary>
        /// Resolves pending axes by prelookup name. The column (X) axis is required. The row (Y)
        /// axis is looked up only when X was found and a Y name is given. If X is missing, a
        /// warning is logged and Y is ignored. If Y alone is missing, the map keeps just its X
        /// axis.
        /// </summary>
        private void AddAxisDescriptions() {
            List<AxisDescr> axisDescrs;
            string varName;
            foreach (var item in needsAxisDesc) {
                axisDescrs = new List<AxisDescr>();
                varName = item.Characteristic.Name;
                // A curve registers a null Y name, so it takes only the X branch.
                if (!String.IsNullOrEmpty(item.XAxisName) && axisLookup.ContainsKey(item.XAxisName)) {
                    axisDescrs.Add(new AxisDescr(axisLookup[item.XAxisName]));

                    if (!String.IsNullOrEmpty(item.YAxisName)) {

                        if (axisLookup.ContainsKey(item.YAxisName))
                            axisDescrs.Add(new AxisDescr(axisLookup[item.YAxisName]));
                        else
                            LogWarning(String.Format(
                                "Unable to find row prelookup '{0}' for '{1}'",
                                item.YAxisName, varName));
                    }
                } else {
                    // A null or empty X name also reaches this branch; the warning then shows an
                    // empty name.
                    LogWarning(String.Format(
                                "Unable to find column prelookup '{0}' for '{1}'",
                                item.XAxisName, varName));
                }
                 // A characteristic whose X axis could not be found keeps whatever AxisDescrs it
                 // already had.
                 if (axisDescrs.Count > 0)
                    item.Characteristic.AxisDescrs = axisDescrs.ToArray();
            }
        }

        /// <summary>
        /// Each function is created once in functionLookup, so each is added to the module exactly
        /// once here.
        /// </summary>
        private void AddFunctions() {
            foreach (var item in functionLookup.Values) {
                a2l.Project.Modules[0].Add(item);
            }
        }

        /// <summary>
        /// Replaces any earlier module list with a single module. Its name is the DLL file name
        /// without folder or extension, made into an ASAP2 identifier; for example, "engine.dll"
        /// gives "engine" before Rules.ASAP2Ident runs.
        /// </summary>
        private void AddModule(ByteOrder byteOrder) {
            a2l.Project.Modules = new Module[] { new Module() };
            a2l.Project.Modules[0].Name = Rules.ASAP2Ident(Path.GetFileNameWithoutExtension(motoTuneDll.DllName));
            
            // Add the common items to the module as well
            a2l.Project.Modules[0].ModCommon = new ModCommon();
            // The byte order passed to Transform applies module-wide through MOD_COMMON.
            a2l.Project.Modules[0].ModCommon.ByteOrder = new ByteOrderDefinition();
            a2l.Project.Modules[0].ModCommon.ByteOrder.ByteOrder = byteOrder;
        }

        private void AddProject() {
            a2l.Project = new Project();
        }

        /// <summary>
        /// A null array leaves the module with only its header data. VarDecs are handled in array
        /// order, and the first occurrence of a name wins.
        /// </summary>
        private void AddVarDecs(VarDec[] varDecs) {
            if (varDecs == null)
                return;

            bool added;
            foreach (var varDec in varDecs) {
                if (!asap2Names.Contains(varDec.Name)) {

                    added = true;

                    // Chooses between the characteristic branch and the measurement branch. Access
                    // is compared case-insensitively, so "RW" and "rw" both count as writable.
                    if ((useVirtualAddressCharateristicSelection && varDec.Access.ToLower().Contains("w")) ||
                        (!useVirtualAddressCharateristicSelection && varDec.Storage == Storage.Flash)) {
                        // Curve, Map and Record classes are handled only in this branch. In the
                        // measurement branch they fall to default and produce nothing.
                        switch (varDec.Class) {
                            case ClassID.Fixed:
                            case ClassID.State:
                                AddCharacteristicVar(varDec);
                                break;
                            case ClassID.Fixed1DArr:
                                AddCharacteristicArray(varDec);
                                break;
                            case ClassID.Bitfield:
                                AddCharacteristicBitfield(varDec);
                                break;
                            case ClassID.Text:
                                // A null ReadOnly lets CreateCharacteristicCommon's access-based
                                // setting stand.
                                AddCharacteristicText(varDec, null);
                                break;
                            case ClassID.Prelookup:
                                AddPrelookup(varDec, null);
                                break;
                            case ClassID.Curve:
                                AddCharacteristicCurve(varDec);
                                break;
                            case ClassID.Map:
                                AddCharacteristicMap(varDec);
                                break;
                            case ClassID.EnumArr:
                                ProcessEnumArr(varDec, true);
                                break;
                            case ClassID.Record:
                            case ClassID.RecordArr:
                                // Records only log a warning, yet added stays true, so the name is
                                // still recorded.
                                AddItemsFromRecord(varDec, true);
                                break;
                            default:
                                added = false;
                                break;
                        }
                    } else {
                        // Text and prelookups have no measurement form, so they are still emitted
                        // as characteristics or axis points, with ReadOnly forced on.
                        switch (varDec.Class) {
                            case ClassID.Fixed:
                            case ClassID.State:
                                AddMeasurementVar(varDec);
                                break;
                            case ClassID.Fixed1DArr:
                                AddMeasurementArray(varDec);
                                break;
                            case ClassID.Bitfield:
                                AddMeasurementBitfield(varDec);
                                break;
                            // Here the ReadOnly is set even when Access contains "w".
                            case ClassID.Text:
                                AddCharacteristicText(varDec, new ReadOnly());
                                break;
                            case ClassID.Prelookup:
                                AddPrelookup(varDec, new ReadOnly());
                                break;
                            case ClassID.EnumArr:
                                // The special fixed-axis form in ProcessEnumArr is skipped;
                                // elements are flattened straight into measurements.
                                AddItemsFromEnumArr(varDec, false);
                                break;
                            default:
                                added = false;
                                break;
                        }
                    }

                    // Unhandled classes leave the name unrecorded, so a later VarDec with the same
                    // name can still be converted.
                    if (added)
                        asap2Names.Add(varDec.Name);
                }
            }
        }

        /// <summary>
        /// Produces no A2l items; it only warns.
        /// </summary>
        private void AddItemsFromRecord(VarDec varDec, bool isCharacteristic) {
            LogWarning(String.Format("Records and Record Arrays are not supported." +
                                     "  No items generated for '{0}'", varDec.Name));
        }

        /// <summary>
        /// For characteristics with no per-column enumerations and at least one enumerated header,
        /// it emits one VALUE_BLOCK with two fixed axes labelled by the header texts. Every other
        /// case is flattened by AddItemsFromEnumArr.
        /// </summary>
        private void ProcessEnumArr(VarDec varDec, bool isCharacteristic) {

            //Special ASAP2 transformation for EnumArr with fixed axes
            if (isCharacteristic) {
                // A header counts as enumerated only when its EnumDef and item array both exist.
                // An empty item array still counts.
                bool colHeaderIsEnumDef = varDec.ColHeader != null &&
                                varDec.ColHeader.EnumDef != null &&
                                varDec.ColHeader.EnumDef.Items != null;

                bool rowHeadersIsEnumDef = varDec.RowHeader != null &&
                                varDec.RowHeader.EnumDef != null &&
                                varDec.RowHeader.EnumDef.Items != null;

                // replaces values as address, sizes etc. so that the CompuMethod can be used for the FixAxisPar
                if ((varDec.ColEnum == null || varDec.ColEnum.Length == 0) &&
                    (colHeaderIsEnumDef || rowHeadersIsEnumDef)) {


                    // Added to the module directly, so a block built this way is never split into
                    // per-element items.
                    var characteristic = CreateCharacteristicCommon(
                        varDec, CharacteristicType.Value_Block);
                    characteristic.MatrixDim = new MatrixDim(
                        (short)varDec.ColLen,
                        (short)varDec.RowLen);

                    // The clone is reused as a scratch VarDec for both axis conversions. It keeps
                    // the original gain, offset, units and format, and swaps in the axis
                    // enumeration.
                    var varDec2 = varDec.Clone();
                    if (colHeaderIsEnumDef) {
                        // Items are sorted by raw value and renamed to ASAP2 identifiers. Headers
                        // listed in a different order therefore give the same value-table key and
                        // share a CompuVtab.
                        varDec2.Enum = new EnumDef(varDec.ColHeader.EnumDef);
                        Array.Sort<NamedValue>(varDec2.Enum.Items, delegate(NamedValue a, NamedValue b) {
                            return a.Value.CompareTo(b.Value);
                        });

                        foreach (var item in varDec2.Enum.Items) {
                            item.Name = Rules.ASAP2Ident(item.Name);
                        }
                    } else {
                        // Without a column header, the labels are the indices as text; ColLen 3
                        // gives ("0",0), ("1",1) and ("2",2).
                        varDec2.Enum = new EnumDef();
                        varDec2.Enum.Items = new NamedValue[varDec.ColLen];
                        for (int i = 0; i < varDec.ColLen; ++i)
                            varDec2.Enum.Items[i] = new NamedValue(i.ToString(), (short)i);
                    }


                    var xAxisDescr = new AxisDescr();
                    xAxisDescr.Attribute = AxisAttribute.FIX_AXIS;
                    // The clone now has enumeration items, so AddCompuMethod returns a TAB_VERB
                    // method whose key includes the value-table name.
                    xAxisDescr.Conversion = AddCompuMethod(varDec2);
                    xAxisDescr.MaxAxisPoints = (short)varDec.ColLen;
                    xAxisDescr.LowerLimit = 0;
                    // Limits cover the index range 0 to ColLen; ColLen 4 gives 0 to 4.
                    xAxisDescr.UpperLimit = varDec.ColLen;
                    // The fixed axis points are the indices 0 to ColLen-1, one per column,
                    // matching MaxAxisPoints.
                    var tmpIndicies = new List<double>();
                    for (int i = 0; i < varDec.ColLen; ++i) {
                        tmpIndicies.Add(i);
                    }
                    xAxisDescr.FixAxisParList = new FixAxisParList(tmpIndicies.ToArray());


                    // Overwriting the clone's Enum is possible here because the X conversion is
                    // already built and refers to its value table only by name.
                    if (rowHeadersIsEnumDef) {
                        varDec2.Enum = new EnumDef(varDec.RowHeader.EnumDef);
                        Array.Sort<NamedValue>(varDec2.Enum.Items, delegate(NamedValue a, NamedValue b) {
                            return a.Value.CompareTo(b.Value);
                        });

                        foreach (var item in varDec2.Enum.Items) {
                            item.Name = Rules.ASAP2Ident(item.Name);
                        }
                    } else {
                        varDec2.Enum = new EnumDef();
                        varDec2.Enum.Items = new NamedValue[varDec.RowLen];
                        for (int i = 0; i < varDec.RowLen; ++i)
                            varDec2.Enum.Items[i] = new NamedValue(i.ToString(), (short)i);
                    }



                    var yAxisDescr = new AxisDescr();
                    yAxisDescr.Attribute = AxisAttribute.FIX_AXIS;
                    yAxisDescr.Conversion = AddCompuMethod(varDec2);
                    yAxisDescr.MaxAxisPoints = (short)varDec.RowLen;
                    yAxisDescr.LowerLimit = 0;
                    yAxisDescr.UpperLimit = varDec.RowLen;
                    tmpIndicies = new List<double>();
                    for (int i = 0; i < varDec.RowLen; ++i) {
                        tmpIndicies.Add(i);
                    }
                    yAxisDescr.FixAxisParList = new FixAxisParList(tmpIndicies.ToArray());

                    // The X (column) axis comes first, then the Y (row) axis, matching MatrixDim's
                    // (ColLen, RowLen) order.
                    characteristic.AxisDescrs = new AxisDescr[] { xAxisDescr, yAxisDescr };
                    a2l.Project.Modules[0].Add(characteristic);
                    return;
                }
            }


            // just grab all enumartions and throw away the compu-method
            AddItemsFromEnumArr(varDec, isCharacteristic);
        }

        /// <summary>
        /// Flattens an enumerated array into one item per element. If either header is missing or
        /// its item count differs from RowLen or ColLen, it returns with nothing emitted, while
        /// AddVarDecs still records the name as added.
        /// </summary>
        private void AddItemsFromEnumArr(VarDec varDec, bool isCharacteristic) {
            // validation to protect from possible misuse of type and num elements
            if (varDec.RowHeader == null || varDec.RowHeader.EnumDef == null || varDec.RowHeader.EnumDef.Items == null)
                return;

            if (varDec.ColHeader == null || varDec.ColHeader.EnumDef == null || varDec.ColHeader.EnumDef.Items == null)
                return;

            if (varDec.RowHeader.EnumDef.Items.Length != varDec.RowLen ||
                varDec.ColHeader.EnumDef.Items.Length != varDec.ColLen)
                return;

            // generate a list of enumerations for the variable
            Array enums = Array.CreateInstance(typeof(NamedValue[]), varDec.ColLen);
            // Per-column enumerations are stored at their Column index in a ColLen-long array.
            // Columns with no non-empty enumeration stay null.
            if (varDec.ColEnum != null) {
                foreach (var colEnum in varDec.ColEnum) {
                    if (colEnum.EnumDef != null &&
                        colEnum.EnumDef.Items != null &&
                        colEnum.EnumDef.Items.Length > 0) {
                        enums.SetValue(colEnum.EnumDef.Items, colEnum.Column);
                    }
                }
            }

            int row, col;
            // Row-major walk: every column of row 0, then row 1, and so on.
            for (row = 0; row < varDec.RowLen; ++row) {
                for (col = 0; col < varDec.ColLen; ++col) {
                    // sets arrayVarDec = NamedValue[] that corresponds for this array element
                    var arrayVarDec = varDec.Clone();
                    arrayVarDec.Enum = new EnumDef();
                    // A column without an enumeration keeps an EnumDef with no items, so
                    // AddCompuMethod builds a LINEAR conversion for it.
                    if (enums.GetValue(col) != null) {
                        arrayVarDec.Enum.Items = enums.GetValue(col) as NamedValue[];
                    }

                    // name the [row][col] element
                    arrayVarDec.Name = Rules.EnumArrayElementName(varDec, row, col);

                    // flatten if multidimension
                    arrayVarDec.RowLen = 0;
                    // The clone would otherwise keep the array dimensions. Zeroing them makes each
                    // element a scalar item.
                    arrayVarDec.ColLen = 0;

                    // flatten enumarr to a bunch of varDecs with incrementing addresses
                    // adjust the addresses to the [row][col] element
                    uint offset = (uint)(((row * varDec.ColLen) + col) *
                                         (int)Utilities.SizeOfTypeID(arrayVarDec.Type));

                    // The element offset is the flat row-major index times the element size; with
                    // ColLen 4, element [1][2] is index 6. A zero address means none is given and
                    // stays zero, so the preference order in the Common methods is kept.
                    if (arrayVarDec.OnlineAddress != 0)
                        arrayVarDec.OnlineAddress += offset;
                    if (arrayVarDec.OfflineAddress != 0)
                        arrayVarDec.OfflineAddress += offset;

                    //we have a set of enums wherein the input value shows us text only
                    if (isCharacteristic)
                        a2l.Project.Modules[0].Add(CreateCharacteristicCommon(arrayVarDec, CharacteristicType.Value));
                    else
                        a2l.Project.Modules[0].Add(CreateMeasurementCommon(arrayVarDec));
                }
            }
        }

        /// <summary>
        /// Dimensions are (ColLen, RowLen), the same order the array characteristic uses.
        /// </summary>
        private void AddMeasurementArray(VarDec varDec) {
            var measurement = CreateMeasurementCommon(varDec);
            measurement.MatrixDim = new MatrixDim((short)varDec.ColLen, (short)varDec.RowLen);
            a2l.Project.Modules[0].Add(measurement);
        }

        /// <summary>
        /// Emits the whole bitfield and a separate one-bit measurement for each Bit. The bits share
        /// the parent's data type and address. The parent's Min/Max are then replaced by the full
        /// range of its type.
        /// </summary>
        private void AddMeasurementBitfield(VarDec varDec) {
            var measurement = CreateMeasurementCommon(varDec);

            if (varDec.Bits != null) {
                foreach (var bit in varDec.Bits) {
                    // When the parent has no address (EcuAddress is null), the bits get none
                    // either.
                    AddMeasurementBitfieldBit(bit, varDec.Name, measurement.DataType,
                        (measurement.EcuAddress == null ? (int?)null : measurement.EcuAddress.Address));
                }
            }

            // Specify the range of the variable based on the type
            double[] range = RangeFromTypeID(varDec.Type);
            // Overrides the Min/Max that CreateMeasurementCommon copied from the VarDec.
            measurement.LowerLimit = range[0];
            measurement.UpperLimit = range[1];

            a2l.Project.Modules[0].Add(measurement);
        }

        /// <summary>
        /// Each bit is a 0..1 measurement. Its conversion comes from a throwaway VarDec whose
        /// two-entry enumeration maps 0 to FalseText and 1 to TrueText, so equal text pairs share a
        /// CompuMethod.
        /// </summary>
        private void AddMeasurementBitfieldBit(Bit varDecBit, string rootName, DataType dataType, int? defaultAddress) {

            var measurement = new Measurement();
            measurement.Name = Rules.BitfieldBitName(rootName, varDecBit.Name);
            measurement.LongIdentifier = varDecBit.Help;
            measurement.DataType = dataType;
            measurement.LowerLimit = 0;
            measurement.UpperLimit = 1;
            if (defaultAddress != null)
                measurement.EcuAddress = new EcuAddress(defaultAddress.Value);

            var varDec = new VarDec();
            varDec.Enum = new EnumDef();
            varDec.Enum.Items = new NamedValue[] {
                    new NamedValue(varDecBit.FalseText, 0),
                    new NamedValue(varDecBit.TrueText, 1),
                };
            varDec.Format = "1.0";

            measurement.Conversion = AddCompuMethod(varDec);
            // The mask selects one bit; BitNumber 3 gives 1 << 3 = 8.
            measurement.BitMask = new BitMask(1 << varDecBit.BitNumber);
            // The bit is filed as an output measurement under its own group, which may differ from
            // the parent's.
            AddFunction(varDecBit.Group, Rules.BitfieldBitName(rootName, varDecBit.Name), true);

            a2l.Project.Modules[0].Add(measurement);
        }

        private void AddMeasurementVar(VarDec varDec) {
            var measurement = CreateMeasurementCommon(varDec);
            a2l.Project.Modules[0].Add(measurement);
        }

        /// <summary>
        /// Shared base for measurements. It also files the measurement under its group, so callers
        /// must not file it again.
        /// </summary>
        private Measurement CreateMeasurementCommon(VarDec varDec) {

            //ASAP1b Mandatory: Name, Long Identifier, Data Type, Conversion, Resolution, Accuracy, Limits
            var measurement = new Measurement();
            measurement.Name = varDec.Name;
            measurement.LongIdentifier = varDec.Help;
            measurement.DataType = ConvertTypeID(varDec.Type);

            //ASAP1b has an accuracy element, but we don't
            
            measurement.LowerLimit = varDec.Min;
            // Min/Max are copied as given. Bitfield callers overwrite them afterwards.
            measurement.UpperLimit = varDec.Max;


            // Restrict: MotoTune requires an OnlineAddress, OfflineAddress is optional
            // Use OfflineAddress as the primary
            if (varDec.OfflineAddress != 0) {
                // Offline address wins when both are set. With both zero, EcuAddress stays null.
                measurement.EcuAddress = new EcuAddress((int)varDec.OfflineAddress);
            } else if (varDec.OnlineAddress != 0) {
                measurement.EcuAddress = new EcuAddress((int)varDec.OnlineAddress);
            }


            // Writable variables are marked READ_WRITE; the case-insensitive check matches "w"
            // anywhere in Access.
            if (varDec.Access.ToLower().Contains("w")) {
                measurement.ReadWrite = new ReadWrite();
            }

            //ASAP1b: We currently do not support optional information on dependencies
            // conversion:  In the TDB ASAP2 is derived from a combination of Units, Exp, Format, and Enum
            measurement.Conversion = AddCompuMethod(varDec);

            // Filed as an OUT_MEASUREMENT of the group's function.
            AddFunction(varDec.Group, varDec.Name, true);
            return measurement;
        }
        /// <summary>
        /// Builds an AXIS_PTS for a prelookup and registers it under its name so curves and maps
        /// can find it later. readOnly is null from the characteristic branch, so writable-branch
        /// axes never get READ_ONLY.
        /// </summary>
        private void AddPrelookup(VarDec varDec, ReadOnly readOnly) {

            //ASAP1b Mandatory: Name, Long Identifier, Data Type, Conversion, Resolution, Accuracy, Limits
            var axisPts = new AxisPts();
            axisPts.Name = varDec.Name;
            axisPts.LongIdentifier = varDec.Help;

            //ASAP1b has an accuracy element, but we don't
            
            if (varDec.OfflineAddress != 0) {
                // Offline address is preferred over online, and the axis keeps its default Address
                // when both are zero.
                axisPts.Address = (int)varDec.OfflineAddress;
            } else if (varDec.OnlineAddress != 0) {
                axisPts.Address = (int)varDec.OnlineAddress;
            }


            if (!String.IsNullOrEmpty(varDec.Input)) {
                axisPts.InputQuantity = varDec.Input;
            }

            // Axis points use the AXIS variant of the record layout, which is cached separately
            // from value layouts of the same type.
            axisPts.Deposit = AddRecordLayout(varDec, true);

            //ASAP1b: We currently do not support optional information on dependencies
            // conversion:  In the TDB ASAP2 is derived from a combination of Units, Exp, Format, and Enum
            axisPts.Conversion = AddCompuMethod(varDec);

            axisPts.MaxAxisPoints = (short)varDec.OrdArrayLen;
            axisPts.LowerLimit = varDec.Min;
            axisPts.UpperLimit = varDec.Max;
            axisPts.ReadOnly = readOnly;
            AddFunction(varDec.Group, varDec.Name, false);
            // axisLookup.Add fails on a repeated name. AddVarDecs never passes the same name
            // twice, so that cannot come from there.
            a2l.Project.Modules[0].Add(axisPts);

            // Add the elements to axisLookup for MAP/CURVE assembly
            axisLookup.Add(varDec.Name, axisPts);
        }
        /// <summary>
        /// A curve has only a column axis, named by Prelookup. Its null row name makes
        /// AddAxisDescriptions skip the Y lookup.
        /// </summary>
        private void AddCharacteristicCurve(VarDec varDec) {

            //ASAP1b Mandatory: Name, Long Identifier, Data Type, Conversion, Resolution, Accuracy, Limits
            var characteristic = CreateCharacteristicCommon(varDec, CharacteristicType.Curve);

            //ASAP1b Optional: Axis Description
            needsAxisDesc.Add(new CharacteristicToAxes(characteristic, varDec.Prelookup, null));

            // Axes are attached later by AddAxisDescriptions, after this characteristic is already
            // in the module.
            a2l.Project.Modules[0].Add(characteristic);
        }

        /// <summary>
        /// ColPrelookup becomes the X axis and RowPrelookup the Y axis.
        /// </summary>
        private void AddCharacteristicMap(VarDec varDec) {

            //ASAP1b Mandatory: Name, Long Identifier, Data Type, Conversion, Resolution, Accuracy, Limits
            var characteristic = CreateCharacteristicCommon(varDec, CharacteristicType.Map);

            //ASAP1b Optional: Axis Description
            needsAxisDesc.Add(new CharacteristicToAxes(characteristic, varDec.ColPrelookup, varDec.RowPrelookup));

            // Like curves, the axes are linked after all VarDecs are processed.
            a2l.Project.Modules[0].Add(characteristic);
        }

        /// <summary>
        /// Text is an ASCII characteristic of TextLen characters. Its limits are the byte range
        /// 0..255, not the VarDec's Min/Max.
        /// </summary>
        private void AddCharacteristicText(VarDec varDec, ReadOnly readOnly) {

            //ASAP1b Mandatory: Name, Long Identifier, Data Type, Conversion, Resolution, Accuracy, Limits
            var characteristic = CreateCharacteristicCommon(varDec, CharacteristicType.Ascii);

            // TextLen is cast to short for both MatrixDim and Number.
            characteristic.MatrixDim = new MatrixDim((short)varDec.TextLen, 1);
            characteristic.Number = new Number((short)varDec.TextLen);
            characteristic.LowerLimit = 0;
            characteristic.UpperLimit = 255;
            // A non-null readOnly forces READ_ONLY; null keeps the access-based value.
            characteristic.ReadOnly = readOnly ?? characteristic.ReadOnly;

            a2l.Project.Modules[0].Add(characteristic);
        }

        /// <summary>
        /// A VALUE_BLOCK with dimensions (ColLen, RowLen), using the same record layout as a scalar
        /// of its type.
        /// </summary>
        private void AddCharacteristicArray(VarDec varDec) {

            //ASAP1b Mandatory: Name, Long Identifier, Data Type, Conversion, Resolution, Accuracy, Limits
            var characteristic = CreateCharacteristicCommon(varDec, CharacteristicType.Value_Block);
            characteristic.MatrixDim = new MatrixDim((short)varDec.ColLen, (short)varDec.RowLen);

            a2l.Project.Modules[0].Add(characteristic);
        }

        /// <summary>
        /// Emits the whole bitfield as a VALUE and one masked VALUE per Bit. The bits share the
        /// parent's address and record layout, so all of them read the same byte.
        /// </summary>
        private void AddCharacteristicBitfield(VarDec varDec) {

            //ASAP1b Mandatory: Name, Long Identifier, Data Type, Conversion, Resolution, Accuracy, Limits
            var characteristic = CreateCharacteristicCommon(varDec, CharacteristicType.Value);

            if (varDec.Bits != null) {
                foreach (var bit in varDec.Bits) {
                    AddCharacteristicBitfieldBit(bit, varDec.Name, characteristic.Address, characteristic.Deposit);
                }
            }

            // Specify the range of the variable based on the type
            double[] range = RangeFromTypeID(varDec.Type);
            // Full type range replaces the VarDec's Min/Max; a U8 bitfield gives 0..255.
            characteristic.LowerLimit = range[0];
            characteristic.UpperLimit = range[1];

            a2l.Project.Modules[0].Add(characteristic);
        }

        /// <summary>
        /// Builds a one-bit characteristic. Unlike CreateCharacteristicCommon, it sets no ReadOnly
        /// or MaxRefresh, and its group comes from the Bit, not the parent.
        /// </summary>
        private void AddCharacteristicBitfieldBit(Bit varDecBit, string rootName, int defaultAddress, string recordLayout) {
            var characteristic = new Characteristic();
            characteristic.Name = Rules.BitfieldBitName(rootName, varDecBit.Name);
            characteristic.LongIdentifier = varDecBit.Help;
            characteristic.Type = CharacteristicType.Value;
            characteristic.Address = defaultAddress;
            characteristic.Deposit = recordLayout;
            // With BitNumber 0 the mask is 1; with BitNumber 7 it is 128.
            characteristic.BitMask = new BitMask(1 << varDecBit.BitNumber);

            #region TDB.DataModel.VarDec formating hack
            // A minimal VarDec carries only what AddCompuMethod needs: a two-entry enumeration and
            // a "1.0" format, which ConvertFormat turns into "%1.0".
            var varDec = new VarDec();
            varDec.Enum = new EnumDef();
            varDec.Enum.Items = new NamedValue[] {
                    new NamedValue(varDecBit.FalseText, 0),
                    new NamedValue(varDecBit.TrueText, 1),
                };
            varDec.Format = "1.0";
            #endregion

            characteristic.Conversion = AddCompuMethod(varDec);
            characteristic.LowerLimit = 0;
            characteristic.UpperLimit = 1;

            // Filed as a DEF_CHARACTERISTIC under the bit's own group.
            AddFunction(varDecBit.Group, characteristic.Name, false);
            a2l.Project.Modules[0].Add(characteristic);
        }

        private void AddCharacteristicVar(VarDec varDec) {

            //ASAP1b Mandatory: Name, Long Identifier, Data Type, Conversion, Resolution, Accuracy, Limits
            var characteristic = CreateCharacteristicCommon(varDec, CharacteristicType.Value);

            a2l.Project.Modules[0].Add(characteristic);
        }

        /// <summary>
        /// Shared base for characteristics: it sets name, help, type, address, MaxRefresh,
        /// ReadOnly, record layout, conversion and limits, and files the item under its group.
        /// Callers only add dimensions, axes or limit overrides.
        /// </summary>
        private Characteristic CreateCharacteristicCommon(VarDec varDec, CharacteristicType type) {

            //ASAP1b Mandatory: Name, Long Identifier, Data Type, Conversion, Resolution, Accuracy, Limits
            var characteristic = new Characteristic();
            characteristic.Name = varDec.Name;
            characteristic.LongIdentifier = varDec.Help;
            characteristic.Type = type;

            //ASAP1b has an accuracy element, but we don't
           
            // Restrict: MotoTune requires an offlineaddress, OnlineAddress is optional
            // Use OfflineAddress as the primary
            if (varDec.OfflineAddress != 0) {
                // Offline address wins. With both zero, Address is left at its default.
                characteristic.Address = (int)varDec.OfflineAddress;
            } else if (varDec.OnlineAddress != 0) {
                characteristic.Address = (int)varDec.OnlineAddress;
            }

            //Restrict: OnlineChangingAllowed must be false
            if (!useVirtualAddressCharateristicSelection) {
                // MaxRefresh is set only without virtual addressing, and only when Struct is empty
                // or begins with neither ConstantStorage nor ConstantWork. A null result from
                // MaxRefreshFromUpdate leaves it unset.
                if (String.IsNullOrEmpty(varDec.Struct) ||
                    !(varDec.Struct.StartsWith("ConstantStorage") ||
                      varDec.Struct.StartsWith("ConstantWork"))) {
                    characteristic.MaxRefresh = MaxRefreshFromUpdate(varDec.Update);
                }
            }

            //ASAP1b optional: ReadOnly
            if (!varDec.Access.ToLower().Contains("w")) {
                // A missing "w" in Access, in any case, marks the characteristic READ_ONLY.
                characteristic.ReadOnly = new ReadOnly();
            }

            //ASAP1b: A deposit (RecordLayout) with the alignment:
            // Assertion: RecordLayout is a relatively safe place to hang data
            characteristic.Deposit = AddRecordLayout(varDec, false);

            //ASAP1b: We currently do not support optional information on dependencies
            // conversion:  In the TDB ASAP2 is derived from a combination of Units, Exp, Format, and Enum
            characteristic.Conversion = AddCompuMethod(varDec);
            // Min/Max are copied as given. Bitfield and text callers replace them afterwards.
            characteristic.LowerLimit = varDec.Min;
            characteristic.UpperLimit = varDec.Max;

            // Filed as a DEF_CHARACTERISTIC; enumerated-array elements are filed one by one under
            // their element names.
            AddFunction(varDec.Group, varDec.Name, false);
            return characteristic;
        }

        /// <summary>
        /// Places name in the function tree for group. An empty group leaves the item outside any
        /// function. The leaf Function is keyed by the full unique path, and each ancestor by its
        /// shorter prefix path; walking toward the root stops at the first ancestor that already
        /// exists. Example: "A | B | C" creates C, then B with sub-function C, then A with
        /// sub-function B.
        /// </summary>
        private void AddFunction(string group, string name, bool isMeasurement) {

            if (String.IsNullOrEmpty(group))
                return;

            // Each segment is replaced by its unique function name, so equal segment names under
            // different parents become separate functions.
            group = GroupWithUniqueFields(group);

            Function parentFunction = null;
            if (functionLookup.ContainsKey(group))
                parentFunction = functionLookup[group];
            else {
                // Iteratively assembly Function
                string[] groups = group.Split(new char[] { '|' }, StringSplitOptions.RemoveEmptyEntries);
                // The unique path joins segments with " | ", so splitting on '|' and trimming
                // recovers the segment names.
                for (int i = 0; i < groups.Length; ++i)
                    groups[i] = groups[i].Trim();

                parentFunction = new Function();
                parentFunction.Name = groups[groups.Length - 1]; // last item is the most specific

                // Registered before the parents are built, so a repeat call for the same group
                // finds it directly.
                functionLookup.Add(group, parentFunction);

                if (groups.Length > 1) {
                    // Removing the leaf and reversing the rest leaves the ancestors ordered from
                    // nearest parent to root, matching the prefix paths cut from group below.
                    Array.Resize<string>(ref groups, groups.Length - 1); //remove the last item, it is already in usebit
                    Array.Reverse(groups); // vertically traverse the tree, rather than horizontally

                    Function currenttParent = parentFunction;
                    // group becomes the parent's path, for example "A | B | C" becomes "A | B".
                    int separatorIndex = group.LastIndexOf('|');
                    group = group.Substring(0, separatorIndex).Trim();

                    foreach (var item in groups) {
                        Function newParentFunction = null;
                        bool found = false;

                        if (functionLookup.ContainsKey(group)) {
                            //if the parent exists in the functionLookup set variables to read from the data
                            found = true;
                            newParentFunction = functionLookup[group];
                        } else {
                            newParentFunction = new Function();
                            newParentFunction.Name = item;
                            functionLookup.Add(group, newParentFunction);
                        }

                        // Make sure we don't add a SubFunction that already exists in a function
                        var subFunction = new List<string>();
                        if (newParentFunction.SubFunctions != null)
                            subFunction.AddRange(newParentFunction.SubFunctions);

                        // Linking by name keeps a child listed once per parent, even when several
                        // items reach the same branch.
                        if (!subFunction.Contains(currenttParent.Name)) { // if this subFunction is already in the list, don't add it
                            subFunction.Add(currenttParent.Name);
                            newParentFunction.SubFunctions = subFunction.ToArray();
                        }

                        // An existing ancestor already links back to the root, so the walk can
                        // stop here.
                        if (found)
                            break; //we can stop traversing from here since all subsequent groups have already been added

                        currenttParent = newParentFunction;

                        // update group in order to place the next Function in the next branch of the tree
                        if (group.Contains("|")) {
                            // At the root there is no '|' left, and the loop ends because groups
                            // is exhausted.
                            separatorIndex = group.LastIndexOf('|');
                            group = group.Substring(0, separatorIndex).Trim();
                        }
                    }
                }
            }

            // Assign the specified Characteristic or Measurement target
            if (isMeasurement) {
                // Members are appended in call order, with no duplicate check, as OUT_MEASUREMENT
                // for measurements or DEF_CHARACTERISTIC otherwise.
                var list = new List<string>();
                if (parentFunction.OutMeasurements != null)
                    list.AddRange(parentFunction.OutMeasurements);
                list.Add(name);
                parentFunction.OutMeasurements = list.ToArray();
            } else {
                var list = new List<string>();
                if (parentFunction.DefCharacteristics != null)
                    list.AddRange(parentFunction.DefCharacteristics);

                list.Add(name);
                parentFunction.DefCharacteristics = list.ToArray();
            }
        }

        /// <summary>
        /// Returns the name of the record layout for a type and role, creating it on first use.
        /// Layouts are numbered in creation order: the first distinct key gets RecordLayout_1, the
        /// next RecordLayout_2, and so on.
        /// </summary>
        private string AddRecordLayout(VarDec varDec, bool isAxis) {
            // a unique name given the namespace of ALL types and AXIS character
            string key = String.Format("{0}_{1}",
                varDec.Type, (isAxis ? "AXIS" : CharacteristicType.Value.ToString()));

            // Axis layouts and value layouts of one type have different keys, so each type can
            // have up to two layouts.
            if (recordLayoutLookup.ContainsKey(key)) {
                return recordLayoutLookup[key].Name;
            }

            string name = String.Format("RecordLayout_{0}", recordLayoutLookup.Count + 1);
            var recordLayout = new RecordLayout();
            recordLayout.Name = name;

            if (isAxis) {
                // Axis points: one AXIS_PTS_X entry at position 1, directly addressed, with
                // increasing index.
                AxisPtsX item = new AxisPtsX();
                item.DataType = ConvertTypeID(varDec.Type);
                item.Addressing = Addrtype.DIRECT;
                item.IndexIncr = IndexOrder.INDEX_INCR;
                item.Position = 1;
                recordLayout.AddAdjustableValue(item);
            } else {
                // Values: one FNC_VALUES entry at position 1, directly addressed, with
                // ALTERNATE_WITH_X index mode.
                FncValues item = new FncValues();
                item.DataType = ConvertTypeID(varDec.Type);
                item.Addressing = Addrtype.DIRECT;
                item.IndexMode = IndexMode.ALTERNATE_WITH_X;
                item.Position = 1;
                recordLayout.AddAdjustableValue(item);
            }

            // Added to the module when created. Later requests return only the cached name.
            a2l.Project.Modules[0].Add(recordLayout);
            recordLayoutLookup.Add(key, recordLayout);
            return name;
        }

        /// <summary>
        /// Returns the name of the CompuMethod for a VarDec's scaling, creating it on first use.
        /// With a non-empty enumeration it builds a value table and uses TAB_VERB; otherwise it
        /// uses LINEAR. The cache key includes the value-table name, so equal scaling with
        /// different enumerations gives separate methods.
        /// </summary>
        private string AddCompuMethod(VarDec varDec) {

            //  -TypeFromEnum Accepted.  This specifies a raw value for the input of an enumeration
            //  -Min/Max, Unit Accepted.
            // ASAP1b not mentioned, added:
            //      Format Accepted.

            String compuVtabName = String.Empty;
            // An enumeration with null or empty Items is treated as absent, which AddCompuVtab
            // requires.
            if (varDec.Enum != null && varDec.Enum.Items != null && varDec.Enum.Items.Length > 0)
                compuVtabName = AddCompuVtab(varDec.Enum);

            // For example, gain 1, offset 0, exponent 1, units "rpm", format "8" and no table give
            // the key "1_0_1_rpm_8_", shared by every such VarDec.
            string key = String.Format("{0}_{1}_{2}_{3}_{4}_{5}",
                varDec.Gain, varDec.Offset, varDec.Exp, varDec.Units, varDec.Format, compuVtabName);

            if (compuMethodLookup.ContainsKey(key)) {
                return compuMethodLookup[key].Name;
            }

            // Numbered from the cache size, so names follow creation order: CompuMethod_1,
            // CompuMethod_2, and so on.
            string name = String.Format("CompuMethod_{0}", compuMethodLookup.Count + 1);

            var compuMethod = new CompuMethod();
            compuMethod.Name = name;
            compuMethod.Unit = varDec.Units;
            // With no format, no Format is set on the method.
            if (!String.IsNullOrEmpty(varDec.Format)) {
                compuMethod.Format = ConvertFormat(varDec.Format);
            }
            if (compuVtabName != String.Empty) {
                compuMethod.ConversionType = ConversionType.TAB_VERB;
                compuMethod.CompuTabRef = compuVtabName;
                // Value tables get coefficients only when gain or exponent differs from 1. The
                // factor is gain raised to exponent; gain 0.5 with exponent 2 gives 0.25.
                if (varDec.Gain != 1 || varDec.Exp != 1)
                    compuMethod.Coeffs = new Coeffs(Math.Pow(varDec.Gain, varDec.Exp), varDec.Offset);
            } else {
                compuMethod.ConversionType = ConversionType.LINEAR;
                compuMethod.Coeffs = new Coeffs(Math.Pow(varDec.Gain, varDec.Exp), varDec.Offset);
            }

            a2l.Project.Modules[0].Add(compuMethod);

            compuMethodLookup.Add(key, compuMethod);
            return name;
        }

        private MaxRefresh MaxRefreshFromUpdate(UpdateID update) {
            // Ignore transform: vehicleStartup
            if (update == UpdateID.VehicleStartup ||
                update == UpdateID.Transform)
                return null;

            //FYI, OnlineDataRate is UInt16
            if (update == UpdateID._10ms)
                return new MaxRefresh(4, 5);
            // Each listed update rate maps to a fixed MaxRefresh pair. VehicleStartup, Transform
            // and any unlisted rate give null, so no MaxRefresh is set.
            if (update == UpdateID._50ms)
                return new MaxRefresh(3, 1);
            if (update == UpdateID._100ms)
                return new MaxRefresh(5, 1);
            if (update == UpdateID._125ms)
                return new MaxRefresh(6, 1);
            if (update == UpdateID._250ms)
                return new MaxRefresh(8, 1);
            if (update == UpdateID._500ms)
                return new MaxRefresh(100, 10);

            return null;
        }

        /// <summary>
        /// Maps a TDB type to an ASAP2 data type. Bitfield, Enum, EnumArr and any unlisted type all
        /// become UBYTE; TextArray and IntegerArray map to 64-bit types.
        /// </summary>
        private DataType ConvertTypeID(TypeID source) {
            if (source == TypeID.Bitfield || source == TypeID.U8)
                return DataType.UBYTE;
            if (source == TypeID.S16)
                return DataType.SWORD;
            if (source == TypeID.S32)
                return DataType.SLONG;
            if (source == TypeID.S8)
                return DataType.SBYTE;
            if (source == TypeID.U16)
                return DataType.UWORD;
            if (source == TypeID.U32)
                return DataType.ULONG;
            if (source == TypeID.TextArray)
                return DataType.A_UINT64;
            if (source == TypeID.IntegerArray)
                return DataType.A_INT64;
            if (source == TypeID.EnumArr)
                return DataType.UBYTE;
            if (source == TypeID.Enum)
                return DataType.UBYTE;

            return DataType.UBYTE;
        }

        /// <summary>
        /// Gives the raw range of a type as [lower, upper]; S16 gives -32768..32767. U32 and any
        /// unlisted type fall to default, which gives 0..4294967295.
        /// </summary>
        private double[] RangeFromTypeID(TypeID source) {
            double[] range = null;

            switch (source) {
                case TypeID.S8:
                    range = new double[] { sbyte.MinValue, sbyte.MaxValue };
                    break;
                case TypeID.S16:
                    range = new double[] { Int16.MinValue, Int16.MaxValue };
                    break;
                case TypeID.S32:
                    range = new double[] { Int32.MinValue, Int32.MaxValue };
                    break;
                case TypeID.U8:
                case TypeID.Bitfield: //Bitfields are a char 
                    range = new double[] { 0, Byte.MaxValue };
                    break;
                case TypeID.U16:
                    range = new double[] { 0, UInt16.MaxValue };
                    break;
                default:
                    range = new double[] { 0, UInt32.MaxValue };
                    break;
            }

            return range;
        }

        /// <summary>
        /// Turns a TDB format into an ASAP2 format string. A value ending in ".0" keeps its form
        /// ("1.0" gives "%1.0"). A plain integer gets ".0" added ("8" gives "%8.0"). Anything else
        /// is parsed with the invariant culture: "3.2" splits into "3" and "2", giving length 5 and
        /// "%5.2". Any failure, such as a value with no fractional part after parsing, falls back
        /// to "%8.2".
        /// </summary>
        private string ConvertFormat(string source) {

            if (source.EndsWith(".0"))
                return "%" + source;

            if (!source.Contains(".") && !source.ToLower().Contains("e"))
                return "%" + source + ".0";

            string format = "%8.2"; // this is the default output
            try {
                double value = Convert.ToDouble(source, System.Globalization.CultureInfo.InvariantCulture);
                string temp = String.Format(System.Globalization.CultureInfo.InvariantCulture, "{0}", value);
                string[] parts = temp.Split(new char[] { '.' }, StringSplitOptions.RemoveEmptyEntries);
                int length = Convert.ToInt32(parts[0]) + Convert.ToInt32(parts[1]);
                format = string.Format("%{0}.{1}", length, parts[1]);

            } catch (Exception) { }

            return format;
        }

        /// <summary>
        /// Rewrites a raw group path into a path of unique function names joined with " | ". The
        /// first use of a segment name under any path keeps the name. The same name under a new
        /// parent path gets a numeric suffix. Example: "A|X" gives "A | X"; a later "B|X" gives "B
        /// | X_1"; repeating "A|X" returns "A | X" again. Empty input throws, but AddFunction
        /// filters it first.
        /// </summary>
        private string GroupWithUniqueFields(string group) {
            if (String.IsNullOrEmpty(group))
                throw new ArgumentNullException("group");

            string[] groups = group.Split(new char[] { '|' }, StringSplitOptions.RemoveEmptyEntries);
            for (int i = 0; i < groups.Length; ++i) groups[i] = Rules.ASAP2Ident(groups[i]);

            string baseKey = String.Empty;
            for (int i = 0; i < groups.Length; ++i) {
                string item = groups[i];

                // append a forward seperator
                if (!String.IsNullOrEmpty(baseKey))
                    baseKey += " | ";

                // The lookup key is built from the unique names of the earlier segments, so a
                // renamed parent also separates the keys of its children.
                if (!groupToFunctionName.ContainsKey(baseKey + item)) {

                    // it's a dup, it's already been used in another parent
                    if (functionNameUsage.ContainsKey(item)) {
                        // Each reuse raises the counter, so the third distinct path ending in X
                        // gives X_2.
                        functionNameUsage[item] = functionNameUsage[item] + 1;

                        groupToFunctionName.Add(baseKey + item,
                            String.Format("{0}_{1}", item, functionNameUsage[item]));
                    } else {
                        functionNameUsage.Add(item, 0);
                        groupToFunctionName.Add(baseKey + item, item);
                    }
                }
                // Extends the path with the unique name chosen for this segment, whether it was
                // chosen now or earlier.
                baseKey += groupToFunctionName[baseKey + item];
            }

            return baseKey;
        }

        /// <summary>
        /// Returns the name of the value table for an enumeration, creating it on first use. A null
        /// or empty enumeration throws; AddCompuMethod checks for this before calling.
        /// </summary>
        private string AddCompuVtab(EnumDef enumeration) {
            NamedValue[] values = (enumeration == null ? null : enumeration.Items);

            if (values == null)
                throw new ArgumentNullException("values");
            if (values.Length == 0)
                throw new InvalidOperationException("Error: An enumeration variable must have defined values");

            string key = String.Empty;
            foreach (var value in values) {
                // The key joins each name and value in array order; items ("Off",0) and ("On",1)
                // give "Off_0_On_1". The same pairs in a different order make a different table.
                key += String.Format("{0}{1}_{2}", (key.Length > 0 ? "_" : String.Empty), value.Name, value.Value);
            }

            if (compuVtabLookup.ContainsKey(key)) {
                return compuVtabLookup[key].Name;
            }

            // Numbered from the cache size: CompuVtab_1, CompuVtab_2, and so on.
            string name = String.Format("CompuVtab_{0}", compuVtabLookup.Count + 1);
            var compuVtab = new CompuVtab();
            compuVtab.Name = name;
            // One pair per item, each with the raw value as input and the item name as output
            // text, in array order.
            compuVtab.NumberValuePairs = (short)values.Length;
            var vtabValues = new List<CompuVtabPair>();
            foreach (var value in values) {
                vtabValues.Add(new CompuVtabPair { OutVal = value.Name, InVal = value.Value });
            }
            compuVtab.Values = vtabValues.ToArray();

            a2l.Project.Modules[0].Add(compuVtab);

            compuVtabLookup.Add(key, compuVtab);
            return name;
        }

        /// <summary>
        /// The Log helpers wrap text in a Message of their category and do nothing when Transform
        /// was given no collector.
        /// </summary>
        private void LogError(string src) {
            if (messages != null)
                messages.Add(new Message(MessageCategory.Error, src));
        }
        private void LogWarning(string src) {
            if (messages != null)
                messages.Add(new Message(MessageCategory.Warning, src));
        }
        private void LogDetail(string src) {
            if (messages != null)
                messages.Add(new Message(MessageCategory.Detail, src));
        }
    }
}
