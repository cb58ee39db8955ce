/*
 * Holds records that describe type and assembly version replacements for binding during
 * deserialization, and a wrapper that makes a DataSet serializable as one byte array.
 * VersionDeserializationBinderInformation is immutable: its shorter constructors chain down to the
 * four-argument one. A missing replacement type name is filled with the search type name, and a
 * missing search type name is filled with the ANYTYPE marker. WrappedDataSet writes the bytes from
 * AdoNetHelper.SerializeDataSet under the key "_" in GetObjectData and reads them back under that
 * same key in its protected constructor, so the two keys must stay identical.
 */
using System;
using System.Runtime.InteropServices;
using System.Runtime.Serialization;
using System.Runtime.Serialization.Formatters.Binary;
using System.Xml.Serialization;
using PellaLor.Common.Diagnostics;

namespace PellaLor.Common.IO.Serialization {
    using System.Data;
    using System.Reflection;
    using System.Security.Cryptography;

    [ComVisible(false)]
    public sealed class VersionDeserializationBinderInformation {
        /// <summary>
        /// Marker stored as Typename by the two-argument constructor when no type name is given.
        /// </summary>
        public readonly static string ANYTYPE = "ANYGIVENTYPEINASSEMBLY";
        public readonly string Typename;
        public readonly string ReplacementTypename;
        public readonly string AssemblyVersionSearchString;
        public readonly string AssemblyVersionReplaceString;

        public VersionDeserializationBinderInformation(string assemblyVersionSearchString, string assemblyVersionReplaceString)
            : this(ANYTYPE, assemblyVersionSearchString, assemblyVersionReplaceString) {

        }

        public VersionDeserializationBinderInformation(string typename, string assemblyVersionSearchString, string assemblyVersionReplaceString)
            : this(typename, typename, assemblyVersionSearchString, assemblyVersionReplaceString) {

        }

        public VersionDeserializationBinderInformation(string typename, string assemblyVersionSearchString, Type replacementType) {
            Typename = typename;
            AssemblyVersionSearchString = assemblyVersionSearchString;
            ReplacementTypename = replacementType.ToString();
            var repass = replacementType.Assembly.GetName();
            AssemblyVersionReplaceString = repass.Name + ", Version=" + repass.Version.ToString(4);
        }

        public VersionDeserializationBinderInformation(string typename, string replacementTypename, string assemblyVersionSearchString, string assemblyVersionReplaceString) {
            Typename = typename;
            ReplacementTypename = replacementTypename;
            AssemblyVersionSearchString = assemblyVersionSearchString;
            AssemblyVersionReplaceString = assemblyVersionReplaceString;
        }
    }


    /// <summary>
    /// class for wrapping better serialization of datasets
    /// </summary>
    [Serializable]
    [ComVisible(false)]
    public class WrappedDataSet : ISerializable {
        private readonly DataSet dataSet;

        /// <summary>
        /// A null DataSet is refused here, so GetObjectData never passes null to SerializeDataSet
        /// for an instance built with this constructor.
        /// </summary>
        public WrappedDataSet(DataSet dataSet) {
            if (dataSet == null) {
                throw new ArgumentNullException("dataSet");
            }
            this.dataSet = dataSet;
        }

        /// <summary>
        /// The runtime calls this constructor during deserialization, and it rebuilds the DataSet
        /// from the bytes stored under "_".
        /// </summary>
        protected WrappedDataSet(SerializationInfo info, StreamingContext context) {
            dataSet = AdoNetHelper.DeserializeDataSet((byte[])info.GetValue("_", typeof(byte[])));
        }

        public DataSet DataSet {
            get { return dataSet; }
        }

        public void GetObjectData(SerializationInfo info, StreamingContext context) {
            info.AddValue("_", AdoNetHelper.SerializeDataSet(dataSet));
        }
    }
}
