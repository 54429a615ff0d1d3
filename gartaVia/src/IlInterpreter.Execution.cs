using System;
using System.Collections.Generic;
using System.Reflection;
using System.Reflection.Emit;
using System.Runtime.InteropServices;

public partial class IlInterpreter
{
    static IlInterpreter()
    {
        cachedConstants = new Dictionary<int, object>();
        dynamicMethodCache = new Dictionary<MethodBase, DynamicMethod>();
    }

    public object Execute(object[] args, int startIndex)
    {
        object result;
        CurrentIndex = startIndex;
        PushValue(new ArrayValue(args));
        try
        {
            while (true)
            {
                try
                {
                    blocksByOffset[(uint)ReadByteOperand()].Invoke();
                    if (CurrentIndex == 0)
                    {
                        break;
                    }
                }
                catch (Exception ex)
                {
                    if (currentFrame == null)
                    {
                        pendingException = ex;
                    }
                    UnwindExceptionHandlers();
                }
            }
            result = PopValue().GetValue();
        }
        finally
        {
            FreeAllocatedBuffers();
        }
        return result;
    }

    private void UnwindFrame()
    {
        if (PopValue().ToInt32() != 0)
        {
            Scopes.Pop();
            valueStack.Push(new ObjectValue(pendingException));
            CurrentIndex = currentFrame.GetLength();
            currentFrame = null;
            return;
        }
        UnwindExceptionHandlers();
    }

    private void ConvertArguments()
    {
        Type targetType = ResolveType(PopValue().ToInt32());
        Operand value = PopValue();
        Operand converted = CoerceToType(value, targetType);
        PushValue(new ObjectValue(converted.GetValue()));
    }

    private void CastTopToType()
    {
        Type targetType = ResolveType(PopValue().ToInt32());
        object value = PopValue().GetValue();
        PushValue(CoerceToType(value, targetType));
    }

    private void UnboxValue()
    {
        Type targetType = ResolveType(PopValue().ToInt32());
        Operand operand = PopValue();
        object value = operand.GetValue();
        if (value == null)
        {
            throw new NullReferenceException();
        }
        if (targetType.IsValueType)
        {
            if (targetType != value.GetType())
            {
                throw new InvalidCastException();
            }
            PushValue(operand);
            return;
        }
        switch (Type.GetTypeCode(targetType))
        {
            case TypeCode.Boolean:
                PushValue(new BoolValue((bool)value));
                return;
            case TypeCode.Char:
                PushValue(new CharValue((char)value));
                return;
            case TypeCode.SByte:
                PushValue(new SByteValue((sbyte)value));
                return;
            case TypeCode.Byte:
                PushValue(new ByteValue((byte)value));
                return;
            case TypeCode.Int16:
                PushValue(new Int16Value((short)value));
                return;
            case TypeCode.UInt16:
                PushValue(new UInt16Value((ushort)value));
                return;
            case TypeCode.Int32:
                PushValue(new Int32Value((int)value));
                return;
            case TypeCode.UInt32:
                PushValue(new UInt32Value((uint)value));
                return;
            case TypeCode.Int64:
                PushValue(new Int64Value((long)value));
                return;
            case TypeCode.UInt64:
                PushValue(new UInt64Value((ulong)value));
                return;
            case TypeCode.Single:
                PushValue(new SingleValue((float)value));
                return;
            case TypeCode.Double:
                PushValue(new DoubleValue((double)value));
                return;
            default:
                throw new InvalidCastException();
        }
    }

    private void ReadInt32FromAddress()
    {
        uint offset = PopValue().ToUInt32();
        IntPtr address = new IntPtr(baseAddress + (long)offset);
        PushValue(new Int32Value(Marshal.ReadInt32(address)));
    }

    private void PushRuntimeHandle()
    {
        int token = PopValue().ToInt32();
        int table = token >> 24;
        switch (table)
        {
            case 0x01:
            case 0x02:
            case 0x1B:
                PushValue(new HandleValue(module.ModuleHandle.ResolveTypeHandle(token)));
                return;
            case 0x04:
                PushValue(new HandleValue(module.ModuleHandle.ResolveFieldHandle(token)));
                return;
            case 0x06:
            case 0x2B:
                PushValue(new HandleValue(module.ModuleHandle.ResolveMethodHandle(token)));
                return;
            case 0x0A:
                try
                {
                    PushValue(new HandleValue(module.ModuleHandle.ResolveFieldHandle(token)));
                }
                catch
                {
                    PushValue(new HandleValue(module.ModuleHandle.ResolveMethodHandle(token)));
                }
                return;
            default:
                throw new InvalidOperationException();
        }
    }

    private void ThrowException()
    {
        object value = PopValue().GetValue();
        Exception exception = value as Exception;
        if (exception == null)
        {
            throw new ArgumentException();
        }
        throw exception;
    }

    private void ThrowPendingException()
    {
        if (pendingException == null)
        {
            throw new InvalidOperationException();
        }
        throw pendingException;
    }

    private void CheckCastTop()
    {
        Type targetType = ResolveType(PopValue().ToInt32());
        Operand operand = PopValue();
        if (!IsOfType(operand.GetValue(), targetType))
        {
            throw new InvalidCastException();
        }
        PushValue(operand);
    }

    private void ReplaceMismatchedWithNull()
    {
        Type targetType = ResolveType(PopValue().ToInt32());
        Operand operand = PopValue();
        if (!IsOfType(operand.GetValue(), targetType))
        {
            operand = new ObjectValue(null);
        }
        PushValue(operand);
    }

    private void ConvertFloatingPoint()
    {
        Operand operand = PopValue();
        IConvertible convertible = operand.GetValue() as IConvertible;
        if (convertible == null)
        {
            operand = new DoubleValue(double.NaN);
        }
        else
        {
            double number = operand.ToDouble();
            if (double.IsNaN(number) || double.IsInfinity(number))
            {
                throw new OverflowException();
            }
        }
        PushValue(operand);
    }

    private void FreeAllocatedBuffers()
    {
        foreach (IntPtr address in addressList)
        {
            Marshal.FreeHGlobal(address);
        }
    }

    private abstract class Operand
    {
        public abstract Operand Clone();

        public abstract object GetValue();

        public abstract void SetValue(object value);

        public virtual void SetFieldValue(FieldInfo field, object value)
        {
            object target = GetValue();
            field.SetValue(target, value);
        }

        public virtual bool IsNull()
        {
            return false;
        }

        public virtual BoxedValueBase AsTypedValue()
        {
            throw new InvalidOperationException();
        }

        public virtual Operand Normalize()
        {
            return this;
        }

        public virtual Type ToType()
        {
            throw new InvalidOperationException();
        }

        public virtual TypeCode GetTypeCode()
        {
            throw new InvalidOperationException();
        }

        public virtual bool ToBoolean()
        {
            return Convert.ToBoolean(GetValue());
        }

        public virtual sbyte ToSByte()
        {
            return Convert.ToSByte(GetValue());
        }

        public virtual short ToInt16()
        {
            return Convert.ToInt16(GetValue());
        }

        public virtual int ToInt32()
        {
            return Convert.ToInt32(GetValue());
        }

        public virtual long ToInt64()
        {
            return Convert.ToInt64(GetValue());
        }

        public virtual char ToChar()
        {
            return Convert.ToChar(GetValue());
        }

        public virtual byte ToByte()
        {
            return Convert.ToByte(GetValue());
        }

        public virtual ushort ToUInt16()
        {
            return Convert.ToUInt16(GetValue());
        }

        public virtual uint ToUInt32()
        {
            return Convert.ToUInt32(GetValue());
        }

        public virtual ulong ToUInt64()
        {
            return Convert.ToUInt64(GetValue());
        }

        public virtual float ToSingle()
        {
            return Convert.ToSingle(GetValue());
        }

        public virtual double ToDouble()
        {
            return Convert.ToDouble(GetValue());
        }

        public override string ToString()
        {
            object value = GetValue();
            if (value == null)
            {
                return null;
            }
            return Convert.ToString(value);
        }

        public virtual IntPtr ToIntPtr()
        {
            throw new InvalidOperationException();
        }

        public virtual UIntPtr ToUIntPtr()
        {
            throw new InvalidOperationException();
        }

        public virtual unsafe void* ToPointer2()
        {
            throw new InvalidOperationException();
        }

        public virtual object ConvertTo(Type type, bool strict)
        {
            throw new InvalidOperationException();
        }
    }

    private abstract class BoxedValueBase : Operand
    {
        protected BoxedValueBase()
        {
        }

        public override BoxedValueBase AsTypedValue()
        {
            return this;
        }

        public override TypeCode GetTypeCode()
        {
            return TypeCode.Empty;
        }
    }

    private sealed partial class Int32Value : BoxedValueBase
    {
        private int intValue;

        public override TypeCode GetTypeCode()
        {
            return TypeCode.Int32;
        }

        public override Operand Clone()
        {
            return new Int32Value(intValue);
        }

        public override object GetValue()
        {
            return intValue;
        }

        public override void SetValue(object value)
        {
            intValue = Convert.ToInt32(value);
        }

        public override bool ToBoolean()
        {
            return intValue != 0;
        }

        public override sbyte ToSByte()
        {
            return (sbyte)intValue;
        }

        public override short ToInt16()
        {
            return (short)intValue;
        }

        public override int ToInt32()
        {
            return intValue;
        }

        public override long ToInt64()
        {
            return intValue;
        }

        public override char ToChar()
        {
            return (char)intValue;
        }

        public override byte ToByte()
        {
            return (byte)intValue;
        }

        public override ushort ToUInt16()
        {
            return (ushort)intValue;
        }

        public override uint ToUInt32()
        {
            return (uint)intValue;
        }

        public override ulong ToUInt64()
        {
            return (uint)intValue;
        }

        public override float ToSingle()
        {
            return intValue;
        }

        public override double ToDouble()
        {
            return intValue;
        }

        public override IntPtr ToIntPtr()
        {
            return new IntPtr(intValue);
        }

        public override UIntPtr ToUIntPtr()
        {
            return new UIntPtr((uint)intValue);
        }

        public override Operand Normalize()
        {
            return new UInt32Value((uint)intValue);
        }
    }
}
