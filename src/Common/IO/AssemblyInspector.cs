using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Runtime.Remoting;
using System.Threading;

namespace PellaLor.Common.IO
{
    /// <summary>
    /// Inspects assemblies to get information about them.
    /// </summary> 
    [ComVisible(false)]
    public sealed class AssemblyInspector : MarshalByRefObject
    {
        /// <summary>
        /// Keeps track on the number of isolated application domains created.
        /// </summary>
        private static long _instancesCreated;
        /// <summary>
        /// Most fields are copied into a child-domain instance, so every new search option needs a
        /// copy step in PerformSearch too.
        /// </summary>
        private bool _includeAbstractClasses;
        private string[] mSearchPaths = new string[] {};
        private Type[] _searchTypes = new Type[] {};
        private bool _requiresMarshalByRef = true;
        private AssemblyInformation[] _foundAssemblies = new AssemblyInformation[] {};
        private string _filePattern = "*.dll";
        private string[] mExcludeFileNames = new string[] { };
        private bool _useIsolatedAppDomain = true;

        public AssemblyInspector()
        {
        }

        public AssemblyInspector(
            string[] pSearchPath,
            Type[] pSearchType)
            : this(pSearchPath, "*.dll", pSearchType)
        {
        }

        public AssemblyInspector(
            string[] pSearchPath,
            string searchPattern,
            Type[] pSearchType) : this(pSearchPath, searchPattern, pSearchType, true)
        {
        }

        public AssemblyInspector(
            string[] pSearchPath,
            string searchPattern,
            Type[] pSearchType,
            bool useIsolatedAppDomain)
        {
            SearchPaths = pSearchPath;
            SearchTypes = pSearchType;
            SearchPattern = searchPattern;
            UseIsolatedAppDomain = useIsolatedAppDomain;
        }

        /// <summary>
        /// Creates an instance of a type with parameters in a given assembly.
        /// </summary>
        /// <param name="pFullyQualifiedAssemblyName">Fully qualified name of the type.</param>
        /// <param name="assembly">Assembly to load from.</param>
        /// <param name="contructorParameters">Parameters to the constructor when instantiating.</param>
        /// <returns>A new instance of a type.</returns>
        public static object CreateInstance(string pFullyQualifiedAssemblyName, Assembly assembly, params object[] contructorParameters)
        {
            // Loads from the assembly's CodeBase path and creates the named type through public
            // instance constructors only, ignoring case in the type name.
            ObjectHandle o = Activator.CreateInstanceFrom(
                assembly.CodeBase,
                pFullyQualifiedAssemblyName,
                true,
                BindingFlags.Instance | BindingFlags.Public | BindingFlags.CreateInstance,
                null,
                contructorParameters,
                null,
                null,
                null);
            return o.Unwrap();
        }

        /// <summary>
        ///     Creates an instance of a type.
        /// </summary>
        /// <param name="type">Type to create.</param>
        /// <param name="contructorParameters">Parameters to the constructor when instantiating.</param>
        /// <returns>A new instance of a type.</returns>
        public static object CreateInstance(Type type, params object[] contructorParameters)
        {
            return Activator.CreateInstance(type, contructorParameters);
        }

        /// <summary>
        /// Gets or sets a value indicating whether abstract classes should be included in inspection result.
        /// </summary>
        public bool IncludeAbstractClasses
        {
            get { return _includeAbstractClasses; }
            set { _includeAbstractClasses = value; }
        }
/// <summary>
/// Gets or sets the filenames of files to exclude.
/// </summary> 
public string[] ExcludeFileNames 
{
get
{
return mExcludeFileNames;
}
set 
{
mExcludeFileNames = value;
}
}
        /// <summary>
        ///     Sets/gets the search paths.
        /// </summary>
        public string[] SearchPaths
        {
            get { return mSearchPaths; }
            set { mSearchPaths = value; }
        }

        /// <summary>
        ///     Sets/gets the search types.
        /// </summary>
        public Type[] SearchTypes
        {
            get { return _searchTypes; }
            set { _searchTypes = value; }
        }

        /// <summary>
        ///     Sets/gets whether MarshalByRef assemblies should
        ///     be searched for.
        /// </summary>
        public bool RequiresMarshalByRef
        {
            get { return _requiresMarshalByRef; }
            set { _requiresMarshalByRef = value; }
        }

        /// <summary>
        ///     Gets/sets a search pattern (use GetFile style).
        /// </summary>
        public string SearchPattern
        {
            get { return _filePattern; }
            set { _filePattern = value; }
        }

        /// <summary>
        ///     Determines wether search should be isolated in its own
        ///     temporary AppDomain.
        /// </summary>
        public bool UseIsolatedAppDomain
        {
            get { return _useIsolatedAppDomain; }
            set { _useIsolatedAppDomain = value; }
        }

        /// <summary>
        ///     Gets the AssemblyInformation found of containing of types
        ///     listed in the searchType-arrays.
        /// </summary>
        public AssemblyInformation[] FoundAssemblies
        {
            get { return _foundAssemblies; }
        }

        /// <summary>
        ///     Gets all assemblies (fullname) found in
        ///     search directories.
        /// </summary>
        /// <returns></returns>
        private static string[] GetAllAssembliesInternal(string[] searchPaths)
        {
            var n = new List<string>(100);

            foreach (var path in searchPaths)
            {
                Assembly tempAssembly;
                // Every file is tried, not just those matching a pattern. Files that fail both
                // loads are skipped.
                foreach (string filename in Directory.GetFiles(path))
                {
                    tempAssembly = null;
                    try
                    {
                        // Assembly.Load expects a display name, so a path normally fails here and
                        // falls back to LoadFrom.
                        tempAssembly = Assembly.Load(filename);
                    }
                    catch
                    {
                        try
                        {
                            tempAssembly = Assembly.LoadFrom(filename);
                        }
                        catch
                        {
                            // Not a valid assembly
                        }
                    }

                    if (tempAssembly != null)
                    {
                        n.Add(tempAssembly.FullName);
                    }
                }
            }

            return n.ToArray();
        }

        private string[] GetAllAssembliesInDomain(string[] searchPaths)
        {
            return GetAllAssembliesInternal(searchPaths);
        }

        public static string[] GetAllAssemblies(string[] searchPaths)
        {
            AppDomain searchDomain = null;
            try
            {
                // The counter gives each temporary domain a distinct name even when searches run
                // on several threads.
                searchDomain = AppDomain.CreateDomain("AssemblyInspectorSearcher" + Interlocked.Increment(ref _instancesCreated),
                                                      AppDomain.CurrentDomain.Evidence,
                                                      AppDomain.CurrentDomain.BaseDirectory,
                                                      AppDomain.CurrentDomain.RelativeSearchPath,
                                                      AppDomain.CurrentDomain.ShadowCopyFiles);

                Type type = typeof (AssemblyInspector);
                // The listing runs through the instance made in the new domain, so the assemblies
                // it loads are released with the unload.
                var inspector = (AssemblyInspector)searchDomain.CreateInstanceAndUnwrap(type.Assembly.FullName, type.FullName);

                return inspector.GetAllAssembliesInDomain(searchPaths);
            }
            catch
            {
                // Any failure, including a missing search path, yields an empty list, not a
                // partial one.
                return new string[0];
            }
            finally
            {
                if (searchDomain != null)
                {
                    try
                    {
                        // Unload failures are swallowed so the finally block cannot hide the value
                        // being returned.
                        AppDomain.Unload(searchDomain);
                    }
                    catch (CannotUnloadAppDomainException) 
                    {
                        // No reason to log
                    }
                    catch (Exception) 
                    {
                        // Just make sure things keep going even as the process fails.
                        // Would be strange case anyways... shouldn't happen...
                    }
                    searchDomain = null;
                }
            }
        }

        /// <summary>
        /// Searches given assembly for types matching id.
        /// </summary>
        /// <param name="assembly">Assembly to search, may not be a shadow assembly</param>
        /// <param name="searchTypes">Types to search for.</param>
        /// <param name="requiresMarshalByRef">MarshalByRef needed.</param>
        /// <returns>A list containing matches.</returns>
        public static string[] PerformSearch(Assembly assembly, Type[] searchTypes, bool requiresMarshalByRef)
        {
            AssemblyInspector mInspector = null;

            try
            {
                mInspector = new AssemblyInspector();
                mInspector.SearchTypes = searchTypes;
                mInspector.RequiresMarshalByRef = requiresMarshalByRef;
                // Runs in the current domain; any failure gives an empty result.
                return mInspector.FindValidTypes(assembly);
            }
            catch (Exception)
            {
                return new string[] { };
            }
            finally
            {
                mInspector = null;
            }
        }

        /// <summary>
        ///     Prepares, and performs a search
        ///     for valid types based upon the
        ///     parameters given in the class
        ///     properties (SearchTypes and
        ///     SearchPaths).
        /// </summary>
        /// <returns>Number of assemblies found, 0 if the search failed.</returns>
        public int PerformSearch()
        {
            int results = 0;
            AppDomain searchDomain = null;
            AssemblyInspector mInspector = null;

            try
            {
                if (_useIsolatedAppDomain)
                {
                    searchDomain = AppDomain.CreateDomain("AssemblyInspectorSearcher" + Interlocked.Increment(ref _instancesCreated),
                                                          AppDomain.CurrentDomain.Evidence,
                                                          AppDomain.CurrentDomain.BaseDirectory,
                                                          AppDomain.CurrentDomain.RelativeSearchPath,
                                                          AppDomain.CurrentDomain.ShadowCopyFiles);

                    // The inspector is made from this assembly inside the child domain and reached
                    // by proxy, which is why the class derives from MarshalByRefObject.
                    Type type = GetType();
                    mInspector = searchDomain.CreateInstanceAndUnwrap(type.Assembly.FullName,
                                                                      type.FullName) as AssemblyInspector;
                    // Every option is copied to the child instance; an option not copied here uses
                    // the child's default value.
                    mInspector.SearchPaths = SearchPaths;
                    mInspector.SearchPattern = SearchPattern;
                    mInspector.SearchTypes = SearchTypes;
                    mInspector.RequiresMarshalByRef = RequiresMarshalByRef;
                    mInspector.IncludeAbstractClasses = IncludeAbstractClasses;
                    mInspector.ExcludeFileNames = ExcludeFileNames;
                    mInspector.UseIsolatedAppDomain = UseIsolatedAppDomain;
                }
                else
                {
                    mInspector = this;
                }

                results = mInspector.PerformSearchInternal();

                // A zero result leaves _foundAssemblies unchanged, so results from an earlier
                // search remain visible.
                if (results != 0)
                {
                    // Wrap in new AssemblyInformation objects so we get a finalized object.
                    var fa = new List<AssemblyInformation>();
                    foreach (var a in mInspector.FoundAssemblies)
                    {
                        // Copies each proxied entry into a local object before the domain is
                        // unloaded, because proxies into an unloaded domain stop working.
                        fa.Add(new AssemblyInformation(a.Filename, a.Fullname, a.TypeNames));
                    }
                    _foundAssemblies = fa.ToArray();
                }
            }
            catch (Exception)
            {
                results = 0;
            }
            finally
            {
                if (searchDomain != null)
                {
                    // Unload is not guarded here, so an unload failure escapes after results were
                    // stored.
                    AppDomain.Unload(searchDomain);
                    searchDomain = null;
                }
            }

            return results;
        }

        /// <summary>
        /// The internal search execution.
        ///     Takes SearchType and SearchPath
        ///     as the search parameters. Additional
        ///     parameters may be provided to enhance
        ///     results, such as using abstract classes.
        /// </summary>
        /// <returns>Returns the amount of items found by searching.</returns>
        private int PerformSearchInternal()
        {
            try
            {
                // Find all files
                string[] files = FindFiles();

                if (files.Length > 0)
                {
                    // Hold results
                    var results = new List<AssemblyInformation>();

                    // For each file found
                    foreach (string file in files)
                    {
                        // Get types in file that match search type
                        string[] matches = FindValidTypes(file);

                        // If there were new valid types
                        if (matches.Length > 0)
                        {
                            Assembly a = null;
                            try
                            {
                                // Loaded again to read its full name; a failure drops this file
                                // from the results without ending the search.
                                a = AssemblyLoader.GetAssembly(file);
                                if (a != null)
                                {
                                    // Add to results list
                                    AssemblyInformation info = new AssemblyInformation();
                                    info.Filename = file;
                                    info.Fullname = a.FullName;
                                    info.TypeNames = matches;
                                    results.Add(info);
                                }
                            }
                            catch (Exception)
                            {
                                // Catch all... it is a hack but may protect from invalid files
                                // giving unknown exceptions!
                            }
                            finally
                            {
                                a = null;
                            }
                        }
                    }

                    // Replaced only when files were found, so an empty file list keeps earlier
                    // results.
                    _foundAssemblies = results.ToArray();
                }
            }
            catch (Exception)
            {
                // Error during search, abort it!
            }

            // The count reflects _foundAssemblies, which may hold earlier results if this search
            // aborted.
            return _foundAssemblies.Length;
        }

        /// <summary>
        ///     Searches path(s) for files matching pattern.
        ///     Stores results in hashtable.
        /// </summary>
        /// <returns>Found files.</returns>
        private string[] FindFiles()
        {
            var mFilesFound = new List<string>();

            foreach (var path in mSearchPaths)
            {
                var info = new DirectoryInfo(path);
                if (info.Exists)
                {
                    foreach (var file in info.GetFiles(_filePattern))
                    {
                        // Flag is not excluded
                        bool process = true;

                        // For each exclude file name
                        foreach (var excludeFile in mExcludeFileNames)
                        {
                            // If file matches exclude file name
                            if (Functions.StringCompareIgnoreCase(file.Name,excludeFile))
                            {
                                // Flag to not process
                                process = false;
                                break;
                            }
                        }

                        // If file should be processed (not in list of excluded files)
                        if(process)
                        {
                            mFilesFound.Add(file.FullName);
                        }
                    }
                }
            }

            return mFilesFound.ToArray();
        }

        /// <summary>
        /// Performs search for valid types
        ///     using pInFile as the filename.
        ///     Will attempt to locate all types in the assembly
        ///     fitting searchType(s).
        /// </summary>
        /// <param name="pInFile">File to match types for.</param>
        /// <returns>Matches found.</returns>
        private string[] FindValidTypes(string pInFile)
        {
            try
            {
                var a = AssemblyLoader.GetAssembly(pInFile);
                return FindValidTypes(a);
            }
            catch (Exception)
            {
                return new string[0];
            }
        }

        /// <summary>
        /// Searches given assembly for types matching id.
        /// </summary>
        /// <param name="assembly">Assembly to search, may not be a shadow assembly</param>
        /// <returns>A list containing matches.</returns>
        private string[] FindValidTypes(Assembly assembly)
        {
            // Keep list of matches
            var matches = new List<string>();

            try
            {
                // For each type in assembly
                foreach (Type assemblyType in assembly.GetTypes())
                {
                    try
                    {
                        // Filter on MarshalByRef requirement
                        if (_requiresMarshalByRef && !assemblyType.IsMarshalByRef)
                        {
                            // Continue, does not fit the requirement.
                            continue;
                        }

                        // For each search type
                        foreach (var searchType in _searchTypes)
                        {
                            // An interface match needs the type to implement it directly or
                            // through inheritance, as GetInterfaces reports both.
                            if (searchType.IsInterface)
                            {
                                // ..and exported type is a type
                                // 1. if abstract and abstract ok
                                // 2. if implement required interface
                                if ((_includeAbstractClasses ||
                                    !assemblyType.IsAbstract) &&
                                    Array.IndexOf(assemblyType.GetInterfaces(),searchType) != -1)
                                {
                                    // Add matching type to results
                                    matches.Add(assemblyType.FullName);
                                }
                            }
                            else if (searchType.IsAbstract || searchType.IsClass)
                            {
                                // 1. either abstract or class type (can't be both)
                                // 2. if assemblyType is an abstract class and abstract types should be ignored - continue
                                if (_includeAbstractClasses || !assemblyType.IsAbstract)
                                {
                                    // 3. if searchType is assignable from assemblyType 
                                    //    or if assemblyType is subclass of searchType
                                    if (searchType.IsAssignableFrom(assemblyType) || assemblyType.IsSubclassOf(searchType))
                                    {
                                        // Add matching type to results
                                        matches.Add(assemblyType.FullName);
                                    }
                                }
                            }
                        }
                    }
                    catch (Exception)
                    {
                    }
                }

                return matches.ToArray();
            }
            catch (Exception)
            {
            }

            return new string[] { };
        }

        #region Nested type: AssemblyInformation

        /// <summary>
        ///     Represefents an assembly.
        /// </summary>
        [ComVisible(false)]
        public sealed class AssemblyInformation : MarshalByRefObject
        {
            /// <summary>
            ///     Filename of assemnly
            /// </summary>
            public string Filename;

            /// <summary>
            /// Full name of the assembly.
            /// </summary>
            public string Fullname;

            /// <summary>
            /// Type names available matching search criteri.
            /// </summary>
            public string[] TypeNames;

            public AssemblyInformation()
            {
            }

            public AssemblyInformation(string filename, string fullname, string[] typeNames)
            {
                Filename = filename;
                Fullname = fullname;
                TypeNames = typeNames;
            }
        }
        #endregion
    }
}
