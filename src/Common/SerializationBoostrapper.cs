/*
 * Prepares deserialization for the installation at the given path. RunBootstrapper first sets up
 * the assembly loader and installs a BinaryFormatter whose binder maps stored type and assembly
 * names onto the types compiled here. It then adds those mapping rules. Next it scans the
 * installation, Data, Filters and Plugins folders for types that implement one of three surrogate
 * interfaces. Each matching type is registered once through an instance created without running
 * its constructor.
 */
#region Using Directives

using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Runtime.Serialization;
using System.Runtime.Serialization.Formatters;
using System.Runtime.Serialization.Formatters.Binary;
using PellaLor.Common.IO;
using PellaLor.Common.IO.Serialization;
using PellaLor.Common.IO.Serialization.JSON;
using PellaLor.Common.IO.Serialization.JSON.Converters;

using PellaLor.Common.Algorithms.Bayesian;
using PellaLor.Common.Policy.Settings;
#endregion

namespace PellaLor.Common
{
	[ComVisible(false)]
	public sealed class SerializationBoostrapper : IBootstrapper
	{
		/// <summary>
		/// Root folder passed to the loader and the binder, and used as the base of every scanned
		/// folder.
		/// </summary>
		readonly string _installationPath;

		public SerializationBoostrapper(string installationPath)
		{
			_installationPath = installationPath;
		}

		public void RunBootstrapper()
		{
			// The loader is initialized before the redirect list is extended and before
			// GetAssembly is called in the scan below.
			AssemblyLoader.Initialize(_installationPath);

			// Full assembly names are used, and reading goes through the version binder whose
			// conversion list is extended further down.
			SerializationReader.SolutionBinaryDeserializerFormatter = new BinaryFormatter()
			{
				AssemblyFormat = FormatterAssemblyStyle.Full,
				Binder = new FastSerializationVersionDeserializationBinder()
			};
			FastSerializationVersionDeserializationBinder.Initialize(_installationPath);

			// Any serialized reference to PellaLor.Common.Interface, at any version, is redirected
			// to the assembly that holds Configuration.
			AssemblyLoader.AssemblyBindingRedirectInfo.Add(
				new AssemblyBindingRedirectInformation("^(PellaLor.Common.Interface, Version=[0-9.]+.*)",
				typeof(PellaLor.Common.Configuration).Assembly.FullName));

			// Fixing deserialization version shifting
			FastSerializationVersionDeserializationBinder.VersionConvertionInfo.Add(
				new VersionDeserializationBinderInformation("PellaLor.Common.Algorithms.BayesianClassifier",
				"^(PellaLor.Common, Version=[0-9.]+)", typeof(BayesianClassifier)));

			// Stored settings collections of any PellaLor.Common version bind to the generic type
			// compiled here.
			FastSerializationVersionDeserializationBinder.VersionConvertionInfo.Add(
				new VersionDeserializationBinderInformation("PellaLor.Common.Policy.Settings.MailDirectionSettingsCollection`1[[PellaLor.Common.Policy.Settings.PolicyMailFilterSettings",
				"^(PellaLor.Common, Version=[0-9.]+)", typeof(MailDirectionSettingsCollection<PolicyMailFilterSettings>)));

			// Inspect
			var paths = Functions.Split(".;Data;Filters;Plugins", ";");
			// Each relative entry becomes an absolute folder; "." gives the installation folder
			// itself and "Data" gives installationPath\Data.
			for (int i = 0, len = paths.Length; i != len; ++i)
			{
				paths[i] = Path.Combine(_installationPath, paths[i]);
			}

			// The inspector looks for types implementing any of the three interfaces; its results
			// give, per file, the names of the matching types.
			var inspector = new AssemblyInspector(paths, 
				new[] {
				typeof(IFastSerializableObject), 
				typeof(IFastSerializationTypeSurrogate),
				typeof(IJSONSerializationTypeSurrogate)
				});
			{
				inspector.RequiresMarshalByRef = false;
				// The pattern matches every file name in the folders, not only names with a
				// particular extension.
				inspector.SearchPattern = "*.*";

				// Registration runs only when PerformSearch returns a non-zero count.
				if (inspector.PerformSearch() != 0)
				{
					// Caches loaded assemblies by file name, so a file reported more than once is
					// loaded once; a file that failed to load is not cached and is tried again.
					var assemblyTable = new Dictionary<string, Assembly>();

					Assembly assembly;

					foreach (var assemblyInfo in inspector.FoundAssemblies)
					{
						if (!assemblyTable.TryGetValue(assemblyInfo.Filename, out assembly))
						{
							try
							{
								assembly = AssemblyLoader.GetAssembly(assemblyInfo.Filename);
								assemblyTable.Add(assemblyInfo.Filename, assembly);
							}
							catch
							{
								// A load failure skips this entry instead of ending the whole
								// scan.
								assembly = null;
							}
						}


						if (assembly != null)
						{
							Type[] types;
							try
							{
								types = assembly.GetTypes();
							}
							catch (ReflectionTypeLoadException ex)
							{
								// Types that did load are still registered; those that failed are dropped.
								types = Array.FindAll(ex.Types, t => t != null);
							}

							foreach (var type in types)
							{
								// A type is handled only when its full name equals one of the
								// names reported for this file.
								foreach (var typeName in assemblyInfo.TypeNames)
								{
									if (typeName == type.FullName)
									{
										// Only types with a public parameterless constructor are
										// registered, although the instance below is created
										// without running any constructor.
										if (type.GetConstructor(Type.EmptyTypes) != null)
										{
											object instance = null;

											try
											{
												// GetUninitializedObject returns a zeroed instance
												// whose fields keep their default values; it serves
												// only to call the registration method.
												instance = FormatterServices.GetUninitializedObject(type);
												if (instance != null)
												{
													// The checks are exclusive in this order, so a type
													// implementing several interfaces is registered only
													// through the first one that matches.
													if (instance is IFastSerializableObject)
													{
														(instance as IFastSerializableObject).RegisterSerializationSurrogate();
													}
													else if (instance is IFastSerializationTypeSurrogate)
													{
														(instance as IFastSerializationTypeSurrogate).RegisterSerializationSurrogate();
													}
													else if (instance is IJSONSerializationTypeSurrogate)
													{
														// JSON surrogates are kept by adding the instance
														// itself to the converter's shared list.
														JSONSerializationTypeSurrogateConverter.TypeSurrogates.Add(instance as IJSONSerializationTypeSurrogate);
													}
												}
											}
											catch (Exception)
											{
											}

											instance = null;
											// Both breaks stop comparing names for this type after
											// the first match, whether or not registration
											// succeeded.
											break;
										}
										else
										{
											break;
										}
									}
								}
							}
						}
					}
				}
			}
		}
	}
}
