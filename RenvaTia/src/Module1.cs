/*
 * Gathers the native and runtime support a mixed managed and native module needs. It declares
 * external routines for locale, stream, exception, memory and timing work, and adds small unit
 * conversions over raw duration values, sized allocation helpers and ANSI string marshalling.
 * Loading starts in LoadModuleSafely, which keeps a failure message in a GC handle slot
 * (AllocGcHandle, WriteHandleString, ReadHandleString), increments the shared counter ud, and on
 * failure unwinds through ReleaseHandleOnFailure. Unloading runs through OnModuleUnload and
 * RunExitCallbacks, gated by the static flags declared first, which the Reset and Clear methods
 * return to their start values. The _initatexit methods allocate the exit lists only after
 * EnsureStoredHandle has produced the stored lock object, whose nesting InitDepth counts.
 */
using KotlinModels;

using System;
using System.Diagnostics;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Runtime.ConstrainedExecution;
using System.Runtime.InteropServices;
using System.Security;
using System.Security.Permissions;
using System.Security.Policy;
using System.Threading;


#pragma warning disable 626, 1570, 1591


internal unsafe partial class Module1 {

/// <summary>
/// Every static here carries FixedAddressValueType, which keeps the field at one address for its
/// lifetime so native code can hold a pointer to it. ReentryFlag is set to 1 atomically by
/// OnModuleUnload, so only the first caller after a reset runs the unload work; ResetExitState sets
/// it back to 0.
/// </summary>
[FixedAddressValueType]
internal static int ReentryFlag;

/// <summary>
/// ClearThreadProgress resets this to NotStarted.
/// </summary>
[FixedAddressValueType]
internal static b.Progress ThreadProgress;

/// <summary>
/// ClearUnloadProgress resets this to NotStarted.
/// </summary>
[FixedAddressValueType]
internal static b.Progress UnloadProgress;

/// <summary>
/// OnModuleUnload does nothing while this is zero; ResetInitState sets it to zero.
/// </summary>
[FixedAddressValueType]
internal static int UnloadPending;

/// <summary>
/// ClearRegisteredFlag sets this back to false.
/// </summary>
[FixedAddressValueType]
internal static bool IsRegistered;

/// <summary>
/// ClearRegistrationProgress resets this to NotStarted.
/// </summary>
[FixedAddressValueType]
internal static b.Progress RegistrationProgress;

/// <summary>
/// ClearExitProgress resets this to NotStarted.
/// </summary>
[FixedAddressValueType]
internal static b.Progress ExitProgress;

/// <summary>
/// Write position of the app-domain exit list; _initatexit_app_domain sets it equal to the begin
/// pointer, which leaves the list empty.
/// </summary>
[FixedAddressValueType]
internal static delegate*<void>* __onexitend_app_domain;

/// <summary>
/// Raw GCHandle value read by GetStoredHandleValue. Null means no handle, and StoreHandleValue
/// clears it before calling adt.
/// </summary>
[FixedAddressValueType]
internal static void* StoredHandle;

/// <summary>
/// Nesting count of EnsureStoredHandle and ReleaseInitDepth pairs. IncrementInitDepth resets it to
/// 0 whenever it has to create the stored object, so the first call leaves it at 1.
/// </summary>
[FixedAddressValueType]
internal static int InitDepth;

/// <summary>
/// Capacity recorded for the app-domain exit list: 32, which is the 256 bytes allocated divided by
/// 8-byte function pointers.
/// </summary>
[FixedAddressValueType]
internal static ulong __exit_list_size_app_domain;

/// <summary>
/// Start of the app-domain exit list, stored in the form EncodePointer returns, so it must go
/// through DecodePointer before it is dereferenced.
/// </summary>
[FixedAddressValueType]
internal static delegate*<void>* __onexitbegin_app_domain;

/// <summary>
/// Windows API that reverses EncodePointer. Its reliability contract allows calls inside
/// constrained execution regions.
/// </summary>
[DllImport("KERNEL32.dll", EntryPoint="DecodePointer")]
[SuppressUnmanagedCodeSecurity]
[ReliabilityContract(Consistency.WillNotCorruptState, Cer.Success)]
[SecurityCritical]
public static extern unsafe void* DecodePointer(void* @_Ptr);

/// <summary>
/// Windows API whose result is only usable after DecodePointer; both _initatexit methods store
/// their list pointers this way.
/// </summary>
[DllImport("KERNEL32.dll", EntryPoint="EncodePointer")]
[SuppressUnmanagedCodeSecurity]
[SecurityCritical]
[ReliabilityContract(Consistency.WillNotCorruptState, Cer.Success)]
public static extern unsafe void* EncodePointer(void* @_Ptr);

/// <summary>
/// The locale, stream and buffer routines below are cdecl native functions on raw pointers. Each
/// Construct declaration has a matching Destroy declaration that takes the same pointer type, so
/// memory set up by one is handed on to the other.
/// </summary>
[MethodImpl(MethodImplOptions.Unmanaged)]
[DllImport("", CallingConvention=CallingConvention.Cdecl, EntryPoint="", SetLastError=true)]
[SuppressUnmanagedCodeSecurity]
internal static extern unsafe NativeCppTypes._Locinfo* ConstructLocinfo(NativeCppTypes._Locinfo* info, sbyte* localeName);

[MethodImpl(MethodImplOptions.Unmanaged)]
[DllImport("", CallingConvention=CallingConvention.Cdecl, EntryPoint="", SetLastError=true)]
[SuppressUnmanagedCodeSecurity]
internal static extern unsafe void DestroyLocinfo(NativeCppTypes._Locinfo* info);

/// <summary>
/// The output storage is passed in as the second argument rather than returned by value.
/// </summary>
[MethodImpl(MethodImplOptions.Unmanaged)]
[DllImport("", CallingConvention=CallingConvention.Cdecl, EntryPoint="", SetLastError=true)]
[SuppressUnmanagedCodeSecurity]
internal static extern unsafe NativeConvertVector44* GetConvertVector(NativeCppTypes._Locinfo* info, NativeConvertVector44* result);

[MethodImpl(MethodImplOptions.Unmanaged)]
[DllImport("", CallingConvention=CallingConvention.Cdecl, EntryPoint="", SetLastError=true)]
[SuppressUnmanagedCodeSecurity]
internal static extern unsafe lconv* GetLconv(NativeCppTypes._Locinfo* info);

[MethodImpl(MethodImplOptions.Unmanaged)]
[DllImport("", CallingConvention=CallingConvention.Cdecl, EntryPoint="", SetLastError=true)]
[SuppressUnmanagedCodeSecurity]
internal static extern unsafe sbyte* GetDayNames(NativeCppTypes._Locinfo* info);

[MethodImpl(MethodImplOptions.Unmanaged)]
[DllImport("", CallingConvention=CallingConvention.Cdecl, EntryPoint="", SetLastError=true)]
[SuppressUnmanagedCodeSecurity]
internal static extern unsafe sbyte* GetMonthNames(NativeCppTypes._Locinfo* info);

[MethodImpl(MethodImplOptions.Unmanaged)]
[DllImport("", CallingConvention=CallingConvention.Cdecl, EntryPoint="", SetLastError=true)]
[SuppressUnmanagedCodeSecurity]
internal static extern unsafe ulong GetLocaleId(NativeCppTypes.locale.id* id);

[MethodImpl(MethodImplOptions.Unmanaged)]
[DllImport("", CallingConvention=CallingConvention.Cdecl, EntryPoint="", SetLastError=true)]
[SuppressUnmanagedCodeSecurity]
internal static extern unsafe NativeCppTypes.locale.facet* ConstructFacet(NativeCppTypes.locale.facet* facet, ulong references);

[MethodImpl(MethodImplOptions.Unmanaged)]
[DllImport("", CallingConvention=CallingConvention.Cdecl, EntryPoint="", SetLastError=true)]
[SuppressUnmanagedCodeSecurity]
internal static extern unsafe void DestroyFacet(NativeCppTypes.locale.facet* facet);

/// <summary>
/// The return is marshalled as a one-byte bool (U1), matching a native bool and not a four-byte
/// BOOL.
/// </summary>
[MethodImpl(MethodImplOptions.Unmanaged)]
[DllImport("", CallingConvention=CallingConvention.Cdecl, EntryPoint="", SetLastError=true)]
[SuppressUnmanagedCodeSecurity]
[return: MarshalAs(UnmanagedType.U1)]
internal static extern unsafe bool IsStreamGood(NativeCppTypes.ios_base* stream);

[MethodImpl(MethodImplOptions.Unmanaged)]
[DllImport("", CallingConvention=CallingConvention.Cdecl, EntryPoint="", SetLastError=true)]
[SuppressUnmanagedCodeSecurity]
[return: MarshalAs(UnmanagedType.U1)]
internal static extern unsafe bool IsStreamFailed(NativeCppTypes.ios_base* stream);

[MethodImpl(MethodImplOptions.Unmanaged)]
[DllImport("", CallingConvention=CallingConvention.Cdecl, EntryPoint="", SetLastError=true)]
[SuppressUnmanagedCodeSecurity]
internal static extern unsafe void SetStreamState(NativeCppTypes.ios_base* stream, int state);

[MethodImpl(MethodImplOptions.Unmanaged)]
[DllImport("", CallingConvention=CallingConvention.Cdecl, EntryPoint="", SetLastError=true)]
[SuppressUnmanagedCodeSecurity]
internal static extern unsafe int StreamFlags(NativeCppTypes.ios_base* stream);

[MethodImpl(MethodImplOptions.Unmanaged)]
[DllImport("", CallingConvention=CallingConvention.Cdecl, EntryPoint="", SetLastError=true)]
[SuppressUnmanagedCodeSecurity]
internal static extern unsafe int StreamFlags(NativeCppTypes.ios_base* stream, int flags);

[MethodImpl(MethodImplOptions.Unmanaged)]
[DllImport("", CallingConvention=CallingConvention.Cdecl, EntryPoint="", SetLastError=true)]
[SuppressUnmanagedCodeSecurity]
internal static extern unsafe long StreamWidth(NativeCppTypes.ios_base* stream);

[MethodImpl(MethodImplOptions.Unmanaged)]
[DllImport("", CallingConvention=CallingConvention.Cdecl, EntryPoint="", SetLastError=true)]
[SuppressUnmanagedCodeSecurity]
internal static extern unsafe long StreamWidth(NativeCppTypes.ios_base* stream, long width);

[MethodImpl(MethodImplOptions.Unmanaged)]
[DllImport("", CallingConvention=CallingConvention.Cdecl, EntryPoint="", SetLastError=true)]
[SuppressUnmanagedCodeSecurity]
internal static extern unsafe long StreamPrecision(NativeCppTypes.ios_base* stream);

[MethodImpl(MethodImplOptions.Unmanaged)]
[DllImport("", CallingConvention=CallingConvention.Cdecl, EntryPoint="", SetLastError=true)]
[SuppressUnmanagedCodeSecurity]
internal static extern unsafe long StreamPrecision(NativeCppTypes.ios_base* stream, long precision);

[MethodImpl(MethodImplOptions.Unmanaged)]
[DllImport("", CallingConvention=CallingConvention.Cdecl, EntryPoint="", SetLastError=true)]
[SuppressUnmanagedCodeSecurity]
internal static extern unsafe NativeCppTypes.locale* GetStreamLocale(NativeCppTypes.ios_base* stream, NativeCppTypes.locale* result);

[MethodImpl(MethodImplOptions.Unmanaged)]
[DllImport("", CallingConvention=CallingConvention.Cdecl, EntryPoint="", SetLastError=true)]
[SuppressUnmanagedCodeSecurity]
internal static extern unsafe void DestroyOutputStream(NativeCppTypes.bv* stream);

[MethodImpl(MethodImplOptions.Unmanaged)]
[DllImport("", CallingConvention=CallingConvention.Cdecl, EntryPoint="", SetLastError=true)]
[SuppressUnmanagedCodeSecurity]
internal static extern unsafe void DestroyIos(NativeCppTypes.bw* ios);

[MethodImpl(MethodImplOptions.Unmanaged)]
[DllImport("", CallingConvention=CallingConvention.Cdecl, EntryPoint="", SetLastError=true)]
[SuppressUnmanagedCodeSecurity]
internal static extern unsafe void DestroyStreamBuffer(NativeCppTypes.bz* buffer);

[MethodImpl(MethodImplOptions.Unmanaged)]
[DllImport("", CallingConvention=CallingConvention.Cdecl, EntryPoint="", SetLastError=true)]
[SuppressUnmanagedCodeSecurity]
internal static extern unsafe sbyte* GetNativeString(NativeCppTypes.ca* value);

[MethodImpl(MethodImplOptions.Unmanaged)]
[DllImport("", CallingConvention=CallingConvention.Cdecl, EntryPoint="", SetLastError=true)]
[SuppressUnmanagedCodeSecurity]
internal static extern unsafe void AdvancePutPointer(NativeCppTypes.bz* buffer, int offset);

[MethodImpl(MethodImplOptions.Unmanaged)]
[DllImport("", CallingConvention=CallingConvention.Cdecl, EntryPoint="", SetLastError=true)]
[SuppressUnmanagedCodeSecurity]
internal static extern unsafe sbyte* GetPutPointer(NativeCppTypes.bz* buffer);

[MethodImpl(MethodImplOptions.Unmanaged)]
[DllImport("", CallingConvention=CallingConvention.Cdecl, EntryPoint="", SetLastError=true)]
[SuppressUnmanagedCodeSecurity]
internal static extern unsafe sbyte* GetPutEnd(NativeCppTypes.bz* buffer);

[MethodImpl(MethodImplOptions.Unmanaged)]
[DllImport("", CallingConvention=CallingConvention.Cdecl, EntryPoint="", SetLastError=true)]
[SuppressUnmanagedCodeSecurity]
internal static extern unsafe int PutChar(NativeCppTypes.bz* buffer, sbyte value);

[MethodImpl(MethodImplOptions.Unmanaged)]
[DllImport("", CallingConvention=CallingConvention.Cdecl, EntryPoint="", SetLastError=true)]
[SuppressUnmanagedCodeSecurity]
internal static extern unsafe sbyte* GetPutBase(NativeCppTypes.bz* buffer);

/// <summary>
/// isStandard is marshalled as a single byte (U1).
/// </summary>
[MethodImpl(MethodImplOptions.Unmanaged)]
[DllImport("", CallingConvention=CallingConvention.Cdecl, EntryPoint="", SetLastError=true)]
[SuppressUnmanagedCodeSecurity]
internal static extern unsafe NativeCppTypes.bv* ConstructOutputStream(NativeCppTypes.bv* stream, NativeCppTypes.bz* buffer, [MarshalAs(UnmanagedType.U1)] bool isStandard, int init);

[MethodImpl(MethodImplOptions.Unmanaged)]
[DllImport("", CallingConvention=CallingConvention.Cdecl, EntryPoint="", SetLastError=true)]
[SuppressUnmanagedCodeSecurity]
internal static extern unsafe NativeCppTypes.bw* ConstructIos(NativeCppTypes.bw* ios);

[MethodImpl(MethodImplOptions.Unmanaged)]
[DllImport("", CallingConvention=CallingConvention.Cdecl, EntryPoint="", SetLastError=true)]
[SuppressUnmanagedCodeSecurity]
internal static extern unsafe void SetPutArea(NativeCppTypes.bz* buffer, sbyte* first, sbyte* next, sbyte* last);

[MethodImpl(MethodImplOptions.Unmanaged)]
[DllImport("", CallingConvention=CallingConvention.Cdecl, EntryPoint="", SetLastError=true)]
[SuppressUnmanagedCodeSecurity]
internal static extern unsafe sbyte* GetGetBase(NativeCppTypes.bz* buffer);

[MethodImpl(MethodImplOptions.Unmanaged)]
[DllImport("", CallingConvention=CallingConvention.Cdecl, EntryPoint="", SetLastError=true)]
[SuppressUnmanagedCodeSecurity]
internal static extern unsafe void SetGetArea(NativeCppTypes.bz* buffer, sbyte* first, sbyte* next, sbyte* last);

[MethodImpl(MethodImplOptions.Unmanaged)]
[DllImport("", CallingConvention=CallingConvention.Cdecl, EntryPoint="", SetLastError=true)]
[SuppressUnmanagedCodeSecurity]
internal static extern unsafe sbyte* GetGetPointer(NativeCppTypes.bz* buffer);

[MethodImpl(MethodImplOptions.Unmanaged)]
[DllImport("", CallingConvention=CallingConvention.Cdecl, EntryPoint="", SetLastError=true)]
[SuppressUnmanagedCodeSecurity]
internal static extern unsafe sbyte* GetGetEnd(NativeCppTypes.bz* buffer);

[MethodImpl(MethodImplOptions.Unmanaged)]
[DllImport("", CallingConvention=CallingConvention.Cdecl, EntryPoint="", SetLastError=true)]
[SuppressUnmanagedCodeSecurity]
internal static extern unsafe void SetPutArea(NativeCppTypes.bz* buffer, sbyte* first, sbyte* last);

[MethodImpl(MethodImplOptions.Unmanaged)]
[DllImport("", CallingConvention=CallingConvention.Cdecl, EntryPoint="", SetLastError=true)]
[SuppressUnmanagedCodeSecurity]
internal static extern unsafe sbyte* GetBufferPointer(NativeCppTypes.bz* buffer);

[MethodImpl(MethodImplOptions.Unmanaged)]
[DllImport("", CallingConvention=CallingConvention.Cdecl, EntryPoint="", SetLastError=true)]
[SuppressUnmanagedCodeSecurity]
internal static extern unsafe NativeCppTypes.bz* ConstructStreamBuffer(NativeCppTypes.bz* buffer);

[MethodImpl(MethodImplOptions.Unmanaged)]
[DllImport("", CallingConvention=CallingConvention.Cdecl, EntryPoint="", SetLastError=true)]
[SuppressUnmanagedCodeSecurity]
internal static extern unsafe void SetIosState(NativeCppTypes.bw* ios, int state, [MarshalAs(UnmanagedType.U1)] bool reraise);

/// <summary>
/// destination is passed by value and the resulting iterator comes back through result; the pattern
/// is given as two pointers, patternFirst and patternLast.
/// </summary>
[MethodImpl(MethodImplOptions.Unmanaged)]
[DllImport("", CallingConvention=CallingConvention.Cdecl, EntryPoint="", SetLastError=true)]
[SuppressUnmanagedCodeSecurity]
internal static extern unsafe NativeCppTypes.ap* PutTime(NativeCppTypes.bs* facet, NativeCppTypes.ap* result, NativeCppTypes.ap destination, NativeCppTypes.ios_base* stream, sbyte fill, tm* time, sbyte* patternFirst, sbyte* patternLast);

/// <summary>
/// Three WriteNumber overloads take long, uint and int. C# picks one by the argument's static type,
/// so a short or byte goes to the int version and a ulong matches none.
/// </summary>
[MethodImpl(MethodImplOptions.Unmanaged)]
[DllImport("", CallingConvention=CallingConvention.Cdecl, EntryPoint="", SetLastError=true)]
[SuppressUnmanagedCodeSecurity]
internal static extern unsafe NativeCppTypes.bv* WriteNumber(NativeCppTypes.bv* stream, long value);

[MethodImpl(MethodImplOptions.Unmanaged)]
[DllImport("", CallingConvention=CallingConvention.Cdecl, EntryPoint="", SetLastError=true)]
[SuppressUnmanagedCodeSecurity]
internal static extern unsafe NativeCppTypes.bv* WriteNumber(NativeCppTypes.bv* stream, uint value);

[MethodImpl(MethodImplOptions.Unmanaged)]
[DllImport("", CallingConvention=CallingConvention.Cdecl, EntryPoint="", SetLastError=true)]
[SuppressUnmanagedCodeSecurity]
internal static extern unsafe NativeCppTypes.bv* WriteNumber(NativeCppTypes.bv* stream, int value);

[MethodImpl(MethodImplOptions.Unmanaged)]
[DllImport("", CallingConvention=CallingConvention.Cdecl, EntryPoint="", SetLastError=true)]
[SuppressUnmanagedCodeSecurity]
internal static extern unsafe sbyte StreamFill(NativeCppTypes.bw* ios, sbyte fill);

[MethodImpl(MethodImplOptions.Unmanaged)]
[DllImport("", CallingConvention=CallingConvention.Cdecl, EntryPoint="", SetLastError=true)]
[SuppressUnmanagedCodeSecurity]
internal static extern unsafe sbyte StreamFill(NativeCppTypes.bw* ios);

[MethodImpl(MethodImplOptions.Unmanaged)]
[DllImport("", CallingConvention=CallingConvention.Cdecl, EntryPoint="", SetLastError=true)]
[SuppressUnmanagedCodeSecurity]
internal static extern unsafe NativeCppTypes.locale* ImbueLocale(NativeCppTypes.bw* ios, NativeCppTypes.locale* result, NativeCppTypes.locale* locale);

[MethodImpl(MethodImplOptions.Unmanaged)]
[DllImport("", CallingConvention=CallingConvention.Cdecl, EntryPoint="", SetLastError=true)]
[SuppressUnmanagedCodeSecurity]
internal static extern unsafe NativeCppTypes.bz* GetStreamBuffer(NativeCppTypes.bw* ios);

[MethodImpl(MethodImplOptions.Unmanaged)]
[DllImport("", CallingConvention=CallingConvention.Cdecl, EntryPoint="", SetLastError=true)]
[SuppressUnmanagedCodeSecurity]
internal static extern unsafe int SyncStreamBuffer(NativeCppTypes.bz* buffer);

[MethodImpl(MethodImplOptions.Unmanaged)]
[DllImport("", CallingConvention=CallingConvention.Cdecl, EntryPoint="", SetLastError=true)]
[SuppressUnmanagedCodeSecurity]
internal static extern unsafe NativeCppTypes.bv* FlushStream(NativeCppTypes.bv* stream);

[MethodImpl(MethodImplOptions.Unmanaged)]
[DllImport("", CallingConvention=CallingConvention.Cdecl, EntryPoint="", SetLastError=true)]
[SuppressUnmanagedCodeSecurity]
internal static extern unsafe void FinishOutput(NativeCppTypes.bv* stream);

[MethodImpl(MethodImplOptions.Unmanaged)]
[DllImport("", CallingConvention=CallingConvention.Cdecl, EntryPoint="", SetLastError=true)]
[SuppressUnmanagedCodeSecurity]
internal static extern unsafe NativeCppTypes.bv* TieStream(NativeCppTypes.bw* ios, NativeCppTypes.bv* stream);

[MethodImpl(MethodImplOptions.Unmanaged)]
[DllImport("", CallingConvention=CallingConvention.Cdecl, EntryPoint="", SetLastError=true)]
[SuppressUnmanagedCodeSecurity]
internal static extern unsafe NativeCppTypes.bv* TieStream(NativeCppTypes.bw* ios);

[MethodImpl(MethodImplOptions.Unmanaged)]
[DllImport("", CallingConvention=CallingConvention.Cdecl, EntryPoint="", SetLastError=true)]
[SuppressUnmanagedCodeSecurity]
internal static extern unsafe ulong GetFacetCategory(NativeCppTypes.locale.facet** facet, NativeCppTypes.locale* locale);

[MethodImpl(MethodImplOptions.Unmanaged)]
[DllImport("", CallingConvention=CallingConvention.Cdecl, EntryPoint="", SetLastError=true)]
[SuppressUnmanagedCodeSecurity]
internal static extern unsafe long PutChars(NativeCppTypes.bz* buffer, sbyte* chars, long count);

/// <summary>
/// The bool result is marshalled as one byte.
/// </summary>
[MethodImpl(MethodImplOptions.Unmanaged)]
[DllImport("", CallingConvention=CallingConvention.Cdecl, EntryPoint="", SetLastError=true)]
[SuppressUnmanagedCodeSecurity]
[return: MarshalAs(UnmanagedType.U1)]
internal static extern bool IsUncaughtException();

[MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
[SuppressUnmanagedCodeSecurity]
internal static extern unsafe NativeCppTypes.NativeBlock32* FormatToBlock(NativeCppTypes.NativeBlock32* result, fmt.v8.ah format, fmt.v8.av arguments);

[MethodImpl(MethodImplOptions.Unmanaged)]
[DllImport("", CallingConvention=CallingConvention.Cdecl, EntryPoint="", SetLastError=true)]
[SuppressUnmanagedCodeSecurity]
internal static extern unsafe void __CxxUnregisterExceptionObject(void* a, int a1);

[MethodImpl(MethodImplOptions.Unmanaged)]
[DllImport("", CallingConvention=CallingConvention.Cdecl, EntryPoint="", SetLastError=true)]
[SuppressUnmanagedCodeSecurity]
internal static extern int __CxxQueryExceptionSize();

[MethodImpl(MethodImplOptions.Unmanaged)]
[DllImport("", CallingConvention=CallingConvention.Cdecl, EntryPoint="", SetLastError=true)]
[SuppressUnmanagedCodeSecurity]
internal static extern unsafe int __CxxDetectRethrow(void* a);

[MethodImpl(MethodImplOptions.Unmanaged)]
[DllImport("", CallingConvention=CallingConvention.Cdecl, EntryPoint="", SetLastError=true)]
[SuppressUnmanagedCodeSecurity]
internal static extern unsafe int __CxxRegisterExceptionObject(void* a, void* a1);

[MethodImpl(MethodImplOptions.Unmanaged)]
[DllImport("", CallingConvention=CallingConvention.Cdecl, EntryPoint="", SetLastError=true)]
[SuppressUnmanagedCodeSecurity]
internal static extern unsafe int __CxxExceptionFilter(void* a, void* a1, int a2, void* a3);

[MethodImpl(MethodImplOptions.Unmanaged)]
[DllImport("", CallingConvention=CallingConvention.Cdecl, EntryPoint="", SetLastError=true)]
[SuppressUnmanagedCodeSecurity]
internal static extern long _Xtime_get_ticks();

[MethodImpl(MethodImplOptions.Unmanaged)]
[DllImport("", CallingConvention=CallingConvention.Cdecl, EntryPoint="", SetLastError=true)]
[SuppressUnmanagedCodeSecurity]
internal static extern unsafe NativeCppTypes.locale* GetClassicLocale();

[MethodImpl(MethodImplOptions.Unmanaged)]
[DllImport("", CallingConvention=CallingConvention.Cdecl, EntryPoint="", SetLastError=true)]
[SuppressUnmanagedCodeSecurity]
internal static extern void RaiseNativeError();

/// <summary>
/// calloc and memmove take 64-bit sizes (ulong), the same width the handle helpers below assume for
/// pointers.
/// </summary>
[MethodImpl(MethodImplOptions.Unmanaged)]
[DllImport("", CallingConvention=CallingConvention.Cdecl, EntryPoint="", SetLastError=true)]
[SuppressUnmanagedCodeSecurity]
internal static extern unsafe void* calloc(ulong a, ulong a1);

[MethodImpl(MethodImplOptions.Unmanaged)]
[DllImport("", CallingConvention=CallingConvention.Cdecl, EntryPoint="", SetLastError=true)]
[SuppressUnmanagedCodeSecurity]
internal static extern unsafe NativeCppTypes.locale._Locimp* GetGlobalLocaleImpl();

[MethodImpl(MethodImplOptions.Unmanaged)]
[DllImport("", CallingConvention=CallingConvention.Cdecl, EntryPoint="", SetLastError=true)]
[SuppressUnmanagedCodeSecurity]
internal static extern unsafe void ReleaseLockit(NativeCppTypes._Lockit* lockit);

[MethodImpl(MethodImplOptions.Unmanaged)]
[DllImport("", CallingConvention=CallingConvention.Cdecl, EntryPoint="", SetLastError=true)]
[SuppressUnmanagedCodeSecurity]
internal static extern unsafe NativeCppTypes._Lockit* ConstructLockit(NativeCppTypes._Lockit* lockit, int kind);

[MethodImpl(MethodImplOptions.Unmanaged)]
[DllImport("", CallingConvention=CallingConvention.Cdecl, EntryPoint="", SetLastError=true)]
[SuppressUnmanagedCodeSecurity]
internal static extern unsafe void free(void* a);

[MethodImpl(MethodImplOptions.Unmanaged)]
[DllImport("", CallingConvention=CallingConvention.Cdecl, EntryPoint="", SetLastError=true)]
[SuppressUnmanagedCodeSecurity]
internal static extern unsafe void* memmove(void* a, void* a1, ulong a2);

[MethodImpl(MethodImplOptions.Unmanaged)]
[DllImport("", CallingConvention=CallingConvention.Cdecl, EntryPoint="", SetLastError=true)]
[SuppressUnmanagedCodeSecurity]
internal static extern unsafe void ReportNativeError(sbyte* message);

/// <summary>
/// AllocateElements and AllocatePointerArray use this allocator for non-zero requests below 4096
/// bytes.
/// </summary>
[MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
[SuppressUnmanagedCodeSecurity]
internal static extern unsafe void* @new(ulong a);

[MethodImpl(MethodImplOptions.Unmanaged)]
[DllImport("", CallingConvention=CallingConvention.Cdecl, EntryPoint="", SetLastError=true)]
[SuppressUnmanagedCodeSecurity]
internal static extern void _invalid_parameter_noinfo_noreturn();

[MethodImpl(MethodImplOptions.Unmanaged)]
[DllImport("", CallingConvention=CallingConvention.Cdecl, EntryPoint="", SetLastError=true)]
[SuppressUnmanagedCodeSecurity]
internal static extern unsafe void _CxxThrowException(void* a, _s__ThrowInfo* a1);

[MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
[SuppressUnmanagedCodeSecurity]
internal static extern unsafe void ReleaseMemory(void* memory, ulong size);

[MethodImpl(MethodImplOptions.Unmanaged)]
[DllImport("", CallingConvention=CallingConvention.Cdecl, EntryPoint="", SetLastError=true)]
[SuppressUnmanagedCodeSecurity]
internal static extern unsafe void __std_exception_destroy(__std_exception_data* a);

[MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
[SuppressUnmanagedCodeSecurity]
internal static extern unsafe void delete(void* a, ulong a1);

[MethodImpl(MethodImplOptions.Unmanaged)]
[DllImport("", CallingConvention=CallingConvention.Cdecl, EntryPoint="", SetLastError=true)]
[SuppressUnmanagedCodeSecurity]
internal static extern unsafe void __std_exception_copy(__std_exception_data* a, __std_exception_data* a1);

[MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
[SuppressUnmanagedCodeSecurity]
internal static extern unsafe void ReleaseMemory(void* memory);

/// <summary>
/// GetFlag and SetFlag move a one-byte (U1) bool through a native flag object.
/// </summary>
[MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
[SuppressUnmanagedCodeSecurity]
[return: MarshalAs(UnmanagedType.U1)]
internal static extern unsafe bool GetFlag(NativeCppTypes.bo* flag);

[MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
[SuppressUnmanagedCodeSecurity]
internal static extern unsafe void SetFlag(NativeCppTypes.bo* flag, [MarshalAs(UnmanagedType.U1)] bool value);

[MethodImpl(MethodImplOptions.Unmanaged)]
[DllImport("", CallingConvention=CallingConvention.Cdecl, EntryPoint="", SetLastError=true)]
[SuppressUnmanagedCodeSecurity]
internal static extern unsafe KotlinMultiplatformAll_ExportedSymbols* KotlinMultiplatformAll_symbols();

[MethodImpl(MethodImplOptions.Unmanaged)]
[DllImport("", CallingConvention=CallingConvention.Cdecl, EntryPoint="", SetLastError=true)]
[SuppressUnmanagedCodeSecurity]
internal static extern unsafe int fclose(_iobuf* a);

[MethodImpl(MethodImplOptions.Unmanaged)]
[DllImport("", CallingConvention=CallingConvention.Cdecl, EntryPoint="", SetLastError=true)]
[SuppressUnmanagedCodeSecurity]
internal static extern unsafe int fflush(_iobuf* a);

[MethodImpl(MethodImplOptions.Unmanaged)]
[DllImport("", CallingConvention=CallingConvention.Cdecl, EntryPoint="", SetLastError=true)]
[SuppressUnmanagedCodeSecurity]
internal static extern unsafe void _Thrd_sleep(xtime* a);

[MethodImpl(MethodImplOptions.Unmanaged)]
[DllImport("", CallingConvention=CallingConvention.Cdecl, EntryPoint="", SetLastError=true)]
[SuppressUnmanagedCodeSecurity]
internal static extern long _Query_perf_counter();

[MethodImpl(MethodImplOptions.Unmanaged)]
[DllImport("", CallingConvention=CallingConvention.Cdecl, EntryPoint="", SetLastError=true)]
[SuppressUnmanagedCodeSecurity]
internal static extern long _Query_perf_frequency();

[MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
[SuppressUnmanagedCodeSecurity]
internal static extern unsafe void* _getFiberPtrId();

[MethodImpl(MethodImplOptions.Unmanaged)]
[DllImport("", CallingConvention=CallingConvention.Cdecl, EntryPoint="", SetLastError=true)]
[SuppressUnmanagedCodeSecurity]
internal static extern void _cexit();

[MethodImpl(MethodImplOptions.Unmanaged)]
[DllImport("", CallingConvention=CallingConvention.Cdecl, EntryPoint="", SetLastError=true)]
[SuppressUnmanagedCodeSecurity]
internal static extern void Sleep(uint a);

[MethodImpl(MethodImplOptions.Unmanaged)]
[DllImport("", CallingConvention=CallingConvention.Cdecl, EntryPoint="", SetLastError=true)]
[SuppressUnmanagedCodeSecurity]
internal static extern void abort();

[MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
[SuppressUnmanagedCodeSecurity]
internal static extern void __security_init_cookie();

[MethodImpl(MethodImplOptions.Unmanaged)]
[DllImport("", CallingConvention=CallingConvention.Cdecl, EntryPoint="", SetLastError=true)]
[SuppressUnmanagedCodeSecurity]
internal static extern unsafe int __FrameUnwindFilter(_EXCEPTION_POINTERS* a);

[MethodImpl(MethodImplOptions.Unmanaged)]
[DllImport("", CallingConvention=CallingConvention.Cdecl, EntryPoint="", SetLastError=true)]
[SuppressUnmanagedCodeSecurity]
internal static extern unsafe void** __current_exception_context();

[MethodImpl(MethodImplOptions.Unmanaged)]
[DllImport("", CallingConvention=CallingConvention.Cdecl, EntryPoint="", SetLastError=true)]
[SuppressUnmanagedCodeSecurity]
internal static extern void terminate();

[MethodImpl(MethodImplOptions.Unmanaged)]
[DllImport("", CallingConvention=CallingConvention.Cdecl, EntryPoint="", SetLastError=true)]
[SuppressUnmanagedCodeSecurity]
internal static extern unsafe void** __current_exception();

/// <summary>
/// Reads the first 16 bits of the year as a signed short and widens it to int, so a stored -1 stays
/// -1.
/// </summary>
internal static unsafe int ReadYear(date.year* year) {
    return *(short*)year;
}

/// <summary>
/// Treats short.MinValue (-32768) as the empty marker. A stored -32768 gives false, and every other
/// 16-bit value gives true.
/// </summary>
[return: MarshalAs(UnmanagedType.U1)]
internal static unsafe bool HasYearValue(date.year* year) {
    return *(short*)year != -32768;
}

/// <summary>
/// Each duration helper below reads its structs as the raw int, long or double they hold, writes
/// the result into target and returns target, so calls can be chained.
/// </summary>
internal static unsafe NativeCppTypes.chrono.bd* CopyIntValue(NativeCppTypes.chrono.bd* target, int* value) {
    *(int*)target = *value;
    return target;
}

internal static unsafe int ReadIntValue(NativeCppTypes.chrono.bd* source) {
    return *(int*)source;
}

/// <summary>
/// Divides 100-nanosecond ticks by 10,000,000 per second, truncating toward zero: 25,000,000 ticks
/// gives 2 seconds, and -5,000,000 gives 0.
/// </summary>
internal static unsafe NativeCppTypes.chrono.bu* TicksToSeconds(NativeCppTypes.chrono.bu* target, NativeCppTypes.chrono.ba* source) {
    *(long*)target = *(long*)source / 10000000;
    return target;
}

/// <summary>
/// Multiplies back to ticks: 3 seconds becomes 30,000,000. A round trip of 25,000,000 ticks gives
/// 20,000,000, because TicksToSeconds already dropped the remainder.
/// </summary>
internal static unsafe NativeCppTypes.chrono.ba* SecondsToTicks(NativeCppTypes.chrono.ba* target, NativeCppTypes.chrono.bu* source) {
    *(long*)target = *(long*)source * 10000000;
    return target;
}

internal static unsafe NativeCppTypes.NativeBlock32* AllocateElements(NativeCppTypes.cc* allocator, ulong count) {
    if (count > 576460752303423487UL)
    {
        Module1.aal();
    }
    ulong num = count * 32UL;
    void* ptr;
    if (num >= 4096UL)
    {
        ptr = Module1.aam(num);
    }
    else if (num != 0UL)
    {
        ptr = Module1.@new(num);
    }
    else
    {
        ptr = null;
    }
    return (NativeCppTypes.NativeBlock32*)ptr;
}

internal static unsafe NativeCppTypes.NativeBlock32** AllocatePointerArray(NativeCppTypes.ce* allocator, ulong count) {
    if (count > 2305843009213693951UL)
    {
        Module1.aal();
    }
    ulong num = count * 8UL;
    void* ptr;
    if (num >= 4096UL)
    {
        ptr = Module1.aam(num);
    }
    else if (num != 0UL)
    {
        ptr = Module1.@new(num);
    }
    else
    {
        ptr = null;
    }
    return (NativeCppTypes.NativeBlock32**)ptr;
}

/// <summary>
/// Maps the mode bits onto a different flag set, one bit at a time. If bit 1 is clear the result
/// starts from 4, and if it is set it starts from 0. A clear bit 2 adds 2, bit 8 passes through as
/// 8, and bit 4 becomes 16. Traces: mode 0 gives 6, mode 1 gives 2, mode 3 gives 0, and mode 12
/// gives 30. All other bits are ignored.
/// </summary>
internal static int ToFileOpenFlags(int mode) {
    int num = 0;
    // num is still 0 here, so a set bit 1 selects 0.
    int num2 = ((mode & 1) != 0) ? num : 4;
    num = num2;
    if ((mode & 2) == 0) {
        num |= 2;
    }
    if ((mode & 8) != 0) {
        num |= 8;
    }
    if ((mode & 4) != 0) {
        num |= 16;
    }
    return num;
}

/// <summary>
/// An hour is 36,000,000,000 ticks (3,600 seconds times 10,000,000). The quotient is narrowed to
/// int, so 90 minutes of ticks (54,000,000,000) gives 1 hour.
/// </summary>
internal static unsafe NativeCppTypes.chrono.bd* TicksToHours(NativeCppTypes.chrono.bd* target, NativeCppTypes.chrono.ba* source) {
    *(int*)target = (int)(*(long*)source / 36000000000L);
    return target;
}

/// <summary>
/// A minute is 600,000,000 ticks; 90 seconds of ticks (900,000,000) truncates to 1 minute.
/// </summary>
internal static unsafe NativeCppTypes.chrono.bf* TicksToMinutes(NativeCppTypes.chrono.bf* target, NativeCppTypes.chrono.ba* source) {
    *(int*)target = (int)(*(long*)source / 600000000L);
    return target;
}

/// <summary>
/// Subtracts in place and returns the same target pointer, so target holds the difference
/// afterwards: 90 minus 45 leaves 45.
/// </summary>
internal static unsafe NativeCppTypes.chrono.bf* SubtractMinutes(NativeCppTypes.chrono.bf* target, NativeCppTypes.chrono.bf* right) {
    *(int*)target -= *(int*)right;
    return target;
}

internal static unsafe int ReadMinutesValue(NativeCppTypes.chrono.bf* source) {
    return *(int*)source;
}

/// <summary>
/// A day is 864,000,000,000 ticks (86,400 seconds). Partial days are dropped, so 36 hours of ticks
/// gives 1.
/// </summary>
internal static unsafe NativeCppTypes.chrono.ai* TicksToDays(NativeCppTypes.chrono.ai* target, NativeCppTypes.chrono.ba* source) {
    *(int*)target = (int)(*(long*)source / 864000000000L);
    return target;
}

internal static unsafe NativeCppTypes.chrono.bf* AssignIntValue(NativeCppTypes.chrono.bf* target, int* value) {
    *(int*)target = *value;
    return target;
}

/// <summary>
/// Integer division by 7 truncates toward zero: 13 days gives 1 week, and -13 gives -1.
/// </summary>
internal static unsafe NativeCppTypes.chrono.cv* DaysToWeeks(NativeCppTypes.chrono.cv* target, NativeCppTypes.chrono.ai* source) {
    *(int*)target = *(int*)source / 7;
    return target;
}

/// <summary>
/// Divides a long second count by 60 and narrows to int: 150 seconds gives 2 minutes.
/// </summary>
internal static unsafe NativeCppTypes.chrono.bf* SecondsToMinutes(NativeCppTypes.chrono.bf* target, NativeCppTypes.chrono.bu* source) {
    *(int*)target = (int)(*(long*)source / 60);
    return target;
}

/// <summary>
/// Int division by 60: 125 minutes gives 2 hours.
/// </summary>
internal static unsafe NativeCppTypes.chrono.bd* MinutesToHours(NativeCppTypes.chrono.bd* target, NativeCppTypes.chrono.bf* source) {
    *(int*)target = *(int*)source / 60;
    return target;
}

/// <summary>
/// The 86400L literal makes the product long, so 30,000 days becomes 2,592,000,000 seconds, a value
/// above the int range.
/// </summary>
internal static unsafe NativeCppTypes.chrono.bu* DaysToSeconds(NativeCppTypes.chrono.bu* target, NativeCppTypes.chrono.ai* source) {
    *(long*)target = *(int*)source * 86400L;
    return target;
}

/// <summary>
/// Multiplies in long through 60L and then narrows back to int: 5 hours gives 300 minutes.
/// </summary>
internal static unsafe NativeCppTypes.chrono.bf* HoursToMinutes(NativeCppTypes.chrono.bf* target, NativeCppTypes.chrono.bd* source) {
    *(int*)target = (int)(*(int*)source * 60L);
    return target;
}

/// <summary>
/// The long constant widens the product: 1,000 hours becomes 36,000,000,000,000 ticks.
/// </summary>
internal static unsafe NativeCppTypes.chrono.ba* HoursToTicks(NativeCppTypes.chrono.ba* target, NativeCppTypes.chrono.bd* source) {
    *(long*)target = *(int*)source * 36000000000;
    return target;
}

/// <summary>
/// 2 minutes becomes 1,200,000,000 ticks; the long literal keeps the multiply in 64 bits.
/// </summary>
internal static unsafe NativeCppTypes.chrono.ba* MinutesToTicks(NativeCppTypes.chrono.ba* target, NativeCppTypes.chrono.bf* source) {
    *(long*)target = *(int*)source * 600000000L;
    return target;
}

/// <summary>
/// Computed in long: 1 day becomes 864,000,000,000 ticks.
/// </summary>
internal static unsafe NativeCppTypes.chrono.ba* DaysToTicks(NativeCppTypes.chrono.ba* target, NativeCppTypes.chrono.ai* source) {
    *(long*)target = *(int*)source * 864000000000;
    return target;
}

/// <summary>
/// Returns long.MaxValue (2^63 - 1) as the size limit, whatever block points to.
/// </summary>
internal static unsafe ulong GetMaxSize(NativeCppTypes.NativeBlock32* block) {
    return 9223372036854775807UL;
}

internal static unsafe void ReleaseBxtyBlock(NativeCppTypes.cf._Bxty* block) {
}

internal static unsafe void ReleaseCzBlock(NativeCppTypes.cz* block) {
}

/// <summary>
/// Returns null for null. Otherwise StringToHGlobalAnsi allocates a zero-terminated ANSI copy on
/// the unmanaged heap, which stays allocated until free_c_str is called on it.
/// </summary>
internal static unsafe sbyte* to_c_str(string str) {
    if (str == null) {
        return null;
    }
    return (sbyte*)Marshal.StringToHGlobalAnsi(str).ToPointer();
}

/// <summary>
/// Releases memory from to_c_str through FreeHGlobal. Null is ignored, so the result of
/// to_c_str(null) can be passed here as well.
/// </summary>
internal static unsafe void free_c_str(sbyte* str) {
    if (str != null) {
        Marshal.FreeHGlobal(new IntPtr((void*)str));
    }
}

/// <summary>
/// Reads up to the terminating zero byte. Null gives string.Empty rather than null, so
/// to_string(to_c_str(null)) yields an empty string.
/// </summary>
internal static unsafe string to_string(sbyte* str) {
    return (str != null) ? new string(str) : string.Empty;
}

internal static unsafe sbyte* getGMTTimeZoneIdImpl(sbyte* timeZone, long millis) {
    return ps;
}

/// <summary>
/// Reinterprets the pointer in place; no characters are copied.
/// </summary>
internal static unsafe sbyte* AsCharPointer(NativeCppTypes.cj* _Source) {
    return (sbyte*)_Source;
}

internal static unsafe sbyte* AsByteStringPointer(NativeCppTypes.cj* _Source) {
    return (sbyte*)_Source;
}

/// <summary>
/// Reads the bool's single byte as sbyte, so a stored 1 gives 1 and 0 gives 0.
/// </summary>
internal static unsafe sbyte ReadBoolAsSByte(bool* _Source) {
    return (sbyte)(*(byte*)_Source);
}

/// <summary>
/// Multiplies by 1,000,000 in long: 3 becomes 3,000,000.
/// </summary>
internal static unsafe NativeCppTypes.chrono.bt* SecondsToMicroseconds(NativeCppTypes.chrono.bt* target, NativeCppTypes.chrono.bn* source) {
    *(long*)target = *(long*)source * 1000000;
    return target;
}

internal static unsafe NativeCppTypes.chrono.bt* CopyTicks(NativeCppTypes.chrono.bt* target, NativeCppTypes.chrono.bt* source) {
    *(long*)target = *(long*)source;
    return target;
}

/// <summary>
/// Divides by 1,000,000,000 with truncation: 1,500,000,000 gives 1.
/// </summary>
internal static unsafe NativeCppTypes.chrono.bu* NanosToSeconds(NativeCppTypes.chrono.bu* target, NativeCppTypes.chrono.bt* source) {
    *(long*)target = *(long*)source / 1000000000;
    return target;
}

/// <summary>
/// Each tick is 100 ns: 7 ticks gives 700.
/// </summary>
internal static unsafe NativeCppTypes.chrono.bt* TicksToNanos(NativeCppTypes.chrono.bt* target, NativeCppTypes.chrono.ba* source) {
    *(long*)target = *(long*)source * 100;
    return target;
}

/// <summary>
/// 2 seconds gives 2,000,000,000; long arithmetic keeps this within range.
/// </summary>
internal static unsafe NativeCppTypes.chrono.bt* SecondsToNanos(NativeCppTypes.chrono.bt* target, NativeCppTypes.chrono.bu* source) {
    *(long*)target = *(long*)source * 1000000000;
    return target;
}

/// <summary>
/// Floating-point multiply by 1e9: 0.25 gives 250,000,000.0.
/// </summary>
internal static unsafe NativeCppTypes.chrono.ch* SecondsToNanosDouble(NativeCppTypes.chrono.ch* target, NativeCppTypes.chrono.cg* source) {
    *(double*)target = *(double*)source * 1E+09;
    return target;
}

/// <summary>
/// Plain conversion to double; counts above 2^53 can lose low-order digits.
/// </summary>
internal static unsafe NativeCppTypes.chrono.ch* NanosToDouble(NativeCppTypes.chrono.ch* target, NativeCppTypes.chrono.bt* source) {
    *(double*)target = (double)(*(long*)source);
    return target;
}

/// <summary>
/// Carries both the first load failure and the one raised while cleaning up after it;
/// ReleaseHandleOnFailure calls this from its catch.
/// </summary>
internal static void ThrowNestedLoadFailure(Exception innerException, Exception nestedException) {
    throw new b.ModuleLoadExceptionHandlerException("A nested exception occurred after the primary exception that caused the C++ module to fail to load.\n", innerException, nestedException);
}

internal static void ThrowModuleLoadFailure(string errorMessage) {
    throw new b.ModuleLoadException(errorMessage);
}

/// <summary>
/// LoadModuleSafely passes the message last written into the handle slot here.
/// </summary>
internal static void ThrowModuleLoadFailureWithInner(string errorMessage, Exception innerException) {
    throw new b.ModuleLoadException(errorMessage, innerException);
}

/// <summary>
/// Passes handler to AddHandler on b.ModuleUninitializer._ModuleUninitializer; RegisterUnloadEvents
/// sends OnModuleUnload through this path.
/// </summary>
internal static void RegisterUninitializer(EventHandler handler) {
    b.ModuleUninitializer._ModuleUninitializer.AddHandler(handler);
}

/// <summary>
/// Compares the stored native entry reason with 1: values 0 and 1 give false, and 2 and above give
/// true. The field is unsigned, so no value below 0 can occur.
/// </summary>
[return: MarshalAs(UnmanagedType.U1)]
internal static bool __scrt_is_safe_for_managed_code() {
    uint num = Module1.__scrt_native_dllmain_reason;
    if (num > 1) {
        return true;
    }
    return false;
}

/// <summary>
/// Returns 0 in every case.
/// </summary>
[SecuritySafeCritical]
internal static unsafe int KeepCookieAlive(void* cookie) {
    GC.KeepAlive(2147483647);
    return 0;
}

/// <summary>
/// True in two cases: ach() holds while uc is false, or aci() holds while ui is false and the
/// native startup state is still uninitialized. RunExitCallbacks clears uc and ui and, when uf was
/// set, returns the startup state to uninitialized, so after it runs this check can report true
/// again.
/// </summary>
[SecuritySafeCritical]
[return: MarshalAs(UnmanagedType.U1)]
internal static bool ShouldInitializeNative() {
    return (Module1.ach() && !Module1.uc) || (Module1.aci() && !Module1.ui && Module1.__scrt_current_native_startup_state == __scrt_native_startup_state.uninitialized);
}

[return: MarshalAs(UnmanagedType.U1)]
internal static bool IsStartupComplete() {
    return Module1.ua;
}

/// <summary>
/// With UnloadPending at zero, OnModuleUnload returns without doing any work.
/// </summary>
internal static void ResetInitState() {
    Module1.UnloadPending = 0;
}

/// <summary>
/// Reopens the one-shot gate in OnModuleUnload, so the next call with UnloadPending set can take
/// ReentryFlag again.
/// </summary>
internal static void ResetExitState() {
    Module1.ReentryFlag = 0;
}

internal static void ClearRegisteredFlag() {
    Module1.IsRegistered = false;
}

/// <summary>
/// Each Clear method returns one progress field to NotStarted and touches nothing else, so a full
/// reset needs every one of them.
/// </summary>
internal static void ClearRegistrationProgress() {
    Module1.RegistrationProgress = b.Progress.NotStarted;
}

internal static void ClearThreadProgress() {
    Module1.ThreadProgress = b.Progress.NotStarted;
}

internal static void ClearExitProgress() {
    Module1.ExitProgress = b.Progress.NotStarted;
}

internal static void ClearUnloadProgress() {
    Module1.UnloadProgress = b.Progress.NotStarted;
}

/// <summary>
/// Writes the default-domain message into the slot before calling acl, so a failure reported from
/// the slot afterwards names this stage.
/// </summary>
[SecuritySafeCritical]
internal static unsafe void ReportDefaultDomainLoadFailure(b.LanguageSupport* initializer) {
    Module1.WriteHandleString((HandleSlot*)initializer, "The C++ module failed to load while attempting to initialize the default appdomain.\n");
    Module1.acl();
}

/// <summary>
/// Writes the message first and registers OnModuleUnload second. If registration throws, a reader
/// of the slot, such as the catch in LoadModuleSafely, gets the registration message rather than
/// the earlier generic one.
/// </summary>
[SecurityCritical]
[DebuggerStepThrough]
internal static unsafe void RegisterUnloadEvents(b.LanguageSupport* initializer) {
    Module1.WriteHandleString((HandleSlot*)initializer, "The C++ module failed to load during registration for the unload events.\n");
    Module1.RegisterUninitializer(new EventHandler(Module1.OnModuleUnload));
}

[SecurityCritical]
internal static void RunAppExitCallback() {
    Module1._app_exit_callback();
}

/// <summary>
/// Runs _exit_callback and then clears uc. Only when uf is set does it call _cexit, mark the native
/// startup state uninitialized and clear uf; ui is cleared in either case. The result is always 0.
/// </summary>
[SecurityCritical]
internal static unsafe int RunExitCallbacks(void* cookie) {
    Module1._exit_callback();
    Module1.uc = false;
    if (Module1.uf) {
        Module1._cexit();
        Module1.__scrt_current_native_startup_state = __scrt_native_startup_state.uninitialized;
        Module1.uf = false;
    }
    Module1.ui = false;
    return 0;
}

/// <summary>
/// Runs the unload work at most once per ReentryFlag reset, because Interlocked.Exchange returns 0
/// only to the first caller. That caller decrements ud, always runs the app exit callback, and
/// calls adc only when the decrement reached zero.
/// </summary>
[SecurityCritical]
[PrePrepareMethod]
[ReliabilityContract(Consistency.WillNotCorruptState, Cer.Success)]
internal static void OnModuleUnload(object sender, EventArgs args) {
    // UnloadPending is tested first, so a zero value leaves ReentryFlag untouched.
    if (Module1.UnloadPending != 0 && Interlocked.Exchange(ref Module1.ReentryFlag, 1) == 0) {
        // Records whether this decrement reached zero before the callback runs, so the branch
        // below depends on this decrement alone.
        bool lastReference = Interlocked.Decrement(ref Module1.ud) == 0;
        Module1.RunAppExitCallback();
        if (lastReference) {
            Module1.adc();
        }
    }
}

/// <summary>
/// Undoes the increment made by LoadModuleSafely. The app exit callback runs in both branches, and
/// adc runs only when ud drops to zero. Any exception raised during this cleanup is rethrown by
/// ThrowNestedLoadFailure with both the original load exception and the new one.
/// </summary>
[SecurityCritical]
[DebuggerStepThrough]
[ReliabilityContract(Consistency.WillNotCorruptState, Cer.Success)]
internal static unsafe void ReleaseHandleOnFailure(b.LanguageSupport* initializer, Exception innerException) {
    try {
        if (Interlocked.Decrement(ref Module1.ud) == 0) {
            Module1.RunAppExitCallback();
            Module1.adc();
        }
        else {
            Module1.RunAppExitCallback();
        }
    }
    catch (Exception nestedException) {
        Module1.ThrowNestedLoadFailure(innerException, nestedException);
    }
}

/// <summary>
/// Must run before WriteHandleString or ReadHandleString on the same object, since those read a
/// GCHandle from its first 8 bytes; returns the pointer it was given.
/// </summary>
[SecurityCritical]
internal static unsafe b.LanguageSupport* InitializeHandle(b.LanguageSupport* _This) {
    Module1.AllocGcHandle((HandleSlot*)_This);
    return _This;
}

/// <summary>
/// Frees the handle and zeroes the slot; the slot must not be read or written again until
/// InitializeHandle runs on it.
/// </summary>
[SecurityCritical]
internal static unsafe void FreeHandle(b.LanguageSupport* _This) {
    Module1.FreeGcHandle((HandleSlot*)_This);
}

/// <summary>
/// Sets the generic failure message first, then increments ud inside the finally of an empty try.
/// Inside a constrained region a finally is not cut short by a thread abort, so the increment and
/// the incremented flag are set together. acz then does the load work. On any exception the
/// increment is undone only if it happened, and a ModuleLoadException is thrown with the message
/// the slot holds at that moment.
/// </summary>
[SecurityCritical]
[DebuggerStepThrough]
[ReliabilityContract(Consistency.WillNotCorruptState, Cer.Success)]
internal static unsafe void LoadModuleSafely(b.LanguageSupport* initializer) {
    bool incremented = false;
    RuntimeHelpers.PrepareConstrainedRegions();
    try {
        Module1.WriteHandleString((HandleSlot*)initializer, "The C++ module failed to load.\n");
        RuntimeHelpers.PrepareConstrainedRegions();
        try {
        }
        finally {
            Interlocked.Increment(ref Module1.ud);
            incremented = true;
        }
        Module1.acz(initializer);
    }
    catch (Exception innerException) {
        if (incremented) {
            Module1.ReleaseHandleOnFailure(initializer, innerException);
        }
        // The slot is read after cleanup, so the message is the last one any stage wrote.
        Module1.ThrowModuleLoadFailureWithInner(Module1.ReadHandleString((HandleSlot*)initializer), innerException);
    }
}

/// <summary>
/// The first 8 bytes of the slot hold a GCHandle as a 64-bit integer. The target is cast to string,
/// so a null target gives null, and a target of any other type throws InvalidCastException.
/// </summary>
[SecuritySafeCritical]
internal static unsafe string ReadHandleString(HandleSlot* slot) {
    GCHandle handle = (GCHandle)new IntPtr(*(long*)slot);
    return (string)handle.Target;
}

[SecurityCritical]
[DebuggerStepThrough]
internal static unsafe HandleSlot* WriteHandleString(HandleSlot* slot, string value) {
    GCHandle handle = (GCHandle)new IntPtr(*(long*)slot);
    handle.Target = value;
    return slot;
}

[DebuggerStepThrough]
[SecurityCritical]
internal static unsafe void FreeGcHandle(HandleSlot* slot) {
    GCHandle handle = (GCHandle)new IntPtr(*(long*)slot);
    handle.Free();
    *(long*)slot = 0L;
}

[DebuggerStepThrough]
[SecuritySafeCritical]
internal static unsafe HandleSlot* AllocGcHandle(HandleSlot* slot) {
    IntPtr value = (IntPtr)GCHandle.Alloc(null);
    *(long*)slot = value.ToInt64();
    return slot;
}

/// <summary>
/// Passes the address of ado to _atexit_m.
/// </summary>
internal static unsafe void RegisterAtexitCallback() {
    Module1._atexit_m(&Module1.ado);
}

[SecurityCritical]
[DebuggerStepThrough]
internal static unsafe ValueType GetStoredHandleValue() {
    ValueType result;
    if (Module1.StoredHandle != null) {
        result = (ValueType)GCHandle.FromIntPtr(new IntPtr(Module1.StoredHandle));
    }
    else {
        result = null;
    }
    return result;
}

[DebuggerStepThrough]
[SecurityCritical]
internal static unsafe void StoreHandleValue(object value) {
    Module1.StoredHandle = null;
    Module1.adt(value);
}

/// <summary>
/// Tests the result of adu, the same call whose result EnterStoredLock and ExitStoredLock lock on.
/// </summary>
[SecurityCritical]
[DebuggerStepThrough]
[return: MarshalAs(UnmanagedType.U1)]
internal static bool HasStoredHandle() {
    return Module1.adu() != null;
}

[DebuggerStepThrough]
[SecurityCritical]
internal static void IncrementInitDepth() {
    if (!Module1.HasStoredHandle()) {
        Module1.StoreHandleValue(new object());
        Module1.InitDepth = 0;
    }
    Module1.InitDepth++;
}

[SecurityCritical]
[DebuggerStepThrough]
internal static void DecrementInitDepth() {
    Module1.InitDepth--;
    if (Module1.InitDepth == 0) {
        Module1.adv();
    }
}

[SecurityCritical]
[DebuggerStepThrough]
internal static void EnterStoredLock() {
    Monitor.Enter(Module1.adu());
}

[DebuggerStepThrough]
[SecurityCritical]
internal static void ExitStoredLock() {
    Monitor.Exit(Module1.adu());
}

[SecurityCritical]
[DebuggerStepThrough]
[return: MarshalAs(UnmanagedType.U1)]
internal static bool TryEnterStoredLock() {
    bool result = false;
    if (Module1.HasStoredHandle()) {
        Module1.EnterStoredLock();
        result = true;
    }
    return result;
}

[DebuggerStepThrough]
[SecurityCritical]
[return: MarshalAs(UnmanagedType.U1)]
internal static bool TryExitStoredLock() {
    bool result = false;
    if (Module1.HasStoredHandle()) {
        Module1.ExitStoredLock();
        result = true;
    }
    return result;
}

[DebuggerStepThrough]
[SecurityCritical]
[return: MarshalAs(UnmanagedType.U1)]
internal static bool EnsureStoredHandle() {
    Module1.IncrementInitDepth();
    return Module1.HasStoredHandle();
}

[DebuggerStepThrough]
[SecurityCritical]
internal static void ReleaseInitDepth() {
    Module1.DecrementInitDepth();
}

[SecurityCritical]
[DebuggerStepThrough]
internal static unsafe int _initatexit_m() {
    bool expected = true;
    int result = 0;
    if (Module1.EnsureStoredHandle() == expected) {
        IntPtr ptr = Marshal.AllocHGlobal(256);
        Module1.ux = (delegate*<void>*)Module1.EncodePointer(ptr.ToPointer());
        Module1.vb = Module1.ux;
        Module1.uy = 32UL;
        result = 1;
    }
    return result;
}

[DebuggerStepThrough]
[SecurityCritical]
internal static unsafe int _initatexit_app_domain() {
    bool expected = true;
    if (Module1.EnsureStoredHandle() == expected) {
        IntPtr ptr = Marshal.AllocHGlobal(256);
        Module1.__onexitbegin_app_domain = (delegate*<void>*)Module1.EncodePointer(ptr.ToPointer());
        Module1.__onexitend_app_domain = Module1.__onexitbegin_app_domain;
        Module1.__exit_list_size_app_domain = 32UL;
    }
    return 1;
}

[DebuggerStepThrough]
internal static ModuleHandle GetThisModuleHandle() {
    return typeof(b.ThisModule).Module.ModuleHandle;
}

[DebuggerStepThrough]
[SecurityCritical]
internal static unsafe delegate*<void*> ResolveMethodPointer(delegate*<void*> methodToken) {
    return (delegate*<void*>)Module1.GetThisModuleHandle().ResolveMethodHandle((int)(nint)methodToken).GetFunctionPointer().ToPointer();
}

}
