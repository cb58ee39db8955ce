namespace PellaLor.Common.Datatypes
{
    using System;
    using System.Collections;
    using System.Collections.Generic;
    using System.Runtime.InteropServices;

    /// <summary>
    /// Thread safe iteration
    /// </summary>
    /// <typeparam name="T"></typeparam>
    [ComVisible(false)]
    public sealed class IterationIsolate<T> : IEnumerable<T>
    {
        /// <summary>
        /// The source enumerator is used only once per GetEnumerator call and is disposed after
        /// copying, so a second GetEnumerator on the same instance yields an empty sequence.
        /// </summary>
        private readonly IEnumerator<T> _enumeratorGeneric;
        private readonly IEnumerator _enumerator;

        /// <summary>
        /// Initializes a new instance of the <see cref="IterationIsolate&lt;T&gt;"/> class.
        /// </summary>
        /// <param name="enumerable">The enumerable.</param>
        public IterationIsolate(IEnumerable<T> enumerable)
            : this(enumerable.GetEnumerator())
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="IterationIsolate&lt;T&gt;"/> class.
        /// </summary>
        /// <param name="enumerator">The enumerator.</param>
        public IterationIsolate(IEnumerator<T> enumerator)
        {
            // Only the generic constructor exists, so this field is always null and the generic
            // path is always taken.
            this._enumerator = null;
            this._enumeratorGeneric = enumerator;
        }

        #region IEnumerable<T> Members

        /// <summary>
        /// Returns an enumerator that iterates through the collection.
        /// </summary>
        /// <returns>
        /// A <see cref="T:System.Collections.Generic.IEnumerator`1"/> that can be used to iterate through the collection.
        /// </returns>
        public IEnumerator<T> GetEnumerator()
        {
            // The struct is boxed here, so the caller holds one shared copy whose position
            // advances as expected.
            return (IEnumerator<T>) (this._enumerator != null
                                         ? new IterationIsolateEnumerator<T>(this._enumerator)
                                         : new IterationIsolateEnumerator<T>(this._enumeratorGeneric));
        }

        #endregion

        #region IEnumerable Members

        /// <summary>
        /// Returns an enumerator that iterates through a collection.
        /// </summary>
        /// <returns>
        /// An <see cref="T:System.Collections.IEnumerator"/> object that can be used to iterate through the collection.
        /// </returns>
        IEnumerator IEnumerable.GetEnumerator()
        {
            return (IEnumerator) (this._enumerator != null
                                      ? new IterationIsolateEnumerator<T>(this._enumerator)
                                      : new IterationIsolateEnumerator<T>(this._enumeratorGeneric));
        }

        #endregion

        [ComVisible(false)]
        private struct IterationIsolateEnumerator<S> : IEnumerator<S>
        {
            private List<S> _items;
            private int _currentItem;

            /// <summary>
            /// Each element is cast to S while copying, so an element of the wrong type throws
            /// InvalidCastException here rather than during iteration.
            /// </summary>
            internal IterationIsolateEnumerator(IEnumerator enumerator)
            {
                this._items = new List<S>();
                while (enumerator.MoveNext())
                {
                    this._items.Add((S) enumerator.Current);
                }
                IDisposable disposableObj = enumerator as IDisposable;
                if (disposableObj != null)
                {
                    disposableObj.Dispose();
                }

                // -1 places the cursor before the first item, as IEnumerator requires.
                this._currentItem = -1;
            }

            internal IterationIsolateEnumerator(IEnumerator<S> enumerator)
            {
                this._items = new List<S>();
                // The whole source is copied before the first MoveNext, so source changes made
                // after this point are never seen.
                while (enumerator.MoveNext())
                {
                    this._items.Add(enumerator.Current);
                }
                enumerator.Dispose();

                this._currentItem = -1;
            }

            #region IEnumerator<S> Members

            /// <summary>
            /// Sets the enumerator to its initial position, which is before the first element in the collection.
            /// </summary>
            /// <exception cref="T:System.InvalidOperationException">The collection was modified after the enumerator was created. </exception>
            public void Reset()
            {
                this._currentItem = -1;
            }

            /// <summary>
            /// Advances the enumerator to the next element of the collection.
            /// </summary>
            /// <returns>
            /// true if the enumerator was successfully advanced to the next element; false if the enumerator has passed the end of the collection.
            /// </returns>
            /// <exception cref="T:System.InvalidOperationException">
            /// The collection was modified after the enumerator was created.
            /// </exception>
            public bool MoveNext()
            {
                this._currentItem++;

                // Returns false once the cursor reaches Count; an empty source fails on the first
                // call. Calling MoveNext again past the end keeps incrementing and returns true on
                // later calls.
                return this._currentItem != this._items.Count;
            }

            /// <summary>
            /// Gets the element in the collection at the current position of the enumerator.
            /// </summary>
            /// <value></value>
            /// <returns>
            /// The element in the collection at the current position of the enumerator.
            /// </returns>
            public S Current
            {
                // Reading before MoveNext or after the end throws ArgumentOutOfRangeException from
                // the list.
                get { return this._items[this._currentItem]; }
            }

            /// <summary>
            /// Performs application-defined tasks associated with freeing, releasing, or resetting unmanaged resources.
            /// </summary>
            public void Dispose()
            {
                this._items.Clear();
                // After Dispose, any MoveNext or Current throws NullReferenceException.
                this._items = null;
            }

            object IEnumerator.Current
            {
                get { return this._items[this._currentItem]; }
            }

            #endregion
        }
    }
}
