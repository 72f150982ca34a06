/*
 * Calls a public field, property, method or constructor by name on a type from an assembly loaded
 * at run time, after the assembly file passes WinTrust.VerifyHPSignature. Invoke looks for the
 * file locally and then in the global assembly cache through GetGacFile, then resolves the type
 * and member and runs it. Loaded assemblies, types, resolved members and created instances are
 * kept in static Hashtables shared by all threads, each guarded by a lock on the table itself, so
 * later calls with the same keys skip the search. Cleanup drops a cached instance. Failures of any
 * kind in Invoke give null instead of an exception.
 */
using System;
using System.Linq;
using System.IO;
using System.Collections;
using System.Reflection;
using System.Threading;
using IXVEVO.SupportFramework.Common.Security;

namespace IXVEVO.SupportFramework.Common.Utilities
{
    public class DynamicInvoke
    {
        /// <summary>
        /// Trace switch for this class: 0 means not yet read, 1 means on and -1 means off. The
        /// first Invoke sets it, so GetGacFile and Cleanup do not trace before that call.
        /// </summary>
        private static int debugLogFlag = 0;
        /// <summary>
        /// Loaded assemblies, keyed by the assembly name text exactly as the caller passed it.
        /// </summary>
        private static Hashtable AssemblyReferences = new Hashtable();
        /// <summary>
        /// Types, keyed by the assembly name and the class name joined with '_'.
        /// </summary>
        private static Hashtable ClassReferences = new Hashtable();
        /// <summary>
        /// Created instances, stored under the same key as the type cache. Later non-static calls
        /// reuse them, and Cleanup removes them.
        /// </summary>
        private static Hashtable ClassInstanceReferences = new Hashtable();
        /// <summary>
        /// Resolved FieldInfo, PropertyInfo or MethodInfo objects, keyed by assembly, class, member
        /// name and argument count.
        /// </summary>
        private static Hashtable MemberReferences = new Hashtable();
        /// <summary>
        /// When set, GetGacFile uses the GAC root under Microsoft.NET and that root's version
        /// folder layout instead of the Windows assembly folder.
        /// </summary>
        public static bool GACFromMicrosoftNET = false;

        /// <summary>
        /// This variable is used for storing the last parameter set used for a successful invoke,
        /// it will be used for the next pieces to accept the same parameter set as the last module without defining it again.
        /// </summary>
        public static Hashtable LastParameterSet = new Hashtable();

        /// <summary>
        /// Finds the file for assemblyName in one GAC folder and returns its full path, or an empty
        /// string when nothing fits or an exception is thrown. By default it picks the highest
        /// version folder; with notUseLatestVersion it returns the result for the first version
        /// folder that holds any file.
        /// </summary>
        private static string GetGacFile(string assemblyName, string gacFolder = "GAC_MSIL", bool notUseLatestVersion = false)
        {
            string gacFileFound = string.Empty;
            try
            {
                assemblyName = assemblyName.ToLower();
                // The GAC root sits on the system drive. With C:\Windows\System32 as the system
                // folder and the default gacFolder, this gives C:\Windows\assembly\GAC_MSIL\, or
                // C:\Windows\Microsoft.NET\assembly\GAC_MSIL\ when GACFromMicrosoftNET is set.
                string gacPath = GACFromMicrosoftNET ?
                    Path.Combine(Path.GetPathRoot(Environment.SystemDirectory), Path.Combine(@"Windows\Microsoft.NET\assembly\", gacFolder + @"\")) :
                    Path.Combine(Path.GetPathRoot(Environment.SystemDirectory), Path.Combine(@"Windows\assembly\", gacFolder + @"\"));
                string assemblyFolder = Path.Combine(gacPath, assemblyName);

                string[] dirs = null;
                if (Directory.Exists(assemblyFolder))
                {
                    dirs = Directory.GetDirectories(assemblyFolder);
                }

                // Retries without the extension, so 'Tools.dll' is looked up in the folder
                // 'tools'. If that folder is also missing, GetDirectories throws and the catch
                // leaves the result empty.
                if (null == dirs)
                {
                    if (assemblyName.EndsWith(".dll") || assemblyName.EndsWith(".exe"))
                    {
                        assemblyName = assemblyName.Substring(0, assemblyName.LastIndexOf("."));
                        assemblyFolder = Path.Combine(gacPath, assemblyName);
                        dirs = Directory.GetDirectories(assemblyFolder);
                    }
                }
                if (null != dirs)
                {
                    Version latestFileVersion = new Version("0.0.0.0");
                    for (int index = 0; index < dirs.Length; index++)
                    {
                        string[] possibleAssemblys = Directory.GetFiles(dirs[index]);
                        // Only version folders that contain files are considered; the folder name
                        // carries the version and the key token.
                        if (possibleAssemblys.Length > 0)
                        {
                            //"10.0.0.0__31bf3856ad364e35";
                            string assemblyVersionFolder = dirs[index].Substring(dirs[index].LastIndexOf("\\") + 1);
                            // The first qualifying folder ends the search here, even when it holds
                            // neither a .dll nor an .exe of that name.
                            if (notUseLatestVersion)
                            {
                                gacFileFound = Path.Combine(assemblyFolder, Path.Combine(assemblyVersionFolder, assemblyName + ".dll"));
                                if (!File.Exists(gacFileFound))
                                {
                                    gacFileFound = Path.Combine(assemblyFolder, Path.Combine(assemblyVersionFolder, assemblyName + ".exe"));
                                }

                                if (!File.Exists(gacFileFound))
                                {
                                    gacFileFound = string.Empty;
                                }

                                return gacFileFound;
                            }

                            var assemblyVersion = GACFromMicrosoftNET ?
                                new Version(assemblyVersionFolder.Substring(assemblyVersionFolder.IndexOf('_') + 1, assemblyVersionFolder.IndexOf("__") - assemblyVersionFolder.IndexOf('_') - 1)) :
                                new Version(assemblyVersionFolder.Substring(0, assemblyVersionFolder.IndexOf("_")));

                            if (assemblyVersion > latestFileVersion)
                            {
                                latestFileVersion = assemblyVersion;
                                gacFileFound = Path.Combine(assemblyFolder, Path.Combine(assemblyVersionFolder, assemblyName + ".dll"));
                                if (!File.Exists(gacFileFound))
                                {
                                    gacFileFound = Path.Combine(assemblyFolder, Path.Combine(assemblyVersionFolder, assemblyName + ".exe"));
                                }
                                if (!File.Exists(gacFileFound))
                                {
                                    gacFileFound = string.Empty;
                                }
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                if (debugLogFlag == 1)
                {
                    DebugLog.LogDebugMessage("GetGacFile exception: " + ex.Message);
                }
            }


            return gacFileFound;
        }

        /// <summary>
        /// This method is used to invoke any function/public variable as long as it is defined in the assembly and give it the needed parameters.
        /// USAGE:
        /// 1) assemblyName: the assembly file that contains the module which you need to invoke, example "PMS_LITE.exe".
        ///    It is first looked up as a local path (also with ".dll" or ".exe" appended), otherwise in GAC_MSIL, GAC_64 and GAC_32.
        ///    Only assemblies with a valid IXVEVO signature are loaded.
        /// 2) className: the class name which i.e. declared as "public class PMS_Info"
        /// 3) memberName: the field, property or method to use; when it is empty or equal to className the constructor is invoked
        /// 4) args: this parameter can contain:
        ///		a) nothing, so you need to level it as null (in case of calling a class constructor, or the member doesn't need a parameter).
        ///		b) a single object parameter
        ///		c) multiple object parameters: they would be set as an array of objects, example: new object[]{param1, param2, ...}.
        /// 5) classObject: the instance to use for non-static members; when null an instance is created
        /// 6) reuseInstance: whether a previously created instance of the class is reused
        /// 7) notUseLatestVersion: when loading from the GAC, take the first version found instead of the latest
        /// </summary>
        public static object Invoke(string assemblyName, string className, string memberName = null, object args = null, object classObject = null, bool reuseInstance = true, bool notUseLatestVersion = false)
        {
            try
            {
                //Changes so this won't be evaluated n number of times, or at least not write to the log n number of times.
                if (debugLogFlag == 0)
                {
                    // Read once per process from the debug value of a registry key, under
                    // Wow6432Node when syswow64 exists. A missing key gives null, which converts
                    // to false, and a missing value gives the default 'false'. A value that is not
                    // a boolean string throws, so the call returns null and the flag stays 0, and
                    // the read is tried again next time.
                    debugLogFlag = Convert.ToBoolean(
                        Microsoft.Win32.Registry.GetValue(
                        "HKEY_LOCAL_MACHINE\\Software\\" + (System.IO.File.Exists(System.IO.Path.Combine(Path.GetPathRoot(Environment.SystemDirectory), @"windows\syswow64\regsvr32.exe")) ? @"Wow6432Node\" : "") + @"Velvito-Calmelix\HPSATest\DynamicInvoke",
                        "debug", "false")) ? 1 : -1;
                }

                string funcTitle = "DynamicInvoke.Invoke: ";
                if (debugLogFlag == 1)
                {
                    DebugLog.LogDebugMessage(funcTitle + " entered", DebugLog.IndentType.Indent);
                }

                Boolean bIsField = false, bIsProperty = false, bIsMethod = false, bIsCtor = false, bIsStatic = false;

                Assembly myAssembly = null;
                Type myClass = null;

                FieldInfo myField = null;
                PropertyInfo myProperty = null;
                MethodInfo myMethod = null;

                // Key for the class and instance caches, for example 'Tools.dll_Ns.Info'. The
                // assembly part is the caller's text, so 'Tools' and 'Tools.dll' are cached
                // separately.
                string myClassKey = assemblyName + "_" + className;
                Type[] methodParamTypes = new Type[0];
                // The old entry for this thread is removed first because Hashtable.Add below
                // throws on an existing key. The entry is replaced on every call, before the
                // target is even found, so it holds the latest attempt on the thread, whether or
                // not it succeeded.
                lock (LastParameterSet)
                {
                    if (LastParameterSet.ContainsKey(Thread.CurrentThread.ManagedThreadId))
                    {
                        LastParameterSet.Remove(Thread.CurrentThread.ManagedThreadId);
                    }
                }
                object[] argsArray = null;
                // Null gives no arguments and an empty type list, which matches parameterless
                // overloads; an object[] is spread into separate arguments; any other value
                // becomes one argument. Through array covariance a string[] is also spread, so new
                // string[] {"a","b"} counts as two string arguments.
                if (args == null)
                {
                    argsArray = new Object[0];
                }
                else if (args is object[])
                {
                    argsArray = (object[])args;
                    methodParamTypes = new Type[argsArray.Length];
                    for (int c = 0; c < methodParamTypes.Length; c++)
                    {
                        // A null element has no runtime type, so the type object& is used instead.
                        // The exact lookup then fits only a ref object parameter, and otherwise
                        // the lookup by name alone is used.
                        if (argsArray[c] == null)
                        {
                            methodParamTypes[c] = typeof(object).MakeByRefType();
                        }
                        else
                        {
                            methodParamTypes[c] = argsArray[c].GetType();
                        }

                    }
                }
                else
                {
                    argsArray = new Object[] { args };
                    methodParamTypes = new Type[] { args.GetType() };
                }
                lock (LastParameterSet)
                {
                    LastParameterSet.Add(Thread.CurrentThread.ManagedThreadId, argsArray);
                }

                // The member cache key holds only the argument count, for example
                // 'Tools.dll_Ns.Info_Run_2'. Two overloads with the same count share one entry, so
                // the one resolved first is reused for later calls with that count.
                string memberKey = assemblyName + "_" + className + "_" + memberName + "_" + methodParamTypes.Length;
                lock (ClassReferences)
                {
                    // A cached class skips the file lookup and the signature check altogether.
                    if (ClassReferences.ContainsKey(myClassKey))
                    {
                        myClass = (Type)ClassReferences[myClassKey];
                    }
                }

                if (myClass == null)
                {
                    // The lock is held through file lookup, signature checks and loading, so loads
                    // of different assemblies also wait for each other.
                    lock (AssemblyReferences)
                    {
                        if (AssemblyReferences.ContainsKey(assemblyName))
                        {
                            myAssembly = (Assembly)AssemblyReferences[assemblyName];
                        }
                        else
                        {
                            if (debugLogFlag == 1)
                            {
                                DebugLog.LogDebugMessage(funcTitle + " attempting to load " + assemblyName + " from local path");
                            }

                            // The lookup order is the name as given, then with .dll appended, then
                            // with .exe appended; relative names resolve against the current
                            // directory. The first file that exists decides: if its signature
                            // check fails, null is returned without trying the other candidates.
                            if (File.Exists(assemblyName))
                            {
                                if (WinTrust.VerifyHPSignature(assemblyName))
                                {
                                    myAssembly = Assembly.LoadFrom(assemblyName);
                                }
                                else
                                {
                                    if (DebugLog.IsDebug)
                                    {
                                        DebugLog.LogDebugMessage(string.Format(
                                            "load assembly {0} failed due to signature verification failure", assemblyName));
                                    }
                                    return null;
                                }
                            }
                            else if (File.Exists(assemblyName + ".dll"))
                            {
                                if (WinTrust.VerifyHPSignature(assemblyName + ".dll"))
                                {
                                    myAssembly = Assembly.LoadFrom(assemblyName + ".dll");
                                }
                                else
                                {
                                    if (DebugLog.IsDebug)
                                    {
                                        DebugLog.LogDebugMessage(string.Format(
                                            "load assembly {0}.dll failed due to signature verification failure", assemblyName + ".dll"));
                                    }
                                    return null;
                                }
                            }
                            else if (File.Exists(assemblyName + ".exe"))
                            {
                                if (WinTrust.VerifyHPSignature(assemblyName + ".exe"))
                                {
                                    myAssembly = Assembly.LoadFrom(assemblyName + ".exe");
                                }
                                else
                                {
                                    if (DebugLog.IsDebug)
                                    {
                                        DebugLog.LogDebugMessage(string.Format(
                                            "load assembly {0}.exe failed due to signature verification failure", assemblyName + ".exe"));
                                    }
                                    return null;
                                }
                            }
                            else
                            {
                                if (debugLogFlag == 1)
                                {
                                    DebugLog.LogDebugMessage(funcTitle + assemblyName +
                                        " not found at local path, attempting to load from GAC_MSIL");
                                }

                                // GAC folders are tried in this order. A file that fails the
                                // signature check ends the call with null, while a load exception
                                // is swallowed and the next folder is tried.
                                string[] paths = new string[] {"GAC_MSIL", "GAC_64", "GAC_32"};

                                foreach (string item in paths)
                                {
                                    string gacFilepath = GetGacFile(assemblyName, item, notUseLatestVersion);
                                    if (gacFilepath != string.Empty)
                                    {
                                        try
                                        {
                                            if (WinTrust.VerifyHPSignature(gacFilepath))
                                            {
                                                myAssembly = Assembly.LoadFrom(gacFilepath);
                                            }
                                            else
                                            {
                                                if (DebugLog.IsDebug)
                                                {
                                                    DebugLog.LogDebugMessage(string.Format(
                                                        "load GAC assembly {0} failed due to signature verification failure", gacFilepath));
                                                }
                                                return null;
                                            }
                                        }
                                        catch
                                        {
                                        }
                                        if (myAssembly != null)
                                        {
                                            break;
                                        }
                                    }
                                }
                            }
                        }

                        // Nothing is cached on failure, so a later call searches again.
                        if (myAssembly == null)
                        {
                            if (debugLogFlag == 1)
                            {
                                DebugLog.LogDebugMessage(funcTitle + assemblyName + " is not loaded. Returning null", DebugLog.IndentType.Unindent);
                            }
                            return null;
                        }

                        // The check is needed because myAssembly may have come from this cache.
                        if (!AssemblyReferences.ContainsKey(assemblyName))
                        {
                            AssemblyReferences.Add(assemblyName, myAssembly);
                        }

                        if (debugLogFlag == 1)
                        {
                            DebugLog.LogDebugMessage(funcTitle + "Getting class type " + className);
                        }
                        // GetType needs the namespace-qualified name, such as 'Ns.Info', and with
                        // false it returns null instead of throwing.
                        myClass = myAssembly.GetType(className, false);
                    }
                }

                if (myClass == null)
                {
                    if (debugLogFlag == 1)
                    {
                        DebugLog.LogDebugMessage(funcTitle + className + " is not present in " + assemblyName + ". Returning null", DebugLog.IndentType.Unindent);
                    }
                    return null;
                }

                // Only a found class is cached. The key check covers another thread adding the
                // same class between the two locks.
                lock (ClassReferences)
                {
                    if (!ClassReferences.ContainsKey(myClassKey))
                    {
                        ClassReferences.Add(myClassKey, myClass);
                    }
                }

                lock (MemberReferences)
                {
                    if (MemberReferences.ContainsKey(memberKey))
                    {
                        // Cached members are told apart by the runtime type name of the stored
                        // reflection object, for example one containing 'MethodInfo'.
                        if (MemberReferences[memberKey].GetType().Name.Contains("FieldInfo"))
                        {
                            myField = (FieldInfo)MemberReferences[memberKey];
                            bIsField = true;
                        }
                        else if (MemberReferences[memberKey].GetType().Name.Contains("PropertyInfo"))
                        {
                            myProperty = (PropertyInfo)MemberReferences[memberKey];
                            bIsProperty = true;
                        }
                        else if (MemberReferences[memberKey].GetType().Name.Contains("MethodInfo"))
                        {
                            myMethod = (MethodInfo)MemberReferences[memberKey];
                            bIsMethod = true;
                        }
                    }
                    else
                    {
                        // A constructor is chosen when memberName is null, empty or the same text
                        // as className. Nothing is cached for constructors, so this test runs on
                        // every such call.
                        if (string.IsNullOrEmpty(memberName) || (!string.IsNullOrEmpty(memberName) && memberName == className))
                        {
                            // No member has been provided, if so then constructor is to be invoked
                            if (debugLogFlag == 1)
                            {
                                DebugLog.LogDebugMessage(funcTitle + "Constructor is being called for class " + className);
                            }

                            bIsCtor = true;
                            bIsStatic = false;
                        }
                        else
                        {
                            if (debugLogFlag == 1)
                            {
                                DebugLog.LogDebugMessage(funcTitle + "Getting member " + memberName + " from " + className);
                            }

                            // GetMember finds public members only, and the kind of the first match
                            // decides the branch. Events, nested types and other kinds leave every
                            // member null, so the call returns null below.
                            MemberInfo[] memberInfos = myClass.GetMember(memberName);
                            if (memberInfos.Length > 0)
                            {
                                switch (memberInfos[0].MemberType)
                                {
                                    case MemberTypes.Field:
                                        myField = myClass.GetField(memberName);
                                        bIsField = true;
                                        MemberReferences.Add(memberKey, myField);
                                        break;

                                    case MemberTypes.Property:
                                        // For properties, the argument types are read as index
                                        // parameter types. With no args, a plain property matches
                                        // directly; with one value to set, such as a string, the
                                        // typed lookup finds no indexer and the lookup by name is
                                        // used.
                                        myProperty = myClass.GetProperty(memberName, methodParamTypes);
                                        if (myProperty == null)
                                        {
                                            myProperty = myClass.GetProperty(memberName);
                                        }
                                        bIsProperty = true;
                                        MemberReferences.Add(memberKey, myProperty);
                                        break;

                                    case MemberTypes.Method:
                                        // An exact parameter type match is tried first. If none
                                        // fits, the lookup by name alone throws when the method is
                                        // overloaded, and the call then returns null through the
                                        // catch.
                                        myMethod = myClass.GetMethod(memberName, methodParamTypes);
                                        if (myMethod == null)
                                        {
                                            myMethod = myClass.GetMethod(memberName);
                                        }
                                        bIsMethod = true;
                                        MemberReferences.Add(memberKey, myMethod);
                                        break;
                                }
                            }
                        }
                    }
                }

                if (myField == null && myProperty == null && myMethod == null && !bIsCtor)
                {
                    if (debugLogFlag == 1)
                    {
                        DebugLog.LogDebugMessage(funcTitle + memberName + " is not present in " + className + ". Returning null", DebugLog.IndentType.Unindent);
                    }
                    return null;
                }

                // Static members need no instance. A property counts as static only through a
                // public getter, so a write-only property or one with a non-public getter is
                // treated as an instance member.
                if (!bIsCtor)
                {
                    if (bIsField)
                    {
                        bIsStatic = myField.IsStatic;
                    }
                    else if (bIsProperty)
                    {
                        MethodInfo getAccessor = myProperty.GetGetMethod();
                        if (getAccessor == null)
                        {
                            bIsStatic = false;
                        }
                        else
                        {
                            bIsStatic = getAccessor.IsStatic;
                        }
                    }
                    else if (bIsMethod)
                    {
                        bIsStatic = myMethod.IsStatic;
                    }
                }

                if (!bIsStatic)
                {
                    // A caller-supplied classObject is used as it is; otherwise, with
                    // reuseInstance, the cached instance for the class key is taken. A constructor
                    // call with reuseInstance set therefore returns an existing cached instance
                    // and ignores args.
                    if (reuseInstance && (classObject == null))
                    {
                        lock (ClassInstanceReferences)
                        {
                            if (ClassInstanceReferences.ContainsKey(myClassKey))
                            {
                                classObject = ClassInstanceReferences[myClassKey];
                            }
                        }
                    }
                    if (classObject == null)
                    {
                        if (debugLogFlag == 1)
                        {
                            DebugLog.LogDebugMessage(funcTitle + " instantiating " + className);
                        }

                        // Constructor arguments are passed only for a constructor call. For member
                        // access the parameterless constructor is used, so a class without one
                        // makes this throw and the call return null.
                        classObject = Activator.CreateInstance(myClass, bIsCtor ? argsArray : null);
                        // For an enum type with non-null args, the default value created above is
                        // replaced by parsing args, which must then be a string holding a name of
                        // that enum.
                        if (null != args && myClass.BaseType.ToString() == "System.Enum")
                        {
                            classObject = Enum.Parse(myClass, (string)args);
                        }

                        if (classObject != null)
                        {
                            lock (ClassInstanceReferences)
                            {
                                // A fresh instance made with reuseInstance false replaces the
                                // cached one, so later reusing calls see it. With reuseInstance
                                // set, an entry added meanwhile by another thread is kept.
                                // Instances passed in by the caller are never stored.
                                if (ClassInstanceReferences.ContainsKey(myClassKey) && !reuseInstance)
                                {
                                    ClassInstanceReferences.Remove(myClassKey);
                                }

                                if (!ClassInstanceReferences.ContainsKey(myClassKey))
                                {
                                    ClassInstanceReferences.Add(myClassKey, classObject);
                                }
                            }
                        }

                    }
                }

                if (bIsCtor)
                {
                    if (debugLogFlag == 1)
                    {
                        DebugLog.LogDebugMessage(funcTitle + " returning instantiated " + className, DebugLog.IndentType.Unindent);
                    }
                    return classObject;
                }

                if (bIsField)
                {
                    if (debugLogFlag == 1)
                    {
                        DebugLog.LogDebugMessage(funcTitle + " setting value for field " + memberName + " and returning its value", DebugLog.IndentType.Unindent);
                    }

                    // A field with non-null args is set to args itself, not to argsArray, so an
                    // object[] is stored as the array. The value read back after the set is
                    // returned.
                    if ((args != null))
                    {
                        myField.SetValue(classObject, args, BindingFlags.SetField, null, null);
                    }

                    return myField.GetValue(classObject);
                }

                if (bIsProperty)
                {
                    if (debugLogFlag == 1)
                    {
                        DebugLog.LogDebugMessage(funcTitle + " setting value for property " + memberName + " and returning its value", DebugLog.IndentType.Unindent);
                    }

                    // The property setter receives args the same way and an indexer gets no index.
                    // A property without a public setter throws here, which ends in null.
                    if ((args != null))
                    {
                        myProperty.SetValue(classObject, args, BindingFlags.SetProperty, null, null, null);
                    }

                    return myProperty.GetValue(classObject, BindingFlags.GetProperty, null, null, null);
                }

                if (bIsMethod)
                {
                    if (debugLogFlag == 1)
                    {
                        DebugLog.LogDebugMessage(funcTitle + " calling method " + memberName + " and returning", DebugLog.IndentType.Unindent);
                    }

                    // With args null a parameterless call is made; otherwise argsArray is passed.
                    // Reflection writes ref and out results back into that array, which is also
                    // the array held in LastParameterSet and, for object[] args, the caller's own
                    // array.
                    return myMethod.Invoke(classObject, BindingFlags.InvokeMethod, null, (args == null ? null : argsArray), null);
                }

                if (debugLogFlag == 1)
                {
                    DebugLog.LogDebugMessage(funcTitle + " returning null", DebugLog.IndentType.Unindent);
                }
                return null;

            }
            catch (Exception ex)
            {
                // Every exception ends here and gives null, including one thrown by the invoked
                // member itself. So a failure cannot be told apart from a member that returned
                // null. Logging here follows DebugLog.IsDebug, not debugLogFlag.
                if (DebugLog.IsDebug)
                {
                    DebugLog.LogDebugMessage("Exception in DynamicInvoke, The member is: " + memberName + ", the details are:" + Environment.NewLine + ex.ToString());
                }
                return null;
            }
        }

        public static void Cleanup(string detectionAssembly, string classKey)
        {
            // Drops the cached instance so the next reusing Invoke creates a new one. classKey
            // must have the same form as the instance cache key, the assembly name plus '_' plus
            // the class name. Cached assemblies, classes and members stay.
            try
            {
                lock (ClassInstanceReferences)
                {
                    if (ClassInstanceReferences.ContainsKey(classKey))
                    {
                        ClassInstanceReferences.Remove(classKey);
                    }
                }
            }
            catch (Exception ex)
            {
                if (debugLogFlag == 1)
                {
                    DebugLog.LogDebugMessage("DynamicInvoke.Cleanup:  exception: " + ex.Message);
                }
            }
        }
    }
}
