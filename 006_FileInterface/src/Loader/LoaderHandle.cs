namespace FileInterface.Loader
{
    /// <summary>
    /// Represents a LoaderHandle and is used to map and call a LoaderFunction
    /// </summary>
    public class LoaderHandle
    {
        /// <summary>
        /// Gets or sets the name of the element that this LoaderHandle can store
        /// </summary>
        public string ElementName{get;protected set;}

        /// <summary>
        /// Gets or sets the LoaderFunction that this LoaderHandle maps to
        /// </summary>
        public LoaderFunction LoaderFunction{get;protected set;}

        /// <summary>
        /// Gets or sets the Parameters passed to the LoaderFunction
        /// </summary>
        public object[] Parameters{get;protected set;}

        /// <summary>
        /// Creates a new instance of a LoaderHandle according to the input data
        /// </summary>
        /// <param name="ElementName">The name of the element that this LoaderHandle will store</param>
        /// <param name="LoaderFunction">The LoaderFunction this LoaderHandle will map to</param>
        /// <param name="Parameters">The Parameters to be passed to the LoaderFunction when it is invoked</param>
        public LoaderHandle(string ElementName, LoaderFunction LoaderFunction, object[] Parameters)
        {
            // Stores the references as given; the Parameters array is not copied, so changes made
            // to it by the caller stay visible to the LoaderFunction.
            this.LoaderFunction=LoaderFunction;
            this.ElementName=ElementName;
            // Parameters may be an empty array when RegisterType is called with no extra
            // arguments, and it is passed unchanged to every invocation.
            this.Parameters=Parameters;
        }
    }
}
