/*
 * Performs the interpreter's binary arithmetic on operands: subtraction, multiplication, division,
 * remainder and exclusive-or. Each method picks a type code, switches on it, reads both operands
 * at that width, and wraps the result in a new Int32Value, Int64Value, SingleValue, DoubleValue or
 * PointerValue. Most methods take that code from PromoteTypeCode; Remainder takes it from the left
 * operand alone. For integer cases, isUnsigned makes the method compute on uint or ulong and
 * reinterpret the bits as signed. Where checkOverflow is accepted, it selects checked arithmetic.
 * Any type code without a case throws InvalidOperationException.
 */
using System;
using System.Reflection;

public partial class IlInterpreter
{
	/// <summary>
	/// A promoted code of UInt32 or UInt64 is handled as pointer arithmetic and yields a
	/// PointerValue rather than an integer.
	/// </summary>
	private unsafe Operand Subtract(Operand left, Operand right, bool checkOverflow, bool isUnsigned)
	{
		TypeCode typeCode = PromoteTypeCode(left, right);
		switch (typeCode)
		{
		case TypeCode.Int32:
			{
				int result;
				if (isUnsigned)
				{
					uint x = left.ToUInt32();
					uint y = right.ToUInt32();
					// Example: with x = 1 and y = 2, unchecked subtraction gives 4294967295, which
					// is stored as -1. Checked subtraction throws OverflowException instead.
					uint difference = checkOverflow ? checked(x - y) : unchecked(x - y);
					result = unchecked((int)difference);
				}
				else
				{
					int x = left.ToInt32();
					int y = right.ToInt32();
					result = checkOverflow ? checked(x - y) : unchecked(x - y);
				}
				return new Int32Value(result);
			}
		case TypeCode.UInt32:
			{
				int offset;
				if (isUnsigned)
				{
					uint x = left.ToUInt32();
					uint y = right.ToUInt32();
					uint difference = checkOverflow ? checked(x - y) : unchecked(x - y);
					offset = unchecked((int)difference);
				}
				else
				{
					int x = left.ToInt32();
					int y = right.ToInt32();
					offset = checkOverflow ? checked(x - y) : unchecked(x - y);
				}
				// The pointer is whichever operand's own type code matches the promoted code, and
				// its type is reused for the result. The difference computed above becomes the raw
				// address of the result.
				PointerValue pointer = left.GetTypeCode() != typeCode ? (PointerValue)right : (PointerValue)left;
				IntPtr address = new IntPtr(offset);
				// Boxing a raw pointer through ToPointer needs an unsafe context, which is why the
				// method is marked unsafe.
				object boxed = Pointer.Box(address.ToPointer(), pointer.ToType());
				return new PointerValue(boxed, pointer.ToType());
			}
		case TypeCode.Int64:
			{
				long result;
				if (isUnsigned)
				{
					ulong x = left.ToUInt64();
					ulong y = right.ToUInt64();
					ulong difference = checkOverflow ? checked(x - y) : unchecked(x - y);
					result = unchecked((long)difference);
				}
				else
				{
					long x = left.ToInt64();
					long y = right.ToInt64();
					result = checkOverflow ? checked(x - y) : unchecked(x - y);
				}
				return new Int64Value(result);
			}
		case TypeCode.UInt64:
			{
				long offset;
				if (isUnsigned)
				{
					ulong x = left.ToUInt64();
					ulong y = right.ToUInt64();
					ulong difference = checkOverflow ? checked(x - y) : unchecked(x - y);
					offset = unchecked((long)difference);
				}
				else
				{
					long x = left.ToInt64();
					long y = right.ToInt64();
					offset = checkOverflow ? checked(x - y) : unchecked(x - y);
				}
				PointerValue pointer = left.GetTypeCode() != typeCode ? (PointerValue)right : (PointerValue)left;
				// In a 32-bit process, new IntPtr(long) throws OverflowException when the offset
				// does not fit in 32 bits.
				IntPtr address = new IntPtr(offset);
				object boxed = Pointer.Box(address.ToPointer(), pointer.ToType());
				return new PointerValue(boxed, pointer.ToType());
			}
		case TypeCode.Single:
			{
				// For floating-point values, isUnsigned only routes each operand through Normalize
				// first. Floating-point subtraction never throws; overflow gives infinity.
				float x = (isUnsigned ? left.Normalize() : left).ToSingle();
				float y = (isUnsigned ? right.Normalize() : right).ToSingle();
				return new SingleValue(x - y);
			}
		case TypeCode.Double:
			{
				double x = (isUnsigned ? left.Normalize() : left).ToDouble();
				double y = (isUnsigned ? right.Normalize() : right).ToDouble();
				return new DoubleValue(x - y);
			}
		default:
			throw new InvalidOperationException();
		}
	}

	/// <summary>
	/// Unlike Subtract, this has no UInt32 or UInt64 case, so those promoted codes fall to the
	/// default case and throw.
	/// </summary>
	private Operand Multiply(Operand left, Operand right, bool checkOverflow, bool isUnsigned)
	{
		TypeCode typeCode = PromoteTypeCode(left, right);
		switch (typeCode)
		{
		case TypeCode.Int32:
			{
				int result;
				if (isUnsigned)
				{
					uint x = left.ToUInt32();
					uint y = right.ToUInt32();
					// Example: 65536u * 65536u wraps to 0 when unchecked but throws
					// OverflowException when checked.
					uint product = checkOverflow ? checked(x * y) : unchecked(x * y);
					result = unchecked((int)product);
				}
				else
				{
					int x = left.ToInt32();
					int y = right.ToInt32();
					result = checkOverflow ? checked(x * y) : unchecked(x * y);
				}
				return new Int32Value(result);
			}
		case TypeCode.Int64:
			{
				long result;
				if (isUnsigned)
				{
					ulong x = left.ToUInt64();
					ulong y = right.ToUInt64();
					ulong product = checkOverflow ? checked(x * y) : unchecked(x * y);
					result = unchecked((long)product);
				}
				else
				{
					long x = left.ToInt64();
					long y = right.ToInt64();
					result = checkOverflow ? checked(x * y) : unchecked(x * y);
				}
				return new Int64Value(result);
			}
		case TypeCode.Single:
			{
				float x = (isUnsigned ? left.Normalize() : left).ToSingle();
				float y = (isUnsigned ? right.Normalize() : right).ToSingle();
				return new SingleValue(x * y);
			}
		case TypeCode.Double:
			{
				double x = (isUnsigned ? left.Normalize() : left).ToDouble();
				double y = (isUnsigned ? right.Normalize() : right).ToDouble();
				return new DoubleValue(x * y);
			}
		default:
			throw new InvalidOperationException();
		}
	}

	/// <summary>
	/// There is no overflow flag here. An integer divisor of zero throws DivideByZeroException,
	/// while a floating-point divisor of zero yields infinity or NaN.
	/// </summary>
	private Operand Divide(Operand left, Operand right, bool isUnsigned)
	{
		TypeCode typeCode = PromoteTypeCode(left, right);
		switch (typeCode)
		{
		case TypeCode.Int32:
			{
				int result;
				if (isUnsigned)
				{
					uint x = left.ToUInt32();
					uint y = right.ToUInt32();
					// Example: 4294967294u / 2u is 2147483647. The same bits read as signed are
					// -2, and -2 / 2 gives -1, so the flag changes the result.
					result = unchecked((int)(x / y));
				}
				else
				{
					int x = left.ToInt32();
					int y = right.ToInt32();
					result = x / y;
				}
				return new Int32Value(result);
			}
		case TypeCode.Int64:
			{
				long result;
				if (isUnsigned)
				{
					ulong x = left.ToUInt64();
					ulong y = right.ToUInt64();
					result = unchecked((long)(x / y));
				}
				else
				{
					long x = left.ToInt64();
					long y = right.ToInt64();
					result = x / y;
				}
				return new Int64Value(result);
			}
		case TypeCode.Single:
			{
				float x = (isUnsigned ? left.Normalize() : left).ToSingle();
				float y = (isUnsigned ? right.Normalize() : right).ToSingle();
				return new SingleValue(x / y);
			}
		case TypeCode.Double:
			{
				double x = (isUnsigned ? left.Normalize() : left).ToDouble();
				double y = (isUnsigned ? right.Normalize() : right).ToDouble();
				return new DoubleValue(x / y);
			}
		default:
			throw new InvalidOperationException();
		}
	}

	private Operand Remainder(Operand left, Operand right, bool isUnsigned)
	{
		// The case is chosen from the left operand's own type code, so the right operand is read
		// at the left's width. Single and Double codes reach the default case and throw.
		TypeCode typeCode = left.GetTypeCode();
		switch (typeCode)
		{
		case TypeCode.Int32:
			if (isUnsigned)
			{
				uint x = left.ToUInt32();
				uint y = right.ToUInt32();
				// Example: 7u % 3u gives 1. A zero divisor throws DivideByZeroException in both
				// the signed and the unsigned branch.
				return new Int32Value(unchecked((int)(x % y)));
			}
			else
			{
				int x = left.ToInt32();
				int y = right.ToInt32();
				return new Int32Value(x % y);
			}
		case TypeCode.Int64:
			if (isUnsigned)
			{
				ulong x = left.ToUInt64();
				ulong y = right.ToUInt64();
				return new Int64Value(unchecked((long)(x % y)));
			}
			else
			{
				long x = left.ToInt64();
				long y = right.ToInt64();
				return new Int64Value(x % y);
			}
		default:
			throw new InvalidOperationException();
		}
	}

	/// <summary>
	/// There is no isUnsigned parameter because exclusive-or produces the same bit pattern for
	/// signed and unsigned operands.
	/// </summary>
	private Operand BitwiseXor(Operand left, Operand right)
	{
		TypeCode typeCode = PromoteTypeCode(left, right);
		switch (typeCode)
		{
		case TypeCode.Int32:
			{
				int x = left.ToInt32();
				int y = right.ToInt32();
				return new Int32Value(x ^ y);
			}
		case TypeCode.Int64:
			{
				long x = left.ToInt64();
				long y = right.ToInt64();
				return new Int64Value(x ^ y);
			}
		case TypeCode.Single:
			{
				// Neither operand is read. The result depends only on pointer size: NaN when
				// IntPtr.Size is 4, and 0 otherwise.
				float result = IntPtr.Size != 4 ? 0f : float.NaN;
				return new SingleValue(result);
			}
		case TypeCode.Double:
			{
				double result = IntPtr.Size != 4 ? 0d : double.NaN;
				return new DoubleValue(result);
			}
		default:
			throw new InvalidOperationException();
		}
	}
}
