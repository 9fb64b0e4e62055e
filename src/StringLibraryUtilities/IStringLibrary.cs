using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;

namespace Keysight.N5467X.StringLibraryUtilities
{
    /// <summary>
    /// Use this class to get a list of UDA Functions & Properties
    /// to get a value from a UDA Property or Function given an
    /// <param name="udaPropertyInfo"></param>
    /// or 
    /// <param name="udaFunctionInfo"></param>
    /// for all the Functions & properties in your library.  To invoke
    /// a property, you can call <see cref="GetPropertyValue"/>, to invoke
    /// a function, you can call <see cref="ExecuteFunction"/>.
    /// </summary>
    public interface IStringLibrary
    {
        /// <summary>
        /// The shown implementation builds its function and property lists here, so the
        /// Get...ForAllLibraries methods return empty collections until this has run.
        /// </summary>
        void Initialize(string libraryId);
        /// <summary>
        /// Provide the invocation in a <param name="udaFunctionInfo"></param> class.
        /// 
        /// <see cref="GetFunctionInfosForAllLibraries"/> provides a list of such things.
        /// </summary>
        /// <param name="functionInfo"></param>
        /// <param name="parameters">A list of objects expected by the function in UDA format</param>
        /// <returns></returns>
        string ExecuteFunction(UdaFunctionInfo functionInfo, List<Object> parameters);


        /// <summary>
        /// Provide the invocation in a 
        /// <see cref="UdaPropertyInfo"/>
        /// 
        /// You can retrieve a list of UDA Properties from the 
        /// <see cref="GetPropertyInfosForAllLibraries"/> method.
        /// </summary>
        /// <param name="udaPropertyInfo"></param>
        /// <returns></returns>
        string GetPropertyValue(UdaPropertyInfo udaPropertyInfo);

        Collection<UdaFunctionInfo> GetFunctionInfosForAllLibraries();

        Collection<UdaPropertyInfo> GetPropertyInfosForAllLibraries();

        /// <summary>
        /// Rewrites LibraryId on the very info objects already handed out, so a caller's FullName
        /// and Signature change with it.
        /// </summary>
        void ChangeLibraryId(string newId);
    }
}
