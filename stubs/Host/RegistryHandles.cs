// Part of the start (stubs/Host), standing in for the Windows registry's key handles under Mono (no Windows here): on
// Windows every opened key is a handle of its own, but Mono's registry files all open RegistryKeys of one key under a
// single table entry, held by one of them; when that one closes, the entry goes (or breaks), and every other open
// RegistryKey of the key fails (GetSubKeyNames throws, OpenSubKey gives null, SetValue "marked for deletion"). The
// add-in opens the same keys on the UI thread and on pool threads at once, so this puts a proxy in front of Mono's
// registry: it runs one registry call at a time, and closes a key only when no other RegistryKey of it is open, handing
// the entry on to one that is. Nothing is done on a runtime without that registry (Windows' own).
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;
using System.Runtime.Remoting.Messaging;
using System.Runtime.Remoting.Proxies;
using Microsoft.Win32;

namespace Stubs.Host {
    public sealed class RegistryHandles : RealProxy {
        private const BindingFlags Private = BindingFlags.NonPublic | BindingFlags.Instance;
        private static readonly object InstallSync = new object();
        private static readonly FieldInfo HandleField = typeof(RegistryKey).GetField("handle", Private);
        private static readonly FieldInfo WritableField = typeof(RegistryKey).GetField("isWritable", Private);
        private readonly object _registry;
        private readonly Hashtable _keyToHandler;
        private readonly List<RegistryKey> _open = new List<RegistryKey>();

        private RegistryHandles(Type registryApi, object registry, Hashtable keyToHandler)
            : base(registryApi) {
            _registry = registry;
            _keyToHandler = keyToHandler;
        }

        /// <summary>Puts the proxy in front of Mono's registry, once per process.</summary>
        public static void Install() {
            FieldInfo field = typeof(RegistryKey).GetField("RegistryApi", BindingFlags.Static | BindingFlags.NonPublic);
            Type keyHandler = typeof(RegistryKey).Assembly.GetType("Microsoft.Win32.KeyHandler");
            FieldInfo table = keyHandler != null ? keyHandler.GetField("key_to_handler", BindingFlags.Static | BindingFlags.NonPublic) : null;
            lock (InstallSync) {
                object registry = field != null ? field.GetValue(null) : null;
                if (registry != null && registry.GetType().Name == "UnixRegistryApi" && table != null && HandleField != null && WritableField != null) {
                    field.SetValue(null, new RegistryHandles(field.FieldType, registry, (Hashtable)table.GetValue(null)).GetTransparentProxy());
                }
            }
        }

        public override IMessage Invoke(IMessage message) {
            IMethodCallMessage call = (IMethodCallMessage)message;
            lock (_open) {
                try {
                    if (call.MethodName == "Close" && KeepOpen((RegistryKey)call.Args[0])) {
                        return new ReturnMessage(null, null, 0, call.LogicalCallContext, call);
                    }
                    object result = call.MethodBase.Invoke(_registry, call.Args);
                    RegistryKey opened = result as RegistryKey;
                    if (opened != null && (call.MethodName == "OpenSubKey" || call.MethodName == "CreateSubKey")) {
                        _open.Add(opened);
                    }
                    return new ReturnMessage(result, null, 0, call.LogicalCallContext, call);
                } catch (TargetInvocationException ex) {
                    return new ReturnMessage(ex.InnerException, call);
                }
            }
        }

        /// <summary>
        /// True when another RegistryKey of the same key is still open: the table entry passes to it and the key stays.
        /// </summary>
        private bool KeepOpen(RegistryKey key) {
            _open.Remove(key);
            RegistryKey other = _open.Find(open => SameEntry(open, key));
            if (other == null) {
                return false;
            }
            object handler = _keyToHandler[key];
            if (handler != null) {
                _keyToHandler.Remove(key);
                _keyToHandler[other] = handler;
            }
            return true;
        }

        /// <summary>Mono's table tells keys apart by handle, name and writability.</summary>
        private static bool SameEntry(RegistryKey first, RegistryKey second) {
            return HandleField.GetValue(first) == HandleField.GetValue(second)
                && first.Name == second.Name
                && (bool)WritableField.GetValue(first) == (bool)WritableField.GetValue(second);
        }
    }
}
