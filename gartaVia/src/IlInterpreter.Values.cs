/*
 * Wraps single primitive values as interpreter operands, one class per stored value. Clone returns
 * a new wrapper over the same value, GetValue boxes it, and SetValue overwrites it through
 * System.Convert, which rounds and range-checks. The To* members are plain C# casts that truncate
 * or wrap. ConvertTo instead runs checked casts: it throws OverflowException when the value does
 * not fit the requested type, and ArgumentException for types it does not handle. Int16Value and
 * UInt16Value derive from Operand directly, and Int16Value widens into an Int32Value through
 * AsTypedValue.
 */
using System;

public partial class IlInterpreter
{
    private sealed partial class Int32Value : BoxedValueBase
    {
        /// <summary>
        /// fromUnsigned makes the stored int count as a uint before narrowing. Inside checked(...)
        /// every cast is checked, including the inner (uint) one, so a negative value with
        /// fromUnsigned throws OverflowException. The unchecked Int64 and Double paths keep the
        /// bits instead, so -1 becomes 4294967295.
        /// </summary>
        public override object ConvertTo(Type type, bool fromUnsigned) {
            if (type == typeof(IntPtr)) {
                // On a 32-bit process the result must fit in int, so a fromUnsigned value above
                // int.MaxValue throws instead of wrapping.
                if (IntPtr.Size == 4) {
                    int narrow = fromUnsigned ? checked((int)(uint)intValue) : intValue;
                    return new IntPtr(narrow);
                }
                // On 64-bit, widening cannot fail: fromUnsigned zero-extends, so -1 gives
                // 4294967295, while the signed path sign-extends it to -1.
                long wide = fromUnsigned ? (long)(uint)intValue : intValue;
                return new IntPtr(wide);
            }
            if (type == typeof(UIntPtr)) {
                // fromUnsigned keeps the bit pattern, so -1 becomes 4294967295; the signed path
                // rejects negatives with OverflowException.
                uint unsignedValue = fromUnsigned ? (uint)intValue : checked((uint)intValue);
                return new UIntPtr(unsignedValue);
            }
            switch (Type.GetTypeCode(type)) {
                case TypeCode.SByte:
                    // Example: 200 converts to Byte but throws for SByte, whose range ends at 127.
                    return fromUnsigned ? checked((sbyte)(uint)intValue) : checked((sbyte)intValue);
                case TypeCode.Byte:
                    return fromUnsigned ? checked((byte)(uint)intValue) : checked((byte)intValue);
                case TypeCode.Int16:
                    return fromUnsigned ? checked((short)(uint)intValue) : checked((short)intValue);
                case TypeCode.UInt16:
                    return fromUnsigned ? checked((ushort)(uint)intValue) : checked((ushort)intValue);
                case TypeCode.Int32:
                    return fromUnsigned ? checked((int)(uint)intValue) : intValue;
                case TypeCode.UInt32:
                    return fromUnsigned ? (uint)intValue : checked((uint)intValue);
                case TypeCode.Int64:
                    return fromUnsigned ? (long)(uint)intValue : (long)intValue;
                case TypeCode.UInt64:
                    return fromUnsigned ? (ulong)(uint)intValue : checked((ulong)intValue);
                case TypeCode.Double:
                    return fromUnsigned ? (double)(uint)intValue : (double)intValue;
                default:
                    // Any TypeCode not listed above, such as Single, Char, Boolean or Object, ends
                    // up here.
                    throw new ArgumentException();
            }
        }
    }

    private sealed partial class Int64Value : BoxedValueBase
    {
        /// <summary>
        /// Signed 64-bit value read by every accessor below; SetValue replaces it after
        /// construction.
        /// </summary>
        private long longValue;

        public override Type ToType() {
            return typeof(long);
        }

        public override TypeCode GetTypeCode() {
            return TypeCode.Int64;
        }

        /// <summary>
        /// Reinterprets the same 64 bits as unsigned, so in the default unchecked context -1
        /// becomes 18446744073709551615.
        /// </summary>
        public override Operand Normalize() {
            return new UInt64Value((ulong)longValue);
        }

        public override Operand Clone() {
            return new Int64Value(longValue);
        }

        public override object GetValue() {
            return longValue;
        }

        public override void SetValue(object value) {
            // Convert.ToInt64 rounds fractional input to the nearest even integer, so 2.5 stores
            // 2, and it throws OverflowException when the value does not fit.
            longValue = Convert.ToInt64(value);
        }

        public override bool ToBoolean() {
            return longValue != 0;
        }

        public override char ToChar() {
            return (char)longValue;
        }

        public override byte ToByte() {
            // These narrowing casts keep only the low bits: 300 becomes 44 as a byte.
            return (byte)longValue;
        }

        public override sbyte ToSByte() {
            return (sbyte)longValue;
        }

        public override short ToInt16() {
            return (short)longValue;
        }

        public override int ToInt32() {
            return (int)longValue;
        }

        public override long ToInt64() {
            return longValue;
        }

        public override ushort ToUInt16() {
            return (ushort)longValue;
        }

        public override uint ToUInt32() {
            return (uint)longValue;
        }

        public override ulong ToUInt64() {
            return (ulong)longValue;
        }

        public override float ToSingle() {
            // long to float is implicit but can lose precision: 16777217 becomes 16777216.
            return longValue;
        }

        public override double ToDouble() {
            return longValue;
        }

        public override IntPtr ToIntPtr() {
            // new IntPtr(long) throws on a 32-bit process for values outside int range, so the
            // value is first cut to its low 32 bits; 4294967301 then becomes 5.
            long value = IntPtr.Size == 4 ? (int)longValue : longValue;
            return new IntPtr(value);
        }

        public override UIntPtr ToUIntPtr() {
            // Same idea for UIntPtr: on 32-bit only the low 32 bits reach the constructor, so it
            // never sees a value above uint.MaxValue.
            ulong value = UIntPtr.Size == 4 ? (uint)longValue : (ulong)longValue;
            return new UIntPtr(value);
        }

        /// <summary>
        /// Follows the Int32 version, with the stored long counted as ulong when fromUnsigned is
        /// set. As there, the inner (ulong) cast inside checked(...) throws for a negative value,
        /// while the unchecked UInt64 and Double paths keep the bits.
        /// </summary>
        public override object ConvertTo(Type type, bool fromUnsigned) {
            if (type == typeof(IntPtr)) {
                // IntPtr is built from a long whatever the process size, so on 32-bit the
                // constructor rejects values outside int range.
                long signedValue = fromUnsigned ? checked((long)(ulong)longValue) : longValue;
                return new IntPtr(signedValue);
            }
            if (type == typeof(UIntPtr)) {
                ulong unsignedValue = fromUnsigned ? (ulong)longValue : checked((ulong)longValue);
                return new UIntPtr(unsignedValue);
            }
            switch (Type.GetTypeCode(type)) {
                case TypeCode.SByte:
                    return fromUnsigned ? checked((sbyte)(ulong)longValue) : checked((sbyte)longValue);
                case TypeCode.Byte:
                    return fromUnsigned ? checked((byte)(ulong)longValue) : checked((byte)longValue);
                case TypeCode.Int16:
                    return fromUnsigned ? checked((short)(ulong)longValue) : checked((short)longValue);
                case TypeCode.UInt16:
                    return fromUnsigned ? checked((ushort)(uint)longValue) : checked((ushort)longValue);
                case TypeCode.Int32:
                    return fromUnsigned ? checked((int)(ulong)longValue) : checked((int)longValue);
                case TypeCode.UInt32:
                    return fromUnsigned ? checked((uint)(ulong)longValue) : checked((uint)longValue);
                case TypeCode.Int64:
                    return fromUnsigned ? checked((long)(ulong)longValue) : longValue;
                case TypeCode.UInt64:
                    return fromUnsigned ? (ulong)longValue : checked((ulong)longValue);
                case TypeCode.Double:
                    // With fromUnsigned, -1 gives about 1.8e19; the signed path gives -1.0.
                    return fromUnsigned ? (double)(ulong)longValue : (double)longValue;
                default:
                    throw new ArgumentException();
            }
        }
    }

    private sealed class SingleValue : BoxedValueBase
    {
        /// <summary>
        /// Single-precision value read by all conversions below.
        /// </summary>
        private float floatValue;

        public SingleValue(float value) {
            floatValue = value;
        }

        public override TypeCode GetTypeCode() {
            return TypeCode.Single;
        }

        public override Operand Clone() {
            return new SingleValue(floatValue);
        }

        public override object GetValue() {
            return floatValue;
        }

        public override void SetValue(object value) {
            // Convert.ToSingle may round: a boxed long 16777217 is stored as 16777216.
            floatValue = Convert.ToSingle(value);
        }

        public override bool ToBoolean() {
            // Convert.ToBoolean(float) is true for any non-zero value, NaN included.
            return Convert.ToBoolean(floatValue);
        }

        public override sbyte ToSByte() {
            // Float-to-integer casts truncate toward zero: 3.9f gives 3 and -3.9f gives -3.
            return (sbyte)floatValue;
        }

        public override short ToInt16() {
            return (short)floatValue;
        }

        public override int ToInt32() {
            return (int)floatValue;
        }

        public override long ToInt64() {
            return (long)floatValue;
        }

        public override char ToChar() {
            // Truncates to ushort first, then treats the result as a UTF-16 code unit: 65.7f gives
            // 65, which is 'A'.
            return (char)(ushort)floatValue;
        }

        public override byte ToByte() {
            return (byte)floatValue;
        }

        public override ushort ToUInt16() {
            return (ushort)floatValue;
        }

        public override uint ToUInt32() {
            return (uint)floatValue;
        }

        public override ulong ToUInt64() {
            return (ulong)floatValue;
        }

        public override float ToSingle() {
            return floatValue;
        }

        public override double ToDouble() {
            return floatValue;
        }

        public override IntPtr ToIntPtr() {
            // Picks the cast width from the pointer size, so the IntPtr constructor gets a value
            // of the width it holds on each platform.
            long value = IntPtr.Size != 4 ? (long)floatValue : (int)floatValue;
            return new IntPtr(value);
        }

        public override UIntPtr ToUIntPtr() {
            ulong value = IntPtr.Size == 4 ? (uint)floatValue : (ulong)floatValue;
            return new UIntPtr(value);
        }
    }

    private sealed class DoubleValue : BoxedValueBase
    {
        /// <summary>
        /// Double-precision value read by all conversions below.
        /// </summary>
        private double doubleValue;

        public DoubleValue(double value) {
            doubleValue = value;
        }

        public override Type ToType() {
            return typeof(double);
        }

        public override TypeCode GetTypeCode() {
            return TypeCode.Double;
        }

        public override Operand Clone() {
            return new DoubleValue(doubleValue);
        }

        public override object GetValue() {
            return doubleValue;
        }

        public override void SetValue(object value) {
            doubleValue = Convert.ToDouble(value);
        }

        public override bool ToBoolean() {
            return Convert.ToBoolean(doubleValue);
        }

        public override sbyte ToSByte() {
            return (sbyte)doubleValue;
        }

        public override short ToInt16() {
            return (short)doubleValue;
        }

        public override int ToInt32() {
            return (int)doubleValue;
        }

        public override long ToInt64() {
            return (long)doubleValue;
        }

        public override char ToChar() {
            return (char)(ushort)doubleValue;
        }

        public override byte ToByte() {
            return (byte)doubleValue;
        }

        public override ushort ToUInt16() {
            return (ushort)doubleValue;
        }

        public override uint ToUInt32() {
            return (uint)doubleValue;
        }

        public override ulong ToUInt64() {
            return (ulong)doubleValue;
        }

        public override float ToSingle() {
            // Narrowing to float rounds to the nearest representable value and gives infinity
            // beyond float range, e.g. for 1e39.
            return (float)doubleValue;
        }

        public override double ToDouble() {
            return doubleValue;
        }

        public override IntPtr ToIntPtr() {
            // Same pointer-size choice as in SingleValue: 32-bit casts through int, 64-bit through
            // long.
            long value = IntPtr.Size != 4 ? (long)doubleValue : (int)doubleValue;
            return new IntPtr(value);
        }

        public override UIntPtr ToUIntPtr() {
            ulong value = IntPtr.Size != 4 ? (ulong)doubleValue : (uint)doubleValue;
            return new UIntPtr(value);
        }
    }

    private sealed partial class NewArrayOperation : BoxedValueBase
    {
        /// <summary>
        /// Holds the text or null; SetValue is how it changes after construction.
        /// </summary>
        private string stringValue;

        public override TypeCode GetTypeCode() {
            return TypeCode.Object;
        }

        public override Operand Clone() {
            return new NewArrayOperation(stringValue);
        }

        public override object GetValue() {
            return stringValue;
        }

        public override void SetValue(object value) {
            // null is stored as null rather than passed to Convert.ToString, and any other value
            // is stored as its string form, so 42 becomes "42".
            stringValue = value == null ? null : Convert.ToString(value);
        }

        public override bool ToBoolean() {
            // Truth here depends only on null: any non-null text counts as true, whatever its
            // content.
            return stringValue != null;
        }

        public override string ToString() {
            return stringValue;
        }
    }

    private sealed partial class Int16Value : Operand
    {
        /// <summary>
        /// Signed 16-bit value that is widened or narrowed on every read below.
        /// </summary>
        private short shortValue;

        public override Operand Clone() {
            return new Int16Value(shortValue);
        }

        public override object GetValue() {
            return shortValue;
        }

        public override void SetValue(object value) {
            // Convert.ToInt16 throws OverflowException for values outside -32768..32767, e.g.
            // 40000.
            shortValue = Convert.ToInt16(value);
        }

        /// <summary>
        /// Widens to an Int32Value through ToInt32, which keeps the sign, so -5 stays -5.
        /// </summary>
        public override BoxedValueBase AsTypedValue() {
            return new Int32Value(ToInt32());
        }

        public override sbyte ToSByte() {
            return (sbyte)shortValue;
        }

        public override byte ToByte() {
            return (byte)shortValue;
        }

        public override short ToInt16() {
            return shortValue;
        }

        public override ushort ToUInt16() {
            // Negative values wrap: -1 becomes 65535 here and 4294967295 through the uint cast
            // below.
            return (ushort)shortValue;
        }

        public override int ToInt32() {
            return shortValue;
        }

        public override uint ToUInt32() {
            return (uint)shortValue;
        }
    }

    private sealed partial class UInt16Value : Operand
    {
        /// <summary>
        /// Unsigned 16-bit value, reported as ushort by ToType.
        /// </summary>
        private ushort ushortValue;

        public UInt16Value(ushort value) {
            ushortValue = value;
        }

        public override Type ToType() {
            return typeof(ushort);
        }

        public override Operand Clone() {
            return new UInt16Value(ushortValue);
        }

        public override object GetValue() {
            return ushortValue;
        }

        public override void SetValue(object value) {
            // Convert.ToUInt16 throws OverflowException for negative or too-large input, e.g. -1
            // or 70000.
            ushortValue = Convert.ToUInt16(value);
        }
    }
}
