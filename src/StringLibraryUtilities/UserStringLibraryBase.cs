/*
 * Discovers and runs, by reflection, the string functions and properties that a user library
 * assembly exposes. Initialize asks the derived class for its assembly through GetAssembly. It
 * then scans every exported type for members marked with the UDA attributes that also have
 * string-compatible signatures, and records a descriptor for each alongside its reflection handle.
 * Callers list those descriptors and pass one back to GetPropertyValue or ExecuteFunction. The
 * base then finds the matching entry by Equals and invokes it with no target object.
 * ChangeLibraryId rewrites the id on every stored descriptor, so descriptors already handed out
 * change too. Until Initialize runs the maps are empty, so lists come back empty and every call
 * ends in an unknown-member error.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Reflection;

namespace Keysight.N5467X.StringLibraryUtilities
{
    [Serializable]
    [Obfuscation(ApplyToMembers=true, Exclude=true)]
    public abstract class UserStringLibraryBase : MarshalByRefObject, IStringLibrary
    {
        #region fields
        /// <summary>
        /// Maps each function descriptor to its method; descriptors with the same name, library id
        /// and parameter types share one slot.
        /// </summary>
        private readonly Dictionary<UdaFunctionInfo, MethodInfo> mUdaFunctionInfoToMethodInfoDict = 
                                            new Dictionary<UdaFunctionInfo, MethodInfo>();
        
        /// <summary>
        /// Maps each property descriptor to its property; key equality uses name, library id and
        /// property type.
        /// </summary>
        private readonly Dictionary<UdaPropertyInfo, PropertyInfo> mUdaPropertyInfoToPropertyInfoDict = 
                                            new Dictionary<UdaPropertyInfo,PropertyInfo>();
        
        /// <summary>
        /// Id given to new descriptors in Initialize and replaced by ChangeLibraryId.
        /// </summary>
        private string mLibraryId;
        
        /// <summary>
        /// Set from GetAssembly and read only within Initialize.
        /// </summary>
        private Assembly mUserAssembly;
        #endregion

        protected UserStringLibraryBase() {}

        #region abstracts
        /// <summary>
        /// Spawns of this base class are expected to define a method
        /// which can get the assembly in which the user's class is defined.
        /// </summary>
        /// <returns></returns>
        protected abstract Assembly GetAssembly();

        #endregion

        #region interface methods
        /// <summary>
        /// Entries are added, never cleared: a second call keeps earlier entries, and a member
        /// whose descriptor equals an earlier one overwrites that entry's reflection handle.
        /// </summary>
        public void Initialize(string userLibraryId)
        {
            mUserAssembly = GetAssembly();
            
            mLibraryId = userLibraryId;
            // Only exported types are scanned; GetProperties and GetMethods return public static
            // and instance members alike, and the conformance checks below filter them.
            foreach (Type type in mUserAssembly.GetExportedTypes())
            {
                // Identify the properties first
                foreach (PropertyInfo info in type.GetProperties())
                {
                    if (mIsConformingProperty(info))
                    {
                        string valueDescription = string.Empty;
                        var attr = info.GetCustomAttributes(typeof(UdaUserPropertyAttribute), false);
                        // The attribute is already required by mIsConformingProperty; its
                        // ValueDescription is null if the user never set it, and that null is
                        // stored as is.
                        if (attr.Length > 0)
                        {
                            var uda = attr[0] as UdaUserPropertyAttribute;
                            if (uda != null)
                            {
                                valueDescription = uda.ValueDescription;
                            }
                        }
                        var udaPropertyInfo = new UdaPropertyInfo(mLibraryId, 
                                                                  info.Name, 
                                                                  info.PropertyType,
                                                                  valueDescription);

                        mUdaPropertyInfoToPropertyInfoDict[udaPropertyInfo] = info;
                    }
                }
                // Identify the functions next
                foreach (MethodInfo info in type.GetMethods())
                {
                    if (mIsConformingMethod(info))
                    {
                        // For a method taking (string, string[]) this holds those two types in
                        // declaration order, which becomes the descriptor's parameter list.
                        Collection<Type> types = mGetParameterTypes(info);
                        string returnValueDescription = string.Empty;
                        string parameterDescriptions = string.Empty;
                        var attr = info.GetCustomAttributes(typeof(UdaUserFunctionAttribute), false);
                        if (attr.Length > 0)
                        {
                            var uda = attr[0] as UdaUserFunctionAttribute;
                            if (uda != null)
                            {
                                returnValueDescription = uda.ReturnValueDescription;
                                parameterDescriptions = uda.ParameterDescriptions;
                            }
                        }
                        // This constructor takes a type list, so no argument text is parsed and
                        // the descriptor holds no parameter values.
                        var udaFunctionInfo = new UdaFunctionInfo(mLibraryId, 
                                                                  info.Name, 
                                                                  types,
                                                                  returnValueDescription,
                                                                  parameterDescriptions);

                        mUdaFunctionInfoToMethodInfoDict[udaFunctionInfo] = info;
                    }
                }
            }
        }

        /// <summary>
        /// Keys are mutated while they sit in the dictionaries; since LibraryId feeds their hash
        /// codes, the lookups below scan pairs with Equals instead of using the dictionary index.
        /// </summary>
        public void ChangeLibraryId(string newId)
        {
            mLibraryId = newId;
            foreach (var pair in mUdaFunctionInfoToMethodInfoDict)
            {
                pair.Key.LibraryId = newId;
            }
            foreach (var pair in mUdaPropertyInfoToPropertyInfoDict)
            {
                pair.Key.LibraryId = newId;
            }
        }

        /// <summary>
        /// The collection is new, but its elements are the stored keys themselves, so setting
        /// LibraryId on one alters the stored entry.
        /// </summary>
        public Collection<UdaPropertyInfo> GetPropertyInfosForAllLibraries()
        {
            Collection<UdaPropertyInfo> retval = new Collection<UdaPropertyInfo>();
            foreach (var pair in mUdaPropertyInfoToPropertyInfoDict)
            {
                retval.Add(pair.Key);
            }
            return retval;
        }

        public Collection<UdaFunctionInfo> GetFunctionInfosForAllLibraries()
        {
            Collection<UdaFunctionInfo> retval = new Collection<UdaFunctionInfo>();
            foreach (KeyValuePair<UdaFunctionInfo, MethodInfo> pair in mUdaFunctionInfoToMethodInfoDict)
            {
                retval.Add(pair.Key);
            }
            return retval;
        }

        public string GetPropertyValue(UdaPropertyInfo udaPropertyInfo)
        {
            // A descriptor built by a caller matches only if its library id equals the current
            // one.
            foreach (var pair in mUdaPropertyInfoToPropertyInfoDict)
            {
                if (pair.Key.Equals(udaPropertyInfo))
                {
                    var propertyInfo = pair.Value;
                    try
                    {
                        // The null target reads the property as static; any failure is rethrown
                        // below as ArgumentException with the signature and caught message,
                        // keeping the original as inner exception.
                        return (string) propertyInfo.GetValue(null, null);
                    }
                    catch (Exception exception)
                    {
                        throw new ArgumentException("Error accessing user Property '"
                        + udaPropertyInfo.Signature + "':\n" + exception.Message, exception);
                    }
                }
            }

            throw new ArgumentException("Unknown Property '" + udaPropertyInfo.Signature + "'");
        }

        /// <summary>
        /// Finds the stored method by a linear Equals scan, then invokes it with the given
        /// arguments.
        /// </summary>
        public string ExecuteFunction(UdaFunctionInfo functionInfo, List<object> parameters)
        {
            foreach (var pair in mUdaFunctionInfoToMethodInfoDict)
            {
                if (pair.Key.Equals(functionInfo))
                {
                    var methodInfo = pair.Value;
                    try
                    {
                        // Arguments go in list order and must match the method's parameter count
                        // and types; the null target calls the method as static.
                        return (string) methodInfo.Invoke(null, parameters.ToArray());
                    }
                    catch (Exception exception)
                    {
                        // Invoke wraps exceptions thrown by the user method in
                        // TargetInvocationException, so the inner message is used when present;
                        // failures raised by Invoke itself use their own message.
                        throw new ArgumentException("Error executing user function '"
                        + functionInfo.Signature + "':\n" + (exception.InnerException ?? exception).Message, exception);
                    }
                }
            }

            throw new ArgumentException("Unknown function '" + functionInfo.Signature + "'");
        }
        #endregion

        #region methods
        /// <summary>
        /// A null lease lets this MarshalByRefObject stay alive without expiring while referenced
        /// through remoting.
        /// </summary>
        public override object InitializeLifetimeService()
        {
            return null;
        }

        private static bool mIsConformingProperty(PropertyInfo propertyInfo)
        {
            // With inherit false, the attribute must sit on the property itself.
            if (propertyInfo.GetCustomAttributes(typeof(UdaUserPropertyAttribute), false).Length <= 0)
            {
                // No attribute, so can't be a conforming user property.
                return false;
            }

            // Currently only support string argument parm, return string.
            // The parm must be the right type.
            if (propertyInfo.PropertyType != typeof(string))
            {
                // Only string-typed properties qualify, matching the string cast in
                // GetPropertyValue.
                return false;
            }
            return true;
        }

        private static bool mIsConformingMethod(MethodInfo methodInfo)
        {
            if (methodInfo.GetCustomAttributes(typeof(UdaUserFunctionAttribute), false).Length <= 0)
            {
                // No attribute, so can't be a conforming user method.
                return false;
            }
            // Currently only support string return.
            var stringType = typeof(string);
            var stringArrayType = typeof(string[]);
            var variableType = typeof(UdaVariable);
            // Builds the UdaVariable[] type at runtime, the same type as typeof(UdaVariable[]).
            var variableArrayType = variableType.MakeArrayType();
            if (methodInfo.ReturnType != stringType)
            {
                return false;
            }

            // Currently only support string argument parms.
            // All the parms must be the right type.
            foreach (var parm in methodInfo.GetParameters())
            {
                // Every parameter must be one of these four types; a method with no parameters
                // passes the loop and qualifies.
                if ((parm.ParameterType != stringType) &&
                    (parm.ParameterType != stringArrayType) && 
                    (parm.ParameterType != variableType) && 
                    (parm.ParameterType != variableArrayType))
                {
                    return false;
                }
            }
            // Made it this far, count this.
            return true;
        }

        /// <summary>
        /// Keeps declaration order, so index i in the descriptor lines up with argument i passed to
        /// ExecuteFunction.
        /// </summary>
        private static Collection<Type> mGetParameterTypes(MethodInfo info)
        {
            var parameters = info.GetParameters();
            Collection<Type> retval = new Collection<Type>();

            foreach (var parm in parameters)
            {
                retval.Add(parm.ParameterType);
            }

            return retval;
        }
        #endregion
        
    }
}
