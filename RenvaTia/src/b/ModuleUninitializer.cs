/*
 * Keeps a stack of event handlers to run when the application domain unloads or the process exits.
 * The single instance is created in a static field, and its constructor hooks both events to one
 * method, which runs every stored handler under a shared lock. Because the class is a Stack, the
 * handler added last runs first.
 */
using System;
using System.Security;
using System.Threading;
using System.Collections;
using System.Runtime.CompilerServices;
using System.Runtime.ConstrainedExecution;

namespace b;

internal class ModuleUninitializer : Stack
{
    /// <summary>
    /// The single instance; building it here runs the constructor and hooks both shutdown events.
    /// </summary>
    internal static ModuleUninitializer _ModuleUninitializer = new ModuleUninitializer();

    private static object @lock = new object();

    [SecuritySafeCritical]
    internal void AddHandler(EventHandler handler)
    {
        bool lockTaken = false;
        // Sets up a constrained region so the finally block can release the lock even under
        // pressure at runtime.
        RuntimeHelpers.PrepareConstrainedRegions();
        try
        {
            Monitor.Enter(@lock, ref lockTaken);
            // Prepares the handler ahead of time so it can run during shutdown without further
            // preparation.
            RuntimeHelpers.PrepareDelegate(handler);
            Push(handler);
        }
        finally
        {
            // lockTaken is true only if Enter succeeded, so Exit is never called on a lock that
            // was not taken.
            if (lockTaken)
            {
                Monitor.Exit(@lock);
            }
        }
    }

    [SecurityCritical]
    [PrePrepareMethod]
    private void SingletonDomainUnload(object source, EventArgs arguments)
    {
        bool lockTaken = false;
        RuntimeHelpers.PrepareConstrainedRegions();
        try
        {
            Monitor.Enter(@lock, ref lockTaken);
            // Stack enumeration runs handlers newest first; an exception from one stops the rest,
            // and the finally still releases the lock.
            foreach (EventHandler item in this)
            {
                item(source, arguments);
            }
        }
        finally
        {
            if (lockTaken)
            {
                Monitor.Exit(@lock);
            }
        }
    }

    [SecuritySafeCritical]
    private ModuleUninitializer()
    {
        // One delegate serves both events, so the same handlers run on domain unload and on
        // process exit.
        EventHandler value = SingletonDomainUnload;
        AppDomain.CurrentDomain.DomainUnload += value;
        AppDomain.CurrentDomain.ProcessExit += value;
    }
}
