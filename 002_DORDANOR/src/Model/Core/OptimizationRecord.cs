/*
 * Keeps a fixed set of numeric tables, allocated zero-filled by the default constructor and copied
 * array by array by the copy constructor, and turns a whole record into bytes and back with
 * BinaryFormatter. Reading goes through a nested binder that limits which types the stream may
 * name. A default record's bytes come from a new SMEngine after CreateNewOptRec has run.
 */
using System;
using System.IO;
using System.Runtime.Serialization;
using System.Runtime.Serialization.Formatters.Binary;

namespace DORDANOR.Model.Core {

[Serializable]
public class OptimizationRecord {
    /// <summary>
    /// Every array starts zero-filled with fixed dimensions, so code working on a newly built
    /// record can index them by these sizes.
    /// </summary>
    public OptimizationRecord() {
        OFM = new ushort[20, 20];
        RFM = new ushort[20, 20];
        Cases = new ushort[20, 20];
        DFM = new ushort[20];
        DFCases = new ushort[20];
        Ret = new byte[20, 20, 20];
        RetCases = new byte[20, 20, 20];
        FirstGradeGraph = new double[20];
        FirstGradeCases = new ushort[20];
        FIGradeGraph = new double[30];
        FIGradeGraphCases = new ushort[30];
    }

    /// <summary>
    /// Array Clone copies element values, which for these primitive element types gives tables
    /// independent of the prototype; a null prototype or a null array in it throws
    /// NullReferenceException.
    /// </summary>
    public OptimizationRecord(OptimizationRecord prototype) {
        OFM = (ushort[,])prototype.OFM.Clone();
        RFM = (ushort[,])prototype.RFM.Clone();
        Cases = (ushort[,])prototype.Cases.Clone();
        DFM = (ushort[])prototype.DFM.Clone();
        DFCases = (ushort[])prototype.DFCases.Clone();
        Ret = (byte[,,])prototype.Ret.Clone();
        RetCases = (byte[,,])prototype.RetCases.Clone();
        FirstGradeGraph = (double[])prototype.FirstGradeGraph.Clone();
        FirstGradeCases = (ushort[])prototype.FirstGradeCases.Clone();
        FIGradeGraph = (double[])prototype.FIGradeGraph.Clone();
        FIGradeGraphCases = (ushort[])prototype.FIGradeGraphCases.Clone();
    }

    public ushort[,] OFM;

    public ushort[,] RFM;

    public ushort[,] Cases;

    public ushort[] DFM;
    public ushort[] DFCases;

    public byte[,,] Ret;
    public byte[,,] RetCases;

    public double[] FirstGradeGraph;
    public ushort[] FirstGradeCases;

    public double[] FIGradeGraph;
    public ushort[] FIGradeGraphCases;

    /// <summary>
    /// Null input returns null instead of throwing. The binder is set before Deserialize, so each
    /// type named in the stream passes through it. A stream whose root is not an OptimizationRecord
    /// fails the cast with InvalidCastException.
    /// </summary>
    public static OptimizationRecord FromBytes(byte[] bytes) {
        if (bytes == null) {
            return null;
        }

        using (var ms = new MemoryStream(bytes)) {
            var formatter = new BinaryFormatter();
            formatter.Binder = new OptimizationRecordBinder();
            ms.Position = 0;
            return (OptimizationRecord)formatter.Deserialize(ms);
        }
    }

    /// <summary>
    /// Produces the byte form that FromBytes reads back; null maps to null, so a missing record
    /// round-trips as null.
    /// </summary>
    public static byte[] ToBytes(OptimizationRecord optRec) {
        if (optRec == null) {
            return null;
        }

        using (var ms = new MemoryStream()) {
            var formatter = new BinaryFormatter();
            formatter.Serialize(ms, optRec);
            return ms.ToArray();
        }
    }

    public static byte[] GetDefaultOptimizationRecord() {
        var engine = new SMEngine();
        engine.CreateNewOptRec();
        return ToBytes(engine.OptRec);
    }

    /// <summary>
    /// Accepts the record class by its full name, otherwise only array types whose element type is
    /// primitive, such as ushort[,], byte[,,] or double[]. Type.GetType with throwOnError false
    /// returns null for an unresolvable name, so that name, like any other type, ends
    /// deserialization with SerializationException.
    /// </summary>
    private sealed class OptimizationRecordBinder : SerializationBinder {
        public override Type BindToType(string assemblyName, string typeName) {
            if (typeName == typeof(OptimizationRecord).FullName) {
                return typeof(OptimizationRecord);
            }

            Type type = Type.GetType(typeName + ", " + assemblyName, false);
            if (type != null && type.IsArray && type.GetElementType().IsPrimitive) {
                return type;
            }

            throw new SerializationException("Unexpected type in optimization record: " + typeName);
        }
    }
}
}
