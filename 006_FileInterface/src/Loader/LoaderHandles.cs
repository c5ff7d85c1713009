using System;
using System.Collections.Generic;

namespace FileInterface.Loader
{
    /// <summary>
    /// Represents a "virtual constructor" containing a list of LoaderHandles and provides a public interface to invoke their respective LoaderFunctions
    /// </summary>
    public static class LoaderHandles
    {
        /// <summary>
        /// Keys are element names compared with the default ordinal string comparer, so "Point" and
        /// "point" are separate registrations.
        /// </summary>
        private static Dictionary<string, LoaderHandle> Handles;

        /// <summary>
        /// Runs once before the first use of the class, so Handles is never null when RegisterType
        /// or TryLoad runs.
        /// </summary>
        static LoaderHandles()
        {
            //This function initializes the static class (automatically called the first time the static class is referenced).

            Handles=new Dictionary<string, LoaderHandle>();
        }

        /// <summary>
        /// Registers a LoaderFunction with the LoaderHandles constructor and maps it to an element name
        /// </summary>
        /// <param name="ElementName">The name of the element that the LoaderFunction will create an instance of</param>
        /// <param name="LoaderFunction">The LoaderFunction that will create an instance of the element</param>
        /// <param name="Parameters">The Parameters to be passed to the LoaderFunction when it is invoked</param>
        public static void RegisterType(string ElementName, LoaderFunction LoaderFunction, params object[] Parameters){
            // Registering a name twice throws instead of replacing the earlier handle, so the
            // first registration for a name stays in force. A null ElementName makes ContainsKey
            // throw ArgumentNullException.
            if(Handles.ContainsKey(ElementName))throw new Exception("A LoaderFunction is already registered as '"+ElementName+"'");
            LoaderHandle tmpHandle=new LoaderHandle(ElementName, LoaderFunction, Parameters);
            // The dictionary is static and shared process-wide, with no locking, so registrations
            // made from several threads at once are not coordinated.
            Handles.Add(ElementName, tmpHandle);
        }

        /// <summary>
        /// Invokes the LoaderFunction that corresponds to an element name on the TagReaderDataTypes obejct
        /// </summary>
        /// <param name="ElementName">The name of the element to invoke the corresponding LoaderFunction of</param>
        /// <param name="Reader">The TagReaderDataTypes object to pass to the LoaderFunction when it is invoked</param>
        public static object TryLoad(string ElementName, TagReaderDataTypes Reader){
            // An unregistered name yields null, which callers cannot tell apart from a
            // LoaderFunction that itself returned null.
            if(Handles.ContainsKey(ElementName))
                return Handles[ElementName].LoaderFunction(Reader, Handles[ElementName].Parameters);
            // Exceptions thrown by a LoaderFunction are not caught here and reach the caller of
            // TryLoad.
            return null;
        }
    }
}
