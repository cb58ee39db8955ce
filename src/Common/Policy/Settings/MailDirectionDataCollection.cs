/*
 * Holds exactly three values of type T and enumerates them in index order. The backing array is
 * built by Initialize when the field initializer runs, before any constructor body, so every slot
 * already holds a value when a subclass constructor starts.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Runtime.Serialization;
using PellaLor.Common.Data;

namespace PellaLor.Common.Policy.Settings
{
    [Serializable]
    [ComVisible(false)]
    [DefaultMember("Item")]
    public class MailDirectionDataCollection<T>
        : Data.Settings
        , IEnumerable<T>
        where T : new()
    {
        protected const int MailDirectionCount = 3;

        protected readonly T[] _data = Initialize();

        public MailDirectionDataCollection()
        {
        }

        protected MailDirectionDataCollection(SerializationInfo info, StreamingContext context)
            : base(info, context)
        {
        }

        /// <summary>
        /// Value types get default(T); reference types get a new instance from the parameterless
        /// constructor that the new() constraint requires. For example, with T as List&lt;X&gt;,
        /// each of the three slots starts as its own empty list.
        /// </summary>
        private static T[] Initialize()
        {
            T[] rawContainer = new T[MailDirectionCount];
            for (int indexNo = 0; indexNo != MailDirectionCount; ++indexNo)
            {
                rawContainer[indexNo] = typeof(T).IsValueType
                    ? default(T)
                    : Activator.CreateInstance<T>();
            }

            return rawContainer;
        }

        public IEnumerator<T> GetEnumerator()
        {
            return ((IEnumerable<T>)_data).GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return _data.GetEnumerator();
        }
    }
}
