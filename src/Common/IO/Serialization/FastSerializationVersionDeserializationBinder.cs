/*
 * Redirects deserialized type names to the assembly versions found on disk. Initialize scans a
 * folder and its direct subfolders and adds one rule per versioned assembly name to a static list
 * shared by all binder instances. BindToType and GetType walk that list in order, rewrite the
 * assembly name with the first rule that matches, and then resolve the type. Initialize must run
 * before binding.
 */
using System;
using System.Runtime.Serialization;
using System.Text.RegularExpressions;
using System.IO;
using System.Collections.Generic;
using System.Collections;
using System.Runtime.InteropServices;

namespace PellaLor.Common.IO.Serialization
{
   [ComVisible(false)]
   public sealed class FastSerializationVersionDeserializationBinder : SerializationBinder
   {
      [ComVisible(false)]
      public sealed class VersionDeserializationBinderInformationList : IEnumerable<VersionDeserializationBinderInformation>
      {
         private readonly List<VersionDeserializationBinderInformation> _list = new List<VersionDeserializationBinderInformation>();

         #region IEnumerable<VersionDeserializationBinderInformation> Members

         public void Clear()
         {
            _list.Clear();
         }

         public void Add(VersionDeserializationBinderInformation item)
         {
            _list.Add(item);

            // The comparer ranks ANYTYPE entries above specific ones, so sorting moves
            // type-specific rules ahead of ANYTYPE rules in the first-match search. Because other
            // pairs compare as 0 and List.Sort is unstable, insertion order among them may not be
            // kept.
            _list.Sort(delegate(VersionDeserializationBinderInformation v1, VersionDeserializationBinderInformation v2)
                          {
                             if (v1.Typename == VersionDeserializationBinderInformation.ANYTYPE)
                             {
                                return 1;
                             }
                             else if (v2.Typename == VersionDeserializationBinderInformation.ANYTYPE)
                             {
                                return -1;
                             }
                             else
                             {
                                return 0;
                             }
                          });
         }

         public IEnumerator<VersionDeserializationBinderInformation> GetEnumerator()
         {
            return _list.GetEnumerator();
         }

         #endregion

         #region IEnumerable Members

         IEnumerator IEnumerable.GetEnumerator()
         {
            return _list.GetEnumerator();
         }

         #endregion
      }

      private static readonly VersionDeserializationBinderInformationList _versionConvertionInfo = new VersionDeserializationBinderInformationList();

      public FastSerializationVersionDeserializationBinder()
      {
      }

      public static void Initialize(string assemblyEntryPath)
      {
         Regex getVersionRegex = new Regex(@"(.*?), Version=[0-9.]+(.*)");

         VersionConvertionInfo.Clear();

         List<string> dirs = new List<string>();

         dirs.Add(assemblyEntryPath);

         foreach (string dir in Directory.GetDirectories(assemblyEntryPath))
         {
            dirs.Add(dir);
         }

         foreach (string assemblyName in AssemblyInspector.GetAllAssemblies(dirs.ToArray()))      
         {
            Match m = getVersionRegex.Match(assemblyName);

            if (m.Success)
            {
               VersionConvertionInfo.Add(new VersionDeserializationBinderInformation(@"^(" + m.Groups[1].Value + @", Version=[0-9.]+.*)", assemblyName));
            }
         }
      }

      public override Type BindToType(string assemblyName, string typeName)
      {
         Type type = null;

         // If no rule matches, the assembly name is left as given.
         foreach (VersionDeserializationBinderInformation info in VersionConvertionInfo)
         {
            if (typeName == info.Typename || info.Typename == VersionDeserializationBinderInformation.ANYTYPE)
            {
               Regex r = new Regex(info.AssemblyVersionSearchString);

               if (r.Match(assemblyName).Success)
               {
                  assemblyName = r.Replace(assemblyName, info.AssemblyVersionReplaceString);

                  break;
               }
            }
         }

         // If Type.GetType throws or returns null, the static GetType is used instead; it applies
         // ReplacementTypename for type-specific rules and throws if nothing resolves.
         try
         {
            type = Type.GetType(String.Format("{0}, {1}", typeName, assemblyName));
         }
         catch
         {
            type = null;
         }

         if (type == null)
         {
            type = GetType(String.Format("{0}, {1}", typeName, assemblyName), true);
         }


         return type;
      }

      internal static Type GetType(string typeString, bool throwOnError)
      {            
         // Splits at the first ", ". The assembly part must itself contain a comma, so "Type, Lib"
         // alone fails to match and goes straight to the ArgumentException.
         Regex r = new Regex(@"(.*?), (.*?,.*)");

         Match m = r.Match(typeString);

         if (m.Success)
         {
            string typeName = m.Groups[1].Value;
            string assemblyName = m.Groups[2].Value;
                        
            foreach (VersionDeserializationBinderInformation info in VersionConvertionInfo)
            {
               if (typeName == info.Typename || info.Typename == VersionDeserializationBinderInformation.ANYTYPE)
               {
                  r = new Regex(info.AssemblyVersionSearchString);

                  if (r.Match(assemblyName).Success)
                  {
                     // ANYTYPE rules keep the original type name, while type-specific rules
                     // substitute ReplacementTypename along with the rewritten assembly name.
                     if (info.Typename == VersionDeserializationBinderInformation.ANYTYPE)
                     {
                        typeString = typeName + ", " + r.Replace(assemblyName, info.AssemblyVersionReplaceString);
                     }
                     else
                     {
                        typeString = info.ReplacementTypename + ", " + r.Replace(assemblyName, info.AssemblyVersionReplaceString);
                     }

                     return Type.GetType(typeString, throwOnError);
                  }
               }
            }

         }

         // Reached when the string doesn't split or no rule matches, even when throwOnError is
         // false.
         throw new ArgumentException("Could not load " + typeString);
      }

      public static VersionDeserializationBinderInformationList VersionConvertionInfo
      {
         get { return FastSerializationVersionDeserializationBinder._versionConvertionInfo; }
      }
   };
}
