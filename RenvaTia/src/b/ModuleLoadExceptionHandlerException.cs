/*
 * Module load exception that carries a second, nested exception beside the usual inner one.
 * ToString lays out the type, message, primary (inner) and nested exceptions in one block, and
 * serialization stores the nested exception under its own key so it survives a round trip.
 */
using System;
using System.Security;
using System.Runtime.Serialization;

namespace b;

[Serializable]
internal class ModuleLoadExceptionHandlerException : ModuleLoadException
{
    private Exception _NestedException;

    private const string formatString = "\n{0}: {1}\n--- Start of primary exception ---\n{2}\n--- End of primary exception ---\n\n--- Start of nested exception ---\n{3}\n--- End of nested exception ---\n";

    protected ModuleLoadExceptionHandlerException(SerializationInfo info, StreamingContext context)
        : base(info, context)
    {
        // Reads back the value GetObjectData wrote under the key "NestedException"; the two key
        // strings must stay identical or deserialization fails.
        NestedException = (Exception)info.GetValue("NestedException", typeof(Exception));
    }

    public ModuleLoadExceptionHandlerException(string message, Exception innerException, Exception nestedException)
        : base(message, innerException)
    {
        NestedException = nestedException;
    }

    public Exception NestedException
    {
        get
        {
            return _NestedException;
        }
        set
        {
            _NestedException = value;
        }
    }

    public override string ToString()
    {
        // Null inner or nested exceptions, and a null message, become empty text, so that part of
        // the block is simply blank.
        string text = ((InnerException == null) ? string.Empty : InnerException.ToString());
        string text2 = ((NestedException == null) ? string.Empty : NestedException.ToString());
        // Arguments fill the format slots in order: {0} type, {1} message, {2} primary, {3}
        // nested.
        object[] args = new object[4] { GetType(), ((Message == null) ? string.Empty : Message), text, text2 };
        return string.Format(formatString, args);
    }

    [SecurityCritical]
    public override void GetObjectData(SerializationInfo info, StreamingContext context)
    {
        base.GetObjectData(info, context);
        // Written after the base data under the same key the deserialization constructor reads.
        info.AddValue("NestedException", NestedException, typeof(Exception));
    }
}
