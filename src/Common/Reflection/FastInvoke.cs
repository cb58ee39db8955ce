/*
 * Builds and caches delegates that construct objects from an object[] of arguments, using IL
 * generated at runtime in place of reflection on each call. A signature is turned into a Type[]
 * key by CreateKey, which hands back the same array instance for equal signatures. That array is
 * then the key into caches that compare arrays by reference. GetConstructorInvoker holds the
 * writer lock while it creates the key and fills the cache, because both steps change shared
 * dictionaries.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using System.Reflection.Emit;
using System.Runtime.InteropServices;
using PellaLor.Common.Threading;

namespace PellaLor.Common.Reflection
{
    [ComVisible(false)]
    public static class FastInvoke
    {
        private static readonly Type[] EMPTY_PARAMETER_LIST = new Type[0];
        /// <summary>
        /// Groups the canonical key arrays by member name, so lookups for the same name and
        /// signature find the array already in use.
        /// </summary>
        private static readonly Dictionary<string, List<Type[]>> _keyMap = new Dictionary<string, List<Type[]>>();
        /// <summary>
        /// These caches use Type[] keys, which Dictionary compares by reference, not by contents.
        /// They only work because CreateKey always returns the stored array for a signature it has
        /// seen before.
        /// </summary>
        private static readonly Dictionary<Type[], FastInvokeHandler> _handleCache = new Dictionary<Type[], FastInvokeHandler>();
        private static readonly Dictionary<Type[], MethodInfo> _methodInfoCache = new Dictionary<Type[], MethodInfo>();
        private static readonly Dictionary<Type[], PropertyInfo> _propertyInfoCache = new Dictionary<Type[], PropertyInfo>();
        private static readonly Dictionary<Type[], FastInvokeConstructor> _constructorInfoCache = new Dictionary<Type[], FastInvokeConstructor>();
        private static readonly IReaderWriterLock _syncObject = new SpinReaderWriterLock();

        /// <summary>
        /// Emits a method that takes object[] args and, for each constructor parameter, loads
        /// args[index], then unboxes value types or casts reference types, and finally calls the
        /// constructor. For a (int, string) constructor the IL is: ldarg.0, ldc.i4.0, ldelem.ref,
        /// unbox.any int; ldarg.0, ldc.i4.1, ldelem.ref, castclass string; newobj; ret.
        /// </summary>
        private static FastInvokeConstructor GetConstructorHandle(Type type, Type[] parameterTypes)
        {
            DynamicMethod dynamicMethod = new DynamicMethod(".ctor", type, new Type[] { typeof(object[]) });
            ILGenerator ilGenerator = dynamicMethod.GetILGenerator();
            ConstructorInfo constructorInfo = type.GetConstructor(parameterTypes);
            ParameterInfo[] parameterInfos = constructorInfo.GetParameters();
            for (int index = 0, indexLimit = parameterInfos.Length; index != indexLimit; ++index)
            {
                ilGenerator.Emit(OpCodes.Ldarg_0);
                // Indices 0 to 8 use the short single-byte ldc.i4 forms; larger indices use ldc.i4
                // with an operand.
                switch (index)
                {
                    case 0:
                        ilGenerator.Emit(OpCodes.Ldc_I4_0);
                        break;
                    case 1:
                        ilGenerator.Emit(OpCodes.Ldc_I4_1);
                        break;
                    case 2:
                        ilGenerator.Emit(OpCodes.Ldc_I4_2);
                        break;
                    case 3:
                        ilGenerator.Emit(OpCodes.Ldc_I4_3);
                        break;
                    case 4:
                        ilGenerator.Emit(OpCodes.Ldc_I4_4);
                        break;
                    case 5:
                        ilGenerator.Emit(OpCodes.Ldc_I4_5);
                        break;
                    case 6:
                        ilGenerator.Emit(OpCodes.Ldc_I4_6);
                        break;
                    case 7:
                        ilGenerator.Emit(OpCodes.Ldc_I4_7);
                        break;
                    case 8:
                        ilGenerator.Emit(OpCodes.Ldc_I4_8);
                        break;
                    default:
                        ilGenerator.Emit(OpCodes.Ldc_I4, index);
                        break;
                }

                ilGenerator.Emit(OpCodes.Ldelem_Ref);
                Type parameterType = parameterInfos[index].ParameterType;
                ilGenerator.Emit(parameterType.IsValueType ? OpCodes.Unbox_Any : OpCodes.Castclass, parameterType);
            }

            ilGenerator.Emit(OpCodes.Newobj, constructorInfo);
            ilGenerator.Emit(OpCodes.Ret);
            return (FastInvokeConstructor)dynamicMethod.CreateDelegate(typeof(FastInvokeConstructor));
        }

        /// <summary>
        /// Every call takes the writer lock, even when the invoker is already cached, because
        /// CreateKey may add to _keyMap.
        /// </summary>
        public static FastInvokeConstructor GetConstructorInvoker(Type type, Type[] parameterTypes)
        {
            try
            {
                _syncObject.AcquireWriterLock();
                Type[] key = CreateKey(type, "constructor", parameterTypes);
                return EnsureConstructorInvoker(key, type, parameterTypes);
            }
            finally
            {
                _syncObject.ReleaseWriterLock();
            }
        }

        /// <summary>
        /// A key holds the parameter types followed by the declaring type in the last slot. For
        /// example, Foo with parameters (int) gives [int, Foo]. A later call with a different {int}
        /// array and Foo finds that same stored array and returns it.
        /// </summary>
        private static Type[] CreateKey(Type type, string methodName, Type[] parameterTypes)
        {
            int parameterCount = parameterTypes.Length + 1;
            List<Type[]> keys;
            if (_keyMap.TryGetValue(methodName, out keys))
            {
                for (int index = 0, indexLimit = keys.Count; index != indexLimit; ++index)
                {
                    Type[] key = keys[index];
                    int keyLen = key.Length;
                    // Length is checked first, so a key can only match when it has the same number
                    // of parameters. After the decrement, keyLen points at the type slot.
                    if (keyLen == parameterCount)
                    {
                        keyLen = keyLen - 1;
                        if (key[keyLen] == type)
                        {
                            // With no parameters, matching the type is enough.
                            if (keyLen == 0)
                            {
                                return key;

                            }
                            else
                            {
                                bool match = true;
                                for (int i = 0; i != keyLen; ++i)
                                {
                                    if (key[i] != parameterTypes[i])
                                    {
                                        match = false;
                                        break;
                                    }
                                }

                                if (match)
                                {
                                    return key;
                                }
                            }
                        }
                    }
                }
            }
            else
            {
                // The first use of a member name creates its key list.
                keys = new List<Type[]>(1);
                _keyMap.Add(methodName, keys);
            }

            Type[] newKey = new Type[parameterCount];
            // Puts the type in the last slot, then reduces parameterCount to the number of
            // parameter slots for the copy loop.
            newKey[(parameterCount = parameterCount - 1)] = type;
            for (int i = 0; i != parameterCount; ++i)
            {
                newKey[i] = parameterTypes[i];
            }

            keys.Add(newKey);
            return newKey;
        }

        /// <summary>
        /// Generates the delegate once per key. Callers must hold the writer lock, since this adds
        /// to _constructorInfoCache.
        /// </summary>
        private static FastInvokeConstructor EnsureConstructorInvoker(Type[] key, Type type, Type[] parameterTypes)
        {
            FastInvokeConstructor constructorInvoker;
            if (!_constructorInfoCache.TryGetValue(key, out constructorInvoker))
            {
                constructorInvoker = GetConstructorHandle(type, parameterTypes);
                _constructorInfoCache.Add(key, constructorInvoker);
            }

            return constructorInvoker;
        }
    }
}
