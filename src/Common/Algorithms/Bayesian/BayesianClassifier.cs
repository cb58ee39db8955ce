/*
 * Persists a spam/ham word-count model through the Settings fast-serialization hooks. Two tables
 * map 16-byte WordKey hashes to counts, and each table has its own message count and multiplier; a
 * maximum message byte size follows them. SerializeObjectDataCallback always writes the version 2
 * layout, and DeserializeObjectDataCallback reads it back while also accepting the shorter version
 * 1 layout.
 */
using System;
using System.Collections.Generic;
using PellaLor.Common.IO.Serialization;
using PellaLor.Common.Threading;

namespace PellaLor.Common.Algorithms.Bayesian
{
    [System.Runtime.InteropServices.ComVisible(false)]
    public sealed class BayesianClassifier : Data.Settings, IDisposable
    {
        /// <summary>
        /// Spam-side counts keyed by word hash; WordKey supplies the equality and hashing, and Add
        /// during load throws ArgumentException if a stream repeats a key.
        /// </summary>
        private Dictionary<WordKey, int> _spam = new Dictionary<WordKey, int>();
        private Dictionary<WordKey, int> _ham = new Dictionary<WordKey, int>();
        private int _spamMessageCount;
        private int _hamMessageCount;
        private int _spamMultiplier;
        private int _hamMultiplier;
        private int _maxMessageByteSize;
        private IReaderWriterLock SyncObject = new SpinReaderWriterLock();

        /// <summary>
        /// Field order here must mirror SerializeObjectDataCallback exactly. Version 1 streams stop
        /// after the ham table, version 2 adds the max message size, and any other version leaves
        /// every field untouched.
        /// </summary>
        public override void DeserializeObjectDataCallback(SerializationReaderProxy reader, uint version)
        {
            if (version == 2 || version == 1)
            {
                // Both tables are cleared first so a reload replaces earlier counts instead of
                // merging with them.
                _spam.Clear();
                _ham.Clear();

                // basic part
                _spamMessageCount = reader.ReadInt32(0);
                _spamMultiplier = reader.ReadInt32(1);

                int spamCount = reader.ReadInt32(0);
                for (int i = 0; i != spamCount; i++)
                {
                    WordKey lw = WordKey.Deserialize(reader);
                    int lc = reader.ReadInt32(0);
                    _spam.Add(lw, lc);
                }

                _hamMessageCount = reader.ReadInt32(0);
                _hamMultiplier = reader.ReadInt32(2);

                int hamCount = reader.ReadInt32(0);
                for (int i = 0; i != hamCount; i++)
                {
                    WordKey lw = WordKey.Deserialize(reader);
                    int lc = reader.ReadInt32(0);
                    _ham.Add(lw, lc);
                }
            }

            if (version == 2)
            {
                _maxMessageByteSize = reader.ReadInt32(6100);
            }
        }

        /// <summary>
        /// Always writes the version 2 layout, so Version must stay 2 while this order is kept;
        /// Settings.SerializeObjectData has already written the version number before calling this.
        /// </summary>
        public override void SerializeObjectDataCallback(Common.IO.Serialization.SerializationWriter writer)
        {
            writer.Write(_spamMessageCount);
            writer.Write(_spamMultiplier);
            writer.Write(_spam.Count);
            foreach (KeyValuePair<WordKey, int> spam in _spam)
            {
                WordKey wordKey = spam.Key;
                wordKey.Serialize(writer);
                writer.Write((Int32)spam.Value);
            }

            writer.Write(_hamMessageCount);
            writer.Write(_hamMultiplier);
            writer.Write(_ham.Count);
            foreach (KeyValuePair<WordKey, int> pair in _ham)
            {
                pair.Key.Serialize(writer);
                writer.Write((Int32)pair.Value);
            }

            // Written last, so the version 1 layout stays a prefix of this one.
            writer.Write(_maxMessageByteSize);
        }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }
		
		public override uint Version
		{
			get { return 2; }
		}

        /// <summary>
        /// Only the disposing path touches the lock, and SyncObject is null afterwards.
        /// </summary>
        private void Dispose(bool disposing)
        {
            if (disposing)
            {
                SyncObject.Dispose();
                SyncObject = null;
            }
        }
    }
}
